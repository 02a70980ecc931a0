/*
 * Lists the BOMs changed since the last run for each tenant and queues their ids for the detail
 * sync. For each row from LANTAVIAHelper.GetERPDB it resolves the organisation id of the ErpCode.
 * It then pages through the BOM list endpoint over a pubts window running from the stored last
 * time to now. Each page goes to BulkInsertUsers, which bulk-copies it into the ICSMESBOMLists
 * staging table and merges it into ICSMESBOMList with ISIN 0. Only when every page succeeds is the
 * window end handed to LANTAVIAHelper.Time in #TempINV.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using static BrilaTro.FromERP.U8.LANTAVIAInventory_LanviTro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices.ComTypes;
using MySql.Data.MySqlClient;
using log4net;
using static BrilaTro.FromERP.U8.LantaviaMainCategoryCode_LanviTroList;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaSBom_LanviTroList : IJob
    {
        /// <summary>
        /// This is the request body for the organisation lookup. includeDisabled is set true so
        /// that disabled organisations still match, and code carries the single ErpCode.
        /// </summary>
        public class ORG
        {
            public Boolean includeDisabled { get; set; }
            public string[] code { get; set; }
        }
         /// <summary>
         /// This is serialised as the list request body. simple carries the pubts window, and
         /// pageIndex is the only field changed between pages.
         /// </summary>
         public class DYS
        {
            public int pageIndex;
            public int pageSize;
            public int status;
            public string orgId;
            public int versionScope;
            public int bomType;
            public DYSs simple;
        }
        public class DYSs
        {
            public string open_pubts_begin;
            public string open_pubts_end;
        }
        /// <summary>
        /// Only id, orgId and code are read from each recordList entry. Other JSON properties are
        /// ignored during deserialisation.
        /// </summary>
        public class InvLists
        {
            public string id;
            public string orgId;
            public string code;
        }
        /// <summary>
        /// Static, so overlapping triggers of this job in one process wait for each other.
        /// </summary>
        private static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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

        public void Execute()
        {
            try
            {
              

                // The value is used as the database prefix of the staging table in the delete
                // statements.
                string YSFThost = YSHepler.GetCESCConnectString();
                string lantaviaConnectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(lantaviaConnectString);
                foreach (DataRow row in dt.Rows)
                {
                    // The setting is read inside the loop and formatted with this tenant's ERP
                    // code, so any {0} in it takes the code. The result is later passed as {1} to
                    // the final string.Format.
                    var configString = LANTAVIAHelper.GetConfigString()["ERPDB"];//配置 连接 ERP 数据库
                    string ERPCODE = row["ErpCode"].ToString();
                    string TenantId = row["TenantId"].ToString();
                    // This key scopes the stored time per job and tenant. For example, ERP code
                    // 1001 gives "LantaviaSBom_LanviTroList1001".
                    string KEY = this.GetType().Name + ERPCODE;

                    configString = string.Format(configString, ERPCODE);
                    
                    string uri = "";
                    string token = "";


                    // The token and URL are requested again for each tenant.
                    token = YSHepler.GetToken();
                    uri = YSHepler.GetSELECTURL();
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    string orgId = "";
                    //查询组织
                    ORG YSorg = new ORG();
                    YSorg.includeDisabled = true;
                    string[] codes = new string[1];
                    codes[0] = ERPCODE;
                    YSorg.code = codes;
                    string ser = JsonConvert.SerializeObject(YSorg);
                    // orgId is taken from the first element of data. A non-200 reply is logged,
                    // and the tenant is skipped before its time step is reached.
                    JObject jsoN11 = JObject.Parse(YSHepler.HttpPost(uri + "/yonbip/digitalModel/queryOrgFuncList?access_token=" + token, ser, "", "POST"));
                    if (jsoN11["code"].ToString() == "200")
                    {
                        orgId = jsoN11["data"][0]["orgId"].ToString();
                    }
                    else
                    {
                        log.Error(jsoN11.ToString());
                        continue;
                    }
                    DYS DYSS = new DYS();
                    List<DYSs> DYSSS = new List<DYSs>();
                    // endTime is captured before the first list request. It serves both as the
                    // window's upper bound and as the value handed to the time step, so the next
                    // window starts where this one ended.
                    string endTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The first row's DateTime column is the window start. Convert.ToDateTime
                    // reparses it so it can be reformatted to the same yyyy-MM-dd HH:mm:ss pattern
                    // as endTime.
                    string lastTime = YSHepler.GetlastTime(lantaviaConnectString, nameSpace, KEY, ERPCODE, TenantId, "", "#TempINV").Rows[0]["DateTime"].ToString();
                    // Each page holds 500 records. bomType, status and versionScope are fixed
                    // filter values sent unchanged with every page.
                    DYSS.pageSize = 500;
                    DYSS.pageIndex = 1;
                    DYSS.bomType = 1;
                    DYSS.status = 1;
                    DYSS.versionScope = 0;
                    DYSS.orgId = orgId;
                    DYSs ddd = new DYSs();

                    ddd.open_pubts_begin = Convert.ToDateTime(lastTime).ToString("yyyy-MM-dd HH:mm:ss");
                    ddd.open_pubts_end = endTime;
                    DYSS.simple = ddd;

                    string jso = JsonConvert.SerializeObject(DYSS);
                    JObject listResponse = JObject.Parse(YSHepler.HttpPost(uri + "/yonbip/mfg/v1.0/bom/list?access_token=" + token, jso, "", "POST"));

                    string sql = "";
                    bool pagesOk = true;
                    if (listResponse["code"].ToString() == "200")
                    {
                        List<InvLists> users = new List<InvLists>();
                       

                        var records = listResponse["data"]["recordList"].ToString();
                        // Keeps the first entry per id. For example, ids A, A, B give two rows.
                        // Two staged rows with one YSID would either both match one target row,
                        // which MERGE rejects, or be inserted twice.
                        users = JsonConvert.DeserializeObject<List<InvLists>>(records)
              .GroupBy(p => p.id)  // 按 id 分组
              .Select(g => g.First())  // 取每个 id 的第一条记录
              .ToList();
                        //批量保存
                        BulkInsertUsers(users, ERPCODE, orgId);
                        // Clears the staging table once its rows are merged, so each page's merge
                        // sees only that page.
                        sql = " delete " + YSFThost + @".DBO.ICSMESBOMLists ";

                        LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);
                        // endPageIndex is the last page number. For example, 3 makes the loop
                        // below request pages 2 and 3 with the same body apart from pageIndex.
                        int pageCount = Convert.ToInt32(listResponse["data"]["endPageIndex"].ToString());
                        if (pageCount > 1)
                        {
                            for (int i = 2; i <= pageCount; i++)
                            {
                                users = new List<InvLists>();
                                DYSS.pageIndex = i;
                                jso = JsonConvert.SerializeObject(DYSS);
                                listResponse = JObject.Parse(YSHepler.HttpPost(uri + "/yonbip/mfg/v1.0/bom/list?access_token=" + token, jso, "", "POST"));

                                if (listResponse["code"].ToString() == "200")
                                {
                                    records = listResponse["data"]["recordList"].ToString();
                                    users = JsonConvert.DeserializeObject<List<InvLists>>(records)
          .GroupBy(p => p.id)  // 按 id 分组
          .Select(g => g.First())  // 取每个 id 的第一条记录
          .ToList();
                                    //批量保存
                                    BulkInsertUsers(users, ERPCODE, orgId);
                                    sql = " delete " + YSFThost + @".DBO.ICSMESBOMLists ";

                                    LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);
                                }
                                else
                                {
                                    // Paging stops at the first failed page. Pages already merged
                                    // stay merged, and their entries are listed again on the next
                                    // run.
                                    pagesOk = false;
                                    break;
                                }
                            }

                        }
                    }
                    else
                    {
                        pagesOk = false;
                    }

                    // When any page failed, endTime is not handed to LANTAVIAHelper.Time for this
                    // tenant. listResponse holds the failing reply for the log.
                    if (!pagesOk)
                    {
                        log.Error(listResponse.ToString());
                        continue;
                    }

                    // #TempINV carries endTime as MTIME for the SQL that LANTAVIAHelper.Time adds.
                    // The batch also clears the staging table once more.
                    sql = @"select '" + endTime + @"' MTIME into  #TempINV" +
                          @"   delete " + YSFThost + @".DBO.ICSMESBOMLists ";
                    sql = LANTAVIAHelper.Time(nameSpace, KEY, TenantId, sql, "#TempINV");
                    sql = sql + @"  DROP TABLE #TempINV ";

                   
                    // Fills {0} with the ERP code and {1} with the formatted ERPDB setting
                    // wherever the assembled text contains them.
                    sql = string.Format(sql, ERPCODE, configString);

                    LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// WorkPoint becomes OrgCode, ORG becomes Org, and each record's own orgId becomes
        /// CreateOrg. Every staged row starts with ISIN 0. The method opens its own connection from
        /// YSHepler.GetYSString.
        /// </summary>
        private static void BulkInsertUsers(List<InvLists> users, string WorkPoint,string ORG)
        {
            try
            {
                string YSFThost = YSHepler.GetYSString();
                DataTable userDataTable = new DataTable();
                userDataTable.Columns.Add("YSID", typeof(string));
                userDataTable.Columns.Add("Org", typeof(string));
                userDataTable.Columns.Add("OrgCode", typeof(string));
                userDataTable.Columns.Add("CreateOrg", typeof(string));
                userDataTable.Columns.Add("CODE", typeof(string));
                userDataTable.Columns.Add("ISIN", typeof(int));

                foreach (var user in users)
                {
                    userDataTable.Rows.Add(
                        user.id,
                        ORG,
                        WorkPoint,
                        user.orgId,
                        user.code,
                         0
                        );
                }
                // 创建SqlBulkCopy实例并执行批量插入
                using (SqlConnection connection = new SqlConnection(YSFThost))
                {
                    connection.Open();

                    // The explicit mappings bind the DataTable columns to the staging columns by
                    // name rather than by position.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                    {
                        //// 指定临时表名
                        bulkCopy.DestinationTableName = "ICSMESBOMLists";

                        // 列名映射
                        bulkCopy.ColumnMappings.Add("YSID", "YSID");
                        bulkCopy.ColumnMappings.Add("Org", "Org");
                        bulkCopy.ColumnMappings.Add("OrgCode", "OrgCode");
                        bulkCopy.ColumnMappings.Add("CreateOrg", "CreateOrg");
                        bulkCopy.ColumnMappings.Add("CODE", "CODE");
                        bulkCopy.ColumnMappings.Add("ISIN", "ISIN");

                        bulkCopy.WriteToServer(userDataTable);
                    }

                    // Matches on YSID and Org. An existing entry only has ISIN reset to 0, and a
                    // new one is inserted with ISIN 0; both cases queue the BOM for
                    // LantaviaSBom_LanviTro. Target rows absent from the page are left unchanged.
                    string mergeQuery = @"
                        MERGE INTO ICSMESBOMList AS Target
                        USING ICSMESBOMLists AS Source
                        ON Target.YSID = Source.YSID and Target.Org = Source.Org
                        WHEN MATCHED THEN
                        UPDATE SET Target.ISIN = 0
                        WHEN NOT MATCHED BY TARGET THEN
                        INSERT (YSID, Org, ISIN,OrgCode,CreateOrg,CODE)
                        VALUES (Source.YSID, Source.Org,0, Source.OrgCode,Source.CreateOrg,Source.CODE);";
                    using (SqlCommand command = new SqlCommand(mergeQuery, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows, so the caller's outer catch ends the whole run, and any remaining
                // pages and tenants wait for the next trigger.
                log.Error(ex.ToString());
                throw;
            }
        }
    }
}
