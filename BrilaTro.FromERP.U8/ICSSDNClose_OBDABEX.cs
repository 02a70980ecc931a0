/*
 * Closes shipment plan lines that were scheduled for the previous day but shipped short. It reads
 * them from the ERP database and posts each one to a local HTTP API. Quartz calls
 * Execute(IJobExecutionContext), which runs the job under a static lock and hands off to
 * Execute(), where the query, the HTTP calls and the per-line logging happen. Failures are logged
 * and not rethrown.
 */
using Newtonsoft.Json;
using Quartz;
using System;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace BrilaTro.FromERP.U8
{
    public class ICSSDNClose_OBDABEX : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares one lock and
        /// overlapping triggers run one after another.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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

        public void Execute()
        {
            try
            {
                // Picks lines whose PlanDate is yesterday, since casting GETDATE()-1 to a date
                // drops the time, and whose shipped quantity is below the planned one; e.g.
                // planned 100 with shipped 60 is selected, while shipped 100 is not.
                DataTable dt = LANTAVIAHelper.ExecuteTable(LANTAVIAHelper.GetConnectString(), @"
                                        SELECT 
                                        DocLineNo,
                                        ShipPlan,
                                        PlanDate,
                                        PlanQtyIU,
                                        ShipQtyTU,
                                        org
                                        FROM   [172.16.101.1].[310].dbo.SM_ShipPlanLine
                                        WHERE  PlanDate = CAST(GETDATE()-1 AS DATE)
                                        AND  ShipQtyTU < PlanQtyIU ");
                if (dt.Rows.Count > 0)
                {
                    // One client serves all rows and is disposed after the loop; no request is
                    // made when the query returns no rows.
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri("http://localhost:7777/");
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        foreach (DataRow dr in dt.Rows)
                        {
                          // Each line has its own try, so a failed request is logged with its plan
                          // number and line and the remaining lines are still posted.
                          try
                          {
                            // The body is a JSON array holding a single object; every value is
                            // sent as a string and the user is fixed.
                            var content = new StringContent(JsonConvert.SerializeObject(new[]
                            {
                                new
                                {
                                    shipPlanNo = dr["ShipPlan"].ToString(),
                                    docLineNo = dr["DocLineNo"].ToString(),
                                    orgCode = dr["org"].ToString(),
                                    user = "admin"
                                }
                            }), Encoding.UTF8, "application/json");
                            var response = client.PostAsync("api/CloseShipPlanLine", content).Result;
                            var rec = response.Content.ReadAsStringAsync().Result;
                            // A non-success status is logged with its numeric code and the
                            // response body, and the loop goes on to the next line.
                            if (!response.IsSuccessStatusCode)
                                log.Error(dr["ShipPlan"].ToString() + " " + dr["DocLineNo"].ToString() + " " + (int)response.StatusCode + " " + rec);
                            else
                                log.Info(dr["ShipPlan"].ToString() + " " + dr["DocLineNo"].ToString() + " " + rec);
                          }
                          catch (Exception ex)
                          {
                            log.Error(dr["ShipPlan"].ToString() + " " + dr["DocLineNo"].ToString() + " " + ex.ToString());
                          }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());

            }
        }
    }
}
