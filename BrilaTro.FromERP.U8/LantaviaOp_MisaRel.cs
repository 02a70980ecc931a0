/*
 * Copies approved routings and their operations for each tenant's organisation from the ERP
 * database into local operation, route and link tables, running as a Quartz job. The context
 * overload takes a process-wide lock and logs any failure; the parameterless Execute does the
 * work. For each tenant it reads routings changed since a stored timestamp and escapes their text.
 * From those rows it builds five scripts that stage literal rows in temp tables, delete local rows
 * whose ERP counterpart is gone and insert rows not yet present, then a script that recomputes the
 * IsRef flag. The scripts run in dependency order, and the tenant's timestamp is moved forward
 * only after all six succeed.
 */
namespace BrilaTro.FromERP.U8
{
    using log4net;
    using Newtonsoft.Json;
    using NPinyin;
    using Quartz;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;

    /// <summary>
    /// Has no instance state: each run rebuilds everything from the database, so any instance can
    /// be triggered.
    /// </summary>
    public class LantaviaOp_MisaRel : IJob
    {
        /// <summary>
        /// Static, so one lock covers every instance in the process and overlapping triggers run
        /// one after another instead of writing the same tables at the same time.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Quartz entry point: runs one full sync under the lock and writes start and end markers
        /// to the log around it.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the scheduler never sees the run as
                // failed and keeps firing on its schedule.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Does one sync pass over every tenant row returned by GetERPDB. An exception from any
        /// step leaves this method, so later tenants wait for the next trigger.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectStr = LANTAVIAHelper.GetConnectString();

