/*
 * Copies production-order lines from the MES_MH_MOReceipt table of the configured ERPDB database
 * into ICSMO, once for each tenant that GetERPDB returns. For each tenant, one batch stages recent
 * lines in #TempMO and deletes ICSMO rows whose order line is absent from the source table. It
 * then updates matched rows and inserts new ones. Quartz enters through Execute(context), which
 * runs the work under a static lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using Aspose.Cells;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAMo_jalneren : IJob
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

                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// The try encloses the tenant loop, so an exception for one tenant skips the tenants after
        /// it until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string NameSpace = this.GetType().Namespace;
                DataTable dataTable1 = LANTAVIAHelper.GetERPDB(connectString);
                foreach (DataRow item1 in dataTable1.Rows)
                {
                    // ERPDBStr is used as read, not formatted per tenant, so every tenant reads
                    // the same MES_MH_MOReceipt table.
                    string ERPDBStr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = item1["TenantId"].ToString();
                    string TenantCode = item1["TenantCode"].ToString();//统一变更为使用组织Code
                    string erpId = item1["ErpID"].ToString();
                    string jobName = GetType().Name + TenantCode;
                    // Lines created, started or updated on or after the date part of @LastTime are
                    // staged; style 21 cut to 10 characters gives yyyy-mm-dd, so that whole day is
                    // read again. MOLineStatus 5 is excluded. Items whose LantaviaInventory
                    // control type is item_control_keyparts get SSS and collecttype_one, while all
                    // others, including items not found, get MSM and collecttype_two. SegCode is
                    // the first two characters of the order number: AB123 gives AB, and a
                    // one-character number gives ''. COLLATE lets columns with different
                    // collations be compared.
                    string sql = @"
    select distinct a.MONumber,a.MOLineNumber,a.ItemNumber,a.ItemOrderedQuantity,a.StartDate,a.WorkCenter,
a.Planner,a.MOCreatedDate,a.MOLineType,a.MOLineStatus,a.ScheduledDate
,case when isnull(b.ItemControlType,'') != 'item_control_keyparts' then 'MSM' else 'SSS' end CollectModel
,case when isnull(b.ItemControlType,'') != 'item_control_keyparts' then 'collecttype_two' else 'collecttype_one' end CollectType
,getdate() as Mtime,
CASE WHEN LEN(A.MONUMBER)>=2 THEN SUBSTRING(A.MONUMBER,1,2) ELSE '' END SegCode,ReceiptQuantity,UnsettledQty
INTO #TempMO
from " + ERPDBStr + @".dbo.MES_MH_MOReceipt a
left join LantaviaInventory b on a.ItemNumber collate Chinese_PRC_CI_AS = b.ItemCode collate Chinese_PRC_CI_AS and b.TenantId='{0}'
where (a.MOCreatedDate>=CONVERT(varchar(10), @LastTime, 21) or a.StartDate >=CONVERT(varchar(10), @LastTime, 21)
or a.MaxUpdateTime >=CONVERT(varchar(10), @LastTime, 21)
)
and a.MOLineStatus!=5

                                        IF  (SELECT COUNT(1) FROM #TempMO)>1
                                          BEGIN ";
                    // Fills {0} with TenantId in this part; text appended later is formatted again
                    // at the end.
                    sql = string.Format(sql, TenantId);

                    // Text returned by Time lands inside the BEGIN opened above and closed by the
                    // end that follows, so it runs only when more than one line was staged; with
                    // exactly one line it is skipped.
                    sql = LANTAVIAHelper.Time(NameSpace, jobName, TenantId, sql, "#TempMO");//bsc数据替换工厂编码

                    // The deletion, update and insert after end run however many lines were
                    // staged. A row is deleted when MES_MH_MOReceipt has no line with its MoCode
                    // and MoSeq, so lines still present there with status 5 are kept.
                    sql += @"
                        end 
                        --删除数据
                                SELECT  a.MoCode,a.MoSeq INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN " + ERPDBStr + @".dbo.MES_MH_MOReceipt b With(NoLock) ON a.Mocode=b.MONumber collate Chinese_PRC_CI_AS and a.MoSeq = b.MOLineNumber
                                 WHERE a.TenantId='{0}' and b.MONumber collate Chinese_PRC_CI_AS IS NULL 

                                DELETE c FROM ICSMO c
                                INNER JOIN #tableICSMO t ON c.MoCode = t.MoCode and c.MoSeq = t.MoSeq
                                WHERE c.TenantId='{0}'
                                ";

                    Dictionary<string, string> sqlupdatec = new Dictionary<string, string> { };

                    sqlupdatec.Add("MoCode", "a.MONumber");
                    sqlupdatec.Add("MoSeq", "a.MOLineNumber");
                    sqlupdatec.Add("ItemCode", "a.ItemNumber");
                    sqlupdatec.Add("MoPlanQty", "a.ItemOrderedQuantity");
                    sqlupdatec.Add("MoPlanStartDate", "a.StartDate");

                    sqlupdatec.Add("MoPlanEndDate", "a.ScheduledDate");

                    sqlupdatec.Add("MOMemo", "''");
                    sqlupdatec.Add("MoUser", "a.Planner");
                    sqlupdatec.Add("MoDownDate", "a.MOCreatedDate");
                    sqlupdatec.Add("ReceiptQuantity", "a.ReceiptQuantity");
                    sqlupdatec.Add("UnsettledQty", "a.UnsettledQty");

                    sqlupdatec.Add("LastModifierUserId", "'job'");
                    sqlupdatec.Add("LastModifierUserName", "'job'");
                    sqlupdatec.Add("LastModificationTime", "a.Mtime");
                    // Matched on order number and line number within the tenant;
                    // LastModificationTime becomes the run time because Mtime is GETDATE().
                    sql += LANTAVIAHelper.UpdateSQL("b", sqlupdatec) + " #TempMO a" +
                            @"
                             INNER JOIN ICSMO b ON a.MONumber collate Chinese_PRC_CI_AS =b.MoCode and a.MOLineNumber = b.MoSeq 
                    WHERE b.TenantId='{0}' ";

                    // Insert-only fields: the collection settings and SegCode are written once,
                    // MOSTATUS always starts as mostatus_initial and MoBom as '1'.
                    sqlupdatec.Add("MoType", "'normal'");
                    sqlupdatec.Add("MOVER", "'1'");

                    sqlupdatec.Add("CollectModel", "a.CollectModel");
                    sqlupdatec.Add("CollectType", "a.CollectType");
                    sqlupdatec.Add("SegCode", "a.SegCode");

                    sqlupdatec.Add("MOINPUTQTY", "0");
                    sqlupdatec.Add("MOSCRAPQTY", "0");
                    sqlupdatec.Add("MOACTQTY", "0");
                    sqlupdatec.Add("MoBom", "'1'");
                    sqlupdatec.Add("CreationTime", "a.MTime");
                    sqlupdatec.Add("CreatorUserId", "'job'");
                    sqlupdatec.Add("CreatorUserName", "'job'");
                    sqlupdatec.Add("TenantId", "'" + TenantId + "'");
                    sqlupdatec.Add("MOSTATUS", "'mostatus_initial'");
                    sql += LANTAVIAHelper.InsertSQL("ICSMO", sqlupdatec) + @"  #TempMO a
                            LEFT JOIN ICSMO b on a.MONumber collate Chinese_PRC_CI_AS =b.Mocode and a.MOLineNumber = b.MoSeq and b.TenantId='{0}'
                           WHERE 1=1	 and b.MoCode is null  ";

                    sql += "DROP TABLE #TempMO  drop table #tableICSMO";

                    sql = string.Format(sql, TenantId);

                    // The whole batch runs on the local connection in one call.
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
