/*
 * Static helpers for reaching a remote host. They read an HttpWebResponse body as text, test
 * reachability by ICMP ping or by a plain web request, and send POST or GET requests whose
 * response bodies Json.NET turns into a type the caller chooses. The methods share no state, and
 * each call creates and disposes its own Ping or HttpClient.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVIA.Common.Helpers
{
	 public class HttpHelper
    {
		/// <summary>
		/// 获取HTTP Response ,转换成文本
		/// </summary>
		/// <param name="webresponse"></param>
		/// <returns></returns>
		public static string GetResponseString (HttpWebResponse webresponse)
        {
			// The whole body is decoded as UTF-8 whatever charset the response declares; disposing
			// the stream at the end of the using block releases it.
			using (Stream s = webresponse.GetResponseStream()) {
				StreamReader reader = new StreamReader(s, Encoding.UTF8);
				return reader.ReadToEnd();
			}

		}

		//Ping测试
		public static bool PingTest (string ip)
        {
			PingReply reply;
			using (Ping ping = new Ping()) {
				// Waits at most 1000 ms. IPAddress.Parse throws on a host name or malformed
				// address, so callers must pass a literal IP.
				reply = ping.Send(IPAddress.Parse(ip), 1000);
			}
			if (reply.Status == IPStatus.Success) {
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// 是否能连上对方
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static bool WebRequestTest (string url)
        {
			try {
				// Only WebException becomes false; an HTTP error status such as 404 throws it and
				// so counts as unreachable, while UriFormatException from a bad url reaches the
				// caller.
				var request = WebRequest.Create(url);
				var response = request.GetResponse();
				response.Close();
			}
			catch (WebException ex) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// HttpClient模式,post方法
		/// </summary>
		/// <param name="url"></param>
		/// <param name="requestJson"></param>
		/// <param name="contentType"></param>
		/// <param name="token"></param>
		/// <returns></returns>
		public async static Task<T> HttpClientPost<T>(string url, string requestJson, string contentType="application/json", string token="") where T : new()
        {
            string result = string.Empty;
			Uri postUrl = new Uri(url);
			using (HttpContent httpContent = new StringContent(requestJson, Encoding.UTF8, contentType))
			{
				using (HttpClient httpClient = new HttpClient())
				{
					if (!string.IsNullOrEmpty(token))
						httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
					// Sixty seconds; a timeout surfaces from .Result wrapped in an
					// AggregateException.
					httpClient.Timeout = new TimeSpan(0, 0, 60);
					HttpResponseMessage response = httpClient.PostAsync(url, httpContent).Result;

					// No status-code check is made, so an error body is deserialized into T just
					// like a success body.
					result = response.Content.ReadAsStringAsync().Result;
					var resultModel = JsonConvert.DeserializeObject<T>(result);
					return resultModel;
				}
			}
		}


			/// <summary>
			/// HttpClient模式,get方法
			/// </summary>
			/// <param name="url"></param>
			/// <returns></returns>
			public async static Task<T> HttpClientGet<T>(string url
           ) where T : new()
        {
            using (HttpClient httpClient = new HttpClient())
            {

                // No auth header or timeout is set here, so HttpClient's default timeout applies.
                HttpResponseMessage res = httpClient.GetAsync(url).Result;
                var DataStr = res.Content.ReadAsStringAsync().Result;
                var resultModel = JsonConvert.DeserializeObject<T>(DataStr);
                return resultModel;
            }
        }
    }
}
