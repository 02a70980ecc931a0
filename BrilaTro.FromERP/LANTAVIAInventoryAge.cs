/*
 * Quartz job that asks an inventory-age web service for the current month and the five before it,
 * then upserts the returned quantities into LANTAVIAInventoryAge entities. The scheduler entry
 * serialises runs with a static lock and calls the parameterless Execute. That method builds the
 * month requests, makes one service call, and writes every returned row inside a single database
 * transaction. The file also holds RestFulGet, a JSON POST helper with basic authentication, and
 * ICSHGResult, a result shape of error strings and row lists.
 */
using BrilaTro.Base.Config.AppConfig;
using BrilaTro.Frame.Data.Entity;
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using BrilaTro.FromERP.GetItemAge;
using RestSharp;
using RestSharp.Authenticators;
namespace BrilaTro.FromERP
{
    //库龄明细和计算
    public class LANTAVIAInventoryAge : IJob
    {
        /// <summary>
        /// Shared by all instances, so concurrent triggers of this job run one at a time within the
        /// process.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    ///执行货柜库龄
                     Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the scheduler never sees a failure.
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();

                DataTable dg = new DataTable();
                // Credentials come from the GetItemAgeUserName and GetItemAgePassword config keys
                // and must be set before the service call.
                ZWMS_SK_KB_WXQKCZLClient zDORINOT_LANTAVIA = new ZWMS_SK_KB_WXQKCZLClient();
                List<ZgcnyStrc> monthRequests = new List<ZgcnyStrc>();
                List<ZwxqkczlStrc> slaveTables = new List<ZwxqkczlStrc>();
                zDORINOT_LANTAVIA.ClientCredentials.UserName.UserName = LANTAVIAHelper.GetConfigString()["GetItemAgeUserName"];
                zDORINOT_LANTAVIA.ClientCredentials.UserName.Password = LANTAVIAHelper.GetConfigString()["GetItemAgePassword"];
                // Kmonth is four-digit year plus zero-padded month (yyyyMM). Year and month are
                // both taken from the same shifted date, so in January the AddMonths(-1) entry
                // correctly carries the previous year with month 12.
                monthRequests.Add(new ZgcnyStrc
                {
                    Mandt = "900",
                    Werks = "1701",
                    Kmonth = (DateTime.Now.Year).ToString() + DateTime.Now.Month.ToString().PadLeft(2, '0')
                });
                monthRequests.Add(new ZgcnyStrc
                {
                    Mandt = "900",
                    Werks = "1701",
                    Kmonth = DateTime.Now.AddMonths(-1).Year.ToString() + DateTime.Now.AddMonths(-1).Month.ToString().PadLeft(2, '0')
                });
                monthRequests.Add(new ZgcnyStrc
                {
                    Mandt = "900",
                    Werks = "1701",
                    Kmonth = DateTime.Now.AddMonths(-2).Year.ToString() + DateTime.Now.AddMonths(-2).Month.ToString().PadLeft(2, '0')
                });
                monthRequests.Add(new ZgcnyStrc
                {
                    Mandt = "900",
                    Werks = "1701",
                    Kmonth = DateTime.Now.AddMonths(-3).Year.ToString() + DateTime.Now.AddMonths(-3).Month.ToString().PadLeft(2, '0')
                });
                monthRequests.Add(new ZgcnyStrc
                {
                    Mandt = "900",
                    Werks = "1701",
                    Kmonth = DateTime.Now.AddMonths(-4).Year.ToString() + DateTime.Now.AddMonths(-4).Month.ToString().PadLeft(2, '0')
                });
                monthRequests.Add(new ZgcnyStrc
                {
                    Mandt = "900",
                    Werks = "1701",
                    Kmonth = DateTime.Now.AddMonths(-5).Year.ToString() + DateTime.Now.AddMonths(-5).Month.ToString().PadLeft(2, '0')
                });
                // ItWxqkczl goes out empty; the rows come back in result.ItWxqkczl. If that is
                // null, ToList below throws and the transaction rolls back.
                ZwmsSkKbWxqkczlResponse result = zDORINOT_LANTAVIA.ZwmsSkKbWxqkczl(new ZwmsSkKbWxqkczl()
                {
                    Zflag = "Y",
                    ItGcny = monthRequests.ToArray(),
                    ItWxqkczl = slaveTables.ToArray()
                });
                using (FramDataContext data = new FramDataContext(connectString))
                {
                    try
                    {
                        // The connection is opened and a transaction assigned explicitly, so every
                        // SubmitChanges in the loop joins it. Commit keeps all rows, and Rollback
                        // discards all of them.
                        data.Connection.Open();
                        data.Transaction = data.Connection.BeginTransaction();
                        int codeIndex = 0;
                        foreach (var item in result.ItWxqkczl.ToList())
                        {
                            bool addNew = false;
                            // Natural key is age type + month + work point; SingleOrDefault throws
                            // if two rows share it, which rolls back the whole run.
                            var lantaViaInventoryAge = data.LANTAVIAInventoryAge.SingleOrDefault(a => a.AgeType == item.Zaging && a.MonthDate == item.Kmonth && a.WorkPoint == item.Werks);
                            if (lantaViaInventoryAge == null)
                            {
                                addNew = true;
                                lantaViaInventoryAge = new BrilaTro.Frame.Data.Entity.LANTAVIAInventoryAge();
                                lantaViaInventoryAge.ID = AppConfig.GetGuid();
                                lantaViaInventoryAge.AgeType = item.Zaging;
                                lantaViaInventoryAge.MonthDate = item.Kmonth;
                                lantaViaInventoryAge.WorkPoint = item.Werks;
                            }
                            // EATTRIBUTE1 gets the row's 1-based position in the response across
                            // all months, e.g. the third returned row gets 3. Existing rows are
                            // renumbered too.
                            codeIndex++;
                            lantaViaInventoryAge.EATTRIBUTE1 = codeIndex;
                            lantaViaInventoryAge.Quantity = item.Zstock;
                            lantaViaInventoryAge.MTIME = DateTime.Now;
                            if (addNew)
                            {
                                data.LANTAVIAInventoryAge.InsertOnSubmit(lantaViaInventoryAge);
                            }
                            // Submitting per row makes a new entity visible to the next lookup, so
                            // a repeated key later in the response updates it instead of inserting
                            // a duplicate.
                            data.SubmitChanges();
                        }
                        data.Transaction.Commit();
                    }
                    catch (Exception exception)
                    {
                        // The error is logged here and not rethrown, so the outer catch is not
                        // reached and the caller still logs the end message.
                        data.Transaction.Rollback();
                        log.Error(exception.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Posts jsonParam as the JSON body with basic authentication and returns the raw response
        /// content. HTTP status is not inspected, so an error body is returned like any other.
        /// </summary>
        public static string RestFulGet(string jsonParam, string url)
        {
            try
            {
                string username = "<username>";
                string pwd = "<password>";
                RestClient client = new RestClient(url);
                client.Authenticator = new HttpBasicAuthenticator(username, pwd);
                var request = new RestRequest(Method.POST);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Cache-Control", "no-cache");
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonParam, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                return response.Content;
            }
            catch (Exception ex)
            {
                // Wraps any failure in a new exception carrying only the original message, not the
                // original exception or its stack.
                throw new Exception("货柜传输检验批接口调用失败," + ex.Message);
            }
        }
        /// <summary>
        /// Holds a primary and a secondary error text plus master and slave row lists as strings.
        /// </summary>
        public class ICSHGResult
        {
            public string PrimaryError { get; set; }
            public string SecondaryError { get; set; }
            public List<string> MasterRow { get; set; }
            public List<string> SlaveRow { get; set; }

        }
    }
}
