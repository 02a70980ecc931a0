/*
 * Pulls pending items for each ERP organisation from ICSMESInventoryList, fetches each item's
 * product detail over HTTP and upserts it into LantaviaInventory for that organisation's tenant.
 * For each organisation the pending rows (isin=0) are read, and each one becomes a single POST to
 * the batch-detail endpoint. A not-found reply deletes the pending row. Any other 200 reply runs
 * one SQL batch that builds a one-row temp table, updates or inserts the item and sets isin=1. A
 * non-200 code sets isin=1 with the reply message. A static lock serialises runs within the
 * process, and any exception is logged and ends the whole run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Quartz;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAInventory_LanviTro : IJob
    {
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
        /// <summary>
        /// Body of one detail request, serialised with the field names as written (id, orgId) and
        /// then wrapped in a JSON array.
        /// </summary>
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
        /// Shared by every instance of this class, so overlapping triggers of this job in the same
        /// process wait for each other instead of running side by side.
        /// </summary>
        private static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Scheduler entry point: takes the lock, logs start and end markers around the sync, and
        /// logs rather than rethrows anything that escapes.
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
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; null stays null and
        /// interpolates as an empty string.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Also doubles braces, because the finished batch goes through string.Format with the org
        /// code; "a{b" becomes "a{{b" here and turns back into "a{b" after formatting.
        /// </summary>
        private static string SqlFormatValue(string value)
        {
            return SqlValue(value)?.Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// Re-renders a numeric string in invariant form, so "12" stays "12" while a comma decimal
        /// such as "1,5" is rejected; a null or non-numeric value throws and, through the outer
        /// catch, ends the run.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public void Execute()
        {
            try
            {
                // Interpolated as the database qualifier in {YSFThost}.DBO..., so the value must
                // work as a database name reachable over the Lantavia connection.
                string YSFThost = YSHepler.GetCESCConnectString();
                string uri = "";
                string token = "";


                // Token and base URL are fetched once per run and reused for every organisation
                // and item.
                token = YSHepler.GetToken();
                uri = YSHepler.GetSELECTURL();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                string lantaviaConnectString = LANTAVIAHelper.GetConnectString();
                string nsPath = this.GetType().Namespace;

                // One row per ERP organisation; ErpCode selects the pending rows and TenantId
                // scopes every write to the Lantavia tables.
                DataTable dt = LANTAVIAHelper.GetERPDB(lantaviaConnectString);
                foreach (DataRow row in dt.Rows)
                {
                    string OrgCode = row["ErpCode"].ToString();
                    string OrgID = row["ErpID"].ToString();
                    string TenantId = row["TenantId"].ToString();
                    // Only rows not yet processed (isin=0) are picked; each completed branch below
                    // either deletes the row or sets isin=1, so that item is not picked again by
                    // later runs.
                    string sql = $"SELECT * FROM {YSFThost}.DBO.ICSMESInventoryList WHERE OrgCode='{OrgCode}' and isin=0";
                    DataTable td = LANTAVIAHelper.ExecuteTable(lantaviaConnectString, sql);
                    if (td != null && td.Rows.Count > 0)
                    {
                        foreach (DataRow r in td.Rows)
                        {
                            string YSID = r["YSID"].ToString();
                            string YSORG = r["CreateOrg"].ToString();

                            // Pauses 200 ms before each detail call, so 50 pending items spend at
                            // least 10 s sleeping.
                            System.Threading.Thread.Sleep(200);
                            string requestBody = JsonConvert.SerializeObject(new DetilBody
                            {
                                id = YSID,
                                orgId = YSORG
                            });
                            // The endpoint takes a list, so the single body is sent as a
                            // one-element array and only data[0] of the reply is read.
                            requestBody = "[" + requestBody + "]";
                            //查询标准产品详情
                            JObject jsoN = JObject.Parse(YSHepler.HttpPost(uri + "/yonbip/digitalModel/product/batchdetailnew?access_token=" + token, requestBody, "", "POST"));
                            // A reply without a code field throws here and stops the whole run,
                            // since only the outer catch handles it.
                            if (jsoN["code"].ToString() == "200")
                            {
                                string message = jsoN["message"]?.ToString();
                                // A 200 reply whose message carries the not-found text has its
                                // pending row deleted instead of imported.
                                if (message != null && message.Contains("物料不存在"))
                                {
                                    sql = $" delete {YSFThost}.DBO.ICSMESInventoryList  WHERE OrgCode='{OrgCode}' and ysid='{SqlValue(YSID)}' ";
                                    LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);
                                }
                                else
                                {
                                    // All fields come from the first element of data; a missing
                                    // key gives null, which the SQL helpers turn into an empty
                                    // literal.
                                    string ID = jsoN["data"]?[0]?["id"]?.ToString();
                                    string invcode = jsoN["data"]?[0]?["code"]?.ToString();
                                    string invname = jsoN["data"]?[0]?["detail"]?["mnemonicCode"]?.ToString();
                                    string invStd = jsoN["data"]?[0]?["name"]?["simplifiedName"]?.ToString();
                                    string invDrawingNo = jsoN["data"]?[0]?["model1"]?.ToString();
                                    string invUnit = jsoN["data"]?[0]?["unit"]?.ToString();
                                    string invUnitName = jsoN["data"]?[0]?["unitName"]?.ToString();
                                    string classCode = jsoN["data"]?[0]?["manageClassCode"]?.ToString();
                                        //产品主单位指定换算 第一
                                        List<JToken> assistUnitExchanges = jsoN["data"]?[0]?["productAssistUnitExchanges"]?.ToList();
                                    string AmountUnit = "";
                                    // Defaults used when the product has no assist-unit exchange:
                                    // the rate becomes 1.0 * 0 / 1 = 0 and AmountUnit stays empty.
                                    string mainUnitCount = "0";
                                    string assistUnitCount = "1";
                                    // Only the first exchange entry is used; with mainUnitCount
                                    // "12" and assistUnitCount "1" the InvRate below is 1.0 * 12 /
                                    // 1 = 12.
                                    if (assistUnitExchanges != null && assistUnitExchanges.Count > 0)
                                    {
                                        //辅助单位编码
                                        AmountUnit = jsoN["data"]?[0]?["productAssistUnitExchanges"]?[0]?["assistUnit"]?.ToString();
                                        //主单位换算率
                                        mainUnitCount = jsoN["data"]?[0]?["productAssistUnitExchanges"]?[0]?["mainUnitCount"]?.ToString();
                                        //辅单位换算率
                                        assistUnitCount = jsoN["data"]?[0]?["productAssistUnitExchanges"]?[0]?["assistUnitCount"]?.ToString();
                                    }
                                    string invclassname = jsoN["data"]?[0]?["planClassName"]?.ToString();
                                    string fAssociatedUnit = jsoN["data"]?[0]?["enableAssistUnit"]?.ToString();
                                    //存货分类名称
                                    string ClassName = jsoN["data"]?[0]?["productClassName"]?.ToString();
                                    string isbatch = jsoN["data"]?[0]?["detail"]?["batchManage"]?.ToString();
                                    // Any value other than the exact text "False", including a
                                    // missing field, counts as enabled and becomes "1"; the same
                                    // holds for isQuality below.
                                    if (isbatch == "False")
                                        isbatch = "0";
                                    else
                                        isbatch = "1";
                                    string isQuality = jsoN["data"]?[0]?["detail"]?["expiryDateManage"]?.ToString();
                                    if (isQuality == "False")
                                        isQuality = "0";
                                    else
                                        isQuality = "1";

                                    string MTIME = jsoN["data"]?[0]?["modifyTime"]?.ToString();




                                    // Builds a one-row temp table from the reply. The names cross
                                    // over: simplifiedName lands in INVNAME, mnemonicCode in
                                    // ItemAddCode and model1 in INVSTD. The batch flag is stored
                                    // as fInExcess, which later feeds BatchEnable.
                                    sql = $@"                       select '{SqlFormatValue(ID)}' AS ID,
                                                            '{SqlFormatValue(invcode)}' AS INVCODE,
                                                            '{SqlFormatValue(invStd)}' AS INVNAME,
                                                            '{SqlFormatValue(invname)}' ItemAddCode,
                                                            '{SqlFormatValue(invDrawingNo)}' INVSTD,
                                                            '{SqlFormatValue(invUnitName)}' AS InvUnit,
                                                            '{SqlFormatValue(classCode)}' as ClassCode,
                                                            '{SqlFormatValue(AmountUnit)}' as AmountUnit,
					(case when isnull('{SqlFormatValue(fAssociatedUnit)}','') = '' then '0' else '1' end) AmountEnable, 
                                                            '{SqlFormatValue(ClassName)}' as ClassName,
                                                           1.0 * {SqlNumber(mainUnitCount)} / {SqlNumber(assistUnitCount)} as InvRate,
                                                            '365' as EffectiveDays,
                                                            '{isbatch}' as fInExcess,
                                                            '{isQuality}' as EffectiveEnable,
                                                            '{SqlFormatValue(MTIME)}' as MTIME,
															'0' OverType,
															'0' OverValue,
															'0' OverInType,
															'0' OverInValue,
                                                            '' AS INVDESC,
                                                            '' AS INVEXPORTIMPORT,
                                                            '{SqlFormatValue(invUnit)}' as Default1,'{SqlFormatValue(invclassname)}' as Default2,
                                                            '{OrgCode}' as WorkPoint  INTO #TempINV 
                                                           ";
                                    // Maps each LantaviaInventory column to a source expression
                                    // over #TempINV (alias a) or to a constant; the same
                                    // dictionary feeds the update and then, extended, the insert.
                                    parameters = new Dictionary<string, string>();
                                    parameters.Add("ERPID", "a.ID");
                                    parameters.Add("ItemCode", "a.INVCODE");
                                    parameters.Add("ItemName", "a.INVNAME");
                                    parameters.Add("ItemDesc", "a.INVDESC");
                                    parameters.Add("ItemStd", "a.INVSTD");
                                    parameters.Add("ItemAttribute", "''");
                                    parameters.Add("ItemUnit", "a.InvUnit");
                                    parameters.Add("ItemMainCategoryCode", "a.ClassCode");

                                    parameters.Add("ItemRate", "a.InvRate");
                                    parameters.Add("InvVersion", "''");
                                    parameters.Add("InvBrand", "''");
                                    parameters.Add("EffectiveEnable", "a.EffectiveEnable");
                                    parameters.Add("EffectiveDays", "a.EffectiveDays");

                                    parameters.Add("BatchEnable", "a.fInExcess");
                                    parameters.Add("OverType", "a.OverType");
                                    parameters.Add("OverValue", "a.OverValue");

                                    parameters.Add("LastModificationTime", "a.Mtime");
                                    parameters.Add("ItemType", "'itemtype_finishedproduct'");
                                    parameters.Add("ItemContype", "'item_control_lot'");
                                    parameters.Add("ITEMCONTROLTYPE", "'item_control_nocontrol'");
                                    parameters.Add("ItemDrawingNo", "''");
                                    parameters.Add("Default1", "a.Default1");
                                    parameters.Add("Default2", "a.Default2");

                                    parameters.Add("ItemAddCode", "a.ItemAddCode");




                                    // Update part: existing items are matched by item code within
                                    // this tenant; the left join to the category table does not
                                    // remove rows.
                                    sql = sql + LANTAVIAHelper.UpdateSQL("b", parameters) +
                                    @" #TempINV a
                            INNER JOIN LantaviaInventory b ON a.INVCODE=b.ItemCode  
	left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE b.TenantId='" + TenantId + "' ";



                                    // Added only after the update SQL is built, so the creation
                                    // fields and fixed flags are set on new items and left
                                    // untouched on existing ones.
                                    parameters.Add("LotEnable", "0");
                                    parameters.Add("PrintEnable", "0");
                                    parameters.Add("InvIQC", "0");
                                    parameters.Add("InvFQC", "0");
                                    parameters.Add("CreationTime", "a.MTime");
                                    parameters.Add("CreatorUserId", "'job'");
                                    parameters.Add("CreatorUserName", "'job'");
                                    parameters.Add("TenantId", "'" + TenantId + "'");
                                    // Insert part: only temp rows with no item of that code in
                                    // this tenant are inserted, so an item is written by either
                                    // the update or the insert, not both.
                                    sql = sql + LANTAVIAHelper.InsertSQL("LantaviaInventory", parameters) + @"  #TempINV a
                            LEFT JOIN LantaviaInventory b ON a.INVCODE=b.ItemCode and b.TenantId='" + TenantId + @"'
                            left join LantaviaMainCategoryCode d on b.ItemMainCategoryCode=d.ItemMainCategoryCode and b.TenantId=d.TenantId
                            WHERE 1=1	and b.ItemCode is null  ";

                                    // Dropping the temp table and marking the pending row isin=1
                                    // run in the same batch as the upsert, after it.
                                    sql = sql + @" DROP TABLE #TempINV  update " + YSFThost + @".DBO.ICSMESInventoryList set isin=1 WHERE OrgCode='" + OrgCode + "' and ysid='" + SqlFormatValue(YSID) + "' ";

                                    // Replaces {0} placeholders with the org code; literal braces
                                    // from reply values were doubled earlier so they survive this
                                    // call.
                                    sql = string.Format(sql, OrgCode);
                                    LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);
                                }

                            }
                            else
                            {
                                // A non-200 reply also sets isin=1, storing the reply message in
                                // MSG, so the item is not requested again on later runs.
                                sql = $" update {YSFThost}.DBO.ICSMESInventoryList set isin=1,MSG='{SqlValue(jsoN["message"].ToString())}' WHERE OrgCode='{OrgCode}' and ysid='{SqlValue(YSID)}' ";
                                LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed: the organisation and item loops stop at the first failure,
                // and rows already handled keep their new state.
                log.Error(ex.ToString());
            }
        }
    }
}
