/*
 * Pulls subcontract (outsourcing) order details from the YonBIP open API into LantaviaOpOutOrder.
 * The order ids to fetch come from the ICSMESOutsourcingOrderList queue table. One token and base
 * URL serve the whole run. For each tenant, the queue rows of its ErpCode with isin=0 are fetched
 * one by one. Every product line is upserted by ErpDetailId in its own SQL batch, after which the
 * queue row is flagged isin=1. Error responses are flagged too, with the API message stored in
 * MSG.
 */
using Microsoft.SqlServer.Server;
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAOutsourcingOrder_LanviTro : IJob
    {
        /// <summary>
        /// Static so every instance of this job class shares it, keeping overlapping firings in one
        /// process from running the import at the same time.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Plain field holder: paging, a time window and a nested DYSs carrying pubts.
        /// </summary>
        public class DYS
        {
            public int pageIndex;
            public int pageSize;
            public string beginTime;
            public string endTime;
            public DYSs simple;
        }

        public class DYSs
        {
            public string pubts;
        }

        public class DetilBody
        {
            public string id;
            public string orgId;
        }

        public class InvList
        {
            public string ID;
            public string WorkPointID;


        }

        /// <summary>
        /// 调度执行业务
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // Serializes runs of this job within the process; other job classes have their own
                // lock objects.
                lock (key)
                {
                    log.Info($"开始……………………………………………………………………");
                    Execute();
                    log.Info($"结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Logged only; the scheduler does not see the failure.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, for example a'b
        /// becomes a''b. A null stays null, and concatenating it adds nothing, so the literal ends
        /// up as ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// One import pass. The token is fetched once here and reused for every request in the run.
        /// </summary>
        public void Execute()
        {

            try
            {
                // Name of the database holding the queue table; it is spliced in before ".DBO." in
                // both the select and the isin updates.
                string YSCONN = YSHepler.GetCESCConnectString();



                string selectUrl = "";
                string token = "";
                token = YSHepler.GetToken();

                selectUrl = YSHepler.GetSELECTURL();
                Dictionary<string, string> head = new Dictionary<string, string>();

                string connString = LANTAVIAHelper.GetConnectString();
                string nameSpace = GetType().Namespace;
                //获取财务组织与账套
                DataTable ERPTable = LANTAVIAHelper.GetERPDB(connString);

                foreach (DataRow dr in ERPTable.Rows)
                {
                    string orgCode = dr["ErpCode"].ToString();
                    string ERPID = dr["ErpID"].ToString();
                    string TenantId = dr["TenantId"].ToString();

                    // isin=0 marks queue rows not yet handled; both branches below set isin=1, so
                    // a row is requested again only if an exception occurred before its flag
                    // update.
                    string Getcommand = @"SELECT * FROM " + YSCONN + @".DBO.ICSMESOutsourcingOrderList WHERE OrgCode='" + orgCode + @"' and isin=0";
                    DataTable getICSMESOutsourcingOrderListTable = LANTAVIAHelper.ExecuteTable(connString, Getcommand);
                    if (getICSMESOutsourcingOrderListTable != null && getICSMESOutsourcingOrderListTable.Rows.Count > 0)
                    {
                        foreach (DataRow item in getICSMESOutsourcingOrderListTable.Rows)
                        {
                          // Per-row try: a failure on one order is logged and the loop moves on to
                          // the next queue row. That row keeps isin=0 and is retried on a later
                          // run, where the upsert by ErpDetailId overwrites lines already written.
                          try
                          {
                            string YSID = item["YSID"].ToString();
                            // Waits 200 ms before every detail request, pacing calls to the remote
                            // service.
                            Thread.Sleep(200);
                            string purchaseorderinfo = YSHepler.PostByTokenGet(selectUrl + "/yonbip/mfg/subcontractorder/detail?access_token=" + token + @"&id=" + YSID, head, "");
                            JObject jdata = JObject.Parse(purchaseorderinfo);
                            // The body's "code" field, not the HTTP status, decides success; a
                            // missing field throws and falls to the per-row catch.
                            if (jdata["code"].ToString() == "200")
                            {
                                foreach (JToken token1 in jdata["data"]["orderProduct"])
                                {
                                    JObject JData2 = (JObject)token1;
                                    var Id = jdata["data"]?["id"]?.ToString();
                                    var code = jdata["data"]?["code"]?.ToString();
                                    var rowId = JData2["id"]?.ToString();
                                    string lineNo = JData2["lineNo"]?.ToString();
                                    var productCode = JData2["productCode"]?.ToString();
                                    // A present but empty value becomes "0", while a missing
                                    // property gives null and ends up as ''. The two source-order
                                    // fields below follow the same rule.
                                    var mrpQuantity = JData2["mrpQuantity"]?.ToString() == "" ? "0" : JData2["mrpQuantity"]?.ToString();
                                    var sourcePoOrderCode = JData2["orderSubcontractProduct"]?["sourcePoOrderCode"]?.ToString() == "" ? "0" : JData2["orderSubcontractProduct"]?["sourcePoOrderCode"]?.ToString();
                                    var sourcePoOrderProductRowno = JData2["orderSubcontractProduct"]?["sourcePoOrderProductRowno"]?.ToString() == "" ? "0" : JData2["orderSubcontractProduct"]?["sourcePoOrderProductRowno"]?.ToString();
                                    var UpCode = JData2["upcode"]?.ToString();
                                    var vouchdate = jdata["data"]?["vouchdate"]?.ToString();
                                    var auditTime = jdata["data"]?["auditTime"]?.ToString();
                                    var warehouseId = JData2["warehouseId"]?.ToString();
                                    // Only the id of the first orderMaterial entry is kept; with
                                    // no entries it is null and is written as ''.
                                    var orderMaterial = JData2["orderMaterial"]?.FirstOrDefault()?["id"]?.ToString();
                                    var subcontractVendorIdName = jdata["data"]?["subcontractVendorIdName"]?.ToString();
                                    // Builds a one-row #TempINV for this product line from the
                                    // header and line values, each quoted through SqlText.
                                    string selectText = @"                select '" + SqlText(Id) + @"' AS ErpID,
                                                            '" + SqlText(code) + @"' AS OutCode,
                                                            '" + SqlText(rowId) + @"' AS ErpDetailId,
                                                            '" + SqlText(lineNo) + @"' AS DocLineNo,
                                                            '" + SqlText(orderMaterial) + @"' AS ErpDDetailId,
                                                            '" + SqlText(productCode) + @"' productCode,
                                                            '" + SqlText(mrpQuantity) + @"' AS mrpQuantity,
                                                            '" + SqlText(auditTime) + @"' as MTIME,'' BatchCode,
                                                            '" + SqlText(warehouseId) + @"' as WHCode,
                                                            '" + SqlText(subcontractVendorIdName) + @"' as DocVendor,
                                                             '" + SqlText(sourcePoOrderCode) + @"' as SourceDocNo,
                                                             '" + SqlText(sourcePoOrderProductRowno) + @"' as SourceDocLineNo,
                                                            '" + SqlText(UpCode) + @"' AS upcode, '" + SqlText(vouchdate) + @"' AS vouchdate,
                                                            '" + TenantId + @"' as TenantId  INTO #TempINV 
                                                           ";
                                    Dictionary<string, string> dic = new Dictionary<string, string>();
                                    dic.Add("ErpId", "a.ErpID");
                                    dic.Add("ErpDetailId", "a.ErpDetailId");
                                    dic.Add("ErpDDetailId", "a.ErpDDetailId");
                                    dic.Add("DocVendor", "a.DocVendor");
                                    dic.Add("DocNo", "a.OutCode");
                                    dic.Add("SourceDocNo", "a.SourceDocNo");
                                    dic.Add("SourceDocLineNo", "a.SourceDocLineNo");
                                    dic.Add("ProductCode", "a.productCode");
                                    dic.Add("MrpQuantity", "a.mrpQuantity");
                                    dic.Add("BatchCode", "a.BatchCode");
                                    dic.Add("OutRequestOder", "a.upcode");
                                    dic.Add("DocDate", "a.vouchdate");
                                    dic.Add("DocLineNo", "a.DocLineNo");
                                    dic.Add("WHCode", "a.WHCode");
                                    // Updates the stored line with the same ErpDetailId and
                                    // tenant; the audit columns are added to the map only after
                                    // this text is built, so updates leave CreationTime and
                                    // creator untouched.
                                    Getcommand = LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempINV a
                            INNER JOIN LantaviaOpOutOrder b ON a.ErpDetailId=b.ErpDetailId   and b.TenantId=a.TenantId
                            WHERE b.TenantId='" + TenantId + @"' ";
                                    // On insert, CreationTime takes the audit time string from the
                                    // API, which the duplicate cleanup below uses to order rows.
                                    dic.Add("CreationTime", "a.MTime");
                                    dic.Add("CreatorUserId", "'job'");
                                    dic.Add("CreatorUserName", "'job'");
                                    dic.Add("TenantId", "'" + TenantId + "'");
                                    // Inserts the line when no row with its ErpDetailId exists for
                                    // the tenant. The following delete runs across all tenants: in
                                    // each group of equal ErpId, ErpDetailId, ErpDDetailId and
                                    // TenantId it keeps the row with the latest CreationTime.
                                    Getcommand += LANTAVIAHelper.InsertSQL("LantaviaOpOutOrder", dic) + @"  #TempINV a
                            LEFT JOIN LantaviaOpOutOrder b ON a.ErpDetailId=b.ErpDetailId and b.TenantId='" + TenantId + @"'
                            WHERE 1=1	and b.ERPID is null  

delete from [LantaviaOpOutOrder]
where id 
in
(
select id
 from
 (
  select *
   ,row_number() over(partition by a.ErpId,a.ErpDetailId,a.ErpDDetailId,a.TenantId order by a.CreationTime desc) seq2
  from [LantaviaOpOutOrder] a
  ) a
  where seq2>1
  )

";
                                    Getcommand += @" DROP TABLE #TempINV ";
                                    // selectText is prepended after string.Format, so braces
                                    // inside API values are never read as format items; only the
                                    // statement text after it goes through Format.
                                    Getcommand = selectText + string.Format(Getcommand, orgCode);
                                    // #TempINV is created and dropped within this one command
                                    // text, so each product line starts with a fresh table.
                                    LANTAVIAHelper.ExecuteDate(connString, Getcommand);
                                }
                                // Flags the queue row as done only after all of its product lines
                                // were written.
                                Getcommand = @" update " + YSCONN + @".DBO.ICSMESOutsourcingOrderList set isin=1 WHERE OrgCode='" + orgCode + @"' and ysid='" + SqlText(YSID) + @"' ";
                                LANTAVIAHelper.ExecuteDate(connString, Getcommand);
                                continue;
                            }
                            else
                            {
                                // Error responses are also flagged isin=1, with the API message
                                // kept in MSG, so they are not requested again automatically.
                                Getcommand = @" update " + YSCONN + @".DBO.ICSMESOutsourcingOrderList set isin=1,MSG='" + SqlText(jdata["message"].ToString()) + @"' WHERE OrgCode='" + orgCode + @"' and ysid='" + SqlText(YSID) + @"' ";
                                LANTAVIAHelper.ExecuteDate(connString, Getcommand);
                            }
                          }
                          catch (Exception ex)
                          {
                              log.Error(ex.ToString());
                          }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Catches failures outside the per-row handling, such as getting the token or
                // reading tenants, and ends the pass.
                log.Error(ex.ToString());
            }
        }

    }
}
