/*
 * A Quartz job that reads tenant and scheduling settings from the task database and config, then
 * sends an HTTP GET to an InfluxDB query endpoint for the last hour of p_plc_points rows and walks
 * the parsed result sets. Execute(context) wraps the parameterless Execute in a lock with start
 * and end logging. Both levels catch and log exceptions rather than rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Quartz;
using log4net;
using System.Data;
using NPinyin;
using Newtonsoft.Json;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// MES influxdb数据查询
    /// </summary>
    public class AutoOnwip_JalneRen_InfluxDb : IJob
    {
        /// <summary>
        /// Static, so every instance shares it and runs in one process never overlap, even though
        /// Quartz builds a new job instance per trigger.
        /// </summary>
        static readonly object key = new object();

        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {

            try
            {
                // A trigger that fires during a run waits here until the current run finishes.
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
        /// 执行
        /// </summary>
        public void Execute()
        {
            try
            {
                string conSqlStr = LANTAVIAHelper.GetConnectString();     //连接任务调度数据库
                string nameSpace = GetType().Namespace;
                DataTable tenantTable = LANTAVIAHelper.GetERPDB(conSqlStr); //获取租户数据
                string workDB = LANTAVIAHelper.GetConfigString("JalneRenWFMysql");     //工作流地址
                DateTime dtime2000 = new DateTime(2000, 1, 1);       //获取2000年1月1日
                DateTime dtime = DateTime.Now;       //获取当前时间

                // Only the first tenant row is read; an empty table throws here and the catch
                // below logs it.
                string tenantId = tenantTable.Rows[0]["TenantId"].ToString();    //获取租户ID
                string tenantCode = tenantTable.Rows[0]["TenantCode"].ToString();    //获取租户CODE
                string TenantType = GetType().Name + tenantCode;        //获取当前租户任务调度表CODE
                DateTime penDate = LANTAVIAHelper.GetTime(conSqlStr, nameSpace, TenantType, tenantId); //t二次增量
                DateTime serviceTime = LANTAVIAHelper.GetServiceTime(conSqlStr);     //获取数据库系统时间
                string httpUrl = LANTAVIAHelper.GetConfig().AppSettings.Settings["JalneRenInfluxQueryApi"].Value;
                string token = LANTAVIAHelper.GetConfig().AppSettings.Settings["InfluxTocken"].Value;
                // The time window is relative to InfluxDB's own now(), not to penDate;
                // GetAwaiter().GetResult() blocks until the reply is parsed.
                var ss =  HttpHelper.HttpClientGet<InfluxReturnDto>($"{httpUrl}?db=db001&q=select * from p_plc_points Where time > now() -1h", "application/json", token).GetAwaiter();
                foreach (var result in ss.GetResult().results)
                {

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());

            }
        }
    }



    public class InfluxReturnDto
    {
        /// <summary>
        /// This is a public field, not a property; Json.NET still fills it by name.
        /// </summary>
        public List<InfluxResult> results;
    }

    public class InfluxResult
    {
        public int statement_id { get; set; }
        public List<InfluxSeries> series { get; set; }
    }

    public class InfluxSeries
    {
        public string name { get; set; }
        /// <summary>
        /// Each inner list is one row, ordered like columns; object holds any JSON value type.
        /// </summary>
        public List<List<object>> values { get; set; }
        public List<string> columns { get; set; }
    }

    public class InfluxColumns
    {
        public string[] columns { get; set; }
    }

    public class InfluxValues
    {
        public List<string> value { get; set; }
    }


}
