/*
 * Quartz job that runs once for each work point listed by GetOldERPDB. For each one it reads newly
 * created LANTAVIADomeAmb rows, keeps the latest reading per equipment code and posts them as JSON
 * to the RenrevoCapUrl endpoint. Only when that endpoint answers OK does it copy the same rows
 * into LANTAVIADomeAmb_cus. The query text passes through Time4Old with the work point's class
 * name and temp table name before it runs. The DTO list and the insert batch are built in the same
 * loop, so the copy table receives exactly the rows that were posted.
 */
using BrilaTro.FromERP.Model;
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class SyncCas_Renrevo : IJob
    {
        /// <summary>
        /// Static, so every instance of this job in the process shares one lock, and runs started
        /// through Execute(context) never overlap.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
        /// Errors here are logged and swallowed, so the calling method still logs its end marker.
        /// </summary>
        public void Execute()
        {
            try
            {
                var connectStr = LANTAVIAHelper.GetConnectString();
                var nameSpace = this.GetType().Namespace;
                var tablesErp = LANTAVIAHelper.GetOldERPDB(connectStr);
                foreach (DataRow rowErp in tablesErp.Rows)
                {
                    var WorkPointCode = rowErp["WorkPointCode"].ToString();
                    // The class name is the type name plus the work point code, e.g. work point 01
                    // gives SyncCas_Renrevo01. It is passed to Time4Old together with that code.
                    var className = this.GetType().Name + WorkPointCode;


                    // Selects rows created after @LastTime that pass the Free1, Free2 and LotNO
                    // filters. row_number then keeps only the newest row per EqCode; e.g. E1 rows
                    // at 10:00 and 10:05 yield only the 10:05 row. @LastTime is not declared in
                    // this text.
                    var sql = @"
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



                    sql = LANTAVIAHelper.Time4Old(nameSpace, className, WorkPointCode, sql, "#tempSyncCas_Renrevo");


                    var resultDataTable = LANTAVIAHelper.ExecuteTable(connectStr, sql);

                    List<CapInputDto> _Cas600 = new List<CapInputDto>();

                    // A null table returns from Execute, so the work points after this one are not
                    // processed in this run.
                    if (resultDataTable == null)
                    {
                        return;
                    }
                    var insertSql = "";
                    foreach (DataRow row in resultDataTable.Rows)
                    {
                        CapInputDto _cas600 = new CapInputDto();
                        _cas600.WorkshopID = "6";
                        _cas600.EquipmentID = ConvertExt.ToStringExt(row["EqCode"]);
                        // The column name includes a trailing space, matching the [InvStd ] column
                        // in the insert below.
                        _cas600.ProductNo = ConvertExt.ToStringExt(row["InvStd "]);
                        _cas600.LotNo = ConvertExt.ToStringExt(row["LotNO"]);
                        _cas600.CollectionTime = row["CreateTime"].ToString();
                        _cas600.ParamValue_Resistance = ConvertExt.ToDecimal(row["Free2"]);
                        _cas600.ParamValue_Height = ConvertExt.ToDecimal(row["Free1"]);
                        _cas600.Msg = "";
                        _Cas600.Add(_cas600);

                        // Single quotes in each value are doubled before it goes into the literal.
                        // A null from the ?. calls concatenates as empty text.
                        insertSql += $@"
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
values ('" + row["CreateTime"].ToString().Replace("'", "''") + "','" + row["IPAddress"].ToString().Replace("'", "''") + "','"
+ ConvertExt.ToStringExt(row["UserCode"])?.Replace("'", "''") + "','" + _cas600.LotNo?.Replace("'", "''") + "','"
+ _cas600.ProductNo?.Replace("'", "''") + "','" + _cas600.EquipmentID?.Replace("'", "''") + "','"
+ ConvertExt.ToStringExt(row["Free1"])?.Replace("'", "''")
+ "','" + ConvertExt.ToStringExt(row["Free2"])?.Replace("'", "''") + "')"
;
                    }
                    // An empty result moves on to the next work point without posting anything.
                    if (_Cas600.Count() == 0)
                    {
                        log.Info("没有数据行");
                        continue;
                    }
                    string data = JsonConvert.SerializeObject(_Cas600); //数据串
                    var postResultFor600 = HttpHelper.HttpClientPost<ResponseInfoDto>(LANTAVIAHelper.GetConfigString()["RenrevoCapUrl"], data, new Dictionary<string, string> { { "deipaaskeyauth", "YOUR_DEIPAAS_KEY" } }, "application/json", "", "").Result;
                    // Only an OK result writes the copy rows. Any other result is logged, and the
                    // built insert batch is discarded.
                    if (postResultFor600.Result == "OK")
                    {
                        LANTAVIAHelper.ExecuteDate(connectStr, insertSql);
                    }
                    else
                    {
                        log.Error(postResultFor600.Result);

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
