/*
 * Quartz job that, for every work point returned by GetOldERPDB, reads new measurement rows from
 * LANTAVIADomeAmb and keeps only the newest row per equipment code. It posts those rows as a JSON
 * list of CapInputDto to the configured RenrevoCapUrl. Only when that service answers "OK" does it
 * copy the sent rows into LANTAVIADomeAmb_cus. The scheduler entry point serialises runs through a
 * static lock and delegates to the parameterless Execute, which does the per-work-point loop; both
 * levels log exceptions instead of rethrowing them.
 */
using BrilaTro.FromERP.U8.Model;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting.Lifetime;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// SyncCas_Renrevo
    /// </summary>
    public class SyncCas_Renrevo : IJob
    {
        /// <summary>
        /// Static, so it is shared by all instances: overlapping triggers of this job wait for the
        /// running one instead of working in parallel.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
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
                // The exception is only logged and not rethrown, so the scheduler sees a normal
                // completion.
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                string ConnectString = LANTAVIAHelper.GetConnectString();
                string ns = GetType().Namespace;

                DataTable dataTableTenant = LANTAVIAHelper.GetOldERPDB(ConnectString);
                foreach (DataRow rowTenant in dataTableTenant.Rows)
                {
                    var beginTime = new DateTime(2000, 1, 1, 0, 0, 0);
                    var currentTime = DateTime.Now;
                    var strErpDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // The work point code is appended to the type name to form the per-work-point
                    // job name handed to Time4Old.
                    var TenantId = rowTenant["WorkPointCode"].ToString();
                    var jobName = GetType().Name + TenantId;

                    strErpDB = String.Format(strErpDB, TenantId);

                    //2.1拼接客户端sql语句


                    //renrevo

                    string strInputSql = @"
if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempSyncCas_Renrevo') and type='U')
DROP TABLE #tempSyncCas_Renrevo




select * ,a.CreateTime as MTime into #tempSyncCas_Renrevo from [LANTAVIADomeAmb] a with( nolock)
  where a.CreateTime>@LastTime
and  free1 <>'15' and Free2 not like '%e%' and free1<>'0'
  and LotNO <>''

  select 
  a.*
  from
  (
  select a.*
  ,row_number() over(partition by a.EqCode order by a.CreateTime desc) RowSeq 
  from #tempSyncCas_Renrevo a
  
  ) a
  where a.RowSeq=1
  order by a.EqCode ";





                    //添加时间
                    strInputSql = LANTAVIAHelper.Time4Old(ns, jobName, WorkPointCode: TenantId, strInputSql, TableName: "#tempSyncCas_Renrevo");

                    // The script uses @LastTime without declaring it, and it runs only after
                    // Time4Old has received it together with the temp table name. It keeps rows
                    // that have a lot number, a Free1 other than '0' or '15', and a Free2 without
                    // 'e'; row_number then keeps the latest CreateTime per EqCode, so each
                    // equipment sends at most one reading.
                    DataTable dataTable = LANTAVIAHelper.ExecuteTable(ConnectString, strInputSql);
                    List<CapInputDto> capInputs=new List<CapInputDto>();

                    //添加入参 调用服务端接口
                    if (dataTable == null)
                    {
                        // Returning here ends the whole run, so the remaining work points are not
                        // processed until the next trigger.
                        return;
                    }
                    var strsql = "";
                    foreach (DataRow row in dataTable.Rows)
                    {
                        CapInputDto capInput=new CapInputDto();
                        capInput.WorkshopID = "6";
                        capInput.EquipmentID = row["EqCode"].ToStringExt();
                        capInput.ProductNo = row["InvStd "].ToStringExt();
                        capInput.LotNo = row["LotNO"].ToStringExt();
                        capInput.CollectionTime =row["CreateTime"].ToString();
                        // Free2 is sent as the resistance value and Free1 as the height, both
                        // converted through ToDecimal.
                        capInput.ParamValue_Resistance = row["Free2"].ToDecimal();
                        capInput.ParamValue_Height = row["Free1"].ToDecimal();
                        capInput.Msg = "";
                        capInputs.Add(capInput);
                        // One INSERT per sent row is appended to a single batch. Every value goes
                        // through SqlText so that embedded quotes stay inside their literals.
                        strsql+=@"
INSERT INTO [dbo].[LANTAVIADomeAmb_cus]
           ([CreateTime]
,IPAddress
,UserCode
           ,[LotNO]
           ,[InvStd ]
           ,[EqCode]
           ,[Free1]
           ,[Free2]
        )
values ('"+SqlText(row["CreateTime"].ToString()) + "','" +SqlText(row["IPAddress"].ToString()) + "','"+ SqlText(row["UserCode"].ToStringExt()) + "','"+SqlText(capInput.LotNo)+"','"+SqlText(capInput.ProductNo)
                            +"','"+SqlText(capInput.EquipmentID) +"','"+ SqlText(row["Free1"].ToStringExt()) + "','"+ SqlText(row["Free2"].ToStringExt())
                            +"')";
                    }
                    if (capInputs.Count==0)
                    {
                        log.Info("没有数据行");
                        // With no rows there is nothing to send, so this work point is skipped
                        // without calling the service or writing any copy rows.
                        continue;
                    }

                    var inputJson = JsonConvert.SerializeObject(capInputs);

                    //调用服务端接口
                    var header=new Dictionary<string, string>()
                    {
                        {"deipaaskeyauth", "DEIPAAS_KEY_PLACEHOLDER" }
                    };

                    // Blocking on .Result keeps the loop sequential, with one POST per work point
                    // carrying all of its rows.
                    var res = HttpHelper.HttpClientPost<ResponseInfoDto>(LANTAVIAHelper.GetConfigString()["RenrevoCapUrl"], inputJson, header).Result;
                    if (res.Result == "OK")
                    {

                        //保存记录日志/// 唯一性
                       LANTAVIAHelper.ExecuteDate(ConnectString, strsql);
                    }
                    else
                    {
                        // On any other answer the accumulated INSERT batch is dropped and only the
                        // returned Result is logged.
                        log.Error(res.Result);
                    }


                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' SQL literal; for example,
        /// it's becomes it''s. A null value stays null, and string concatenation then renders it as
        /// the empty literal ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
     
    }
}
