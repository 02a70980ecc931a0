/*
 * Provides what a sync job needs to reach the open API and its staging database. GetToken signs
 * appKey and a millisecond timestamp with the app secret, fetches a new access token through
 * PostByTokenGet and returns it. GetSELECTURL, GetYSString and GetCESCConnectString return gateway
 * and database settings, read on each call from the shared configuration. GetlastTime reads the
 * last sync checkpoint from the MES database. HttpPost sends JSON requests and PostByTokenGet
 * sends GET requests; like GetToken, both log any exception through the class logger and rethrow
 * it, so callers still see the original failure.
 */
using BrilaTro.FromERP.U8.Extension;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// YonSuite（用友云）开放接口辅助类：令牌、接口地址、请求与上次同步时间。
    /// 配置取自 LANTAVIAHelper.GetConfigString() 的 appSettings：
    /// YSAppKey、YSAppSecret（自建应用的 appKey、appSecret），YSTokenUrl（令牌网关地址），
    /// YSSelectUrl（业务接口网关地址），YSConnectString（中间库连接字符串），CESCConnectString（中间库库名）。
    /// </summary>
    public class YSHepler
    {
        /// <summary>
        /// One logger per class, named after the declaring type found by reflection, so entries
        /// from every method here share that logger name.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 获取YonSuite访问令牌（access_token）。
        /// 参数 appKey、timestamp（毫秒）按名称排序后以“名称+值”相连，用 appSecret 做 HmacSHA256，
        /// Base64 后再 URL 编码作为 signature，GET 请求 /open-auth/selfAppAuth/getAccessToken。
        /// 每次调用都请求新的令牌。
        /// </summary>
        /// <returns>access_token</returns>
        public static string GetToken()
        {
            try
            {
                Dictionary<string, string> config = LANTAVIAHelper.GetConfigString();
                string appKey = config["YSAppKey"];
                string appSecret = config["YSAppSecret"];
                // The same timestamp string goes into both the signed text and the query, so both
                // must come from this one value.
                string timestamp = DateTime.Now.ToMillisecondsTimeStamp().ToString();

                // Ordinal sorting fixes the key order that the signature depends on: "appKey"
                // sorts before "timestamp", so for key K and timestamp T the signed text is
                // appKeyKtimestampT.
                SortedDictionary<string, string> parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
                parameters.Add("appKey", appKey);
                parameters.Add("timestamp", timestamp);

                StringBuilder signText = new StringBuilder();
                StringBuilder query = new StringBuilder();
                foreach (KeyValuePair<string, string> item in parameters)
                {
                    signText.Append(item.Key).Append(item.Value);
                    // Query values are URL-encoded, but the signed text uses the raw values. Each
                    // pair ends with &, so the signature pair can be appended last without a
                    // separator check.
                    query.Append(item.Key).Append("=").Append(HttpUtility.UrlEncode(item.Value)).Append("&");
                }

                string signature;
                using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret)))
                {
                    // The HMAC output is Base64-encoded and then URL-encoded, because Base64 can
                    // contain +, / and =, which would otherwise change meaning in a query string.
                    signature = HttpUtility.UrlEncode(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signText.ToString()))));
                }
                query.Append("signature=").Append(signature);

                string url = config["YSTokenUrl"] + "/open-auth/selfAppAuth/getAccessToken?" + query.ToString();
                // An empty header set and an empty token are passed, so the request carries only
                // the signed query. A network or HTTP error is logged inside PostByTokenGet and
                // again by the catch below before it reaches the caller.
                string result = PostByTokenGet(url, new Dictionary<string, string>(), "");

                // 成功时 code 为 00000，令牌在 data.access_token
                JObject json = JObject.Parse(result);
                // A missing code field, or any value other than 00000, becomes an exception that
                // carries the raw response, so an error body is never returned as a token.
                if (json["code"] == null || json["code"].ToString() != "00000")
                {
                    throw new Exception("获取YonSuite令牌失败：" + result);
                }
                // If data or access_token is absent, this indexing throws, and that also ends in
                // the catch below.
                return json["data"]["access_token"].ToString();
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 获取YonSuite业务接口网关地址（调用方在其后拼接 /yonbip/... 与 access_token）
        /// </summary>
        /// <returns></returns>
        public static string GetSELECTURL()
        {
            // GetConfigString returns a Dictionary, so a missing key raises KeyNotFoundException
            // from the indexer.
            return LANTAVIAHelper.GetConfigString()["YSSelectUrl"];
        }

        /// <summary>
        /// 获取中间库连接字符串（SqlBulkCopy 与 MERGE 使用）
        /// </summary>
        /// <returns></returns>
        public static string GetYSString()
        {
            return LANTAVIAHelper.GetConfigString()["YSConnectString"];
        }

        /// <summary>
        /// 获取中间库库名，调用方在 MES 库的 SQL 中以“库名.DBO.表名”引用中间表
        /// </summary>
        /// <returns></returns>
        public static string GetCESCConnectString()
        {
            return LANTAVIAHelper.GetConfigString()["CESCConnectString"];
        }

        /// <summary>
        /// 取上次同步时间：ICSERPTime 中 Namespace、Class 与 WorkPoint（租户ID，与调用方随后
        /// LANTAVIAHelper.Time 写入时所用相同）对应的 DateTime；没有记录时为 2000-01-01
        /// （与 LANTAVIAHelper.Time 的初始值相同）。返回一行一列 DateTime 的表。
        /// ErpCode、sql、TempTableName 由调用方传入（均为组织编码、空串与临时表名），读取时不使用。
        /// </summary>
        /// <param name="conStr">MES数据库连接字符串</param>
        /// <param name="Namespace"></param>
        /// <param name="Class"></param>
        /// <param name="ErpCode"></param>
        /// <param name="TenantId"></param>
        /// <param name="sql"></param>
        /// <param name="TempTableName"></param>
        /// <returns></returns>
        public static DataTable GetlastTime(string conStr, string Namespace, string Class, string ErpCode, string TenantId, string sql, string TempTableName)
        {
            // ISNULL around the scalar subquery guarantees exactly one row even when no checkpoint
            // exists. Style 23 in CONVERT parses the literal as yyyy-mm-dd.
            string cmdText = @"SELECT ISNULL((SELECT TOP 1 DateTime FROM ICSERPTime WHERE Namespace=@Namespace AND Class=@Class AND WorkPoint=@WorkPoint),CONVERT(datetime,'2000-01-01',23)) AS DateTime";
            // The values are passed as SqlParameters, so the namespace, class and tenant strings
            // are never spliced into the SQL text.
            return LANTAVIAHelper.ExecuteTable(conStr, cmdText,
                new SqlParameter("@Namespace", Namespace),
                new SqlParameter("@Class", Class),
                new SqlParameter("@WorkPoint", TenantId));
        }

        /// <summary>
        /// 以 JSON 报文请求接口，返回响应内容
        /// </summary>
        /// <param name="url">地址（含 access_token）</param>
        /// <param name="data">JSON 报文</param>
        /// <param name="token">不为空时以 Authorization: Bearer 头发送（YonSuite 的令牌在地址中，调用方传空）</param>
        /// <param name="method">请求方式，如 POST</param>
        /// <returns></returns>
        public static string HttpPost(string url, string data, string token, string method)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.ContentType = "application/json;charset=UTF-8";
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("Authorization", "Bearer " + token);
                }
                // ContentLength is the UTF-8 byte count, not the character count: one Chinese
                // character takes three bytes. It must be set before the request stream is opened.
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws WebException for non-success status codes. Error bodies are
                // therefore not returned here; the catch logs and rethrows them.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return LANTAVIA.Common.Helpers.HttpHelper.GetResponseString(response);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// GET 请求接口，返回响应内容
        /// </summary>
        /// <param name="url">地址（含 access_token 与查询参数）</param>
        /// <param name="headers">请求头</param>
        /// <param name="token">不为空时以 Authorization: Bearer 头发送（YonSuite 的令牌在地址中，调用方传空）</param>
        /// <returns></returns>
        public static string PostByTokenGet(string url, Dictionary<string, string> headers, string token)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.ContentType = "application/json;charset=UTF-8";
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("Authorization", "Bearer " + token);
                }
                // Extra headers are added after the Bearer header. Dictionary keys are unique, so
                // this loop never adds the same header twice.
                foreach (KeyValuePair<string, string> item in headers)
                {
                    request.Headers.Add(item.Key, item.Value);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return LANTAVIA.Common.Helpers.HttpHelper.GetResponseString(response);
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
