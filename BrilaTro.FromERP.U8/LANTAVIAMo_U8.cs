/*
 * Copies released U8 production order lines into ICSMO for every tenant row that
 * LANTAVIAHelper.GetERPDB returns, along with the attribute combinations they use in
 * LANTAVIAExtension. For each tenant it reads the U8 database name from the ERPDB setting and
 * extra ICSMO column mappings from GetConfigStr, then builds one T-SQL batch. The batch gathers
 * changed lines into #TempMO, inserts new attribute combinations, deletes ICSMO rows whose detail
 * id is gone from U8, updates matched rows, inserts new ones and marks closed lines
 * mostatus_close. Each tenant runs in its own try, so one failing tenant is logged and the next
 * still runs. The Quartz entry point serialises runs with a static lock.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using System.Reflection;

namespace BrilaTro.FromERP.U8

{
    public class LANTAVIAMo_U8 : IJob
    {
        /// <summary>
        /// This lock object is shared by every instance of this class, so overlapping Quartz
        /// triggers in one process run one after another.
        /// </summary>
        static object key = new object();

        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Errors are logged and swallowed, so the scheduler always sees the run as finished.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {

                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");

                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());


            }

        }
        /// <summary>
        /// Calling this directly takes no lock.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectstring = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connectstring);
                // Builds and runs one batch per tenant row, reading TenantId, TenantCode and ErpID
                // from each row.
                foreach (DataRow item in dt.Rows)
                {
                    // A failure while building or running this tenant's batch is caught below, and
                    // the loop continues with the next tenant.
                    try
                    {
                    // The ERPDB setting is formatted with the tenant id in place of any {0}; for
                    // example, 'DB{0}' with tenant 7 gives 'DB7'. The result fills {1}, which is
                    // placed before .dbo. in every U8 table reference.
                    string strsql = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = item["TenantId"].ToString();
                    string tenantCode = item["TenantCode"].ToString();
                    // ErpID becomes the Org column of #TempMO and is also the Org value that
                    // inserts must match.
                    string org = item["ErpID"].ToString();
                    // The job name plus the tenant code is passed to LANTAVIAHelper.Time.
                    string jodName = this.GetType().Name + tenantCode;
                    strsql = string.Format(strsql, tenantId);


                    // Gathers the configured columns as ', ERPColumn AS WMSColumn' pieces. For
                    // example, ERPColumn b.Define22 with WMSColumn Default10 gives ',b.Define22 AS
                    // Default10'. The leading comma fits because {3} follows the last fixed
                    // column. With no configured rows the list stays empty and nothing is added.
                    string FiledList = "";

                    DataTable dtFiled = LANTAVIAHelper.GetConfigStr(connectstring, "ICSMO", item["TenantId"].ToString());
                    foreach (DataRow dr in dtFiled.Rows)
                    {

                        if (dr["ERPColumn"].ToString() == "")
                        {
                            // An empty ERPColumn still creates the column, filled with a blank
                            // string, so the update and insert mappings below always find it.
                            FiledList = FiledList + ",'' AS " + dr["WMSColumn"].ToString();

                        }
                        else
                        {

                            FiledList = FiledList + "," + dr["ERPColumn"].ToString() + " AS " + dr["WMSColumn"].ToString();
                        }
                    }


                    // MOStatus, ERPStatus and DocState are '3' when CloseUser is set and '2'
                    // otherwise. EATTRIBUTE1 is '1' when MoClass is not 1 and '0' otherwise. Only
                    // released lines whose MTIME (the later of the header time and the line's
                    // close time, else release time) is at or after @LastTime are taken. {3} puts
                    // the configured columns just before INTO, so they become #TempMO columns.
                    // Free fields are blank unless the item enables them.
                    var SQL = @"                                        select  CAST(b.MoDId as VARCHAR(50)) as ID,
                                        a.MoCode as MOCODE, 
										b.SortSeq as Sequence,
										b.InvCode as InvCode,
										b.Qty as Quantity,
                                        a.CreateUser as CreatePerson,
										a.CreateTime as CreateDateTime,
										isnull(b.AuxQty,0) as Amount,
										isnull(b.QualifiedInQty,0) as RCVQuantity,
										b.MDeptCode as DepCode,
										b.WhCode as WHCode,
                                        case when b.CloseUser is not null then '3' else '2' end as MOStatus,
										b.Remark as MOMemo,
										case when b.CloseUser is not null then '3' else '2' end as ERPStatus,
										c.StartDate  as StartDate,
										c.DueDate as DueDate,
										a.MoId  as MOID,
										b.MoDId as MODetailID,
        d.Description MOType,
										CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END as MTIME,
                                           isnull(b.CostItemCode,'') ProjectCode,isnull(b.MoLotCode,'') cBatch,'' version ,'' brand,
                               (case WHEN inv.bFree1=1 THEN isnull(b.Free1,'') ELSE '' END) as cFree1,
                                (case WHEN inv.bFree2=1 THEN isnull(b.Free2,'') ELSE '' END) as cFree2,
                                (case WHEN inv.bFree3=1 THEN isnull(b.Free3,'') ELSE '' END) as cFree3,
                                (case WHEN inv.bFree4=1 THEN isnull(b.Free4,'') ELSE '' END) as cFree4,
                                (case WHEN inv.bFree5=1 THEN isnull(b.Free5,'') ELSE '' END) as cFree5,
                                (case WHEN inv.bFree6=1 THEN isnull(b.Free6,'') ELSE '' END) as cFree6,
                                (case WHEN inv.bFree7=1 THEN isnull(b.Free7,'') ELSE '' END) as cFree7,
                                (case WHEN inv.bFree8=1 THEN isnull(b.Free8,'') ELSE '' END) as cFree8,
                                (case WHEN inv.bFree9=1 THEN isnull(b.Free9,'') ELSE '' END) as cFree9,
                                (case WHEN inv.bFree10=1 THEN isnull(b.Free10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as TenantId
                                        ,(CASE WHEN b.MoClass<>1 then '1' else '0' end ) EATTRIBUTE1,
b.Define23 EATTRIBUTE2, b.Define24 EATTRIBUTE3, b.Define25 EATTRIBUTE4, b.Define26 EATTRIBUTE5, 
b.Define27 EATTRIBUTE6, b.Define28 EATTRIBUTE7, b.Define29 EATTRIBUTE8, b.Define30 EATTRIBUTE9, b.Define31 EATTRIBUTE10
,b.RelsUser as ERPStartUser, b.Qty as StartWorkQty, '' as LocationCode, d.Description as MoDocType, case when b.CloseUser is not null then '3' else '2' end as DocState,
'' as Default29, 0 as InitialQuantity, a.CreateUser as ERPCreateUser, '{2}' as Org
                                        {3}
                                        INTO #TempMO
                                        FROM {1}.dbo.mom_order a 
                                        INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN {1}.dbo.mom_morder c ON b.MoDId = c.MoDId
                                        --LEFT JOIN [172.16.22.191].[UFDATA_001_2025].dbo.mom_orderdetail_extradefine d ON b.MoDId = d.MoDId
left join {1}.dbo.mom_motype d on b.MoTypeId=d.MoTypeId
                                         LEFT JOIN {1}.dbo.Inventory inv ON b.InvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.Customer cus ON b.CustCode = cus.cCusCode
                                        LEFT JOIN {1}.dbo.SO_SODetails so ON b.OrderDId = so.iSOsID
                                        --LEFT JOIN [172.16.22.191].[UFDATA_001_2025].dbo.CusInvContrapose cusInv ON cusinv.cCusCode = b.CustCode AND b.InvCode = cusInv.cInvCode
                                        where ISNULL (b.RelsUser,'') <> ''
                                        and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>= @LastTime
										";
                    // Colspan joins the fourteen attribute fields with '~'. For example,
                    // ProjectCode P1 and batch L5 with the rest empty give 'P1~L5' followed by
                    // twelve '~'. Distinct combinations go to #TempExtension. When no line
                    // changed, RETURN ends the whole batch, so no later step runs.
                    SQL += @" update #TempMO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan, ProjectCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, TenantId, cBatch, version, brand
                                INTO #TempExtension
                                from  #TempMO
                                        IF NOT EXISTS(SELECT * FROM #TempMO)
                                        RETURN ";
                    // Time receives the text built so far and the temp table name. Its return
                    // replaces SQL, and every later step is appended to that text.
                    SQL = LANTAVIAHelper.Time(NameSpace, jodName, tenantId, SQL, "#TempMO");
                    // 插入扩展
                    var ExtensionDictionary = new Dictionary<string, string>();
                    // Maps each LANTAVIAExtension column to its #TempExtension source. The
                    // creation time is the server time of the insert, not the order's MTIME.
                    ExtensionDictionary.Add("BatchCode", "a.cBatch");
                    ExtensionDictionary.Add("version", "a.version");
                    ExtensionDictionary.Add("brand", "a.brand");
                    ExtensionDictionary.Add("ProjectCode", "a.ProjectCode");
                    ExtensionDictionary.Add("cFree1", "a.cFree1");
                    ExtensionDictionary.Add("cFree2", "a.cFree2");
                    ExtensionDictionary.Add("cFree3", "a.cFree3");
                    ExtensionDictionary.Add("cFree4", "a.cFree4");
                    ExtensionDictionary.Add("cFree5", "a.cFree5");
                    ExtensionDictionary.Add("cFree6", "a.cFree6");
                    ExtensionDictionary.Add("cFree7", "a.cFree7");
                    ExtensionDictionary.Add("cFree8", "a.cFree8");
                    ExtensionDictionary.Add("cFree9", "a.cFree9");
                    ExtensionDictionary.Add("cFree10", "a.cFree10");
                    ExtensionDictionary.Add("Colspan", "a.Colspan");
                    ExtensionDictionary.Add("CreationTime", "GetDate()");
                    ExtensionDictionary.Add("CreatorUserId", "'job'");
                    ExtensionDictionary.Add("CreatorUserName", "'job'");
                    ExtensionDictionary.Add("TenantId", "'" + tenantId + "'");
                    // Inserts only the combinations this tenant does not yet have in
                    // LANTAVIAExtension. Every part is non-null in #TempMO, so the joined
                    // expression equals Colspan. The delete step after it removes this tenant's
                    // ICSMO rows whose MODetailID no longer exists in U8 mom_orderdetail.
                    SQL = SQL + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", ExtensionDictionary) + @"#TempExtension a 
                        LEFT JOIN LANTAVIAExtension b  With(NoLock)ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    //删除
                    SQL += @" 
                                SELECT  a.MODetailID INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {1}.dbo.mom_orderdetail b With(NoLock) ON a.MODetailID=b.MoDId  
	                                WHERE a.TenantId='{0}' and b.MoId IS NULL 

                                DELETE ICSMO 
                                WHERE TenantId='{0}' and  MODetailID IN ( SELECT MODetailID from #tableICSMO)
                                ";

                    // 更新生产订单
                    var MoDictionary = new Dictionary<string, string>();
                    // These are the columns set on update; the keys added after UpdateSQL is
                    // called are used for insert only. Add throws ArgumentException on a repeated
                    // key. So a configured WMSColumn that matches one of these names fails that
                    // tenant before its batch runs.
                    MoDictionary.Add("MoCode", "a.MOCODE");
                    MoDictionary.Add("MoSeq", "a.Sequence");
                    MoDictionary.Add("ItemCode", "a.InvCode");
                    MoDictionary.Add("ERPStartUser", "a.ERPStartUser");
                    MoDictionary.Add("MoStartQty", "a.StartWorkQty");
                    MoDictionary.Add("WarehouseQuantity", "a.Quantity");
                    MoDictionary.Add("Amount", "a.Amount");
                    MoDictionary.Add("DepCode", "a.DepCode");
                    MoDictionary.Add("WHCode", "a.WHCode");
                    MoDictionary.Add("LocationCode", "a.LocationCode");
                    MoDictionary.Add("MoPlanStartDate", "a.StartDate");
                    MoDictionary.Add("MoPlanEndDate", "a.DueDate");
                    MoDictionary.Add("MOMemo", "a.MOMemo");
                    MoDictionary.Add("MoUser", "a.CreatePerson");
                    MoDictionary.Add("MODOWNDATE", "a.CreateDateTime");
                    MoDictionary.Add("MOID", "a.MoId");
                    MoDictionary.Add("MODetailID", "a.MODetailID");
                    // ExtensionID comes from the Colspan join to LANTAVIAExtension below. That is
                    // why the extension insert must run earlier in the batch.
                    MoDictionary.Add("ExtensionID", "c.ID");
                    MoDictionary.Add("LastModifierUserId", "'job'");
                    MoDictionary.Add("LastModifierUserName", "'job'");
                    MoDictionary.Add("LastModificationTime", "a.Mtime");

                    MoDictionary.Add("DocType", "a.MoDocType");
                    MoDictionary.Add("Erpstatus", "a.DocState");
                    MoDictionary.Add("MoType", "'normal'");
                    MoDictionary.Add("Default29", "a.Default29");
                    MoDictionary.Add("MOVER", "'1'");
                    MoDictionary.Add("ProjectCode", "a.ProjectCode");
                    // ItemId comes from ICSINVENTORY. That join is inner, so a line whose item
                    // code has no inventory row for the tenant is neither updated nor inserted.
                    MoDictionary.Add("ItemId", "d.Id");
                    MoDictionary.Add("MOINPUTQTY", "0");
                    MoDictionary.Add("MOSCRAPQTY", "0");
                    MoDictionary.Add("MOACTQTY", "0");
                    MoDictionary.Add("CollectModel", "'SS'");
                    MoDictionary.Add("CollectType", "'collecttype_one'");
                    // Each configured column is copied from the #TempMO column of the same name.
                    foreach (DataRow dr in dtFiled.Rows)
                    {
                        MoDictionary.Add(dr["WMSColumn"].ToString(), "a." + dr["WMSColumn"].ToString());
                    }
                    // Rows are matched by MODetailID and tenant. The tenant filter is joined into
                    // the text directly rather than filled by Format.
                    SQL = SQL + LANTAVIAHelper.UpdateSQL("b", MoDictionary) + @" #TempMO a
                            INNER JOIN ICSMO b With(NoLock) ON a.MODetailID=b.MODetailID  and a.TenantId=b.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + tenantId + "' ";
                    //插入
                    MoDictionary.Add("MOSTATUS", "a.MOStatus");
                    // Keys added from here on apply to inserts only. So an existing row keeps its
                    // MOSTATUS, RCVQuantity, MoPlanQty and creation fields. SegCode takes the
                    // department code.
                    MoDictionary.Add("RCVQuantity", "a.RCVQuantity");
                    MoDictionary.Add("InitialQuantity", "a.InitialQuantity");
                    MoDictionary.Add("MoPlanQty", "a.Quantity");
                    // SegCode is filled from the department code, the same #TempMO value that also
                    // goes to DepCode.
                    MoDictionary.Add("SegCode", "a.DepCode");
                    MoDictionary.Add("MoBom", "'1'");
                    MoDictionary.Add("ERPCreateUser", "a.ERPCreateUser");
                    MoDictionary.Add("CreationTime", "a.MTime");
                    MoDictionary.Add("CreatorUserId", "'job'");
                    MoDictionary.Add("CreatorUserName", "'job'");
                    MoDictionary.Add("TenantId", "'" + tenantId + "'");
                    // Inserts lines with no ICSMO row of the same MODetailID in this tenant, and
                    // only where Org equals ErpID.
                    SQL = SQL + LANTAVIAHelper.InsertSQL("ICSMO", MoDictionary) + @" #TempMO a
                            LEFT JOIN ICSMO b With(NoLock) on a.MODetailID=b.MODetailID and b.TenantId='{0}'
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                           WHERE 1=1	and b.MoCode is null and  a.Org={2}  ";
                    // MOSTATUS is set only on insert, so this step is what moves rows of lines
                    // closed in U8 (DocState '3') to mostatus_close. Rows of open lines are left
                    // as they are.
                    SQL += @" 
                                UPDATE ICSMO
                                SET   MoStatus = CASE WHEN a.DocState = 3 THEN 'mostatus_close' ELSE ICSMO.MoStatus END
                                FROM   #TempMO AS a
                                WHERE  a.MODetailID = ICSMO.MODetailID
                                AND  a.TenantId = '{0}'
                                AND  a.DocState ='3'";
                    SQL += " DROP TABLE #TempMO";
                    SQL += " DROP TABLE #TempExtension ";
                    SQL += " DROP TABLE #tableICSMO ";
                    // A single Format fills {0} with the tenant id, {1} with the U8 database, {2}
                    // with ErpID and {3} with the configured columns across all the text,
                    // including Time's output. Any literal brace in that text makes Format throw.
                    SQL = string.Format(SQL, tenantId, strsql, org, FiledList);

                    // Runs the whole batch in one call on the LANTAVIA connection.
                    LANTAVIAHelper.ExecuteDate(connectstring, SQL);
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and moves on to the next tenant.
                        log.Error(ex.ToString());
                    }
                }

            }
            catch (Exception e)
            {
                // Catches failures outside the per-tenant try, such as reading the connection
                // string or the tenant list. In that case no tenant runs.
                log.Error(e.ToString());


            }
        }
    }
}
