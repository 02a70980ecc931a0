/*
 * Static HTTP helpers that post or get JSON, post a form built from an object's properties, or
 * post raw bytes. The results are deserialized with Json.NET, except in PostData, which returns
 * the text. The HttpClient methods create and dispose a client per call and block on the request's
 * Result. The HttpWebRequest methods write the body bytes and read the response stream. For https
 * URLs, several of them set ServicePointManager.SecurityProtocol to TLS 1.2, a process-wide
 * setting that applies to all later connections.
 */
using BrilaTro.FromERP.U8.Enum;
using BrilaTro.FromERP.U8.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace BrilaTro.FromERP.U8
{
    public class HttpHelper
    {
        /// <summary>
        /// HttpClient请求，用于https
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="requestJson"></param>
        /// <returns></returns>
        public static async Task<T> HttpClientPost<T>(string url, string requestJson, Dictionary<string, string> dic = null, string contentType = "application/json", string token = "", string apiType = "")
            where T : new()
        {
            string res = string.Empty;
            // Parsed before the try, so a malformed url throws UriFormatException unwrapped, while
            // later errors are rewrapped by the catch.
            Uri requestUri = new Uri(url);
            try
            {
                using (var httpContent = new StringContent(requestJson, Encoding.UTF8, contentType))
                {
                    using (var httpClient = new HttpClient())
                    {
                        //增加ssl验证
                        if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        }

                        //增加Token验证
                        if (!string.IsNullOrEmpty(token))
                        {
                            // Set on this call's own client, so the token reaches only this one
                            // request.
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                        }

                        //增加Headers
                        if (dic != null && dic.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> pair in dic)
                            {
                                // Header names are validated, so a content header such as
                                // Content-Type passed in dic throws here instead of being sent.
                                httpClient.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                            }
                        }

                        httpClient.Timeout = TimeSpan.FromMinutes(10);
                        HttpResponseMessage rep = httpClient.PostAsync(url, httpContent).Result;
                        // The body is read before the status check so the error text can become
                        // the exception message.
                        res = await rep.Content.ReadAsStringAsync();
                        if (rep.StatusCode != HttpStatusCode.OK)
                        {
                            // A 500 throws only when apiType is not "ABP"; for ABP the 500 body is
                            // deserialized into T like a success. Any other status besides 200,
                            // e.g. 404 or 201, throws with the body as the message.
                            if (rep.StatusCode == HttpStatusCode.InternalServerError)
                            {
                                //ABP框架的错误请求也会返回500，该情况要特殊处理，其他情况正常抛异常
                                if (apiType != ApiType.ABP.ToString())
                                {
                                    throw new Exception(res);
                                }
                            }
                            else
                            {
                                throw new Exception(res);
                            }
                        }

                        return JsonConvert.DeserializeObject<T>(res);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewraps every failure as a plain Exception carrying only the message, so callers
                // see the server's body text or the original error text.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// HttpClient-Get请求，用于https
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <returns></returns>
        public static async Task<T> HttpClientGet<T>(string url, string contentType = "application/json", string token = "")
            where T : new()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    //增加Token验证
                    if (!string.IsNullOrEmpty(token))
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    }

                    // Sets a 60-second limit and does not treat a 500 reply as an error for any
                    // caller, so its body is deserialized into T.
                    httpClient.Timeout = TimeSpan.FromSeconds(60);
                    HttpResponseMessage rep = httpClient.GetAsync(url).Result;
                    string res = rep.Content.ReadAsStringAsync().Result;
                    if (rep.StatusCode != HttpStatusCode.OK && rep.StatusCode != HttpStatusCode.InternalServerError)
                    {
                        throw new Exception(res);
                    }

                    return JsonConvert.DeserializeObject<T>(res);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static async Task<T> PostForm<T, R>(string url, R message, Dictionary<string, string> dic = null)
            where T : new()
        {
            T data = new T();
            using (var httpClient = new HttpClient())
            {
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                // Adds form-urlencoded to the Accept header; the body's own content type comes
                // from FormUrlEncodedContent.
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
                // Each public property of R becomes one form field named after the property with
                // its ToString value; a null property throws NullReferenceException before any
                // request is sent.
                foreach (var item in typeof(R).GetProperties())
                {
                    var parameter = new KeyValuePair<string, string>(item.Name, item.GetValue(message).ToString());
                    parameters.Add(parameter);
                }
                var content = new FormUrlEncodedContent(parameters);
                httpClient.DefaultRequestHeaders.Add("Method", "Post");
                //增加自定义Header表单
                if (dic != null && dic.Count > 0)
                {
                    foreach (KeyValuePair<string, string> pair in dic)
                    {
                        httpClient.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                    }
                }

                httpClient.Timeout = TimeSpan.FromMinutes(2);
                var res = httpClient.PostAsync(url, content).Result;
                // EnsureSuccessStatusCode throws HttpRequestException only for replies outside
                // 2xx, so a 201 or 204 still goes on to deserialization; here errors are not
                // rewrapped.
                if (res.StatusCode != HttpStatusCode.OK)
                {
                    res.EnsureSuccessStatusCode();
                }

                data = JsonConvert.DeserializeObject<T>(res.Content.ReadAsStringAsync().Result);
            }

            return data;
        }

        /// <summary>
        /// Http-Post（没有文件上送）
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static async Task<T> HttpPostNoFile<T>(string url, string data)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "post";
            request.ContentType = "application/json";
            byte[] plainText = Encoding.UTF8.GetBytes(data);
            // ContentLength counts UTF-8 bytes, not characters: "é" is one character but two
            // bytes.
            request.ContentLength = plainText.Length;

            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(plainText, 0, plainText.Length);
            };
            // GetResponse throws WebException for error statuses, so only a successful reply
            // reaches the deserializer.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            };
        }


        /// <summary>
        /// Http-Post接口协议
        /// </summary>
        /// <param name="data"></param>
        /// <param name="url"></param>
        /// <param name="contentType"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static string PostData(byte[] data, string url, string contentType = "application/json", int timeout = 20)
        {
            HttpWebRequest req = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                req = WebRequest.Create(url) as HttpWebRequest;
                // For https the request also uses HTTP/1.0; plain http keeps the default version.
                req.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                req = WebRequest.Create(url) as HttpWebRequest;
            }

            // For schemes such as ftp, WebRequest.Create returns another request type, which makes
            // the cast null.
            if (req == null)
            {
                throw new ApplicationException(string.Format("Invalid url string: {0}", url));
            }

            req.ContentType = contentType;
            req.Method = "POST";
            // timeout is given in seconds, so the default 20 becomes 20000 ms.
            req.Timeout = timeout * 1000;
            req.ContentLength = data.Length;
            // The same fixed header is sent on every call, whatever the url.
            req.Headers.Add("deipaaskeyauth", "<api-key>");
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            string res = string.Empty;
            // Returns the raw response text without deserializing; error statuses throw
            // WebException from GetResponse.
            using (Stream reader = req.GetResponse().GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(reader, Encoding.UTF8))
                {
                    res = sr.ReadToEnd();
                }

                reader.Close();
            }

            return res;
        }
    }
}
