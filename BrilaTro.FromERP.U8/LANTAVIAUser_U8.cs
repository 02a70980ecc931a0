/*
 * Fetches user records from an OA web API and, for each tenant, creates or updates users in the
 * local AbpUsers and SysUserInfo tables. For every tenant the worker repeats a handshake. It
 * registers a fresh RSA public key, then encrypts the returned secret with the server's key to
 * obtain a token, then requests the user list. The records become a VALUES list staged in
 * #TempUser. A T-SQL batch then updates users whose name changed and inserts missing ones in both
 * tables. PostForRegist, PostForToken and PostToOA perform the HTTP calls. RSAPublicKey and the
 * nested PublicKeyFactory turn the server's key into the XML form that RSACryptoServiceProvider
 * loads.
 */
using BrilaTro.FromERP.U8.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class LANTAVIAUser_U8 : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares one lock and runs of
        /// this job never overlap.
        /// </summary>
        static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point. Any exception is logged here and not rethrown, so the scheduler
        /// treats every run as finished.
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
        /// Endpoints and application id are fixed in code. The outer try catches failures around
        /// the loop, such as reading the tenant list. The inner try covers one tenant, so a failed
        /// tenant is logged and the next one still runs.
        /// </summary>
        public void Execute()
        {
            string uriRegister = "http://oa.example:8080/api/ec/dev/auth/regist";
            string uriDevice = "http://oa.example:8080/api/ec/dev/auth/applytoken";
            string url = "http://oa.example:8080/api/hrm/resful/getHrmUserInfoWithPage";
            string AppID = "<APP_ID>";
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                //查询多个数据库infor
                DataTable erpDB = LANTAVIAHelper.GetERPDB(connectString);
                foreach (DataRow item in erpDB.Rows)
                {
                    try
                    {
                    string addCol = "";
                    // Builds the same ERPColumn AS WMSColumn list as the other jobs. Here the
                    // expressions are evaluated against the columns of the src derived table, at
                    // {2} in the SELECT.
                    DataTable dt = LANTAVIAHelper.GetConfigStr(connectString, "Sys_SRM_User", item["TenantId"].ToString());
                    foreach (DataRow dtItem in dt.Rows)
                    {
                        if (dtItem["ERPColumn"].ToString() == "")
                        {
                            addCol += ",'' AS " + dtItem["WMSColumn"].ToString();
                        }
                        else
                        {
                            addCol += "," + dtItem["ERPColumn"].ToString() + " AS " + dtItem["WMSColumn"].ToString();
                        }
                    }

                    string erpName = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantID = item["TenantId"].ToString();
                    string tenantCode = item["TenantCode"].ToString();
                    string erpid = item["ErpID"].ToString();

                    //转储方式3：直接指定数据库
                    string jobName = this.GetType().Name + tenantCode;
                    // The ERPDB value is formatted with the tenant ID and later fills {1} in the
                    // final Format.
                    erpName = String.Format(erpName, TenantID);

                    #region 注册获取许可，获取Token,获取活动列表
                    // A new key pair is generated for each tenant, and only its public half is
                    // sent, as XML in the cpk header.
                    RSACryptoServiceProvider rSACrypto = new RSACryptoServiceProvider();
                    string cpk = rSACrypto.ToXmlString(false);
                    string returnValue = PostForRegist(uriRegister, "", cpk, AppID);
                    // Success is judged by the substring "spk". PostForRegist rethrows on HTTP
                    // error statuses, so this branch only parses error bodies that arrive with a
                    // success status.
                    if (!returnValue.Contains("spk"))
                    {
                        GetRegistErrModel getregisterr = new GetRegistErrModel();
                        getregisterr = JsonConvert.DeserializeObject<GetRegistErrModel>(returnValue);
                        throw new Exception("获取泛微注册许可失败,异常原因：" + getregisterr.msg);
                    }

                    GetRegistSuccModel registSuccess = new GetRegistSuccModel();
                    registSuccess = JsonConvert.DeserializeObject<GetRegistSuccModel>(returnValue);
                    string secret = registSuccess.secret;
                    string spk = RSAPublicKey(registSuccess.spk);
                    // FromXmlString replaces the generated key pair with the server's public key,
                    // so both later Encrypt calls encrypt for the server. Encrypt with false uses
                    // PKCS#1 v1.5 padding, and Encoding.Default is the machine's ANSI code page.
                    rSACrypto.FromXmlString(spk);
                    string Secret = Convert.ToBase64String(rSACrypto.Encrypt(Encoding.Default.GetBytes(secret), false));
                    string returnData = PostForToken(uriDevice, "", Secret, AppID);
                    log.Info("获取Token返回Json长度：" + returnData.Length);
                    if (!returnData.Contains("token"))
                    {
                        GetTokenErrModel gettokenerr = new GetTokenErrModel();
                        gettokenerr = JsonConvert.DeserializeObject<GetTokenErrModel>(returnData);
                        throw new Exception("获取泛微Token失败,异常原因：" + gettokenerr.msg);
                    }
                    GetTokenSuccModel gettokensuccess = new GetTokenSuccModel();
                    gettokensuccess = JsonConvert.DeserializeObject<GetTokenSuccModel>(returnData);
                    string Token = gettokensuccess.token;
                    // The fixed value "1" is encrypted with the server key and sent as the userid
                    // header of the data request.
                    string ResUser = "1";
                    string UserID = Convert.ToBase64String(rSACrypto.Encrypt(Encoding.Default.GetBytes(ResUser), false));
                    log.Info("ResUser：" + UserID);
                    // Produces {"params":{"pagesize":9999,"curpage":1}}. The @ prefix is needed
                    // because params is a C# keyword.
                    string paramsJson = JsonConvert.SerializeObject(new { @params = new { pagesize = 9999, curpage = 1 } });
                    string OAJson = PostToOA(url, paramsJson, Token, AppID, UserID);
                    //解析返回数据
                    PostRtnModel rtnmodel = new PostRtnModel();
                    rtnmodel = JsonConvert.DeserializeObject<PostRtnModel>(OAJson);
                    StringBuilder sb = new StringBuilder();
                    // Only a code of "1" counts as success. Otherwise errMsg is serialized into
                    // the exception, which the per-tenant catch logs.
                    if (rtnmodel.code.ToUpper() != "1")
                    {
                        throw new Exception(JsonConvert.SerializeObject(rtnmodel.errMsg));
                    }
                    //获取数据
                    var dataArray = rtnmodel.data["dataList"] as JArray;
                    // The SELECT reads columns of src. SurName is the first character of lastname
                    // and Name is the rest, so 'ABC' gives 'A' and 'BC'. StartFlag is '1' only
                    // when status is '1'.
                    sb.AppendLine(@" SELECT");
                    sb.AppendLine(@" workcode  AS UserCode,");
                    sb.AppendLine(@" lastname  AS UserName,");
                    sb.AppendLine(@" ISNULL(departmentcode,'')  AS DepCode,");
                    sb.AppendLine(@" ISNULL(departmentname,'')  AS DepName,");
                    sb.AppendLine(@" CASE WHEN status='1' THEN '1' ELSE '0' END AS StartFlag,");
                    sb.AppendLine(@" created  AS CreateDate,");
                    sb.AppendLine(@" modified  AS ModifyDate,");
                    sb.AppendLine(@" modified  AS MTIME,");
                    sb.AppendLine(@" ISNULL(locationid,'')  AS F_Location,");
                    sb.AppendLine(@" ISNULL(id,'')  AS Default1,");
                    sb.AppendLine(@" LEFT(ISNULL(lastname,''),1)   AS SurName,");
                    sb.AppendLine(@" SUBSTRING(ISNULL(lastname,''),2,LEN(ISNULL(lastname,''))) AS Name");
                    sb.AppendLine(@" {2}");
                    sb.AppendLine(@" INTO #TempUser");
                    sb.AppendLine(@" FROM (");
                    sb.AppendLine(@" SELECT * FROM (VALUES");
                    bool firstRow = true;
                    foreach (var item1 in dataArray)
                    {
                        // 字段处理（空值校验 + 类型转换）
                        string workcode = item1["workcode"]?.ToString() ?? "";
                        // Entries without a workcode or a lastname are skipped. Checking lastname
                        // after escaping gives the same result, since escaping never empties a
                        // string.
                        if (string.IsNullOrWhiteSpace(workcode)) continue;
                        workcode = EscapeLiteral(workcode);

                        string lastname = item1["lastname"]?.ToString() ?? "";
                        lastname = EscapeLiteral(lastname); // 防SQL注入
                        if (string.IsNullOrWhiteSpace(lastname)) continue;

                        string deptcode = EscapeLiteral(item1["departmentcode"]?.ToString() ?? "");
                        string deptname = item1["departmentname"]?.ToString() ?? "";
                        deptname = EscapeLiteral(deptname);
                        string status = EscapeLiteral(item1["status"]?.ToString() ?? "");
                        // Dates are rewritten as 'yyyy-MM-dd HH:mm:ss' text for SQL Server. A
                        // missing date becomes ''.
                        string created = item1["created"]?.ToObject<DateTime?>()?.ToString("yyyy-MM-dd HH:mm:ss") ?? "";
                        string modified = item1["modified"]?.ToObject<DateTime?>()?.ToString("yyyy-MM-dd HH:mm:ss") ?? "";
                        string locationid = EscapeLiteral(item1["locationid"]?.ToString() ?? "");
                        string id = EscapeLiteral(item1["id"]?.ToString() ?? "");

                        // 非首项前添加逗号
                        if (!firstRow) sb.AppendLine(",");
                        firstRow = false;

                        // 拼接当前VALUES项
                        sb.Append($"('{workcode}','{lastname}','{deptcode}','{deptname}',");
                        sb.Append($"'{status}','{created}','{modified}','{locationid}','{id}')");
                    }
                    // With no usable entry, the tenant is skipped before any SQL is built or run,
                    // which avoids an empty VALUES list.
                    if (firstRow) continue;
                    sb.AppendLine();
                    // The column names here must follow the order of the values appended in the
                    // loop.
                    sb.AppendLine(@") ASt(workcode,lastname,departmentcode,departmentname,status,created,modified,locationid,id)");
                    sb.AppendLine(@") AS src");
                    sb.AppendLine(@"WHERE src.modified >= @LastTime");

                    string cmd = sb.ToString();
                    // @LastTime, read in the WHERE clause above, is not declared in this text. The
                    // command passes through Time with the job name, tenant and staging table
                    // before more steps are appended.
                    cmd = LANTAVIAHelper.Time(nameSpace, jobName, TenantID, cmd, "#TempUser");
                    cmd += @"--删除数据
                                --DELETE Sys_SRM_User  where F_Account NOT IN (SELECT cPsn_Num FROM {1}.dbo.[hr_hi_person])and Sys_SRM_User.F_Account<>'admin'

                                ";
                    // At UPDATE time this map holds only the modifier and time. Users matched by
                    // UserCode to UserName whose OA lastname differs from Name get only these two
                    // columns written.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("LastModificationTime", "getdate()");
                    dic.Add("LastModifierUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    cmd += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempUser a
                           inner join dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                            WHERE a.UserName!=b.Name ";
                    // Entries from here on are used only by the INSERT. Id is NEWID with hyphens
                    // removed, a 32-character hex string.
                    dic.Add("Id", "convert(nvarchar(32),replace(newid(),'-',''))");
                    dic.Add("NeedToChangeThePassword", "'1'");
                    dic.Add("SurName", "a.SurName");
                    dic.Add("Name", "a.Name");
                    dic.Add("CreationTime", "getdate()");
                    dic.Add("CreatorUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    dic.Add("IsDeleted", "'0'");
                    dic.Add("UserName", "a.UserCode");
                    // The '{0}' placeholders stay in the SQL until the final Format puts the
                    // tenant ID there.
                    dic.Add("TenantId", "'{0}'");
                    dic.Add("Password", "'<DEFAULT_PASSWORD_HASH>'");
                    dic.Add("AccessFailedCount", "0");
                    dic.Add("IsLockoutEnabled", "'1'");
                    dic.Add("IsPhoneNumberConfirmed", "'0'");
                    dic.Add("SecurityStamp", "upper(replace(newid(),'-',''))");
                    dic.Add("IsTwoFactorEnabled", "'0'");
                    dic.Add("IsEmailConfirmed", "'0'");
                    dic.Add("IsActive", "'1'");
                    dic.Add("NormalizedUserName", "a.UserCode");
                    dic.Add("ConcurrencyStamp", "'be4dfe36-23b4-4d5f-a355-b1b7275046be'");
                    // Configured WMSColumns are copied from #TempUser only into new AbpUsers rows.
                    // A WMSColumn repeating an existing key makes Add throw, and that tenant is
                    // logged and skipped.
                    foreach (DataRow userItem in dt.Rows)
                    {
                        dic.Add(userItem["WMSColumn"].ToString(), "a." + userItem["WMSColumn"].ToString());
                    }
                    // Inserts users with no AbpUsers row of the same UserName in this tenant.
                    cmd += LANTAVIAHelper.InsertSQL("dbo.AbpUsers", dic) + @"  #TempUser a
                            LEFT JOIN dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                           WHERE 1=1	 and b.UserName is null ";
                    // SysUserInfo gets name and department refreshed only when the name differs. A
                    // department change alone does not trigger the update.
                    Dictionary<string, string> sys = new Dictionary<string, string>();
                    sys.Add("UserName", "a.UserName");
                    sys.Add("LastModificationTime", "getdate()");
                    sys.Add("LastModifierUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    sys.Add("DeptCode", "a.DepCode");
                    sys.Add("DeptName", "a.DepName");
                    cmd += LANTAVIAHelper.UpdateSQL("b", sys) + @" #TempUser a
                            inner join dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                            WHERE a.UserName!=b.UserName ";
                    Dictionary<string, string> sysDic = new Dictionary<string, string>();
                    sysDic.Add("UserCode", "a.UserCode");
                    sysDic.Add("UserName", "a.UserName");
                    sysDic.Add("IsDeptManager", "'N'");
                    sysDic.Add("CreationTime", "getdate()");
                    sysDic.Add("CreatorUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    sysDic.Add("CreatorUserName", "'jdoe'");
                    sysDic.Add("IsInspector", "'N'");
                    sysDic.Add("TenantId", "'{0}'");
                    sysDic.Add("Default1", "a.Default1");
                    // Adds SysUserInfo rows for user codes not yet present in this tenant.
                    cmd += LANTAVIAHelper.InsertSQL("dbo.SysUserInfo", sysDic) + @"  #TempUser a
                            LEFT JOIN dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                           WHERE 1=1	 and b.UserCode is null ";
                    cmd += @" DROP TABLE #TempUser ";

                    // Format fills {0} to {3}. It also turns the doubled braces left by
                    // EscapeLiteral back into single ones.
                    cmd = String.Format(cmd, TenantID, erpName, addCol, erpid);
                    LANTAVIAHelper.ExecuteDate(connectString, cmd);
                    #endregion 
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
        /// Sends a POST with the appid and cpk headers. The caller passes an empty body, giving
        /// ContentLength 0. The response body is returned as UTF-8 text. GetResponse throws
        /// WebException for error statuses; the error response is closed and the exception
        /// rethrown.
        /// </summary>
        public static string PostForRegist(string url, string parameters, string xmlPublicKey, string AppID)
        {
            byte[] bts = Encoding.UTF8.GetBytes(parameters);
            WebRequest webRequest = WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Headers.Add("appid", AppID);
            webRequest.Headers.Add("cpk", xmlPublicKey);
            webRequest.ContentLength = bts.Length;
            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(bts, 0, bts.Length);
            }
            try
            {
                using (WebResponse response = webRequest.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(responseStream, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null) ex.Response.Close();
                throw;
            }
        }

        /// <summary>
        /// Same exchange as PostForRegist, except the encrypted secret goes in the secret header.
        /// </summary>
        public static string PostForToken(string url, string parameters, string Secret, string AppID)
        {
            byte[] bts = Encoding.UTF8.GetBytes(parameters);
            WebRequest webRequest = WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Headers.Add("appid", AppID);
            webRequest.Headers.Add("secret", Secret);
            webRequest.ContentLength = bts.Length;
            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(bts, 0, bts.Length);
            }
            try
            {
                using (WebResponse response = webRequest.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader sr = new StreamReader(responseStream, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null) ex.Response.Close();
                throw;
            }
        }

        /// <summary>
        /// Automatic redirects are turned off. A 301 or 302 is followed by calling this method
        /// again with the same body and headers, and that call appends the page query to the
        /// redirect target as well. The appid header is not sent. Any failure, the 10-second
        /// timeout included, is rethrown as a new Exception carrying only the original message.
        /// </summary>
        public static string PostToOA(string url, string parameters, string Token, string AppID, string UserID)
        {
            string responseStr = string.Empty;
            HttpWebRequest httpWebRequest = null;
            try
            {
                url += "?page=1&size=20";
                httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "*/*";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.AllowAutoRedirect = false;
                httpWebRequest.Headers.Add("token", Token);
                httpWebRequest.Headers.Add("userid", UserID);
                httpWebRequest.Timeout = 10000;
                byte[] data = Encoding.UTF8.GetBytes(parameters);
                httpWebRequest.ContentLength = data.Length;
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                    requestStream.Close();
                }
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpWebResponse.StatusCode == HttpStatusCode.Found || httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
                {
                    string redirectUrl = httpWebResponse.Headers["Location"];
                    httpWebResponse.Close();
                    return PostToOA(redirectUrl, parameters, Token, AppID, UserID);
                }
                using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    responseStr = reader.ReadToEnd();
                }
                return responseStr;
            }
            catch (Exception ex)
            {
                throw new Exception("提交OA异常：" + ex.Message);
            }
        }

        // SQL 字符串字面量转义，并转义 String.Format 使用的花括号
        private static string EscapeLiteral(string value)
        {
            // For example, O'Brien {x} becomes O''Brien {{x}}. After the final String.Format and
            // SQL parsing, the original text is what gets stored.
            return value.Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// Takes a base64 DER SubjectPublicKeyInfo and returns the RSAKeyValue XML that
        /// FromXmlString accepts. ToByteArrayUnsigned drops the sign byte, giving the unsigned
        /// big-endian values that form expects.
        /// </summary>
        private static string RSAPublicKey(string publicKey)
        {
            RsaKeyParameters rsaKeyParameters = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));

            return $"<RSAKeyValue><Modulus>{Convert.ToBase64String(rsaKeyParameters.Modulus.ToByteArrayUnsigned())}</Modulus><Exponent>{Convert.ToBase64String(rsaKeyParameters.Exponent.ToByteArrayUnsigned())}</Exponent></RSAKeyValue>";
        }

        /// <summary>
        /// Appends a timestamped block to a daily file named log&lt;yy-MM-dd&gt;.txt, in a folder
        /// per txtName under a fixed path on drive D. All errors are swallowed, so logging never
        /// interrupts the caller.
        /// </summary>
        public static void WriteLogFile(string input, string txtName)
        {
            try
            {
                string writelog = @"D:\插件日志\";
                if (!Directory.Exists(writelog))
                {
                    Directory.CreateDirectory(writelog);
                }
                string filepath = writelog + txtName;
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }

                string txtpath = filepath + "\\" + "log" + DateTime.Now.ToString("yy-MM-dd") + ".txt";
                FileInfo fileInfo = new FileInfo(txtpath);
                if (!fileInfo.Exists)
                {
                    File.Create(txtpath).Close();
                    fileInfo = new FileInfo(txtpath);
                }
                // 10485760 bytes is 10 MiB. A larger file is renamed with the time appended. The
                // new FileInfo then points at a missing path, which OpenWrite creates empty.
                if (fileInfo.Length > 10485760)
                {
                    File.Move(txtpath, filepath + "\\" + "log" + DateTime.Now.ToString("yy-MM-dd-HHmmss") + ".txt");
                    fileInfo = new FileInfo(txtpath);
                }
                using (FileStream fs = fileInfo.OpenWrite())
                {
                    StreamWriter sw = new StreamWriter(fs);
                    // OpenWrite starts at offset 0, so seeking to the end makes the write append
                    // instead of overwrite.
                    sw.BaseStream.Seek(0, SeekOrigin.End);
                    sw.WriteLine("*****************Start*****************");
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.WriteLine(input);
                    sw.WriteLine("------------------END------------------------");
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads only RSA keys: it returns the modulus and public exponent as a BouncyCastle key
        /// object.
        /// </summary>
        private static class PublicKeyFactory
        {
            public static AsymmetricKeyParameter CreateKey(byte[] input)
            {
                SubjectPublicKeyInfo info = SubjectPublicKeyInfo.GetInstance(input);
                // The key bit string is parsed as a SEQUENCE of modulus then exponent, the PKCS#1
                // RSAPublicKey layout. Any other key type fails these casts with an exception.
                Asn1Sequence seq = (Asn1Sequence)Asn1Object.FromByteArray(info.GetPublicKey().GetDerEncoded());
                
                BigInteger modulus = ((DerInteger)seq[0]).Value;
                BigInteger exponent = ((DerInteger)seq[1]).Value;


                // The false argument marks the parameters as a public key.
                return new RsaKeyParameters(false, modulus, exponent);
            }
        }
    }
}