                string job = GetType().Namespace;
                DataTable tenantDt = LANTAVIAHelper.GetERPDB(connectStr);
                // Each row supplies the local TenantId, the TenantCode used in the job key, and
                // ErpID, the ERP organisation whose routings are copied.
                foreach (DataRow tenrow in tenantDt.Rows)
                {
                    // The ERP database name is put in front of every ERP table as {db}.DBO.Table,
                    // so the ERP tables are read through the same connection as the local ones.
                    string u9db = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = tenrow["TenantId"].ToString();
                    string tenantCode = tenrow["TenantCode"].ToString();
                    string Org = tenrow["ErpID"].ToString();
                    // Suffixing the class name with the tenant code gives every tenant its own
                    // watermark, so a failure in one tenant does not reset another.
                    string jobName = this.GetType().Name + tenantCode;
                    // Lower bound for this pass: only routings modified at or after this time, or
                    // with an operation modified at or after it, are read below.
                    string dateTime = (LANTAVIAHelper.GetTime(connectStr, job, jobName, tenantId)).ToStringBz();
                    // Gives one row per routing and operation. ROUTECODE is item code, version
                    // code and the numeric AlternateType joined by '_', e.g. P100, V2 and 0 give
                    // P100_V2_0. The enum subquery turns AlternateType into its text, which
                    // RouteDesc uses. Stime and ResQty are sums over the operation's resource
                    // rows, or 0 when there are none. Rtime converts SetupTime by unit, e.g. 90 in
                    // minutes gives 1.5, and stays NULL for any unit not listed. Only routings
                    // with status 2 are read.
                    string routesql = @" select DISTINCT EffectiveDate,DisableDate,ITEM.Code+'_'+RoutingVersionCode+'_'+ cast(AlternateType as nvarchar) AS ROUTECODE,
isnull(vvv.枚举值描述,'')  as AlternateType,
ITEM.Code+'_'+RoutingVersionCode+'_'+isnull(vvv.枚举值描述,'') AS  RouteDesc,RoutingVersionCode,RoutingVersion,
u9route.CreatedOn as RouteCreateTime,u9route.ModifiedOn as RouteModifiedTime,opu9.Sequence as opseq,
opu9trl.Description+'_'+OPU9.Sequence as U9Opcode,opu9.CreatedOn as opCreateTime,opu9.ModifiedOn as OpModifiedTime,opu9trl.Description as OpDesc,opu9.DescFlexField_PrivateDescSeg1 AS HourRate,opu9.DescFlexField_PrivateDescSeg2 as EqpCalcType,
u9route.ID as routeID,opu9.ID as OPID,work.Code AS SegCode,u9Group.Code as CrewCode,u9route.Lot,u9Line.Code as LineCode,'' as MesOpcode,
   -- case when timeuom.Name='小时' then cast (opu9.RunTime as decimal(18,6))
   -- when timeuom.Name='秒' then cast (opu9.RunTime/3600 as decimal(18,6))
	-- when timeuom.Name='分钟' then cast (opu9.RunTime/60 as decimal(18,6))
	--when timeuom.Name='天' then cast (opu9.RunTime/24 as decimal(18,6))
	-- end as  Stime,
  --   isnull(opRes.TotalResUsage,0) 
isnull((select  sum(opRes.TotalResUsage) from {2}.DBO.CBO_OpResource  opRes  with(nolock) 
where  opRes.Operation=opu9.id ) ,0) as Stime,
	 case when timeuom.Name='小时' then cast (opu9.SetupTime as decimal(18,6))
     when timeuom.Name='秒' then cast (opu9.SetupTime/3600 as decimal(18,6))
	 when timeuom.Name='分钟' then cast (opu9.SetupTime/60 as decimal(18,6))
	 when timeuom.Name='天' then cast (opu9.SetupTime/24 as decimal(18,6))
	 end as  Rtime,'' AS resCode,
--u9Restrl.Name
'' as resName,0 PerResUsage,0 PerResOutput,
	 case when IsSubcOperation='0' THEN 'N'
	 else 'Y' end as IsSubcOperation,ITEM.Code as ItemCode,u9Group.Name AS CREWName,u9Linetrl.Name as LineName,worktrl.Name as SegNAME,
    -- isnull(opRes.ResQty,0) 
 isnull((select  sum(opRes.ResQty) from {2}.DBO.CBO_OpResource  opRes  with(nolock) 
where  opRes.Operation=opu9.id ) ,0) ResQty
    from 
{2}.DBO.CBO_Routing u9route  with(nolock) 
LEFT JOIN {2}.DBO.CBO_Routing_Trl u9routetrl  with(nolock) on u9routetrl.ID=u9route.ID  and u9routetrl.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.CBO_ItemMaster ITEM  with(nolock) ON ITEM.ID=ItemMaster
LEFT JOIN {2}.DBO.CBO_Operation opu9  with(nolock) on opu9.Routing=u9route.ID
LEFT JOIN {2}.DBO.CBO_Operation_Trl opu9trl  with(nolock) on opu9.ID=opu9trl.ID  and opu9trl.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.CBO_StdOperation opstdu9  with(nolock) on opstdu9.id=opu9.StdOperation
LEFT JOIN {2}.DBO.CBO_ShiftGroup  u9Group  with(nolock) on u9Group.ID=opu9.ShiftGroup
LEFT JOIN {2}.DBO.CBO_WorkCenter work  with(nolock) on work.ID=opu9.WorkCenter
LEFT JOIN {2}.DBO.CBO_WorkCenter_Trl worktrl  with(nolock) on work.ID=worktrl.ID and worktrl.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.Base_UOM_Trl timeuom  with(nolock) on timeuom.ID=opu9.TimeUOM and timeuom.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.CBO_ProductionLine u9Line  with(nolock) on u9Line.ID=ProductionLine
LEFT JOIN {2}.DBO.CBO_ProductionLine_Trl u9Linetrl  with(nolock) on u9Linetrl.ID=ProductionLine and u9Linetrl.sysmlflag='zh-CN'
--LEFT JOIN {2}.DBO.CBO_OpResource  opRes  with(nolock) ON opRes.Operation=opu9.id
--LEFT JOIN {2}.DBO.CBO_Resource u9Res  with(nolock) on u9Res.ID=opRes.Resource
--LEFT JOIN {2}.DBO.CBO_Resource_Trl u9Restrl  with(nolock) on u9Restrl.ID=u9Res.ID and u9Restrl.sysmlflag='zh-CN'
left join (select  b.EVALUE 枚举值,c.NAME 枚举值描述  from   {2}.dbo.UBF_Sys_ExtEnumType a  with(nolock) 
LEFT JOIN {2}.dbo.UBF_Sys_ExtEnumType_TRL TT   with(nolock) ON TT.ID=A.ID AND TT.SYSMLFLAG='zh-CN'
left join   {2}.dbo.UBF_Sys_ExtEnumValue b  with(nolock) on a.ID=b.ExtEnumType
left join   {2}.dbo.UBF_Sys_ExtEnumValue_Trl c  with(nolock) on b.id=c.ID and  c.SYSMLFLAG='zh-CN'
 WHERE a.Code like 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum') vvv on vvv.枚举值=u9route.AlternateType
WHERE u9route.org='{0}'  And (u9route.ModifiedOn>='{1}' or  
exists( select 1 from  {2}.DBO.CBO_Operation opu92 
where opu92.Routing=u9route.ID and  opu92.ModifiedOn>='{1}' )  ) 
and u9route.status=2
--and u9route.ApproveDate is not null
";
                    // Placeholders here are {0} organisation, {1} watermark and {2} ERP database.
                    // The scripts built later use {0} tenant, {1} ERP database and {2}
                    // organisation instead.
                    routesql = string.Format(routesql, Org, dateTime, u9db);
                    DataTable dtt = LANTAVIAHelper.ExecuteTable(connectStr, routesql);
                    // With nothing changed the tenant is skipped before the timestamp update, so
                    // its watermark stays where it was.
                    if (dtt.Rows.Count <= 0)
                    {
                        log.Info("未查询到工艺路线数据,同步结束");
                        continue;
                    }
                    // Rows are edited in place. MesOpcode is filled first and is then escaped
                    // along with every other text column, because it is a string column too.
                    dtt.AsEnumerable().ToList().ForEach(a =>
                    {
                        // The local operation code is the pinyin of the ERP code with spaces
                        // removed, so Chinese descriptions become Latin text. It is derived from
                        // the row's U9Opcode and is not read from the ERP.
                        a["MesOpcode"] = Pinyin.GetPinyin(a["U9Opcode"].ToString()).Replace(" ", "");
                        foreach (DataColumn col in dtt.Columns)
                        {
                            // Doubling single quotes lets each value sit inside a '...' literal in
                            // the generated SQL. DBNull cells are skipped, so they still give an
                            // empty string through ToString later.
                            if (col.DataType == typeof(string) && a[col] != DBNull.Value)
                                a[col] = a[col].ToString().Replace("'", "''");
                        }
                    });
                    // Commits the edits so the table holds the escaped values as its current,
                    // unchanged state before the scripts are built from it.
                    dtt.AcceptChanges();

                    string opsql = @"";
                    int opcount = 0;
                    // Distinct on an anonymous type compares all four properties by value, so an
                    // operation that appears once per resource-less join row is staged only once.
                    var opObj = dtt.AsEnumerable()
                        .Select(a => new { Opcode = a["MesOpcode"].ToString(), Opdesc = a["OpDesc"].ToString(), Opseq = a["opseq"].ToString(), u9Opcode = a["U9Opcode"].ToString() }).Distinct().ToList();
                    opObj.ForEach(b =>
                    {
                        opcount++;
                        // Every SELECT except the last ends in 'union all'. dtt has at least one
                        // row here, so the list is never empty and the union is always well
                        // formed.
                        if (opcount != opObj.Count)
                        {
                            opsql += " SELECT '" + b.Opcode + "' as Opcode,'" + b.Opdesc + "' as Opdesc,'" + b.Opseq + "' as opseq,'" + b.u9Opcode + "' as u9Opcode  union all ";
                        }
                        else
                        {
                            opsql += " SELECT '" + b.Opcode + "' as Opcode,'" + b.Opdesc + "' as Opdesc,'" + b.Opseq + "' as opseq,'" + b.u9Opcode + "' as u9Opcode";
                        }
                    });
                    // Stages the unioned literals as #TempOp, which the delete, insert and drop
                    // below work against within one batch.
                    opsql = "select * into #TempOp from (" + opsql + ") a";
                    // Keys are ICSOP columns and values are SQL expressions over the temp alias a
                    // or fixed literals. STIME and RTIME are zero at operation level, and Default1
                    // keeps the ERP operation code used to match deletions.
                    Dictionary<string, string> opValues = new Dictionary<string, string>();
                    opValues.Add("Opcode", "A.OPCODE");
                    opValues.Add("Opdesc", "A.OPDESC");
                    opValues.Add("OPNAME", "A.OPDESC");
                    opValues.Add("OPSEQ", "A.OPSEQ");
                    opValues.Add("OPCOLLECTION", "'MANUAl'");
                    opValues.Add("OPCONTROL", "'10000000'");
                    opValues.Add("ISMaterial", "'N'");
                    opValues.Add("ISMerge", "'N'");
                    opValues.Add("OPLevel", "'A'");
                    opValues.Add("STIME", "0.00");
                    opValues.Add("RTIME", "0.00");
                    opValues.Add("Default1", "A.u9Opcode");
                    opValues.Add("TenantId", "'" + tenantId + "'");
                    opValues.Add("CreationTime", "GETDATE()");
                    opValues.Add("CreatorUserId", "'job'");
                    opValues.Add("CreatorUserName", "'job'");
                    // Deletes this tenant's local operations whose Default1 no longer matches any
                    // description_sequence code among all operations of the organisation, not just
                    // the changed ones.
                    opsql += @"
                                DELETE  OP
                                FROM ICSOP OP
                                LEFT JOIN
                               (SELECT  opu9trl.Description+'_'+Sequence as Opcode  FROM {1}.DBO.CBO_Operation opu9
                                LEFT JOIN {1}.DBO.CBO_Operation_Trl opu9trl on opu9.ID=opu9trl.ID
                                WHERE opu9.org='{2}'
                                )  u9op on u9op.Opcode=OP.Default1
                                WHERE TenantId='{0}' and  u9op.Opcode is null  ";
                    // Inserts staged operations whose OPCODE is not yet present for the tenant.
                    // Existing operations are left unchanged, so edits to their description are
                    // not copied.
                    opsql += LANTAVIAHelper.InsertSQL("ICSOP", opValues) + @"    #TempOp a
                            LEFT JOIN ICSOP b on a.OPCODE=b.OPCODE and b.TenantId='{0}'
                            WHERE 1=1	and b.OPCODE is null";
                    opsql += " DROP TABLE #TempOp";
                    // Fills in tenant, ERP database and organisation. This must run after all
                    // parts are appended, because the delete and insert text carry the
                    // placeholders.
                    opsql = string.Format(opsql, tenantId, u9db, Org);
                    string routeSql = @"";
                    string itemRouteSql = @"";
                    int routecount = 0;
                    // One staged row per distinct routing. EffectiveDate and DisableDate are cast
                    // straight to DateTime and formatted with ToStringBz for use as string
                    // literals.
                    var routeObj = dtt.AsEnumerable()
                        .Select(a => new { RouteCode = a["ROUTECODE"].ToString(), RouteName = a["RouteDesc"].ToString(), EffDate = ((DateTime)a["EffectiveDate"]).ToStringBz(), IvlDate = ((DateTime)a["DisableDate"]).ToStringBz(), ProductLine = a["LineCode"].ToString(), ProductLineName = a["LineName"].ToString(), ItemCode = a["ItemCode"].ToString(), RouteVersion = a["RoutingVersionCode"].ToString(), Lot = a["Lot"].ToString(), AlternateType = a["AlternateType"].ToString() }).Distinct().ToList();
                    routeObj.ForEach(b =>
                    {
                        routecount++;
                        if (routecount != routeObj.Count)
                        {
                            routeSql += " SELECT '" + b.RouteCode + "' as RouteCode,'" + b.RouteName + "' as RouteName,'" + b.EffDate + "' as EffDate,'" + b.IvlDate + "' as  IvlDate,'" + b.ItemCode + "' as ItemCode,'" + b.Lot + "' AS Lot,'" + b.ProductLine + "' as ProductLine,'" + b.ProductLineName + "' as ProductLineName,'" + b.RouteVersion + "' as  RouteVersion,'" + b.AlternateType + "' as AlternateType union all ";
                        }
                        else
                        {
                            routeSql += " SELECT '" + b.RouteCode + "' as RouteCode,'" + b.RouteName + "' as RouteName,'" + b.EffDate + "' as EffDate,'" + b.IvlDate + "' as  IvlDate,'" + b.ItemCode + "' as ItemCode,'" + b.Lot + "' AS Lot,'" + b.ProductLine + "' as ProductLine,'" + b.ProductLineName + "' as ProductLineName,'" + b.RouteVersion + "' as  RouteVersion,'" + b.AlternateType + "' as AlternateType";
                        }
                    });
                    // The union text is saved before it is wrapped, so the item-to-route script
                    // can stage the same rows with its own temp table.
                    itemRouteSql = routeSql;
                    routeSql = " select * into #TempRoute from (" + routeSql + ") a";
                    Dictionary<string, string> routeValues = new Dictionary<string, string>();
                    routeValues.Add("RouteCode", "A.RouteCode");
                    routeValues.Add("RouteName", "A.RouteName");
                    routeValues.Add("RouteDesc", "A.RouteName");
                    routeValues.Add("RouteType", "'Normal'");
                    routeValues.Add("EffDate", "a.EffDate");
                    routeValues.Add("IvlDate", "a.IvlDate");
                    routeValues.Add("Default4", "a.RouteVersion");
                    routeValues.Add("Default5", "a.AlternateType");
                    routeValues.Add("Enabled", "'Y'");
                    routeValues.Add("TenantId", "'" + tenantId + "'");
                    routeValues.Add("CreationTime", "GETDATE()");
                    routeValues.Add("CreatorUserId", "'job'");
                    routeValues.Add("CreatorUserName", "'job'");
                    // Deletes this tenant's local routes whose code no longer matches any routing
                    // of the organisation. The code is rebuilt in the same item_version_type form
                    // as ROUTECODE.
                    routeSql += @"
                                DELETE  ROUTE
                                FROM ICSROUTE ROUTE
                                LEFT JOIN
                               (SELECT  item.Code+'_'+route.RoutingVersionCode+'_'+cast(AlternateType as nvarchar) as RouteCode  FROM {1}.DBO.CBO_Routing route
                                LEFT JOIN {1}.DBO.CBO_ItemMaster item on route.ItemMaster=item.ID
                                WHERE route.org='{2}'
                                )  u9route on u9route.RouteCode=ROUTE.ROUTECODE
                                WHERE TenantId='{0}' and  u9route.RouteCode is null  ";
                    // Inserts staged routes not yet present for the tenant. Existing routes keep
                    // their dates, names and version, because there is no update step.
                    routeSql += LANTAVIAHelper.InsertSQL("ICSROUTE", routeValues) + @"#TempRoute a
                            LEFT JOIN ICSROUTE b on a.ROUTECODE=b.ROUTECODE and b.TenantId='{0}'
                            WHERE 1=1	and b.ID is null";
                    routeSql += "  DROP TABLE #TempRoute ";

                    // Same placeholder order as the operation script: tenant, ERP database,
                    // organisation.
                    routeSql = string.Format(routeSql, tenantId, u9db, Org);

                    string routeOpSql = @"";
                    int routeOpcount = 0;
                    // One staged row per distinct route and operation pair. Rtime becomes the bare
                    // SQL keyword NULL when the ERP value is null. Stime, Rtime and ResQty are
                    // emitted without quotes so they stay numeric, and the text fields are quoted.
                    var routeOpObj = dtt.AsEnumerable()
                        .Select(a => new
                        {
                            RouteCode = a["ROUTECODE"].ToString(),
                            Opcode = a["MesOpcode"].ToString(),
                            Opseq = a["opseq"].ToString(),
                            opdesc = a["OpDesc"].ToString(),
                            ParallelOp = a["IsSubcOperation"].ToString(),
                            ItemCode = a["ItemCode"].ToString(),
                            RouteVersion = a["RoutingVersion"].ToString(),
                            Stime = a["Stime"].ToString(),
                            Rtime = a["Rtime"] == DBNull.Value ? "NULL" : a["Rtime"].ToString(),
                            SEGCODE = a["SegCode"].ToString(),
                            SegName = a["SegNAME"].ToString(),
                            CrewCode = a["CrewCode"].ToString(),
                            CREWName = a["CREWName"].ToString(),
                            HourRate = a["HourRate"].ToString(),
                            EqpCalcType = a["EqpCalcType"].ToString().ToUpper(),
                            ResQty = a["ResQty"].ToString()
                        }).Distinct().ToList();
                    routeOpObj.ForEach(b =>
                    {
                        routeOpcount++;
                        if (routeOpcount != routeOpObj.Count)
                        {
                            routeOpSql += "  SELECT '" + b.RouteCode + "' as RouteCode,'" + b.Opcode + "' as Opcode,'" + b.Opseq + "' as Opseq,'" + b.ParallelOp + "' as ParallelOp,'" + b.ItemCode + "' as ItemCode," + b.Rtime + " as Rtime," + b.Stime + "  as Stime,'" + b.SEGCODE + "' as SEGCODE,'" + b.SegName + "' as SegName,'" + b.CrewCode + "' as CrewCode,'" + b.CREWName + "' as  CREWName,'" + b.HourRate + "' AS HourRate,'" + b.EqpCalcType + "' as EqpCalcType," + b.ResQty + " AS ResQty,'" + b.opdesc + "' as OpDesc  union all";
                        }
                        else
                        {
                            routeOpSql += "  SELECT '" + b.RouteCode + "' as RouteCode,'" + b.Opcode + "' as Opcode,'" + b.Opseq + "' as Opseq,'" + b.ParallelOp + "' as ParallelOp,'" + b.ItemCode + "' as ItemCode," + b.Rtime + " as Rtime," + b.Stime + "  as Stime,'" + b.SEGCODE + "' as SEGCODE,'" + b.SegName + "' as SegName,'" + b.CrewCode + "' as CrewCode,'" + b.CREWName + "' as  CREWName,'" + b.HourRate + "' AS HourRate,'" + b.EqpCalcType + "' as EqpCalcType," + b.ResQty + " AS ResQty,'" + b.opdesc + "' as OpDesc   ";
                        }
                    });
                    // The unwrapped union is kept for the item-route-operation script, which joins
                    // the same rows to different tables.
                    string itemRouteOpSql = routeOpSql;
                    // Looks up the local route and operation IDs by code, so routes and operations
                    // must already be inserted. That is why the execution order below puts them
                    // first, and unmatched lookups leave ROUTEID or OPID null.
                    routeOpSql = "SELECT  a.*,B.ID AS ROUTEID,C.ID AS OPID  INTO #TempRoute2op FROM  (" + routeOpSql + @") a
                                     LEFT JOIN ICSROUTE b on b.RouteCode=a.RouteCode and b.TenantId='" + tenantId + @"'
                                     LEFT JOIN ICSOP C ON C.OPCODE=A.OPCODE AND C.TenantId='" + tenantId + @"'
                                    ";

                    // Maps link columns to the staged IDs and codes. OpControlSeq repeats the
                    // operation sequence, and ParallelOp carries the Y/N subcontract flag.
                    Dictionary<string, string> routeOpValues = new Dictionary<string, string>();
                    routeOpValues.Add("RouteCode", "A.RouteCode");
                    routeOpValues.Add("OPCODE", "A.OPCODE");
                    routeOpValues.Add("ROUTEID", "A.ROUTEID");
                    routeOpValues.Add("OPID", "A.OPID");
                    routeOpValues.Add("OPSEQ", "a.OPSEQ");
                    routeOpValues.Add("IsMaterial", "'N'");
                    routeOpValues.Add("IsMerge", "'N'");
                    routeOpValues.Add("OpLevel", "'A'");
                    routeOpValues.Add("OpControlSeq", "a.OPSEQ");
                    routeOpValues.Add("OPControl", "'10000000'");
                    routeOpValues.Add("ParallelOp", "a.ParallelOp");
                    routeOpValues.Add("TenantId", "'" + tenantId + "'");
                    routeOpValues.Add("CreationTime", "GETDATE()");
                    routeOpValues.Add("CreatorUserId", "'job'");
                    routeOpValues.Add("CreatorUserName", "'job'");
                    // Deletes this tenant's route-operation links whose route code and the
                    // operation's ERP code (through OP.DEFAULT1) no longer appear together in the
                    // organisation's routings.
                    routeOpSql += @" 
                                DELETE  ROUTEOP
                                FROM ICSROUTE2OP ROUTEOP
                                LEFT JOIN ICSOP OP ON ROUTEOP.OPID=OP.ID
                                LEFT JOIN
                               (SELECT  item.Code+'_'+u9route.RoutingVersionCode+'_'+cast(u9route.AlternateType as nvarchar) as U9RouteCode,opu9trl.Description+'_'+OPU9.Sequence as u9Opcode  
                                FROM {1}.DBO.CBO_Routing u9route
                                LEFT JOIN {1}.DBO.CBO_ItemMaster item on u9route.ItemMaster=item.ID
                                LEFT JOIN {1}.DBO.CBO_Operation opu9 on opu9.Routing=u9route.ID
                                LEFT JOIN {1}.DBO.CBO_Operation_Trl opu9trl on opu9.ID=opu9trl.ID
                                WHERE u9route.org='{2}'
                                )  u9routeOp on u9routeOp.U9RouteCode=ROUTEOP.ROUTECODE AND u9routeOp.u9Opcode=OP.DEFAULT1
                                WHERE ROUTEOP.TenantId='{0}' and  u9routeOp.U9RouteCode is null  ";
                    // The inserted rows come from #TempRoute2op, and the LEFT JOIN appended next
                    // drops pairs that already exist.
                    routeOpSql += LANTAVIAHelper.InsertSQL("ICSROUTE2OP", routeOpValues) + "#TempRoute2op a";
                    routeOpSql += @"
                            LEFT JOIN ICSROUTE2OP b on a.ROUTECODE=b.ROUTECODE and A.OPCODE=B.OPCODE AND  b.TenantId='{0}'
                            WHERE 1=1	and b.OPCODE is null";
                    routeOpSql += " DROP TABLE #TempRoute2op";
                    // Formatting happens after the whole script, including the drop, is assembled,
                    // so every placeholder is replaced.
                    routeOpSql = string.Format(routeOpSql, tenantId, u9db, Org);

                    // Stages each route with the local item ID, found by item code in
                    // LantaviaInventory, and the route ID. Items missing there give a null ITEMID.
                    itemRouteSql = @"SELECT A.*,B.ID AS ITEMID,C.ID AS ROUTEID INTO #TempItemRoute 
                                      FROM (" + itemRouteSql + @") A
                                      LEFT JOIN LantaviaInventory B ON A.ItemCode=B.ItemCode AND B.TenantId='" + tenantId + @"'
                                      LEFT JOIN ICSROUTE C ON C.ROUTECODE=A.ROUTECODE AND C.TenantId='" + tenantId + @"'
                                    ";
                    // Deletes this tenant's item-route links whose route code and item code pair
                    // no longer exist in the organisation's routings.
                    itemRouteSql += @" 
                                DELETE  ITEMROUTE
                                FROM LantaviaItem2Route ITEMROUTE
                                LEFT JOIN
                               (SELECT  item.Code+'_'+u9route.RoutingVersionCode+ '_'+cast(u9route.AlternateType as nvarchar) as U9RouteCode,
                                item.Code as itemcode
                                FROM {1}.DBO.CBO_Routing u9route
                                LEFT JOIN {1}.DBO.CBO_ItemMaster item on u9route.ItemMaster=item.ID
                                WHERE u9route.org='{2}'
                                )  u9routeOp on u9routeOp.U9RouteCode=ITEMROUTE.ROUTECODE AND u9routeOp.ITEMCODE=ITEMROUTE.itemcode
                                WHERE TenantId='{0}' and  u9routeOp.itemcode is null  ";
                    // New item-route links start as IsRef 'Y'. The default-route script at the end
                    // sets IsRef to 'N' on the rows that should not stay the default.
                    Dictionary<string, string> itemrouteValues = new Dictionary<string, string>();
                    itemrouteValues.Add("RouteCode", "A.RouteCode");
                    itemrouteValues.Add("ItemCode", "A.ItemCode");
                    itemrouteValues.Add("ROUTEID", "A.ROUTEID");
                    itemrouteValues.Add("ITEMID", "A.ITEMID");
                    itemrouteValues.Add("IsRef", "'Y'");
                    itemrouteValues.Add("Default1", "A.ProductLine");
                    itemrouteValues.Add("Default2", "A.ProductLineName");
                    itemrouteValues.Add("Default3", "A.LOT");
                    itemrouteValues.Add("Default4", "a.RouteVersion");
                    itemrouteValues.Add("TenantId", "'" + tenantId + "'");
                    itemrouteValues.Add("Default10", "a.AlternateType");
                    itemrouteValues.Add("CreationTime", "GETDATE()");
                    itemrouteValues.Add("CreatorUserId", "'job'");
                    itemrouteValues.Add("CreatorUserName", "'job'");
                    // Adds route-item pairs not yet linked for the tenant. Production line, lot,
                    // version and alternate type go into the Default columns.
                    itemRouteSql += LANTAVIAHelper.InsertSQL("ICSITEM2ROUTE", itemrouteValues) + @" #TempItemRoute a
                            LEFT JOIN ICSITEM2ROUTE b on a.ROUTECODE=b.ROUTECODE and A.ITEMCODE=B.ITEMCODE AND  b.TenantId='{0}'
                            WHERE 1=1	and b.ID is null ";
                    itemRouteSql += " DROP TABLE #TempItemRoute";
                    itemRouteSql = string.Format(itemRouteSql, tenantId, u9db, Org);

                    // Stages each route-operation row with local route, operation and item IDs. It
                    // also carries the operation's ERP code from ICSOP.DEFAULT1.
                    itemRouteOpSql = @"Select  a.*,B.ID AS RouteId,c.id as OpId,d.id as ItemId,C.DEFAULT1 AS U9OPCODE  INTO #TEMPITEMOP from (" + itemRouteOpSql + @")a 
                                     LEFT JOIN ICSROUTE b on b.RouteCode=a.RouteCode and b.TenantId='" + tenantId + @"'
                                     LEFT JOIN ICSOP C ON C.OPCODE=A.OPCODE AND C.TenantId='" + tenantId + @"'
                                     LEFT JOIN LantaviaInventory D ON D.ItemCode=A.ItemCode AND D.TenantId='" + tenantId + @"'
                                    ";
                    Dictionary<string, string> upIteroproutesqlValues = new Dictionary<string, string>();
                    upIteroproutesqlValues.Add("STIME", "A.STIME");
                    upIteroproutesqlValues.Add("RTIME", "A.RTIME");
                    upIteroproutesqlValues.Add("ResQty", "A.ResQty");
                    upIteroproutesqlValues.Add("Default1", "A.SEGCODE");
                    upIteroproutesqlValues.Add("Default2", "A.SEGNAME");
                    upIteroproutesqlValues.Add("Default3", "A.CREWCODE");
                    upIteroproutesqlValues.Add("Default4", "A.CREWNAME");
                    upIteroproutesqlValues.Add("HourRate", "A.HourRate");
                    upIteroproutesqlValues.Add("EqpCalcType", "A.EqpCalcType");
                    upIteroproutesqlValues.Add("LastModificationTime", "GETDATE()");
                    upIteroproutesqlValues.Add("LastModifierUserId", "'job'");
                    upIteroproutesqlValues.Add("LastModifierUserName", "'job'");
                    // Updates existing links matched on route, item and operation codes. UpdateSQL
                    // is called before the identity and creation columns are added below, so those
                    // columns are never overwritten.
                    itemRouteOpSql += LANTAVIAHelper.UpdateSQL("b", upIteroproutesqlValues) + @"#TEMPITEMOP a  INNER JOIN ICSITEMROUTE2OP b on a.ROUTECODE = b.ROUTECODE and A.ITEMCODE = B.ITEMCODE AND A.OPCODE = B.OPCODE AND b.TenantId = '{0}'";
                    upIteroproutesqlValues.Add("RouteCode", "A.RouteCode");
                    upIteroproutesqlValues.Add("ItemCode", "A.ItemCode");
                    upIteroproutesqlValues.Add("OpCode", "A.OpCode");
                    upIteroproutesqlValues.Add("OpSeq", "A.OpSeq");
                    upIteroproutesqlValues.Add("ITEMID", "A.ITEMID");
                    upIteroproutesqlValues.Add("RouteId", "A.RouteId");
                    upIteroproutesqlValues.Add("OpId", "A.OpId");
                    // OPCONTROL is picked per row: descriptions containing '委外' get '10000100',
                    // and all others get '10000000'.
                    upIteroproutesqlValues.Add("OPCONTROL", "(case when A.OPDESC like '%委外%' then '10000100'  else '10000000' end)");
                    upIteroproutesqlValues.Add("IdMergeRule", "'0'");
                    upIteroproutesqlValues.Add("OpLevel", "'A'");
                    upIteroproutesqlValues.Add("OpControlSeq", "A.OpSeq");
                    upIteroproutesqlValues.Add("TenantId", "'" + tenantId + "'");
                    upIteroproutesqlValues.Add("CreationTime", "GETDATE()");
                    upIteroproutesqlValues.Add("CreatorUserId", "'job'");
                    upIteroproutesqlValues.Add("CreatorUserName", "'job'");
                    // Deletes this tenant's item-route-operation rows whose route, item and ERP
                    // operation code combination is gone from the organisation. This runs after
                    // the update, so only rows still present were refreshed.
                    itemRouteOpSql += @" 
                                DELETE  ITEMOP
                                FROM ICSITEMROUTE2OP ITEMOP
                                LEFT JOIN ICSOP OP ON ITEMOP.OPID=OP.ID
                                LEFT JOIN
                               (SELECT  item.Code+'_'+u9route.RoutingVersionCode+ '_'+cast(u9route.AlternateType as nvarchar) as U9RouteCode,
                                item.Code as itemcode,
                                opu9trl.Description+'_'+OPU9.Sequence as U9Opcode
                                FROM {1}.DBO.CBO_Routing u9route
                                LEFT JOIN {1}.DBO.CBO_Operation opu9 on opu9.Routing=u9route.ID
                                LEFT JOIN {1}.DBO.CBO_Operation_TRL opu9trl on opu9trl.ID=opu9.ID
                                LEFT JOIN {1}.DBO.CBO_ItemMaster item on u9route.ItemMaster=item.ID
                                WHERE u9route.org='{2}'
                                )  u9ItemOp on u9ItemOp.U9RouteCode=ITEMOP.ROUTECODE AND u9ItemOp.ITEMCODE=ITEMOP.itemcode AND u9ItemOp.U9Opcode=OP.DEFAULT1
                                WHERE ITEMOP.TenantId='{0}' and  u9ItemOp.U9RouteCode is null  ";
                    // Inserts staged rows with no matching route, item and operation codes, so a
                    // run both updates existing rows and adds new ones.
                    itemRouteOpSql += LANTAVIAHelper.InsertSQL("ICSITEMROUTE2OP", upIteroproutesqlValues) + @" #TEMPITEMOP a
                            LEFT JOIN ICSITEMROUTE2OP b on a.ROUTECODE=b.ROUTECODE and A.ITEMCODE=B.ITEMCODE AND  A.OPCODE=B.OPCODE AND b.TenantId='{0}'
                            WHERE 1=1	and b.ID is null";

                    // The drop statement is appended after formatting and has no placeholders, so
                    // the order does not change the result.
                    itemRouteOpSql = string.Format(itemRouteOpSql, tenantId, u9db, Org);
                    itemRouteOpSql += "  DROP TABLE #TEMPITEMOP";
                    // Runs for every tenant with no tenant filter. Rows are grouped by item,
                    // alternate-type text and tenant, and each group's highest version is taken as
                    // a string after dropping the first character of Default4, e.g. V3 gives 3. A
                    // group is kept only if the item has no route of another alternate type, or if
                    // its type is '主制造'. Each item-route row that does not match a kept group's
                    // highest version is set to IsRef 'N'.
                    string defaultRouteSql = @"
UPDATE
A
SET IsRef = 'N'
FROM LantaviaItem2Route A
LEFT JOIN LantaviaRoute C ON A.RouteId = C.Id
LEFT JOIN
(
select MAX(SUBSTRING(A.default4, 2, len(A.default4) - 1)) AS[VerSion], ItemCode, B.Default5, A.TenantId
from LantaviaItem2Route A
LEFT JOIN LantaviaRoute  B  ON A.RouteId = B.Id
GROUP BY ItemCode, B.Default5, A.TenantId
HAVING(NOT EXISTS(SELECT LantaviaItem2Route.ID FROM LantaviaItem2Route
LEFT JOIN LantaviaRoute ON LantaviaItem2Route.RouteId = LantaviaRoute.Id
 WHERE LantaviaItem2Route.ItemCode = A.ItemCode AND B.Default5 <> LantaviaRoute.Default5) OR B.Default5 = '主制造'))B
      on B.Default5 = C.Default5 AND b.ItemCode = a.ItemCode and b.VerSion = SUBSTRING(A.default4, 2, len(A.default4) - 1) AND B.TenantId = A.TenantId
WHERE B.ItemCode IS NULL";
                    // Order matters: operations and routes must exist before the link scripts look
                    // up their IDs, and the IsRef pass must run after the item-route links are
                    // written.
                    log.Info("开始同步工序");
                    LANTAVIAHelper.ExecuteDateNew(connectStr, opsql);
                    log.Info("结束同步工序");
                    log.Info("开始同步途程");
                    LANTAVIAHelper.ExecuteDateNew(connectStr, routeSql);
                    log.Info("结束同步途程");
                    log.Info("开始同步途程关联工序");
                    LANTAVIAHelper.ExecuteDateNew(connectStr, routeOpSql);
                    log.Info("结束同步途程关联工序");
                    log.Info("开始同步物料关联途程");
                    LANTAVIAHelper.ExecuteDateNew(connectStr, itemRouteSql);
                    log.Info("结束同步物料关联途程");
                    log.Info("开始同步物料关联途程与工序");
                    LANTAVIAHelper.ExecuteDateNew(connectStr, itemRouteOpSql);
                    log.Info("结束同步物料关联途程与工序");
                    log.Info("开始更新默认途程");
                    LANTAVIAHelper.ExecuteDateNew(connectStr, defaultRouteSql);
                    log.Info("结束更新默认途程");
                    // The new watermark is the latest routing modified time among the rows read.
                    // Operation modified times are not used.
                    DateTime updateDateTime = dtt.AsEnumerable().Max(a => Convert.ToDateTime(a["RouteModifiedTime"]));
                    // Reached only when all six scripts succeed. If any of them fails, the old
                    // watermark remains and the same window is read again on the next run.
                    LANTAVIAHelper.UpdateTime(connectStr, job, jobName, tenantId, updateDateTime);
                }
            }
            catch (Exception ex)
            {
                // Lets the failure reach the context overload, which logs it. Tenants after the
                // failing one are not processed in this run.
                throw ex;
            }
        }
    }
}
