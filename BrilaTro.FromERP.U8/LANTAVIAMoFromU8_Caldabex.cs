/*
 * Copies released production order lines from each tenant's ERP database into the ICSMO table, as
 * one SQL batch per tenant. Execute(context) is the scheduler entry point; it takes a process-wide
 * lock and calls the parameterless Execute. That method reads the tenant list and the
 * Workpoint_ERPDB config mapping. For each mapped tenant it builds a script that stages changed
 * ERP lines in #TempMO, deletes ICSMO rows whose ERP line is gone, updates matching rows, inserts
 * new ones and drops the temp tables. It then runs the whole script in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using log4net;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Scheduled job that brings ERP production orders down into ICSMO, keyed per tenant by MoCode
    /// and sequence.
    /// </summary>
    public class LANTAVIAMoFromU8_Caldabex : IJob
    {
        /// <summary>
        /// Static lock object shared by every instance, so two runs of this job in one process
        /// never overlap.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Logs and swallows every exception, so a failed run does not surface to the scheduler.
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
        /// 生产订单下传接口
        /// </summary>
        public void Execute()
        {

            try
            {
              
                // One connection string serves both the tenant lookup and the final batch; the ERP
                // database is reached by name inside the SQL.
                string ConnectionStr = LANTAVIAHelper.GetConnectString();
                string ModelNameSpace = this.GetType().Namespace;
                DataTable tbErp = LANTAVIAHelper.GetERPDB(ConnectionStr);
                // Each comma-separated entry has the form workpoint|ERPDB. With "T01|DB_A,T02",
                // only T01 is kept, because an entry that splits into fewer than two parts is
                // skipped.
                var workpoint_erps = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"].Split(',').ToList();
                List<WorkpointERPDBLink> workpoint_erpdbs = new List<WorkpointERPDBLink>();
                foreach (string item in workpoint_erps)
                {
                    if (item.Split('|') != null
                    && item.Split('|').Count() > 1)
                    {
                        WorkpointERPDBLink workpoint_erpdb = new WorkpointERPDBLink();
                        workpoint_erpdb.Workpoint = item.Split('|')[0];
                        workpoint_erpdb.ERPDB = item.Split('|')[1];
                        workpoint_erpdbs.Add(workpoint_erpdb);
                    }

                }

                // An exception for one tenant leaves the loop through the outer catch, so the
                // tenants after it are skipped until the next run.
                foreach (DataRow itemErp in tbErp.Rows)
                {
                    string TenantId = itemErp["TenantId"].ToString();
                    string TenantCode = itemErp["TenantCode"].ToString();
                    string ErpID = itemErp["ErpID"].ToString();

                    // The job name includes the tenant code, so each tenant has its own entry in
                    // the helper's time handling.
                    string JobName = this.GetType().Name + TenantCode;
                    // FindLast means that if a tenant code appears twice in the config, the later
                    // entry's database wins.
                    var workpoint_erpdb= workpoint_erpdbs.FindLast(a => a.Workpoint == TenantCode);
                    // Tenants with no configured ERP database are skipped silently.
                    if (workpoint_erpdb==null)
                    {
                        continue;
                    }
                    string ERPDB = workpoint_erpdb.ERPDB;

                    // Stages ERP detail lines that have been released (RelsUser not empty) and
                    // whose MTIME is at or after @LastTime. MTIME is the later of ModifyTime (or
                    // CreateTime when it is null) and CloseTime, falling back to RelsTime and then
                    // to that same time. For example, ModifyTime null, CreateTime day 1, CloseTime
                    // null and RelsTime day 5 give day 5 against day 1, so MTIME is day 5. Free
                    // item columns are filled only when the inventory record enables that free
                    // item, and are otherwise empty strings. If nothing qualifies, the script
                    // drops #TempMO and RETURN ends the batch, so the delete, update and insert
                    // below never run.
                    string ERPScriptStr = @"


     select  CAST(b.MoDId as VARCHAR(50)) as ID,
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
                                        case when b.CloseUser is   null then   'mostatus_initial' else 'mostatus_close' end as MOStatus,
										b.Remark as MOMemo, 
										c.StartDate  as StartDate,
										c.DueDate as DueDate,
										a.MoId  as MOID,
										b.MoDId as MODetailID,
                                        b.OrderCode as OrderCode,
										b.MrpQty as MrpQty, 
										d.cCusCode as CusCode,
										d.cCusName as CusName,
										d.cSOCode as OrderNo,
										so.cDefine36 as DeliveryDate,
										CONVERT(datetime2, CONVERT(varchar, CONVERT(int, e.cbdefine17)), 120) as MoPlanDeliveryDate,
										d.cCusOAddress as CusAddress,
										f.chdefine2 as NuclearpowerItemType,
										e.cbdefine20 as MaxStd,
										e.cbdefine21 as MinStd,
										e.cbdefine22 as MaxLength,
										e.cbdefine23 as MinLength,
										e.cbdefine24 as MaxWeight,
										e.cbdefine25 as MinWeight,
        
										CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>
ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) 
THEN ISNULL(a.ModifyTime, a.CreateTime) 
ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END as MTIME,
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
                                (case WHEN inv.bFree10=1 THEN isnull(b.Free10,'') ELSE '' END) as cFree10,
                            CAST('' AS NVARCHAR(500)) as Colspan,
                                b.MoLotCode 生产批号,b.Free1 零件版本,b.Free2 图纸版本 
                                ,   b.Define27 as 订单数量, isnull(bb2.[Version],'1') BOM版本

                                        
                                        INTO #TempMO
                                        FROM {1}.dbo.mom_order a 
                                        INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN {1}.dbo.mom_morder c ON b.MoDId = c.MoDId 
                                         LEFT JOIN {1}.dbo.Inventory inv ON b.InvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.Customer cus ON b.CustCode = cus.cCusCode
                                        LEFT JOIN {1}.dbo.SO_SODetails so ON b.OrderDId = so.iSOsID
                                        LEFT JOIN {1}.dbo.SO_SOMain d on so.ID = d.ID
                                        LEFT JOIN {1}.dbo.SO_SODetails_extradefine e on so.iSOsID = e.iSOsID
                                        LEFT JOIN {1}.dbo.SO_SOMain_extradefine f on d.ID = f.ID
                                        left join {1}.dbo.bom_bom bb2 on bb2.bomid=b.bomid
                                       
                                        where ISNULL (b.RelsUser,'') <> ''
                                        and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>=@LastTime
                         
                                          IF NOT EXISTS(SELECT * FROM #TempMO)
										begin
										 DROP TABLE #TempMO
                                        RETURN

										end";
                    // Only {1}, the ERP database name, appears in this first part, so it is fully
                    // resolved here; the second Format at the end fills the placeholders appended
                    // later.
                    ERPScriptStr = string.Format(ERPScriptStr, ErpID, ERPDB);

                    //插入时间
                    ERPScriptStr = LANTAVIAHelper.Time(ModelNameSpace, JobName, TenantId, ERPScriptStr, "#TempMO");

                    //先删除
                    ERPScriptStr += @"--删除数据
                              
                                SELECT  a.ID INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {1}.dbo.[mom_order] b With(NoLock) ON a.Mocode=b.MoCode 
                                left JOIN {1}.dbo.mom_orderdetail b2 ON b.MoId = b2.MoId  AND A.MoSeq=B2.SortSeq
	                           WHERE a.TenantId='{0}' and B2.SortSeq IS NULL   

                                DELETE FROM ICSMO  
                                WHERE TenantId='{0}' and ID IN (    SELECT ID  from #tableICSMO )
                                ";
                    //更新
                    Dictionary<string, string> dicCmdLANTAVIAFormula = new Dictionary<string, string>();

                    // Each key is an ICSMO column and each value is the SQL expression over
                    // #TempMO (alias a) that fills it.
                    dicCmdLANTAVIAFormula.Add("MoCode", "a.MOCODE");

                    dicCmdLANTAVIAFormula.Add("MoSeq", "a.Sequence");
                    dicCmdLANTAVIAFormula.Add("ItemCode", "a.InvCode");
                    dicCmdLANTAVIAFormula.Add("MoPlanQty", "a.Quantity");
                    dicCmdLANTAVIAFormula.Add("Amount", "a.Amount");

                    dicCmdLANTAVIAFormula.Add("DepCode", "a.DepCode");
                    dicCmdLANTAVIAFormula.Add("WHCode", "a.WHCode");
                    dicCmdLANTAVIAFormula.Add("MoPlanStartDate", "a.StartDate");
                    dicCmdLANTAVIAFormula.Add("MoPlanEndDate", "a.DueDate");
                    dicCmdLANTAVIAFormula.Add("MOMemo", "a.MOMemo");


                    dicCmdLANTAVIAFormula.Add("MoUser", "a.CreatePerson");
                    dicCmdLANTAVIAFormula.Add("MODOWNDATE", "a.CreateDateTime");
                    dicCmdLANTAVIAFormula.Add("MOID", "a.MoId");
                    dicCmdLANTAVIAFormula.Add("MODetailID", "a.MODetailID");
                    // Expressions are pasted into the SQL as written, so constants need their own
                    // quotes, as in 'job'.
                    dicCmdLANTAVIAFormula.Add("LastModifierUserId", "'job'");
                    dicCmdLANTAVIAFormula.Add("LastModifierUserName", "'job'");
                    dicCmdLANTAVIAFormula.Add("LastModificationTime", "a.Mtime");

                    dicCmdLANTAVIAFormula.Add("Default1", "a.生产批号");
                    dicCmdLANTAVIAFormula.Add("Default2", "a.零件版本");
                    dicCmdLANTAVIAFormula.Add("Default3", "a.图纸版本");


                    dicCmdLANTAVIAFormula.Add("CUSNAME", "a.CusName");
                    dicCmdLANTAVIAFormula.Add("Default6", "a.订单数量");
                    // The map at this point holds only the fields that may change, and updates
                    // touch only this tenant's rows with the same MoCode and sequence. The text
                    // after the helper's output supplies the source table and join.
                    ERPScriptStr += LANTAVIAHelper.UpdateSQL("b", dicCmdLANTAVIAFormula) + @" #TempMO a
                            INNER JOIN ICSMO b ON a.Mocode=b.Mocode  AND A.Sequence=B.MoSeq 
                   WHERE b.TenantId='{0}'    ";

                    //添加
                    dicCmdLANTAVIAFormula.Add("MoType", "'normal'");
                    // The keys added from here on apply only to the insert, because the same
                    // dictionary is reused. Adding them before the UpdateSQL call would also
                    // overwrite creation fields, such as CreationTime and TenantId, on existing
                    // rows. Dictionary.Add throws on a key that is already present, so each column
                    // may appear only once.
                    dicCmdLANTAVIAFormula.Add("MOVER", "'1'");
                    dicCmdLANTAVIAFormula.Add("ProjectCode", "a.ProjectCode");
                    dicCmdLANTAVIAFormula.Add("segcode", "'001'");
                    dicCmdLANTAVIAFormula.Add("FacCode", "'001'");
                    dicCmdLANTAVIAFormula.Add("MOINPUTQTY", "0");
                    dicCmdLANTAVIAFormula.Add("MOSCRAPQTY", "0");
                    dicCmdLANTAVIAFormula.Add("MOACTQTY", "0");
                    dicCmdLANTAVIAFormula.Add("CollectModel", "'MMM'");
                    dicCmdLANTAVIAFormula.Add("CollectType", "'collecttype_two'");
                    dicCmdLANTAVIAFormula.Add("MoBom", "a.BOM版本");
                    dicCmdLANTAVIAFormula.Add("CreationTime", "a.MTime");
                    dicCmdLANTAVIAFormula.Add("CreatorUserId", "'job'");
                    dicCmdLANTAVIAFormula.Add("CreatorUserName", "'job'");
                    // TenantId is written as a quoted literal, so every inserted row belongs to
                    // the tenant of this loop pass.
                    dicCmdLANTAVIAFormula.Add("TenantId", "'" + TenantId + "'");

                    // MOStatus is mostatus_close when the ERP line has a CloseUser and
                    // mostatus_initial otherwise.
                    dicCmdLANTAVIAFormula.Add("MOSTATUS", "a.MOStatus");
                    


                    dicCmdLANTAVIAFormula.Add("OrderNo", "a.OrderCode");


                    dicCmdLANTAVIAFormula.Add("MrpQty", "a.MrpQty");
                    dicCmdLANTAVIAFormula.Add("CusCode", "a.CusCode");

                    dicCmdLANTAVIAFormula.Add("DeliveryDate", "a.DeliveryDate");
                    dicCmdLANTAVIAFormula.Add("MoPlanDeliveryDate", "a.MoPlanDeliveryDate");
                    dicCmdLANTAVIAFormula.Add("CusAddress", "a.CusAddress");
                    dicCmdLANTAVIAFormula.Add("NuclearpowerItemType", "a.NuclearpowerItemType");
                    dicCmdLANTAVIAFormula.Add("MaxStd", "a.MaxStd");
                    dicCmdLANTAVIAFormula.Add("MinStd", "a.MinStd");
                    dicCmdLANTAVIAFormula.Add("MaxLength", "a.MaxLength");
                    dicCmdLANTAVIAFormula.Add("MinLength", "a.MinLength");
                    dicCmdLANTAVIAFormula.Add("MaxWeight", "a.MaxWeight");
                    dicCmdLANTAVIAFormula.Add("MinWeight", "a.MinWeight");
                    // The anti-join (b.MoCode is null) inserts only staged lines that have no
                    // ICSMO row for this tenant yet. Because the update runs first, rows that
                    // already exist are refreshed, not duplicated.
                    ERPScriptStr += LANTAVIAHelper.InsertSQL("ICSMO", dicCmdLANTAVIAFormula) + @"  #TempMO a
                            LEFT JOIN ICSMO b on a.Mocode=b.Mocode AND A.Sequence=B.MoSeq and b.TenantId='{0}'
                           WHERE 1=1	and b.MoCode is null    ";
                    // The temp tables are dropped explicitly because the whole script runs as one
                    // batch on one connection.
                    ERPScriptStr += @"DROP TABLE #TempMO";
                    ERPScriptStr += @" DROP TABLE #tableICSMO ";
                    // This second Format fills {0} with TenantId and {1} with the ERP database
                    // name in the parts appended after the first Format.
                    ERPScriptStr = string.Format(ERPScriptStr,  TenantId, ERPDB, ErpID);

                    // The script runs as a single call, so the delete, update and insert for a
                    // tenant share one batch.
                    LANTAVIAHelper.ExecuteDate(ConnectionStr, ERPScriptStr);


                }


            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
