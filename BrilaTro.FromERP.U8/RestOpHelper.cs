using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Security.Cryptography.X509Certificates;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// SAP PI（XISOAPAdapter）接口调用：以 HTTP Basic 认证 POST SOAP 报文，附带客户端证书
    /// </summary>
    public class RestOpHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 客户端证书（.pfx/.p12）路径
        /// </summary>
        public string Clientp12path { get; set; }

        /// <summary>
        /// 客户端证书密码
        /// </summary>
        public string Clientp12PassWord { get; set; }

        /// <summary>
        /// 接口地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// POST 报文到 SAP
        /// </summary>
        /// <param name="url">接口地址</param>
        /// <param name="timeout">超时（毫秒）</param>
        /// <param name="data">SOAP 报文</param>
        /// <param name="user">Basic 认证用户</param>
        /// <param name="password">Basic 认证密码</param>
        /// <param name="statusCode">HTTP 状态码（未得到响应时为 0）</param>
        /// <param name="resultContent">响应内容（未得到响应时为错误信息）</param>
        public void RequestSAP(string url, int timeout, string data, string user, string password, out string statusCode, out string resultContent)
        {
            try
            {
                RestClient client = new RestClient(url);
                client.Timeout = timeout;
                client.Authenticator = new HttpBasicAuthenticator(user, password);
                client.ClientCertificates = new X509CertificateCollection();
                client.ClientCertificates.Add(new X509Certificate2(Clientp12path, Clientp12PassWord));

                RestRequest request = new RestRequest(Method.POST);
                request.AddParameter("text/xml;charset=UTF-8", data, ParameterType.RequestBody);
                // Execute 遇到 HTTP 错误状态不抛异常，状态码与响应内容经 out 参数返回
                IRestResponse response = client.Execute(request);
                statusCode = ((int)response.StatusCode).ToString();
                resultContent = response.ResponseStatus == ResponseStatus.Completed ? response.Content : response.ErrorMessage;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }
    }
}
