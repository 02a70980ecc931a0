/*
 * Two Quartz jobs copy ERP production data into the WMS database. LANTAVIAMo syncs manufacturing
 * orders into ICSMO per tenant, and LANTAVIAMaterialPICK syncs issue document lines into
 * ICSMOApply per work point. Each job's Execute(context) takes a static lock so runs of that job
 * class happen one at a time, then the parameterless Execute loops over the rows from
 * LANTAVIAHelper.GetERPDB and builds one T-SQL batch per row. Each batch stages changed ERP rows
 * in a temp table and registers new attribute combinations in LANTAVIAExtension under a '~'-joined
 * Colspan key. It then deletes WMS rows whose ERP source is gone, updates matching rows, inserts
 * the rest, and runs everything through LANTAVIAHelper.ExecuteDate on the WMS connection.
 */
using BrilaTro.FromERP;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Syncs manufacturing orders for each row returned by GetERPDB. The ERP side is matched by the
    /// row's ErpID and the WMS side by its TenantId.
    /// </summary>
    public class LANTAVIAMo : Quartz.IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares one lock. The picking job has its own
        /// key, so the two jobs can still run at the same time.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. The lock makes a trigger that fires during a run wait rather than
        /// sync in parallel. Exceptions are logged and not rethrown to Quartz.
        /// </summary>
        public void Execute(Quartz.IJobExecutionContext context)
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
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Builds and runs one batch per tenant row. A failure inside the loop is caught per row,
        /// logged, and the next row still runs. The outer catch covers only reading the connection
        /// string and the row list.
        /// </summary>
        public void Execute()
        {
            try
            {
                string cs = LANTAVIAHelper.GetConnectString();
                // The namespace and the jobName built below are handed to LANTAVIAHelper.Time to
                // identify this job's run.
                string nameSpace = this.GetType().Namespace;
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(cs).Rows)
                {
                    try
                    {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    // ErpID is compared with Base_Organization.ID through the {2} placeholder in
                    // the staging query.
                    string OrgCode = dr["ErpID"].ToString();
                    // Job class name plus tenant code, so the job name is per tenant. For example,
                    // tenant code T01 gives LANTAVIAMoT01.
                    string jobName = this.GetType().Name  + TenantCode;
                    // The configured ERPDB value is a format template. Formatting it with TenantId
                    // gives the ERP database name that fills {1} in the batch.
                    ERPDB = string.Format(ERPDB, TenantId);
                    string Columns = "";
                    // Per-tenant column mapping for ICSMO. Each row pairs a WMS column name with
                    // an ERP expression, and these pairs become extra columns of #TempMO.
                    DataTable dtConfig = LANTAVIAHelper.GetConfigStr(cs, "ICSMO", dr["TenantId"].ToString());
                    foreach (DataRow item in dtConfig.Rows)
                    {
                        // An empty ERPColumn still produces a column, so every configured
                        // WMSColumn exists in #TempMO and can be read as a.<WMSColumn> by the
                        // update and insert. For example, rows (A.Remark, Memo2) and ('', Memo3)
                        // give ",A.Remark AS Memo2,'' AS Memo3".
                        if (item["ERPColumn"].ToString() == "")
                        {
                            Columns += ",'' AS " + item["WMSColumn"].ToString();
                        }
                        else
                        {
                            Columns += "," + item["ERPColumn"].ToString() + " AS " + item["WMSColumn"].ToString();
                        }
                    }

                    // Stages matching ERP orders into #TempMO. The final Format fills {0} with the
                    // tenant ID, {1} with the ERP database, {2} with the org ID and {3} with
                    // Columns. The WHERE lets only DocState 2 or 3 through, so MOStatus is only
                    // ever mostatus_initial or mostatus_close. The OUTER APPLY takes the latest
                    // start record with BusinessDirection 0 for the ERP create and start users.
                    // Colspan is cast to NVARCHAR(500) because SELECT INTO sizes a column from its
                    // expression, and a bare empty literal would leave no room for the key built
                    // next.
                    string Sql = @"
                                        select  distinct
                                        A.ID as ID,
                                        A.DocNO as MOCODE, 
										1 as Sequence,
										A7.Code as InvCode,
										A.ProductQty as Quantity,--计划数量
                                        A.CreatedBy as CreatePerson,
										A.CreatedOn as CreateDateTime,
										0 as Amount,
										0 as RCVQuantity,
										A13.Code as DepCode,
										A22.Code as WHCode,
										A23.Code as LocationCode,
                                        case when A.DocState=2 then  'mostatus_initial'
                                        when A.DocState=3 then  'mostatus_close'
                                        when A.DocState = 4 then 'mostatus_approval'
                                        else 'mostatus_initial' end as MOStatus,

                                        case when A.DocState=2 then  'mostatus_initial'
                                        when A.DocState=3 then  'mostatus_close'
                                        when A.DocState = 4 then 'mostatus_approval'
                                        else 'mostatus_initial' end as MOStatus_update,
                                        
                                        eev.evalue as DemandCode,

                                        A.DocState as DocState,
										A2.Description as MOMemo,
										A.StartDate  as StartDate,
										A.CompleteDate as DueDate,

                                        MS.CreatedBy AS ERPCreateUser,
                                        MS.StartManager AS ERPStartUser,
                                        a.TotalStartQty AS StartWorkQty,--累计数量
                                        Ot.Name as Default29,
										A.ID as MOID,
										A.ID as MODetailID,
                                        0 as WarehouseQuantity,
                                        0 as InitialQuantity,
                                        --A.DescFlexField_PrivateDescSeg2 as Default30,
										ISNULL(A.ModifiedOn,A.BusinessCreatedOn) as MTIME,
                                        isnull(A11.Code,'') ProjectCode,
                                        isnull(A.ProductLotNo,'') cBatch,
                                        '' version,
                                        isnull(brand.code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                        '' as cFree4,
                                        '' as cFree5,
                                        '' as cFree6,
                                        '' as cFree7,
                                        '' as cFree8,
                                        '' as cFree9,
                                        '' as cFree10,
                                        CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as TenantId
                                         ,A12.id as Org
                                        ,'' AS EATTRIBUTE1
                                        ,'' as NeedType
                                        ,A4.Name as MoDocType
                                        ,case when a.ActualCompleteDate is null then ''
                                        else Convert(varchar(10),a.ActualCompleteDate,120 ) end as ActualCompleteDate
                                            {3}
                                        INTO #TempMO
                                        from  {1}.dbo.MO_MO as A  With(NoLock)
                                        OUTER APPLY (SELECT TOP 1
                                                     StartQty,
                                                     CreatedBy,
                                                     StartManager          
                                                FROM   {1}.dbo.MO_MOStartInfo SI WITH (NOLOCK)
                                                WHERE  SI.MO = A.ID
                                                AND  SI.BusinessDirection = 0          
                                                ORDER BY SI.StartDatetime DESC) AS MS
                                        left join {1}.dbo.CBO_Supplier brand With(NoLock) on a.Supplier=brand.id
                                        left join {1}.dbo.CBO_FreeValue cfv1 With(NoLock) on a.ItemFreeInfo_ItemOpt1=cfv1.id
                                        left join {1}.dbo.CBO_FreeValue cfv2 With(NoLock) on a.ItemFreeInfo_ItemOpt2=cfv2.id
                                        left join {1}.dbo.CBO_FreeValue cfv3 With(NoLock) on a.ItemFreeInfo_ItemOpt3=cfv3.id

                                        left join {1}.dbo.UBF_Sys_ExtEnumValue as eev With(NoLock) on a.DemandCode=eev.evalue
                                        left join {1}.dbo.UBF_Sys_ExtEnumType as eet With(NoLock) on eet.id=eev.ExtEnumType and eet.Code ='UFIDA.U9.CBO.Enums.DemandCodeEnum'

                                        left join {1}.dbo.[MO_MOMemo] as A1 With(NoLock) on (A.[ID] = A1.[MO])  
                                        left join {1}.dbo.[MO_MOMemo_Trl] as A2 With(NoLock) on (A2.SysMlFlag = 'zh-CN') and (A1.[ID] = A2.[ID])  
                                        left join {1}.dbo.[MO_MODocType] as A3 With(NoLock) on (A.[MODocType] = A3.[ID]) 
                                        left join {1}.dbo.[MO_MODocType_Trl] as A4 With(NoLock) on (A4.SysMlFlag = 'zh-CN') and (A3.[ID] = A4.[ID])  
                                        left join {1}.dbo.[Base_User] as A6 With(NoLock) on (A.ModifiedBy = A6.Code)  
                                        left join {1}.dbo.[CBO_ItemMaster] as A7 With(NoLock) on (A.[ItemMaster] = A7.[ID])
                                        left join {1}.dbo.[CBO_MrpInfo] as MI With(NoLock) on (MI.ItemMaster = A7.[ID])
                                        left join {1}.dbo.[CBO_Operators] as O With(NoLock) on (MI.[Planer] = O.[ID])
                                        left join {1}.dbo.[CBO_Operators_Trl] as Ot With(NoLock) on (Ot.SysMlFlag = 'zh-CN') and (Ot.[ID] = O.[ID])
                                        left join {1}.dbo.[MO_MO_Trl] as A8 With(NoLock) on (A8.SysMlFlag = 'zh-CN') and (A.[ID] = A8.[ID])  
                                        left join {1}.dbo.[CBO_BOMVersion] as A9 With(NoLock) on (A.[BOMVersion] = A9.[ID])  
                                        left join {1}.dbo.[CBO_ItemMaster_Trl] as A10 With(NoLock) on (A10.SysMlFlag = 'zh-CN') and (A7.[ID] = A10.[ID])  
                                        left join {1}.dbo.[CBO_Project] as A11 With(NoLock) on (A.[Project] = A11.[ID])  
                                        left join {1}.dbo.[Base_Organization] as A12 With(NoLock) on (A.[Org] = A12.[ID])  
                                        left join {1}.dbo.[CBO_Department] as A13 With(NoLock) on (A.[Department] = A13.[ID])  
                                        left join {1}.dbo.[CBO_Department_Trl] as A14 With(NoLock) on (A14.SysMlFlag = 'zh-CN') and (A13.[ID] = A14.[ID])
  
                                        LEFT JOIN {1}.dbo.[CBO_Wh] AS A22 With(NoLock) ON A22.ID=A.CompleteWh
                                        LEFT JOIN {1}.dbo.[CBO_Bin] AS A23 With(NoLock) ON A23.ID=A.CompleteBin

                                        where  (A.DocState=2 OR A.DocState=3) and  A.[BusinessType] != 50 and (A.[BusinessType] != 52) 
                                        --and (eet.Code ='UFIDA.U9.CBO.Enums.DemandCodeEnum')
                                        and (A.[BusinessType] != 2417)  and (A.[IsMultiRouting] != 1) and A.[ItemMaster] is not null --and (A.[IsStartMO] != 1) 
                                        and  ISNULL(A.ModifiedOn,A.BusinessCreatedOn)>=@LastTime AND A12.id='{2}'


										";
                    // Builds Colspan by joining 14 attribute fields with '~'. For example,
                    // ProjectCode P1 and brand B with everything else empty give P1~~~B followed
                    // by ten tildes. The distinct key rows go into #TempExtension. If #TempMO is
                    // empty, RETURN ends the batch, so the extension insert, stale-row delete,
                    // update and insert appended below do not run.
                    Sql += @" update #TempMO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan, ProjectCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, TenantId, cBatch, version, brand
                                INTO #TempExtension
                                from  #TempMO
                                        IF NOT EXISTS(SELECT * FROM #TempMO)
                                        RETURN ";
                    // @LastTime is used by the staging query but not declared in the text built
                    // above. The batch goes through LANTAVIAHelper.Time, with the job name, tenant
                    // ID and staging table name, before the remaining statements are appended.
                    Sql = LANTAVIAHelper.Time(nameSpace, jobName, TenantId, Sql, "#TempMO");
                    // Maps each target column of a new LANTAVIAExtension row to a SQL expression
                    // over #TempExtension a. Creator fields are fixed to 'job' and the tenant ID
                    // is written as a literal.
                    Dictionary<string, string> LANTAVIAExtension = new Dictionary<string, string>();
                    LANTAVIAExtension.Add("BatchCode", "a.cBatch");
                    LANTAVIAExtension.Add("version", "a.version");
                    LANTAVIAExtension.Add("brand", "a.brand");
                    LANTAVIAExtension.Add("ProjectCode", "a.ProjectCode");
                    LANTAVIAExtension.Add("cFree1", "a.cFree1");
                    LANTAVIAExtension.Add("cFree2", "a.cFree2");
                    LANTAVIAExtension.Add("cFree3", "a.cFree3");
                    LANTAVIAExtension.Add("cFree4", "a.cFree4");
                    LANTAVIAExtension.Add("cFree5", "a.cFree5");
                    LANTAVIAExtension.Add("cFree6", "a.cFree6");
                    LANTAVIAExtension.Add("cFree7", "a.cFree7");
                    LANTAVIAExtension.Add("cFree8", "a.cFree8");
                    LANTAVIAExtension.Add("cFree9", "a.cFree9");
                    LANTAVIAExtension.Add("cFree10", "a.cFree10");
                    LANTAVIAExtension.Add("Colspan", "a.Colspan");
                    LANTAVIAExtension.Add("CreationTime", "GetDate()");
                    LANTAVIAExtension.Add("CreatorUserId", "'job'");
                    LANTAVIAExtension.Add("CreatorUserName", "'job'");
                    LANTAVIAExtension.Add("TenantId", "'" + TenantId + "'");
                    // Inserts only the key combinations not yet stored for this tenant. The left
                    // join rebuilds Colspan from its parts and keeps the rows that find no match.
                    // The helper's output is followed directly by the source table and joins, so
                    // it must end where a FROM source can follow. This insert comes before the
                    // ICSMO update and insert, whose inner joins on Colspan need the extension row
                    // to exist.
                    Sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", LANTAVIAExtension) + @"#TempExtension a 
                        LEFT JOIN LANTAVIAExtension b  With(NoLock)ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";


                    // Interpolated when the string is built, not filled by the final Format. It
                    // collects this tenant's ICSMO rows whose MODetailID has no ERP MO_MO row
                    // left, then deletes them by MoCode.
                    Sql += $@" 
                                SELECT  a.MoCode INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {ERPDB}.dbo.[MO_MO] b With(NoLock) ON a.MODetailID=b.ID  
	                                WHERE a.TenantId='{TenantId}' and b.DocNO IS NULL 

                                DELETE ICSMO 
                                WHERE TenantId='{TenantId}' and  mocode IN ( SELECT MoCode from #tableICSMO)
                                ";//删掉WMS的此工单

                    // Columns written by the update. The insert reuses this same map after more
                    // keys are added. ItemId comes from ICSINVENTORY d and ExtensionID from
                    // LANTAVIAExtension c.
                    Dictionary<string, string> ICSMO = new Dictionary<string, string>();
                    ICSMO.Add("MoCode", "a.MOCODE");
                    ICSMO.Add("MoSeq", "a.Sequence");
                    ICSMO.Add("ItemCode", "a.InvCode");
                    ICSMO.Add("ERPStartUser", "a.ERPStartUser");
                    ICSMO.Add("MoStartQty", "a.StartWorkQty");
                    ICSMO.Add("WarehouseQuantity", "a.Quantity");
                    ICSMO.Add("Amount", "a.Amount");
                    ICSMO.Add("DepCode", "a.DepCode");
                    ICSMO.Add("WHCode", "a.WHCode");
                    ICSMO.Add("LocationCode", "a.LocationCode");
                    ICSMO.Add("MoPlanStartDate", "a.StartDate");
                    ICSMO.Add("MoPlanEndDate", "a.DueDate");
                    ICSMO.Add("MOMemo", "a.MOMemo");
                    ICSMO.Add("MoUser", "a.CreatePerson");
                    ICSMO.Add("MODOWNDATE", "a.CreateDateTime");
                    ICSMO.Add("MOID", "a.MoId");
                    ICSMO.Add("MODetailID", "a.MODetailID");
                    ICSMO.Add("ExtensionID", "c.ID");
                    ICSMO.Add("LastModifierUserId", "'job'");
                    ICSMO.Add("LastModifierUserName", "'job'");
                    ICSMO.Add("LastModificationTime", "a.Mtime");
                    ICSMO.Add("DocType", "a.MoDocType");
                    ICSMO.Add("Erpstatus", "a.DocState");
                    ICSMO.Add("MoType", "'normal'");
                    ICSMO.Add("Default29", "a.Default29");
                    ICSMO.Add("MOVER", "'1'");
                    ICSMO.Add("ProjectCode", "a.ProjectCode");
                    ICSMO.Add("ItemId", "d.Id");
                    ICSMO.Add("MOINPUTQTY", "0");
                    ICSMO.Add("MOSCRAPQTY", "0");
                    ICSMO.Add("MOACTQTY", "0");
                    ICSMO.Add("CollectModel", "'SS'");
                    ICSMO.Add("CollectType", "'collecttype_one'");
                    // Adds each configured WMS column, read from the alias that Columns created in
                    // #TempMO. Dictionary.Add throws on a duplicate key, so a configured WMSColumn
                    // equal to a fixed key above or below stops this tenant's run, and the inner
                    // catch logs it.
                    foreach (DataRow item in dtConfig.Rows)
                    {
                        ICSMO.Add(item["WMSColumn"].ToString(), "a." + item["WMSColumn"].ToString());
                    }

                    // Updates existing orders matched on MODetailID and tenant. The inner join to
                    // ICSINVENTORY leaves out orders whose item code is not in the WMS item table.
                    Sql += LANTAVIAHelper.UpdateSQL("b", ICSMO) + @" #TempMO a
                            INNER JOIN ICSMO b With(NoLock) ON a.MODetailID=b.MODetailID  and a.TenantId=b.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";
                    // These keys are added after the update text is generated, so only new rows
                    // get status, initial quantities, plan quantity, segment, creator fields and
                    // tenant. Existing rows keep their values in these columns.
                    ICSMO.Add("MOSTATUS", "a.MOStatus");
                    ICSMO.Add("RCVQuantity", "a.RCVQuantity");
                    ICSMO.Add("InitialQuantity", "a.InitialQuantity");
                    ICSMO.Add("MoPlanQty", "a.Quantity");
                    ICSMO.Add("SegCode", "a.DepCode");
                    ICSMO.Add("MoBom", "'1'");
                    ICSMO.Add("ERPCreateUser", "a.ERPCreateUser");
                    ICSMO.Add("CreationTime", "a.MTime");
                    ICSMO.Add("CreatorUserId", "'job'");
                    ICSMO.Add("CreatorUserName", "'job'");
                    ICSMO.Add("TenantId", "'" + TenantId + "'");
                    // Inserts orders that have no ICSMO row for this tenant. The '{0}' and {2} in
                    // this text are filled by the final Format. Orders without an ICSINVENTORY
                    // item are skipped here as well.
                    Sql += LANTAVIAHelper.InsertSQL("ICSMO", ICSMO) + @" #TempMO a
                            LEFT JOIN ICSMO b With(NoLock) on a.MODetailID=b.MODetailID and b.TenantId='{0}'
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                           WHERE 1=1	and b.MoCode is null and  a.Org={2}  ";

                    Sql += @" DROP TABLE #TempMO";
                    Sql += @" DROP TABLE #TempExtension ";
                    Sql += @" DROP TABLE #tableICSMO ";
                    // Format runs only after every fragment has been appended, so the staging
                    // query, the helper output and the later joins can all use these placeholders:
                    // 0 is TenantId, 1 is ERPDB, 2 is OrgCode and 3 is Columns.
                    Sql = string.Format(Sql, TenantId, ERPDB, OrgCode, Columns);
                    // Runs the whole batch on the WMS connection. ERP tables are reached through
                    // their database-qualified {1}.dbo names.
                    LANTAVIAHelper.ExecuteDate(cs, Sql);
                    }
                    catch (Exception ex)
                    {
                        // Logs the error for this tenant row; the loop continues with the next
                        // row.
                        log.Error(ex.ToString());
                    }

                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
    /// <summary>
    /// Syncs completed issue document lines into ICSMOApply for each work point row. Lines are
    /// keyed on the issue line ID together with WorkPoint.
    /// </summary>
    public class LANTAVIAMaterialPICK : Quartz.IJob
    {
        /// <summary>
        /// This class's own static lock, separate from the order job's.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Same wrapper as the order job: it runs under the lock and logs any exception instead of
        /// rethrowing it.
        /// </summary>
        public void Execute(Quartz.IJobExecutionContext context)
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
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Same per-row loop as the order job. Here each row is identified by WorkPointCode, which
        /// both formats the ERP database name and filters Base_Organization.Code.
        /// </summary>
        public void Execute()
        {
            try
            {
                string cs = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(cs).Rows)
                {
                    try
                    {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = dr["WorkPointCode"].ToString();
                    // Job class name plus work point code, handed to LANTAVIAHelper.Time.
                    string jobName = this.GetType().Name  + WorkPointCode;
                    ERPDB = string.Format(ERPDB, WorkPointCode);
                    // Stages issue lines of IssueType 0 or 3 with DocState 3 that changed since
                    // @LastTime. Because only those types pass the filter, SourceCode is always
                    // the order's DocNo and SourceSequence is 1. The staged Type is '1' for type 0
                    // and NULL for type 3, since that CASE has no ELSE. Colspan is built the same
                    // way as in the order job. If #TempPick is empty, RETURN skips everything
                    // appended after it.
                    string Sql = $@"select 
                               A.DocNo as ApplyCode,
                               B.LineNum as Sequence,
                               CASE WHEN A.IssueType=0 OR A.IssueType=3 THEN C.DocNo WHEN A.IssueType=1 THEN E.DocNo END as SourceCode,
                               CASE WHEN A.IssueType=0 OR A.IssueType=3 THEN 1 WHEN A.IssueType=1 THEN D.LineNum END as SourceSequence,
                               F.Code as InvCode,
                               B.IssuedQty as Quantity,
                               0 as Amount,
                               G.Code as WHCode,
                               CASE WHEN A.IssueType=0 THEN '1' WHEN A.IssueType=1 THEN '2' END as Type,
                               '2' as Status,
                               A.CreatedBy as CreatePerson,
                               A.CreatedOn as  CreateDateTime,
                               A.ID as ApplyID,
                               B.ID as ApplyDetailID ,
                               ISNULL(B.ModifiedOn,B.CreatedOn) AS MTIME,
                               isnull(I.Code,'') ProjectCode,isnull(B.LotNo,'') cBatch,'' version ,'' brand,
                                '' as cFree1,
                                '' as cFree2,
                                '' as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                ,H.Code as WorkPoint
                                ,B.MOPick PickID
                               INTO  #TempPick
                               from {ERPDB}.dbo.MO_IssueDoc A
                               LEFT JOIN {ERPDB}.dbo.MO_IssueDocLine B ON IssueDoc=A.ID
                               LEFT JOIN {ERPDB}.dbo.MO_MO C ON C.ID=B.MO
                               LEFT JOIN {ERPDB}.dbo.MO_IssueDocLine D ON D.ID=B.SourceIssueDocLine
                               LEFT JOIN {ERPDB}.dbo.MO_IssueDoc E ON E.ID=D.IssueDoc
                               LEFT JOIN {ERPDB}.dbo.CBO_ItemMaster F ON F.ID=B.Item
                               LEFT JOIN {ERPDB}.dbo.CBO_Wh G ON G.ID=B.Wh
                               LEFT JOIN {ERPDB}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {ERPDB}.dbo.CBO_Project I ON I.ID=B.Project
                               where (A.IssueType=0 OR A.IssueType=3) AND A.DocState=3 AND H.Code='{WorkPointCode}' AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick     

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // @LastTime is not declared in this text either. The batch goes through
                    // LANTAVIAHelper.Time keyed by the job name and work point.
                    Sql = LANTAVIAHelper.Time(nameSpace, jobName, WorkPointCode, Sql, "#TempPick");
                    // Extension rows for this job get their own NEWID() key and are scoped by
                    // WorkPoint rather than TenantId.
                    Dictionary<string, string> LANTAVIAExtension = new Dictionary<string, string>();
                    LANTAVIAExtension.Add("ID", "NEWID()");
                    LANTAVIAExtension.Add("BatchCode", "a.cBatch");
                    LANTAVIAExtension.Add("version", "a.version");
                    LANTAVIAExtension.Add("brand", "a.brand");
                    LANTAVIAExtension.Add("ProjectCode", "a.ProjectCode");
                    LANTAVIAExtension.Add("cFree1", "a.cFree1");
                    LANTAVIAExtension.Add("cFree2", "a.cFree2");
                    LANTAVIAExtension.Add("cFree3", "a.cFree3");
                    LANTAVIAExtension.Add("cFree4", "a.cFree4");
                    LANTAVIAExtension.Add("cFree5", "a.cFree5");
                    LANTAVIAExtension.Add("cFree6", "a.cFree6");
                    LANTAVIAExtension.Add("cFree7", "a.cFree7");
                    LANTAVIAExtension.Add("cFree8", "a.cFree8");
                    LANTAVIAExtension.Add("cFree9", "a.cFree9");
                    LANTAVIAExtension.Add("cFree10", "a.cFree10");
                    LANTAVIAExtension.Add("Colspan", "a.Colspan");
                    LANTAVIAExtension.Add("MTIME", "GETDATE()");
                    LANTAVIAExtension.Add("MUSER", "'job'");
                    LANTAVIAExtension.Add("MUSERName", "'job'");
                    LANTAVIAExtension.Add("WorkPoint", "'" + WorkPointCode + "'");
                    // Inserts only the Colspan combinations not yet stored for this work point, so
                    // the inner joins on Colspan in the update and insert below find a match.
                    Sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", LANTAVIAExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Deletes this work point's ICSMOApply rows whose ApplyDetailID has no ERP
                    // MO_IssueDocLine row left. {0} and {1} are filled by the final Format.
                    Sql += @"--删除数据
                              --  DELETE ICSMOApply WHERE ApplyDetailID  IN (SELECT ApplyDetailID FROM ICSMOApply a left join {1}.dbo.MaterialAppVouchs b on a.ApplyDetailID=b.AutoID where b.AutoID is null) AND LEN(ApplyDetailID)>0

SELECT  a.ApplyDetailID INTO #tableICSMOApply
FROM ICSMOApply a With(NoLock)
LEFT JOIN {1}.dbo.[MO_IssueDocLine] b With(NoLock) ON a.ApplyDetailID=b.ID
		WHERE a.WorkPoint='{0}' and b.ID IS NULL

	DELETE ICSMOApply 
	WHERE WorkPoint='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSMOApply)

                                ";
                    // Columns written by the update; the insert reuses this map with two more keys
                    // added.
                    Dictionary<string, string> ICSMOApply = new Dictionary<string, string>();
                    ICSMOApply.Add("ApplyCode", "a.ApplyCode");
                    ICSMOApply.Add("Sequence", "a.Sequence");
                    ICSMOApply.Add("SourceCode", "a.SourceCode");
                    ICSMOApply.Add("SourceSequence", "a.SourceSequence");
                    ICSMOApply.Add("InvCode", "a.InvCode");
                    ICSMOApply.Add("Quantity", "a.Quantity");
                    ICSMOApply.Add("Amount", "0");
                    ICSMOApply.Add("WHCode", "a.WHCode");
                    // Type is written as the constant 1, not from the staged Type column.
                    ICSMOApply.Add("Type", "1");
                    ICSMOApply.Add("Status", "a.Status");
                    ICSMOApply.Add("CreatePerson", "a.CreatePerson");
                    ICSMOApply.Add("CreateDateTime", "a.CreateDateTime");
                    ICSMOApply.Add("ApplyID", "a.ApplyID");
                    ICSMOApply.Add("ApplyDetailID", "a.ApplyDetailID");
                    ICSMOApply.Add("ExtensionID", "c.ID");
                    ICSMOApply.Add("MUSER", "'job'");
                    ICSMOApply.Add("MUSERName", "'job'");
                    ICSMOApply.Add("MTIME", "a.MTIME");
                    ICSMOApply.Add("WorkPoint", "'" + WorkPointCode + "'");
                    // Updates existing lines matched on ApplyDetailID and WorkPoint.
                    Sql += LANTAVIAHelper.UpdateSQL("b", ICSMOApply) + @" #TempPick a
                            INNER JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";
                    // ID and IssueQuantity are added only after the update text is generated.
                    // Existing rows therefore keep their ID and issued quantity, and new rows
                    // start with a fresh ID and 0.
                    ICSMOApply.Add("ID", "NEWID()");
                    ICSMOApply.Add("IssueQuantity", "'0'");
                    // Inserts staged lines that have no ICSMOApply row for this work point.
                    Sql += LANTAVIAHelper.InsertSQL("ICSMOApply", ICSMOApply) + @"  #TempPick a
                            LEFT JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + WorkPointCode + @"' ";
                    Sql += " DROP TABLE #TempPick ";
                    Sql += "  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";
                    // {0} is WorkPointCode and {1} is ERPDB, used by the delete block.
                    Sql = string.Format(Sql, WorkPointCode, ERPDB);
                    // Runs the batch on the WMS connection.
                    LANTAVIAHelper.ExecuteDate(cs, Sql);
                    }
                    catch (Exception ex)
                    {
                        // Logs the error for this work point row; the loop continues with the next
                        // row.
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
