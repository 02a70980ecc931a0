/*
 * Collects production orders audited since the last run and records them in ICSMESMoList with
 * ISIN=0, the flag that LANTAVIAMoG_LanviTro reads as pending. For each ERP entry it reads that
 * entry's last sync time, looks up the remote org id for its org code, then pages through the
 * remote order list 500 records at a time. Each page is deduplicated by id, bulk-copied into
 * ICSMESMoLists, merged into ICSMESMoList, and then ICSMESMoLists is emptied. Only when every page
 * succeeds is the window's end stored as the next start time.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reflection;



using Aspose.Cells;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Security.Cryptography;




using Org.BouncyCastle.Asn1.X509;
using System.Net.NetworkInformation;

using System.Data.SqlClient;
using System.Transactions;
using System.Data.SqlTypes;

using Org.BouncyCastle.Utilities;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAMoG_LanviTroList : IJob
    {
        /// <summary>
        /// Static lock distinct from the detail job's, so runs of this job never overlap each other
        /// but may overlap a detail run.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Request body for the org lookup; code holds the single org code and includeDisabled is
        /// set to true.
        /// </summary>
        public class ORG
        {
            public bool includeDisabled { get; set; }
            public string[] code { get; set; }
        }
        /// <summary>
        /// Request body for the order list; Json.NET writes these public fields under their own
        /// names, so the names are what the API receives.
        /// </summary>
        public class DYS
        {
            public int pageIndex;
            public int pageSize;
            public string status;
            public string orgId;
            public simple simple;
        }
        /// <summary>
        /// Audit-time window; both ends are formatted as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public class simple
        {
            public string open_auditTime_begin;
            public string open_auditTime_end;
        }
        /// <summary>
        /// Only these three properties are read from each record; other JSON properties are ignored
        /// during deserialization.
        /// </summary>
        public class InvLists
        {
            public string id;
            public string code;
            public string productionDepartmentId;
        }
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
        /// An error for one ERP entry is logged and the loop moves on, leaving that entry's stored
        /// time unchanged so the same window is queried again on the next run.
        /// </summary>
        public void Execute()
        {
            try
            {

                string CESC = YSHepler.GetCESCConnectString();
                string db = LANTAVIAHelper.GetConnectString();

                string classpath = this.GetType().Namespace;
                DataTable tenantTable = LANTAVIAHelper.GetERPDB(db);


                foreach (DataRow row in tenantTable.Rows)
                {
                    try
                    {
                    // The ERPDB setting is a format string whose {0} is filled with the org code.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string OrgCode = row["ErpCode"].ToString();
                    string Tenant = row["TenantId"].ToString();
                    // Class name plus org code, so each org keeps its own last-time record.
                    string mothod = this.GetType().Name + OrgCode;

                    ERPDB = string.Format(ERPDB, OrgCode);


                    string ysurl = "";
                    string token = "";
                    List<string> orgarry = new List<string>();

                    token = YSHepler.GetToken();
                    ysurl = YSHepler.GetSELECTURL();


                    DataTable table = YSHepler.GetlastTime(db, classpath, mothod, OrgCode, Tenant, "", "#TempMFR");

                    // The first row's DateTime becomes the start of the query window.
                    string lastTime = table.Rows[0]["DateTime"].ToString();


                    Dictionary<string, string> pars = new Dictionary<string, string>();

                    string ORG = "";
                    ORG YS = new ORG();
                    YS.includeDisabled = true;
                    string[] code = { OrgCode };
                    YS.code = code;

                    string orgJson = JsonConvert.SerializeObject(YS);

                    var orgResult = JObject.Parse(YSHepler.HttpPost(ysurl + "/yonbip/digitalModel/queryOrgFuncList?access_token=" + token, orgJson, "", "POST"));

                    if (((JValue)orgResult["code"]).ToString() == "200")
                    {
                        // Only the first entry of data supplies the org id.
                        ORG = ((JValue)orgResult["data"][0]["orgId"]).ToString();
                    }
                    else throw new Exception(orgResult.ToString());



                    DYS DY = new DYS();
                    DY.pageSize = 500;
                    DY.pageIndex = 1;
                    DY.status = "5";
                    DY.orgId = ORG;

                    simple simp = new simple();
                    simp.open_auditTime_begin = Convert.ToDateTime(lastTime).ToString("yyyy-MM-dd HH:mm:ss");
                    // The window end is captured once and later stored as the next start, so
                    // orders audited after this moment fall into the next run's window.
                    simp.open_auditTime_end = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    DY.simple = simp;
                    string json = JsonConvert.SerializeObject(DY);

                    var result = JObject.Parse(YSHepler.HttpPost(ysurl + "/yonbip/mfg/productionorder/list?access_token=" + token, json, "", "POST"));

                    if (((JValue)result["code"]).ToString() == "200")
                    {
                        List<InvLists> ret = new List<InvLists>();

                        // Grouping by id keeps the first record per id, so the MERGE never sees
                        // two source rows with the same YSID and Org from one page.
                        var distinctUsersById = JsonConvert.DeserializeObject<List<InvLists>>(result["data"]["recordList"].ToString())
    .GroupBy(p => p.id).Select(g => g.First()).ToList();


                        BulkInsertUsers(distinctUsersById, OrgCode, ORG);
                        // Emptied after each page so the next page's bulk copy starts from an
                        // empty ICSMESMoLists.
                        string sql = " delete " + CESC + ".DBO.ICSMESMoLists ";

                        LANTAVIAHelper.ExecuteDate(db, sql);


                        // With an endPageIndex of 3, pages 2 and 3 are fetched here after page 1,
                        // each going through the same stage, merge and delete steps.
                        int endPage = Convert.ToInt32(result["data"]["endPageIndex"].ToString());

                        if (endPage > 1)
                        {
                            for (int i = 2; i <= endPage; i++)
                            {
                                DY.pageIndex = i;
                                json = JsonConvert.SerializeObject(DY);

                                result = JObject.Parse(YSHepler.HttpPost(ysurl + "/yonbip/mfg/productionorder/list?access_token=" + token, json, "", "POST"));
                                if (((JValue)result["code"]).ToString() == "200")
                                {
                                    ret = new List<InvLists>();

                                    distinctUsersById = JsonConvert.DeserializeObject<List<InvLists>>(result["data"]["recordList"].ToString()).GroupBy(p => p.id).Select(g => g.First()).ToList();



                                    BulkInsertUsers(distinctUsersById, OrgCode, ORG);

                                    sql = " delete " + CESC + ".DBO.ICSMESMoLists ";

                                    LANTAVIAHelper.ExecuteDate(db, sql);
                                }
                                else throw new Exception(result.ToString());
                            }

                        }
                    }
                    else throw new Exception(result.ToString());


                    // Selects the window end into #TempMO as MTIME and empties ICSMESMoLists once
                    // more; LANTAVIAHelper.Time receives this text with the class path, method
                    // key, tenant and temp table name.
                    var sql2 = @"select '" + simp.open_auditTime_end + "' MTIME into  #TempMO   delete " + CESC + ".DBO.ICSMESMoLists ";
                    sql2 = LANTAVIAHelper.Time(classpath, mothod, Tenant, sql2, "#TempMO");

                    sql2 += @"  DROP TABLE #TempMO ";
                    // Fills {0} with the org code and {1} with the formatted ERP database name;
                    // this batch is reached only when all pages succeeded.
                    sql2 = string.Format(sql2, OrgCode, ERPDB);

                    LANTAVIAHelper.ExecuteDate(db, sql2);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }



                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }


        }


        /// <summary>
        /// Stages one page of orders and merges it; exceptions are logged and rethrown so the
        /// caller's per-entry catch skips the delete and the time update for that entry.
        /// </summary>
        static void BulkInsertUsers(List<InvLists> users, string WorkPoint, string ORG)
        {
            try
            {
                string connectionString = YSHepler.GetYSString();

                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("YSID", typeof(string));
                dataTable.Columns.Add("Org", typeof(string));
                dataTable.Columns.Add("OrgCode", typeof(string));
                dataTable.Columns.Add("CODE", typeof(string));
                dataTable.Columns.Add("DepCode", typeof(string));
                dataTable.Columns.Add("ISIN", typeof(int));

                foreach (var user in users)
                {
                    // Every row gets the remote org id as Org, the caller's org code as OrgCode
                    // and ISIN 0.
                    dataTable.Rows.Add(user.id, ORG, WorkPoint, user.code, user.productionDepartmentId, 0);
                }

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                    {
                        bulkCopy.DestinationTableName = "ICSMESMoLists";

                        // 映射列
                        bulkCopy.ColumnMappings.Add("YSID", "YSID");
                        bulkCopy.ColumnMappings.Add("Org", "Org");
                        bulkCopy.ColumnMappings.Add("OrgCode", "OrgCode");
                        bulkCopy.ColumnMappings.Add("CODE", "CODE");
                        bulkCopy.ColumnMappings.Add("DepCode", "DepCode");
                        bulkCopy.ColumnMappings.Add("ISIN", "ISIN");

                        // The bulk copy and the MERGE below share one open connection.
                        bulkCopy.WriteToServer(dataTable);

                    }

                    // 使用 MERGE 语句同步数据
                    string mergeQuery = @"
                        MERGE INTO ICSMESMoList AS Target
                        USING ICSMESMoLists AS Source
                        ON Target.YSID = Source.YSID and Target.Org = Source.Org
                        WHEN MATCHED THEN
                        UPDATE SET Target.ISIN = 0
                        WHEN NOT MATCHED BY TARGET THEN
                        INSERT (YSID, Org, ISIN,OrgCode,CODE,DepCode)
                        VALUES (Source.YSID, Source.Org,0, Source.OrgCode,Source.CODE,Source.DepCode);";

                    // Matching on YSID and Org, an existing order has ISIN reset to 0 so it is
                    // fetched again, and a new one is inserted with ISIN 0; with no clause for
                    // unmatched target rows, orders absent from the page stay as they are.
                    using (SqlCommand command = new SqlCommand(mergeQuery, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;

            }
        }
    }

}
