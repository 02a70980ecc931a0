/*
 * Pulls product records changed since the last sync time from a cloud system's paged list endpoint
 * and merges them into ICSMESInventoryList for each ERP account row that LANTAVIAHelper.GetERPDB
 * returns. For each account it first looks up the cloud organisation id by account code. It then
 * requests pages of 500 records. Each page is bulk-copied into the ICSMESInventoryLists staging
 * table, merged by BulkInsertUsers, and the staging table is emptied again. Only when every page
 * succeeds does it build a #TempINV table holding the window end time and run the batch that
 * LANTAVIAHelper.Time makes from it. Quartz enters through Execute(IJobExecutionContext), which
 * runs one sync at a time behind a static lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    using log4net;
    using log4net.Util;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Reflection;

    /// <summary>
    /// 库存同步 
    /// </summary>
    public class LANTAVIAInventory_LanviTroList : IJob
    {

        /// <summary>
        /// Static, so every instance of this job in the process shares it, and overlapping triggers
        /// run one after another instead of in parallel.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; any exception is logged here and not passed on to the scheduler.
        /// </summary>
        public void Execute(IJobExecutionContext context)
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
        /// The try encloses the whole account loop, so an exception for one account (for example
        /// one rethrown by BulkInsertUsers) ends the run for all later accounts, while a non-200
        /// cloud response only skips the current account.
        /// </summary>
        public void Execute()
        {
            try
            {
                // strCE is used below only as a database-name prefix in the staging delete, not as
                // a connection.
                string strCE = YSHepler.GetCESCConnectString();
                string conn = LANTAVIAHelper.GetConnectString();
                // The namespace, together with jobitemcode (class name plus account code), forms
                // the key passed to GetlastTime and LANTAVIAHelper.Time for this account's sync
                // time.
                string jobitem = this.GetType().Namespace;
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(conn).Rows)//获取需要执行的账套
                {
                    string sqlstr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string Item_ErpCode = dr["ErpCode"].ToString();//获取ERP账套号
                    string item_TenantId = dr["TenantId"].ToString();//获取ERP账套号
                    string jobitemcode = this.GetType().Name + Item_ErpCode;
                    // The ERPDB config value is a template whose {0} becomes the account code; the
                    // result later fills {1} in the final batch.
                    sqlstr = string.Format(sqlstr, Item_ErpCode);

                    string selectUrl = "";
                    string token = "";
                    // A new token is requested for each account.
                    token = YSHepler.GetToken();//获取云上系统令牌
                    selectUrl = YSHepler.GetSELECTURL();
                    Dictionary<string, string> requestTmp = new Dictionary<string, string>();
                    string Id = "";
                    // includeDisabled lets disabled organisations match too; the account code is
                    // sent as a one-element code filter.
                    ORG org = new ORG();
                    org.includeDisabled = true;
                    string[] codeA = new string[] { Item_ErpCode };
                    org.code = codeA;
                    string requestStrTmp = JsonConvert.SerializeObject(org);
                    JObject orgResult = JObject.Parse(YSHepler.HttpPost(selectUrl + "/yonbip/digitalModel/queryOrgFuncList?access_token=" + token + "", requestStrTmp, "", "POST"));
                    // Only the first returned organisation's orgId is used. A 200 response with an
                    // empty data array makes the index throw, which ends the whole run.
                    if (orgResult["code"].ToString() == "200")
                    {
                        Id = orgResult["data"][0]["orgId"].ToString();
                    }
                    else
                    {
                        log.Error(orgResult.ToString());
                        continue;
                    }
                    DYS dys = new DYS();
                    List<DYSs> a = new List<DYSs>();
                    // Captured before any page request; this value, not the finish time, is what
                    // the final batch stores in #TempINV as MTIME.
                    string strTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");//当前系统时间
                    string strBeginTime = YSHepler.GetlastTime(conn, jobitem, jobitemcode, Item_ErpCode, item_TenantId, "", "#TempINV").Rows[0]["DateTime"].ToString();//log表上次同步时间
                    dys.pageSize = 500;
                    dys.pageIndex = 1;
                    // Parsing and reformatting puts the begin time in the same yyyy-MM-dd HH:mm:ss
                    // form as the end time; an unparsable stored value throws.
                    dys.beginTime = Convert.ToDateTime(strBeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                    dys.endTime = strTime;
                    string requestStrTmp2 = JsonConvert.SerializeObject(dys);
                    JObject listResult = JObject.Parse(YSHepler.HttpPost(selectUrl + "/yonbip/digitalModel/product/integration/querylist?access_token=" + token + "", requestStrTmp2, "", "POST"));
                    string strSQl;
                    bool synced = true;
                    if (listResult["code"].ToString() == "200")//判断云上系统状态 
                    {

                        List<InvLists> invLists = new List<InvLists>();
                        // Records that repeat an id within a page keep only the first, because a
                        // SQL Server MERGE fails when two source rows match the same target row;
                        // repeats across pages are harmless since each page is merged on its own.
                        invLists = JsonConvert.DeserializeObject<List<InvLists>>(listResult["data"]["recordList"].ToString()).GroupBy(p => p.id).Select(g => g.First()).ToList();
                        BulkInsertUsers(invLists, Item_ErpCode, Id);
                        // The staging table has to be emptied after every merge, because the MERGE
                        // reads the whole table and leftover rows would be merged again with the
                        // next page.
                        string sqls = " delete " + strCE + ".DBO.ICSMESInventoryLists ";
                        LANTAVIAHelper.ExecuteDate(conn, sqls);
                        // endPageIndex is the last page number; with 0 or 1 no further request is
                        // made. If it is 3, the loop requests pages 2 and 3 with the same time
                        // window.
                        int num = Convert.ToInt32(listResult["data"]["endPageIndex"].ToString());
                        if (num > 1)
                        {
                            for (int i = 2; i <= num; i++)
                            {
                                dys.pageIndex = i;//页码
                                requestStrTmp2 = JsonConvert.SerializeObject(dys);
                                listResult = JObject.Parse(YSHepler.HttpPost(selectUrl + "/yonbip/digitalModel/product/integration/querylist?access_token=" + token + "", requestStrTmp2, "", "POST"));
                                if (listResult["code"].ToString() == "200")//判断云上系统状态
                                {
                                    List<InvLists> invLists2 = new List<InvLists>();
                                    invLists2 = JsonConvert.DeserializeObject<List<InvLists>>(listResult["data"]["recordList"].ToString()).GroupBy(p => p.id).Select(g => g.First()).ToList();
                                    BulkInsertUsers(invLists2, Item_ErpCode, Id);
                                    sqls = " delete " + strCE + ".DBO.ICSMESInventoryLists ";
                                    LANTAVIAHelper.ExecuteDate(conn, sqls);

                                }
                                else
                                {
                                    // Pages merged before the failure stay merged; only the final
                                    // time batch is skipped.
                                    synced = false;
                                    break;
                                }
                            }

                        }
                    }
                    else
                    {
                        synced = false;
                    }
                    if (!synced)
                    {
                        // When the loop broke early, listResult holds the failing page's response,
                        // so that is what gets logged.
                        log.Error(listResult.ToString());
                        continue;
                    }

                    // #TempINV carries the window end time as MTIME for LANTAVIAHelper.Time; the
                    // staging table is emptied once more in the same batch.
                    strSQl = "select '" + strTime + "' MTIME into  #TempINV   delete " + strCE + ".DBO.ICSMESInventoryLists ";
                    strSQl = LANTAVIAHelper.Time(jobitem, jobitemcode, item_TenantId, strSQl, "#TempINV");
                    strSQl += "  DROP TABLE #TempINV ";
                    // Fills {0} with the account code and {1} with the resolved ERPDB value
                    // wherever they occur in the combined batch.
                    strSQl = string.Format(strSQl, Item_ErpCode, sqlstr);
                    LANTAVIAHelper.ExecuteDate(conn, strSQl);

                }
            }
            catch (Exception ex)
            {

                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Adds one page of records to the staging table with SqlBulkCopy, then merges the whole
        /// staging table into ICSMESInventoryList on the same connection, keyed by YSID and Org.
        /// Matching rows get ISIN reset to 0, and new pairs are inserted with ISIN 0. WorkPoint is
        /// stored as OrgCode and ORG as Org. Errors are logged and rethrown, so Execute stops.
        /// </summary>
        private static void BulkInsertUsers(List<InvLists> users, string WorkPoint, string ORG)
        {

            try
            {
                // Connection string from YSHepler.GetYSString, not the one Execute uses to delete
                // the staging rows.
                string strCE = YSHepler.GetYSString();
                DataTable usersTable = new DataTable();
                usersTable.Columns.Add("YSID", typeof(string));
                usersTable.Columns.Add("Org", typeof(string));
                usersTable.Columns.Add("OrgCode", typeof(string));
                usersTable.Columns.Add("CreateOrg", typeof(string));
                usersTable.Columns.Add("CODE", typeof(string));
                usersTable.Columns.Add("ISIN", typeof(int));


                foreach (var user in users)
                {
                    usersTable.Rows.Add(
                        user.id,
                        ORG,
                        WorkPoint,
                        user.createOrgId,
                        user.code,
                        0
                    );
                }

                using (var connection = new SqlConnection(strCE))
                {
                    connection.Open();

                    using (var bulkCopy = new SqlBulkCopy(connection))
                    {
                        // Unqualified table name, so it resolves in the default database of this
                        // connection.
                        bulkCopy.DestinationTableName = "ICSMESInventoryLists";
                        bulkCopy.ColumnMappings.Add("YSID", "YSID");
                        bulkCopy.ColumnMappings.Add("Org", "Org");
                        bulkCopy.ColumnMappings.Add("OrgCode", "OrgCode");
                        bulkCopy.ColumnMappings.Add("CreateOrg", "CreateOrg");
                        bulkCopy.ColumnMappings.Add("CODE", "CODE");
                        bulkCopy.ColumnMappings.Add("ISIN", "ISIN");
                        bulkCopy.WriteToServer(usersTable);
                    }
                    using (var command = new SqlCommand(@"
                        MERGE INTO ICSMESInventoryList AS Target
                        USING ICSMESInventoryLists AS Source
                        ON Target.YSID = Source.YSID and Target.Org = Source.Org
                        WHEN MATCHED THEN
                        UPDATE SET Target.ISIN = 0
                        WHEN NOT MATCHED BY TARGET THEN
                        INSERT (YSID, Org, ISIN,OrgCode,CreateOrg,CODE)
                        VALUES (Source.YSID, Source.Org,0, Source.OrgCode,Source.CreateOrg,Source.CODE);", connection))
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

        /// <summary>
        /// Request body for queryOrgFuncList; Newtonsoft serialises the property names exactly as
        /// written.
        /// </summary>
        public class ORG
        {


            public bool includeDisabled { get; set; }
            public string[] code { get; set; }


        }

        /// <summary>
        /// Request body for the paged product query, with both times as yyyy-MM-dd HH:mm:ss
        /// strings; this job never sets simple, so it goes out as null.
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
        /// <summary>
        /// Holds only the three response fields this job stores; Newtonsoft skips any other JSON
        /// properties when deserialising.
        /// </summary>
        public class InvLists
        {
            public string id;
            public string createOrgId;
            public string code;
        }


    }
}
