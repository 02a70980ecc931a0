/*
 * Pulls staff records for each tenant's organization from an HR cloud service over HTTP and merges
 * them into ICSMESUserList. For every tenant row it finds the organization id by ErpCode, then
 * queries staff in pages of 500 with a pubts taken from the last recorded time. For each page it
 * keeps one record per id, bulk-copies them into the ICSMESUserLists staging table, merges that
 * into ICSMESUserList, and empties the staging table before the next page. A closing batch passes
 * the run's start time through LANTAVIAHelper.Time. The nested classes shape the JSON request bodies
 * and staff rows, and add MD5, DES and id helpers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Web;
namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAUser_LanviTroList : IJob
    {
        /// <summary>
        /// Static, so runs of this class never overlap within the process.
        /// </summary>
        private static object key = new object();

        private static bool bulkFailed;

        private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);// 获得当前的类属性类型

        /// <summary>
        /// Serialized as the organization lookup body, {"includeDisabled":true,"code":[ErpCode]},
        /// so disabled organizations are found too.
        /// </summary>
        public class ORG
        {
            public bool includeDisabled { get; set; }
            public string[] code { get; set; }

        }

        public class Md5
        {
            /// <summary>
            /// Returns the uppercase hex MD5 of str: all 32 characters for code 32, the 16
            /// characters starting at index 8 for code 16, and an empty string for any other code.
            /// </summary>
            public static string md5(string str, int code)
            {
                string strResule = string.Empty;
                if (code == 16)
                {
                    strResule = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").Substring(8, 16);
                }
                if (code == 32)
                {
                    strResule = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5");
                }
                return strResule;

            }
        }
        public class DESEncrypt
        {
            /// <summary>
            /// The key that the one-argument Encrypt and Decrypt overloads pass on.
            /// </summary>
            private static string DESKey = "<DES_KEY_PLACEHOLDER>";

            #region 加密
            /// <summary>
            /// 加密数据
            /// </summary>
            /// <param name="Text">源字符串</param>
            public static string Encrypt(string Text)
            {

                return Encrypt(Text, DESKey);
            }

            /// <summary>
            /// 加密数据
            /// </summary>
            /// <param name="Text">源字符串</param>
            /// <param name="sKey">密钥(8位字符)</param>
            public static string Encrypt(string Text, string sKey)
            {
                // Key and IV are both the ASCII bytes of the first 8 hex characters of the MD5 of
                // sKey, so a given sKey and text always give the same ciphertext. The provider's
                // defaults, CBC mode with PKCS7 padding, apply.
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Encoding.Default is the machine's ANSI code page, so non-ASCII text comes back
                // unchanged only where Decrypt runs under the same code page.
                byte[] inputByteArray = Encoding.Default.GetBytes(Text);
                des.Key = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                des.IV = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();

                // Each ciphertext byte becomes two uppercase hex digits. Padding rounds up to
                // whole 8-byte blocks and adds a full block when the input is already a multiple
                // of 8, so 5 input bytes give 16 hex characters and 8 give 32.
                StringBuilder ret = new StringBuilder();
                foreach (byte b in ms.ToArray())
                {
                    ret.AppendFormat("{0:X2}", b);
                }

                return ret.ToString();
            }
            #endregion

            #region 解密
            /// <summary>
            /// 解密数据
            /// </summary>
            /// <param name="Text"></param>
            /// <returns></returns>
            public static string Decrypt(string Text)
            {
                // Null or empty input returns an empty string without reaching the hex parser.
                if (!string.IsNullOrEmpty(Text))
                {
                    return Decrypt(Text, DESKey);
                }
                else
                {
                    return "";
                }
            }
            /// <summary>
            /// 解密数据
            /// </summary>
            /// <param name="Text"></param>
            /// <param name="sKey"></param>
            /// <returns></returns>
            public static string Decrypt(string Text, string sKey)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                int len;
                // The hex text is read two characters per byte: an odd length drops the last
                // character, and a non-hex pair makes Convert.ToInt32 throw FormatException.
                len = Text.Length / 2;
                byte[] inputByteArray = new byte[len];
                int x, i;
                for (x = 0; x < len; x++)
                {
                    i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                    inputByteArray[x] = (byte)i;
                }
                // Key and IV are derived as in Encrypt. A different sKey or altered text usually
                // fails in FlushFinalBlock with CryptographicException, because the padding does
                // not check out.
                des.Key = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                des.IV = Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Encoding.Default.GetString(ms.ToArray());
            }
            #endregion
        }

        /// <summary>
        /// Body of the paged staff query: page number and size, organization id, enable flag, and
        /// the pubts bound in simple. simpleVOs is never filled here and serializes as null.
        /// </summary>
        public class DYS
        {
            public int pageIndex;
            public int pageSize;
            public string orgVid;
            public int enable;
            public List<DYSs> simpleVOs;
            public simple simple;
        }
        public class simple
        {
            public string pubts;
        }
        public class DYSs
        {
            public string field;
            public string op;
            public string value1;

        }

        /// <summary>
        /// One staff record from recordList; on deserialization, JSON properties other than id,
        /// code and name are ignored.
        /// </summary>
        public class InvLists
        {
            public string id;
            public string code;
            public string name;
        }

        /// <summary>
        /// Exceptions from the parameterless Execute, which has no catch of its own, are logged
        /// here, so a failing tenant stops the loop for the rest of this run.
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

        public void Execute()
        {
            // Used only as the database prefix of the staging table name in the delete statements.
            string CESCConnectString = YSHepler.GetCESCConnectString();

            string mesConnStr = LANTAVIAHelper.GetConnectString();//获取MES数据库连接字符串
                String NameSpace = this.GetType().Namespace;//获取执行类所在空间名称
                // Captured once before the tenant loop, so every tenant's closing batch records
                // the same moment, taken before any request was sent.
                string NowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                DataTable DT_ERPDB = LANTAVIAHelper.GetERPDB(mesConnStr);
                foreach (DataRow Dr_ERPDB in DT_ERPDB.Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // ErpCode, not ErpID, feeds the database template, the Key and the
                    // organization lookup.
                    String XML_WorkPoint = Dr_ERPDB["ErpCode"].ToString();//获取组织
                    String TenantId = Dr_ERPDB["TenantId"].ToString();
                    String Key = GetType().Name + XML_WorkPoint;

                    ERPDB = string.Format(ERPDB, XML_WorkPoint);//重组ERP数据库

                    string strSQL = "";//记录SQL
                    List<string> SQL_US = new List<String>();

                    // A fresh token is fetched for each tenant and used for all of that tenant's
                    // requests.
                    string access_token = YSHepler.GetToken();
                    string SelectUrl = YSHepler.GetSELECTURL();

                    string ORGCodes = "";
                    bool synced = true;
                    bulkFailed = false;
                    ORG org = new ORG
                    {
                        includeDisabled = true,
                        code = new string[] {XML_WorkPoint }
                    };

                    string data = JsonConvert.SerializeObject(org);


                    JObject jmodel_ORG = JObject.Parse(YSHepler.HttpPost(SelectUrl + "/yonbip/digitalModel/queryOrgFuncList?access_token=" + access_token, data, "", "POST"));
                    if (jmodel_ORG["code"].ToString() != "200") synced = false;
                    // Without code 200, ORGCodes stays empty and the staff query goes out with an
                    // empty orgVid. A reply lacking code, or with an empty data array, throws and
                    // ends the run.
                    if (jmodel_ORG["code"].ToString() == "200")
                    {
                        ORGCodes=jmodel_ORG["data"][0]["orgId"].ToString();
                    
                    }
                    DYS dys = new DYS();
                   
                    List<DYSs> dYSs = new List<DYSs>();

                    // The first row's DateTime value is parsed with the current culture and sent
                    // as pubts in yyyy-MM-dd HH:mm:ss form.
                    string lastTime = YSHepler.GetlastTime(mesConnStr, NameSpace, Key, XML_WorkPoint, TenantId, "", "#TempINV").Rows[0]["DateTime"].ToString();
                    dys.pageSize = 500;
                    dys.pageIndex = 1;
                    dys.orgVid = ORGCodes;
                    dys.enable = 1;
                    simple simple = new simple();
                    simple.pubts = Convert.ToDateTime(lastTime).ToString("yyyy-MM-dd HH:mm:ss");
                    dys.simple = simple;
                    string data1 = JsonConvert.SerializeObject(dys);

                    JObject jmodel1 = JObject.Parse(YSHepler.HttpPost(SelectUrl + "/yonbip/hrcloud/staff/listmdd?access_token=" + access_token, data1, "", "POST"));
                    if (jmodel1["code"].ToString() != "200") synced = false;
                    // A non-200 first page skips all paging for this tenant.
                    if (jmodel1["code"].ToString() == "200")
                    {
                        List<InvLists> materialLists = new List<InvLists>();
                            materialLists = JsonConvert.DeserializeObject<List<InvLists>>(jmodel1["data"]["recordList"].ToString());
                    // Only the first record per id is kept, because MERGE raises an error when two
                    // source rows match the same target row. A duplicate on a later page meets the
                    // row an earlier page inserted and only resets its ISIN.
                    BulkInsertUsers(materialLists.GroupBy(p => p.id).Select(g => g.First()).ToList(), ORGCodes,XML_WorkPoint);
                    // The staging table is emptied after every page so the next MERGE sees only
                    // that page. This delete runs on the MES connection, so it reaches the table
                    // that BulkInsertUsers filled only when CESCConnectString names that database.
                    string sqlTruncateTable = " delete " + CESCConnectString + ".DBO.ICSMESUserLists ";
                    LANTAVIAHelper.ExecuteDate(mesConnStr,sqlTruncateTable);

                    // endPageIndex is used as the last page number: 3 makes the loop fetch pages 2
                    // and 3, while 1 or 0 fetches nothing more.
                    int Num = Convert.ToInt32(jmodel1["data"]["endPageIndex"].ToString());

                        for (int i = 2; i <= Num; i++)
                        {
                            // dys is reused and only pageIndex changes, so every page keeps the
                            // same orgVid and pubts.
                            dys.pageIndex = i;
                            data1= JsonConvert.SerializeObject(dys);
                            jmodel1 = JObject.Parse(YSHepler.HttpPost(SelectUrl + "/yonbip/hrcloud/staff/listmdd?access_token=" + access_token, data1, "", "POST"));
                            if (jmodel1["code"].ToString() != "200") synced = false;
                            // A page without code 200 is skipped, and the loop moves on to the
                            // next page number.
                            if (jmodel1["code"].ToString() == "200")
                            {
                                   materialLists = new List<InvLists>();
                                materialLists = JsonConvert.DeserializeObject<List<InvLists>>(jmodel1["data"]["recordList"].ToString());
                            BulkInsertUsers(materialLists.GroupBy(p => p.id).Select(g => g.First()).ToList(), ORGCodes, XML_WorkPoint);
                            sqlTruncateTable = " delete " + CESCConnectString + ".DBO.ICSMESUserLists ";
                            LANTAVIAHelper.ExecuteDate(mesConnStr, sqlTruncateTable);
                        }
                        }


                    }






                    if (!synced || bulkFailed) continue;
                    // The closing batch stores the run's start time in #TempUser and clears the
                    // staging table once more.
                    strSQL = @"select '" + NowTime + @"' MTIME into  #TempUser "+ @"  delete " + CESCConnectString + ".DBO.ICSMESUserLists ";
                    strSQL = LANTAVIAHelper.Time(NameSpace, Key, TenantId, strSQL, "#TempUser");


                    strSQL = strSQL + "  DROP TABLE #TempUser ";
                    // {0} becomes the ErpCode and {1} the ERP database name. CESCConnectString is
                    // already literal text here, so a brace in it would make Format throw.
                    strSQL = string.Format(strSQL, XML_WorkPoint, ERPDB);
                    LANTAVIAHelper.ExecuteDate(mesConnStr, strSQL);

                }
        }

        /// <summary>
        /// 获取GuId
        /// </summary>
        /// <returns>GuId</returns>
        public static string GuId()
        {
            // A new GUID in its default 36-character hyphenated form.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 获取18位随机数
        /// </summary>
        /// <returns>返回18位随机数</returns>
        public static string CreateNo()
        {
            // 14 digits of local time as yyyyMMddHHmmss followed by a number from 1000 to 9999, 18
            // characters in all.
            string strResult = "";
            Random rad = new Random();
            strResult = rad.Next(1000, 10000).ToString();
            strResult = DateTime.Now.ToString("yyyyMMddHHmmss") + strResult;
            return strResult;
        }

        /// <summary>
        /// Every row gets the looked-up organization id as Org, the ErpCode as OrgCode and ISIN 0.
        /// An empty list copies nothing, but the MERGE still runs over whatever the staging table
        /// holds.
        /// </summary>
        private static void BulkInsertUsers(List<InvLists> users, string ORG,string WorkPoint)
        {
            try
            {
                string connectionString = YSHepler.GetYSString();

                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("YSID", typeof(string));
                dataTable.Columns.Add("Org", typeof(string));
                dataTable.Columns.Add("OrgCode", typeof(string));
                dataTable.Columns.Add("CODE", typeof(string));
                dataTable.Columns.Add("NAME", typeof(string));
                dataTable.Columns.Add("ISIN", typeof(int));
                foreach (var user in users)
                {
                    dataTable.Rows.Add(user.id, ORG, WorkPoint, user.code,user.name, 0);
                }

                // The bulk copy and the MERGE share one connection from YSHepler.GetYSString, so
                // both unqualified table names resolve in that database.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // 批量插入临时表数据
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                    {
                        bulkCopy.DestinationTableName = "ICSMESUserLists";
                        bulkCopy.ColumnMappings.Add("YSID", "YSID");
                        bulkCopy.ColumnMappings.Add("Org", "Org");
                        bulkCopy.ColumnMappings.Add("OrgCode", "OrgCode");
                        bulkCopy.ColumnMappings.Add("CODE", "CODE");
                        bulkCopy.ColumnMappings.Add("NAME", "NAME");
                        bulkCopy.ColumnMappings.Add("ISIN", "ISIN");

                        bulkCopy.WriteToServer(dataTable);
                    }
                    // Existing rows matched on YSID and Org get ISIN set back to 0 and take
                    // the incoming CODE and NAME; new pairs are inserted with all fields.
                    using (SqlCommand command = new SqlCommand(@"
                        MERGE INTO ICSMESUserList AS Target
                        USING ICSMESUserLists AS Source
                        ON Target.YSID = Source.YSID and Target.Org = Source.Org
                        WHEN MATCHED THEN
                        UPDATE SET Target.ISIN = 0, Target.CODE = Source.CODE, Target.NAME = Source.NAME
                        WHEN NOT MATCHED BY TARGET THEN
                        INSERT (YSID, Org, ISIN,OrgCode,CODE,NAME)
                        VALUES (Source.YSID, Source.Org,0, Source.OrgCode,Source.CODE,Source.NAME);", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and flagged, so the caller still clears the staging table
                // and goes on to the next page, but does not record the run's time.
                bulkFailed = true;
                log.Error( ex.ToString());
            }
        }
    }
}
