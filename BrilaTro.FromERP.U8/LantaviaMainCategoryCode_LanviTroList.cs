/*
 * Syncs the remote management-class tree into LantaviaMainCategoryCode for every ERP organisation.
 * For each organisation it looks up the remote orgId by code, reads the last sync time and
 * requests the class tree for the window up to now. Each returned node gets one SQL batch that
 * stages it in a temp table, updates the matching category for the tenant and inserts it when
 * absent. Errors are logged per organisation, so one failure does not stop the others.
 * BulkInsertUsers stages item references through SqlBulkCopy and merges them into
 * ICSMESInventoryList with ISIN 0, the value the inventory job treats as pending.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static BrilaTro.FromERP.U8.LANTAVIAInventory_LanviTro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaMainCategoryCode_LanviTroList : IJob
    {
        /// <summary>
        /// Separate from the inventory job's lock, so this job and that one can run at the same
        /// time; only overlapping runs of this job are serialised.
        /// </summary>
        private static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public class ORG
        {
            public Boolean includeDisabled { get; set; }
            public string[] code { get; set; }
        }
        public class DYS
        {
            public int pageIndex;
            public int pageSize;
            public string beginTime;
            public string endTime;
            public string orgId;
            public string orgCode;
            public DYSs simple;
        }
        public class DYSs
        {
            public string pubts;
        }
        public class InvLists
        {
            public string id;
            public string createOrgId;
            public string code;
        }
        /// <summary>
        /// Scheduler entry point; the lock keeps overlapping triggers of this job sequential, and
        /// anything thrown is logged.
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
        /// Doubles single quotes for use inside a SQL literal; null stays null.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Also doubles braces, since each batch is later passed through string.Format with the ERP
        /// code.
        /// </summary>
        private static string SqlFormatValue(string value)
        {
            return SqlValue(value)?.Replace("{", "{{").Replace("}", "}}");
        }

        public void Execute()
        {
            try
            {
                string YSFThost = YSHepler.GetCESCConnectString();
                string lantaviaConnectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(lantaviaConnectString);
                foreach (DataRow row in dt.Rows)
                {
                    // Per-organisation try: an exception for one ERP code is logged and the loop
                    // moves on to the next.
                    try
                    {
                    var configString = LANTAVIAHelper.GetConfigString()["ERPDB"];//配置 连接 ERP 数据库
                    string ERPCODE = row["ErpCode"].ToString();
                    string TenantId = row["TenantId"].ToString();
                    // Per-organisation key (class name plus ERP code) passed to the last-time
                    // lookup, so each organisation keeps its own sync position.
                    string KEY = this.GetType().Name + ERPCODE;

                    configString = string.Format(configString, ERPCODE);
                    
                    string uri = "";
                    string token = "";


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
                    JObject jsoN11 = JObject.Parse(YSHepler.HttpPost(uri + "/yonbip/digitalModel/queryOrgFuncList?access_token=" + token, ser, "", "POST"));
                    if (jsoN11["code"].ToString() == "200")
                    {
                        // Only the first match's orgId is used; on a non-200 reply orgId stays
                        // empty and is still sent in the tree request.
                        orgId = jsoN11["data"][0]["orgId"].ToString();
                    }

                    List<DYSs> DYSSS = new List<DYSs>();
                    string endTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The first row's DateTime column gives the window start; an empty result
                    // throws on Rows[0] and skips this organisation.
                    string lastTime = YSHepler.GetlastTime(lantaviaConnectString, nameSpace, KEY, ERPCODE, TenantId, "", "#TempItemCategory").Rows[0]["DateTime"].ToString();
                    DYS D = new DYS();
                    // A single request for page 1 with up to 500 nodes.
                    D.pageSize = 500;
                    D.pageIndex = 1;
                    // Convert.ToDateTime parses with the current culture, and both ends of the
                    // window are sent as yyyy-MM-dd HH:mm:ss.
                    D.beginTime = Convert.ToDateTime(lastTime).ToString("yyyy-MM-dd HH:mm:ss");
                    D.endTime = endTime;
                    D.orgId = orgId;
                    D.orgCode = ERPCODE;

                    string jso = JsonConvert.SerializeObject(D);
                    string listResponse = YSHepler.HttpPost(uri + "/yonbip/digitalModel/managementclass/newtree?access_token=" + token, jso, "", "POST");
                    string sql = "";

                    JObject jsoN1 = JObject.Parse(listResponse);
                    if (jsoN1["code"].ToString() == "200")
                    {
                        
                      
                        // Each node is written by its own SQL batch, so a failure midway leaves
                        // earlier nodes stored and skips the rest of this organisation.
                        foreach (JToken r in jsoN1["data"])
                        {

                            
                            string ID = r["id"]?.ToString();

                            string categoryCode = r["code"]?.ToString();

                            string categoryName = r["name"]?["simplifiedName"]?.ToString();

                            string parentCode = r["parentCode"]?.ToString();
                            // One-row temp table per node; MTime is the database server's
                            // getdate(), not a time taken from the reply.
                            sql = @"select '" + SqlFormatValue(categoryCode) + @"' as ItemMainCategoryCode
                                    ,'" + SqlFormatValue(categoryName) + @"' as ItemMainCategoryName
                                    ,'' as ItemMainCategoryDesc
                                    ,getdate()  MTime
                                    ,'" + SqlFormatValue(parentCode) + @"' parentCode
                                    ,'" + TenantId + @"' TenantId
                                      INTO #TempItemCategory

                                   IF NOT EXISTS(SELECT * FROM #TempItemCategory)
return
                                                           ";
                            // Column-to-expression map over #TempItemCategory (alias a); PCode
                            // takes the parent code, so the tree shape is kept through code
                            // references.
                            parameters = new Dictionary<string, string>();
                            parameters.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                            parameters.Add("ItemMainCategoryName", "a.ItemMainCategoryNAME");
                            parameters.Add("ItemMainCategoryDesc", "a.ItemMainCategoryDesc");
                            parameters.Add("LastModificationTime", "a.MTime");
                            parameters.Add("PCode", "a.parentCode");
                            parameters.Add("ItemType", "'itemtype_finishedproduct'");
                            parameters.Add("ItemContype", "'item_control_nocontrol'");
                            parameters.Add("ITEMCONTROLTYPE", "'item_control_nocontrol'");


                            // Update part: categories are matched by code within this tenant only.
                            sql = sql + LANTAVIAHelper.UpdateSQL("b", parameters) + @" #TempItemCategory a
                            INNER JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode and b.TenantId='" + TenantId + @"'
                            WHERE a.TenantId='" + TenantId + @"' ";
                            // Creation and tenant fields are added after the update SQL is built,
                            // so they are set only on inserted rows.
                            parameters.Add("CreationTime", "a.MTime");
                            parameters.Add("CreatorUserId", "'job'");
                            parameters.Add("CreatorUserName", "'job'");
                            parameters.Add("TenantId", "'" + TenantId + "'");
                            // Insert part: only codes with no existing category in this tenant are
                            // inserted.
                            sql = sql + LANTAVIAHelper.InsertSQL("LantaviaMainCategoryCode", parameters) + @"  #TempItemCategory a
                            LEFT JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode and b.TenantId='" + TenantId + @"'
                            WHERE 1=1	and b.ItemMainCategoryCode is null  ";

                            sql = sql + @" DROP TABLE #TempItemCategory  ";

                            // Fills {0} placeholders with the ERP code; braces from node values
                            // were doubled earlier and come back as single braces.
                            sql = string.Format(sql, ERPCODE);
                            LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);
                        }
                    }
                    }
                    catch (Exception exRow)
                    {
                        log.Error(exRow.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Writes item references for one organisation into the staging table ICSMESInventoryLists,
        /// then merges the staging table into ICSMESInventoryList.
        /// </summary>
        private static void BulkInsertUsers(List<InvLists> users, string WorkPoint, string ORG)
        {
            try
            {
                string YSFThost = YSHepler.GetYSString();

                // Column order here must match the argument order of Rows.Add below; ISIN is 0 for
                // every row.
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
                        user.createOrgId,
                        user.code,
                         0
                        );
                }
                // 创建SqlBulkCopy实例并执行批量插入
                using (SqlConnection connection = new SqlConnection(YSFThost))
                {
                    connection.Open();

                    // The bulk copy uses the same open connection as the merge that follows it.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                    {
                        //// 指定临时表名
                        bulkCopy.DestinationTableName = "ICSMESInventoryLists";

                        // 列名映射
                        bulkCopy.ColumnMappings.Add("YSID", "YSID");
                        bulkCopy.ColumnMappings.Add("Org", "Org");
                        bulkCopy.ColumnMappings.Add("OrgCode", "OrgCode");
                        bulkCopy.ColumnMappings.Add("CreateOrg", "CreateOrg");
                        bulkCopy.ColumnMappings.Add("CODE", "CODE");
                        bulkCopy.ColumnMappings.Add("ISIN", "ISIN");

                        bulkCopy.WriteToServer(userDataTable);
                    }

                    // Matches on YSID and Org across the whole staging table. A known item is
                    // reset to ISIN 0 so the inventory job picks it up again; for example, YSID
                    // "A" in org "X" with ISIN 1 goes back to 0. An unknown item is inserted with
                    // ISIN 0.
                    string mergeQuery = @"
                        MERGE INTO ICSMESInventoryList AS Target
                        USING ICSMESInventoryLists AS Source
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
                // Errors are logged and not returned, so a caller cannot tell whether the rows
                // reached ICSMESInventoryList.
                log.Error(ex.ToString());
            }
        }
    }
}
