/*
 * Fills the LantaviaSBom table with BOM component lines fetched one BOM at a time from a remote
 * API. For each tenant row from LANTAVIAHelper.GetERPDB it reads that ErpCode's ICSMESBOMList
 * entries with isin=0 and requests each BOM's detail by YSID. For every component it then runs one
 * SQL batch that stages the values in #TempBOM, updates matching LantaviaSBom rows, inserts new
 * ones and closes the entry. LantaviaSBom_LanviTroList merges into a table of that name with ISIN
 * 0, which is how entries come back into this queue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Quartz;
using System.Reflection;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace BrilaTro.FromERP.U8
{
    // <summary>
    // SBOM  BOM资料 → LantaviaSBOM
    // </summary>
    public class LantaviaSBom_LanviTro : IJob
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
        /// Static, so runs of this job class in one process are serialised.
        /// </summary>
        private static object key = new object();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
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
        public class InvList
        {
            public string ID;
            public string WorkPointID;

        }
        public class DetilBody
        {
            public string id;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, which concatenates as an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Also doubles braces, because the whole batch later goes through string.Format. For
        /// example, "A{1}" becomes "A{{1}}" here and "A{1}" after formatting, instead of being read
        /// as a placeholder or raising FormatException.
        /// </summary>
        private static string EscapeFormatLiteral(string value)
        {
            return EscapeLiteral(value)?.Replace("{", "{{").Replace("}", "}}");
        }
        /// <summary>
        /// BOM同步
        /// </summary>
        public void Execute()
        {
            try
            {

                // The value is placed before ".DBO." to qualify ICSMESBOMList in every statement
                // below, so it acts as a database name, not as a connection string.
                string TestConn = YSHepler.GetCESCConnectString();
                string Url = "";
                string token = "";
                // The token and base URL are fetched once per run and reused for every tenant and
                // BOM.
                token = YSHepler.GetToken();
                Url = YSHepler.GetSELECTURL();

                Dictionary<string, string> dic = new Dictionary<string, string>();

                string conn = BrilaTro.FromERP.LANTAVIAHelper.GetConnectString();

                string classname = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Namespace;

                DataTable dt = LANTAVIAHelper.GetERPDB(conn);

                foreach (DataRow dr in dt.Rows)
                {
                    string OrgCode = dr["ErpCode"].ToString();
                    string ERPID = dr["ErpID"].ToString();
                    string BAccountID = dr["TenantId"].ToString();

                    // Only entries with isin=0 are read. Each one is either deleted or set to 1
                    // below, so a BOM is requested once until the list job resets it.
                    string SQLList = @"SELECT * FROM " + TestConn + @".DBO.ICSMESBOMList WHERE OrgCode='" + OrgCode + @"' and isin=0";
                    DataTable DTList = LANTAVIAHelper.ExecuteTable(conn, SQLList);
                    if (DTList != null && DTList.Rows.Count > 0)
                    {
                        foreach (DataRow drs in DTList.Rows)
                        {
                            string ysid = drs["YSID"].ToString();

                            string CreateOrg = drs["CreateOrg"].ToString();
                            // A 200 ms pause precedes every detail request. With 300 queued
                            // entries, that adds about 60 seconds to a run.
                            System.Threading.Thread.Sleep(200);
                            string JObStr = YSHepler.PostByTokenGet(Url + "/yonbip/mfg/bom/detail?access_token=" + token + "&id=" + ysid, dic, "");
                            JObject JObbomComponent = JObject.Parse(JObStr);
                            if (JObbomComponent["code"].ToString() == "200")
                            {
                                // A BOM with no components is removed from the queue instead of
                                // being closed. EscapeLiteral is enough here because this
                                // statement is not passed to string.Format.
                                if (JObbomComponent["data"]["bomComponent"] == null)
                                {
                                    SQLList = @" DELETE " + TestConn + @".DBO.ICSMESBOMList  WHERE OrgCode='" + OrgCode + @"' and ysid='" + EscapeLiteral(ysid) + @"' ";
                                    LANTAVIAHelper.ExecuteDate(conn, SQLList);
                                    continue;
                                }

                                // Each component gets its own batch and database round trip. The
                                // BOM's code and versionCode are repeated on every component row.
                                foreach (JObject productJoject in JObbomComponent["data"]["bomComponent"])
                                {
                                    string ErpId = EscapeFormatLiteral(productJoject["id"]?.ToString());
                                    string bomCode = EscapeFormatLiteral(JObbomComponent["data"]?["code"]?.ToString());
                                    string versionCode = EscapeFormatLiteral(JObbomComponent["data"]?["versionCode"]?.ToString());
                                    string productCode = EscapeFormatLiteral(productJoject["productCode"]?.ToString());
                                    string productName = EscapeFormatLiteral(productJoject["productName"]?.ToString());
                                    // A missing token reaches Convert.ToDecimal as null and gives
                                    // 0, so the quantity becomes "0". The decimal text holds no
                                    // quote or brace, so it is not escaped.
                                    string numeratorQuantity = Convert.ToDecimal(productJoject["numeratorQuantity"]).ToString();
                                    string effectiveDate = EscapeFormatLiteral(productJoject["effectiveDate"]?.ToString());
                                    string expiryDate = EscapeFormatLiteral(productJoject["expiryDate"]?.ToString());
                                    string pubts = EscapeFormatLiteral(productJoject["pubts"]?.ToString());

                                    // SELECT INTO creates a one-row #TempBOM. It is dropped at the
                                    // end of the same batch, so the next component can create it
                                    // again.
                                    SQLList = @"                       select '" + ErpId + @"' AS ErpId,
                                                            '" + bomCode + @"' AS ITEMCODE,
                                                            '" + versionCode + @"' AS SBOMVER,
                                                            '" + productCode + @"' SBITEMCODE,
                                                            '" + productName + @"' AS SBItemName,
                                                            '" + numeratorQuantity + @"' as SBITEMQTY,
                                                            '" + effectiveDate + @"' as SBItemEfftime,
                                                            '" + expiryDate + @"' as SBItemInvtime,
                                                            '" + pubts + @"' as Mtime,
                                                            '" + BAccountID + @"' as TenantId  INTO #TempBOM 
                                                           ";

                                    // Keys are LantaviaSBom column names and values are SQL
                                    // expressions over #TempBOM alias a, or constants. The same
                                    // dictionary drives the UPDATE and, after five more keys, the
                                    // INSERT, so both write these 19 shared columns.
                                    Dictionary<string, string> filDic = new Dictionary<string, string>();
                                    filDic.Add("SBOMVER", "a.SBOMVER");
                                    filDic.Add("ITEMCODE", "a.ITEMCODE");
                                    filDic.Add("SBITEMCODE", "a.SBITEMCODE");
                                    filDic.Add("SBItemName", "a.SBItemName");
                                    filDic.Add("SBSITEMCODE", "a.SBITEMCODE");
                                    filDic.Add("SBITEMQTY", "a.SBITEMQTY");
                                    filDic.Add("Alternate", "'主BOM'");
                                    filDic.Add("SEQ", "1");
                                    filDic.Add("SBItemECN", "''");
                                    filDic.Add("SBItemStatus", "'Y'");
                                    filDic.Add("SBItemEfftime", "a.SBItemEfftime");
                                    filDic.Add("SBItemInvtime", "a.SBItemInvtime");
                                    filDic.Add("SBItemProject", "''");
                                    filDic.Add("SBItemSeq", "''");
                                    filDic.Add("Location", "''");
                                    filDic.Add("LastModificationTime", "a.Mtime");
                                    filDic.Add("LastModifierUserId", "'job'");
                                    filDic.Add("LastModifierUserName", "'job'");
                                    filDic.Add("SBItemContype", "'item_control_nocontrol'");

                                    // The update targets rows of this tenant that match on ErpId
                                    // and SBOMVER, copying the mapped columns from the staged row.
                                    SQLList = SQLList + LANTAVIAHelper.UpdateSQL("b", filDic) + @" #TempBOM a
                            INNER JOIN LantaviaSBom b ON a.ErpId=b.ErpId and a.SBOMVER=b.SBOMVER
                            left join LantaviaInventory c on b.SBItemCode=c.ItemCode and b.TenantId=c.TenantId
                            left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and c.TenantId=d.TenantId
                            WHERE b.TenantId='" + BAccountID + @"' ";
                                    // These keys are added after the update text is built, so the
                                    // identifiers and creation fields are written only on insert
                                    // and are never overwritten by an update.
                                    filDic.Add("ErpId", "a.ErpId");
                                    filDic.Add("CreationTime", "a.MTime");
                                    filDic.Add("CreatorUserId", "'job'");
                                    filDic.Add("CreatorUserName", "'job'");
                                    filDic.Add("TenantId", "'" + BAccountID + "'");

                                    // This is an anti-join: a row is inserted only when no
                                    // LantaviaSBom row of this tenant has the same ErpId and
                                    // SBOMVER. Each component is therefore either updated or
                                    // inserted, and rerunning a synced BOM inserts zero rows.
                                    SQLList = SQLList + LANTAVIAHelper.InsertSQL("LantaviaSBom", filDic) + @"  #TempBOM a
                            LEFT JOIN LantaviaSBom b ON a.ErpId=b.ErpId and b.TenantId='" + BAccountID + @"' and a.SBOMVER=b.SBOMVER
                            left join LantaviaInventory c on a.SBITEMCODE=c.ItemCode and c.TenantId='" + BAccountID + @"'
                            left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and d.TenantId='" + BAccountID + @"'
                            WHERE 1=1	and b.id is null   ";

                                    // The queue entry is closed inside each component's batch, so
                                    // it is set on the first component and written again for each
                                    // further one.
                                    SQLList = SQLList + " DROP TABLE #TempBOM " + @"
   update " + TestConn + @".DBO.ICSMESBOMList set isin=1 WHERE OrgCode='" + OrgCode + @"' and ysid='" + EscapeFormatLiteral(ysid) + @"' ";

                                    // Turns every doubled brace from EscapeFormatLiteral back into
                                    // a single brace before the batch is executed.
                                    SQLList = string.Format(SQLList, OrgCode);
                                    LANTAVIAHelper.ExecuteDate(conn, SQLList);
                                }
                            }
                            else
                            {

                                // On a non-200 reply, the entry is closed with isin=1 and the API
                                // message is stored in MSG. A rejected BOM is therefore not
                                // retried until the list job sets isin back to 0.
                                SQLList = @" update " + TestConn + @".DBO.ICSMESBOMList set isin=1,MSG='" + EscapeLiteral(JObbomComponent["message"].ToString()) + @"' WHERE OrgCode='" + OrgCode + @"' and ysid='" + EscapeLiteral(ysid) + @"' ";

                                LANTAVIAHelper.ExecuteDate(conn, SQLList);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception ends the whole run, leaving later entries and tenants for the next
                // trigger. Entries already closed stay closed.
                log.Error(ex.ToString());
            }
        }
    }
}
