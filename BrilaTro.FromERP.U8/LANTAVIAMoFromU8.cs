/*
 * Copies released production-order lines from a U8 database into the local ICSMO table for each
 * tenant that has an ERP database configured. The Workpoint_ERPDB setting is parsed into
 * WorkpointERPDBLink pairs. Each GetERPDB row is matched to its pair by TenantCode, and rows
 * without one are skipped. For a matched tenant, one SQL batch stages changed lines in #TempMO and
 * deletes ICSMO rows whose order line no longer exists in U8. It then updates rows matched on
 * order code and sequence and inserts the rest. Quartz enters through Execute(context), which runs
 * the work under a static lock.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;


using System.Security.Cryptography;
using log4net;
using Aspose.Cells;

using Newtonsoft.Json.Linq;



namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAMoFromU8 : IJob
    {
        /// <summary>
        /// Static lock object shared by all instances, so overlapping triggers of this job run one
        /// after another.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
            catch (Exception ex)
            {

                // Errors are logged and not rethrown, so Quartz sees a normal completion.
                log.Error(ex.ToString());
            }
        }


        /// <summary>
        /// The try encloses the whole tenant loop, so an exception for one tenant stops the tenants
        /// after it until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {



                string connectString = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;
                 DataTable dataTable1 = LANTAVIAHelper.GetERPDB(connectString);
                // Workpoint_ERPDB is a comma-separated list of code|database pairs; A|DB1,B|DB2
                // gives two links, A to DB1 and B to DB2.
                var dbStrList = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"].Split(new char[] { ',' }).ToList();
                var workpointERPDBLinks = new List<WorkpointERPDBLink>();

                foreach (var item in dbStrList)
                {
                    // Split never returns null, so the count decides: entries without '|' are
                    // dropped, and segments after the second are ignored (A|DB1|x still links A to
                    // DB1).
                    if (item.Split(new char[] { '|' }) != null && item.Split(new char[] { '|' }).Count() > 1)
                    {
                        WorkpointERPDBLink workpointERPDBLink = new WorkpointERPDBLink();
                        workpointERPDBLink.Workpoint = item.Split(new char[] { '|' })[0];
                        workpointERPDBLink.ERPDB = item.Split(new char[] { '|' })[1];
                        workpointERPDBLinks.Add(workpointERPDBLink);
                    }
                }

                // Rows must carry TenantId, TenantCode and ErpID columns.
                foreach (DataRow item1 in dataTable1.Rows)
                {
                    string TenantId = item1["TenantId"].ToString();
                    string TenantCode = item1["TenantCode"].ToString();//统一变更为使用组织Code
                    string erpId = item1["ErpID"].ToString();

                    string jobName = GetType().Name + TenantCode;

                    // FindLast makes the last entry win when a code appears twice in the setting.
                    var workpointERPDBLink = workpointERPDBLinks.FindLast(a => a.Workpoint == TenantCode);

                    if (workpointERPDBLink == null)
                    {
                        continue;
                    }
                    string ERPDBStr = workpointERPDBLink.ERPDB;

                    // Only lines with a release user are staged. MTIME is the later of the
                    // header's modify (or create) time and the line's close time, falling back to
                    // its release time. A header modified at 10:00 with its line closed at 11:00
                    // gives 11:00, and an open line released at 09:00 gives 10:00. Lines with
                    // MTIME before @LastTime are left out. A line without CloseUser is
                    // mostatus_initial with ERPStatus 3, otherwise mostatus_close with 2. Free
                    // fields are copied only where the item sets bFreeN=1, and the BOM version
                    // defaults to '1'. An empty result drops #TempMO and ends the batch.
                    string sql = @"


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
						case when b.CloseUser is   null then '3' else '2' end as ERPStatus,
						c.StartDate  as StartDate,
						c.DueDate as DueDate,
						a.MoId  as MOID,
						b.MoDId as MODetailID,
        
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
                            CAST('' AS NVARCHAR(500)) as Colspan
                                        ,isnull(bb2.[Version],'1') BOM版本,
                                        b.define23 as 单双排
                                        INTO #TempMO
                                        FROM {1}.dbo.mom_order a 
                                        INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN {1}.dbo.mom_morder c ON b.MoDId = c.MoDId 
                                         LEFT JOIN {1}.dbo.Inventory inv ON b.InvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.Customer cus ON b.CustCode = cus.cCusCode
                                        LEFT JOIN {1}.dbo.SO_SODetails so ON b.OrderDId = so.iSOsID
                                       left join {1}.dbo.bom_bom bb2 on bb2.bomid=b.bomid
                                        where ISNULL (b.RelsUser,'') <> ''
                                        and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>=@LastTime
                         
                                          IF NOT EXISTS(SELECT * FROM #TempMO)
						begin
						 DROP TABLE #TempMO
                                        RETURN

						end";


                    // First Format: {1} becomes the ERP database; erpId fills {0}, which this part
                    // does not reference. Placeholders in text appended later are filled by the
                    // second Format.
                    sql = string.Format(sql, erpId, ERPDBStr);

                    // Time is given TenantId here, while the job name uses TenantCode.
                    sql = LANTAVIAHelper.Time(NameSpace, jobName, TenantId, sql, "#TempMO");//bsc数据替换工厂编码

                    // An ICSMO row of this tenant is deleted when no U8 order line matches its
                    // MoCode and MoSeq, either because the order code is gone or because that
                    // sequence no longer exists on the order. This checks all of the tenant's
                    // rows, not only the staged ones.
                    sql += @"--删除数据
                              
                                SELECT  a.ID INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {1}.dbo.[mom_order] b With(NoLock) ON a.Mocode=b.MoCode 
                                left JOIN {1}.dbo.mom_orderdetail b2 ON b.MoId = b2.MoId  AND A.MoSeq=B2.SortSeq
	                           WHERE a.TenantId='{0}' and B2.SortSeq IS NULL   

                                DELETE FROM ICSMO  
                                WHERE TenantId='{0}' and ID IN (    SELECT ID  from #tableICSMO )
                                ";

                    // One mapping serves the update and, once extended, the insert; values are SQL
                    // expressions over #TempMO a. SegCode receives the department code, and
                    // Default20 takes the staged 单双排 column without a table prefix.
                    Dictionary<string, string> sqlupdatec = new Dictionary<string, string> { };

                    sqlupdatec.Add("MoCode", "a.MOCODE");
                    sqlupdatec.Add("MoSeq", "a.Sequence");
                    sqlupdatec.Add("ItemCode", "a.InvCode");
                    sqlupdatec.Add("MoPlanQty", "a.Quantity");
                    sqlupdatec.Add("Amount", "a.Amount");
                    sqlupdatec.Add("DepCode", "a.DepCode");
                    sqlupdatec.Add("SegCode", "a.DepCode");
                    sqlupdatec.Add("WHCode", "a.WHCode");
                    sqlupdatec.Add("MoPlanStartDate", "a.StartDate");
                    sqlupdatec.Add("MoPlanEndDate", "a.DueDate");
                    sqlupdatec.Add("Default20", "单双排");
                    sqlupdatec.Add("MOMemo", "a.MOMemo");
                    sqlupdatec.Add("MoUser", "a.CreatePerson");
                    sqlupdatec.Add("MODOWNDATE", "a.CreateDateTime");
                    sqlupdatec.Add("MOID", "a.MoId");
                    sqlupdatec.Add("MODetailID", "a.MODetailID");
                    sqlupdatec.Add("LastModifierUserId", "'job'");
                    sqlupdatec.Add("LastModifierUserName", "'job'");
                    sqlupdatec.Add("LastModificationTime", "a.Mtime");
                    // Existing rows are matched by order code and sequence within the tenant and
                    // receive the staged quantities, dates, warehouse, memo and modification
                    // fields.
                    sql += LANTAVIAHelper.UpdateSQL("b", sqlupdatec) + " #TempMO a" +
                            @"
                            INNER JOIN ICSMO b ON a.Mocode=b.Mocode  AND A.Sequence=B.MoSeq 
                   WHERE b.TenantId='{0}'    ";

                    // Keys added from here on apply only to the insert: MoType, MOVER,
                    // ProjectCode, the zeroed quantities, collection settings, MoBom, creator
                    // fields, TenantId and MOSTATUS. The update above therefore leaves these
                    // values as first written. Adding a key already present would make
                    // Dictionary.Add throw.
                    sqlupdatec.Add("MoType", "'normal'");
                    sqlupdatec.Add("MOVER", "'1'");
                    sqlupdatec.Add("ProjectCode", "a.ProjectCode");
                    sqlupdatec.Add("MOINPUTQTY", "0");

                    sqlupdatec.Add("MOSCRAPQTY", "0");
                    sqlupdatec.Add("MOACTQTY", "0");
                    sqlupdatec.Add("CollectModel", "'SS'");
                    sqlupdatec.Add("CollectType", "'collecttype_one'");
                    sqlupdatec.Add("MoBom", "a.BOM版本");


                    sqlupdatec.Add("CreationTime", "a.MTime");
                    sqlupdatec.Add("CreatorUserId", "'job'");
                    sqlupdatec.Add("CreatorUserName", "'job'");
                    sqlupdatec.Add("TenantId", "'" + TenantId + "'");
                    sqlupdatec.Add("MOSTATUS", "a.MOStatus");

                    // Inserts staged lines that have no ICSMO row for the tenant; CreationTime
                    // takes the staged MTIME.
                    sql += LANTAVIAHelper.InsertSQL("ICSMO", sqlupdatec) + @"  #TempMO a
                            LEFT JOIN ICSMO b on a.Mocode=b.Mocode AND A.Sequence=B.MoSeq and b.TenantId='{0}'
                           WHERE 1=1	and b.MoCode is null    ";


                    sql += "DROP TABLE #TempMO";
                    sql += " DROP TABLE #tableICSMO ";

                    // Second Format over the whole batch: {0} becomes TenantId and {1} the ERP
                    // database, while erpId, as {2}, is not referenced by the appended text.
                    sql = string.Format(sql, TenantId, ERPDBStr, erpId);




                    // The whole batch runs on the local connection; U8 tables are reached through
                    // the {1} database prefix.
                    LANTAVIAHelper.ExecuteDate(connectString, sql);


                }



            }
            catch (Exception ex)
            {

                log.Error(ex.ToString());
            }
        }








    }





}
