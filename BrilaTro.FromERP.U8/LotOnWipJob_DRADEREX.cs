/*
 * Starts and finishes assembly operations for lots whose next routing step is waiting on machine
 * data, then flags the data rows it used. For each tenant row from LANTAVIAHelper.GetERPDB, one
 * SQL batch ranks each lot's routing operations and selects candidates from three sources:
 * LaserMarking and FAT in the ERPDB database, and LantaviaMo2Lot locally. When candidates exist,
 * the job logs in to the MES API once for that tenant. For each candidate it queries the lot,
 * checks its work center, posts a begin and a final end, and sets Status to 'Y' on the source row.
 */
using System;
using Quartz;
using System.Data;
using log4net;
using System.Reflection;
using BrilaTro.FromERP.U8;
using Newtonsoft.Json;
using BrilaTro.FromERP.U8.Model;
using BrilaTro.FromERP.Model;
using BrilaTro.FromERP.U8.Enum;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 装配开工完工
    /// </summary>
    public class LotOnWipJob_DRADEREX : IJob
    {
        /// <summary>
        /// Static, so runs of this job in one process never overlap.
        /// </summary>
        private static object key = new object();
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
        public void Execute()
        {
            try
            {
                string LANTAVIAUrl = "";
                // This connection string serves both the candidate query and the status updates.
                string strConn = LANTAVIAHelper.GetConnectString();
                string Namespace;
                string AccessToken = "";


                Namespace = this.GetType().Namespace;
                DataTable dtTenent = LANTAVIAHelper.GetERPDB(strConn);
                foreach (DataRow item in dtTenent.Rows)
                {

                    DateTime firstTime = new DateTime(2000, 1, 1, 0, 0, 0);
                    DateTime secondTime = DateTime.Now;
                    // The setting is used as the database qualifier: {0} for LaserMarking and FAT
                    // in the query, and {3} in the update.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = item["TenantId"].ToString();
                    string TenantCode = item["TenantCode"].ToString();
                    string method = this.GetType().Name + TenantCode;
                    string JsonContent = string.Empty;
                    string sql = string.Empty;

                    // The temp table is dropped first because SELECT INTO fails if a table of that
                    // name is left on the session. seq2 numbers each lot's operations by OpSeq
                    // starting at 1. Id is null while the lot has no wip record for an operation,
                    // and 'End' marks a finished one. For example, a lot with an ended JL
                    // operation at seq2 1 and an unrecorded MP operation at seq2 2 qualifies for
                    // the LaserMarking branch.
                    sql = @"


     if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#TempMoRoute4MPOpInPreOp') and type='U')
DROP TABLE #TempMoRoute4MPOpInPreOp



select
a.Lotno
,b.MoCode
,b.MoSeq
,b.OpCode
,b.OpSeq
,d.WorkCenter
,c.Id
,c.CollectStatus
 ,row_number() over(partition by a.lotno order by b.OpSeq asc) seq2
 ,a.TenantId
 into #TempMoRoute4MPOpInPreOp
from LantaviaMo2Lot a with(nolock)
 join icsmo mo with(nolock) on a.mocode=mo.mocode
left join LantaviaMoRoute2Op b with(nolock) on a.MoCode=b.MoCode  
left join LantaviaLotOnWip c  with(nolock) on a.Lotno=c.LotNo and b.OpCode=c.OpCode
left join  LantaviaOP d with(nolock) on b.OpCode=d.opcode
where 1=1
and mo.MoStatus!='mostatus_initial'
and a.TenantId='{1}'





 select 
distinct
top 50
SerialNo  as LotNo
,a.LaserMarkingID as Id
,'LaserMarking' as TableName
,'SerialNo' as PrimaryKeyName
from {0}.[dbo].[LaserMarking] a
 join 
(

select 
a.Lotno
from  #TempMoRoute4MPOpInPreOp a 
 where  a.id is null
 and a.WorkCenter='MP'
 and a.seq2=1

 union all


select 
a.Lotno
from  #TempMoRoute4MPOpInPreOp a  
 where  a.id is not  null
 and a.WorkCenter!='MP'
 and a.CollectStatus='End'
 and a.seq2+1 in (select seq2  from #TempMoRoute4MPOpInPreOp b where b.Lotno=a.Lotno and b.WorkCenter='MP' and b.id is null )

) b on a.SerialNo=b.LotNo
where a.Status is null
and a.ProcessingStatus=1  

union all

select 
distinct
top 50
a.TraceNo  as LotNo
,b.Id
,'LantaviaMo2Lot' as TableName
,'Lotno' as PrimaryKeyName
from LantaviaMoLotChild a   with(nolock)
join LantaviaMo2Lot b   with(nolock) on a.TraceNo=b.Lotno and a.TenantId=b.TenantId
join
(

select distinct
a.Lotno
from  #TempMoRoute4MPOpInPreOp a  
 where  a.id is null
 and a.WorkCenter='JL'
 and a.seq2=1
 --and a.Lotno='3011-2506-041902'

 union all


select distinct
a.Lotno
from  #TempMoRoute4MPOpInPreOp a 
 where  a.id is not  null
 and a.WorkCenter!='JL'
 and a.CollectStatus='End'
 and a.seq2+1 in (select seq2  from #TempMoRoute4MPOpInPreOp b where b.Lotno=a.Lotno and b.WorkCenter='JL' and b.id is null )
 --and a.Lotno='3011-2506-041902'

) c on a.TraceNo=c.LotNo
where 1=1
and b.status is null
group by a.TraceNo ,b.Id
having sum(HasIssueQty)>0


union all

select 
distinct
top 50
SerialNo  as LotNo
,FATID as Id
,'FAT' as TableName
,'SerialNo' as PrimaryKeyName
from {0}.[dbo].FAT a
 join 
(
select distinct
a.Lotno
from  #TempMoRoute4MPOpInPreOp a 
 where  a.id is not  null
 and(a.WorkCenter!='Steam')
  and a.CollectStatus='End'
 and a.seq2+1= (select  top 1 seq2  from #TempMoRoute4MPOpInPreOp b where b.Lotno=a.Lotno and (b.WorkCenter='Steam') and b.id is null )

 union all

 select distinct
a.Lotno
from  #TempMoRoute4MPOpInPreOp a 
 where  a.id is not  null
 and( a.WorkCenter!='TESTING')
  and a.CollectStatus='End'
 and a.seq2+1= (select  top 1 seq2  from #TempMoRoute4MPOpInPreOp b where b.Lotno=a.Lotno and (b.WorkCenter='TESTING') and b.id is null )

) b on a.SerialNo=b.LotNo
where a.Status is null
and a.ProcessingStatus=1



";
                    // Fills {0} with the ERPDB database name and {1} with the tenant id, which
                    // limits the ranked routing to this tenant's lots on MOs past the initial
                    // status.
                    sql = string.Format(sql, ERPDB, TenantId);
                    // Each union branch has its own TOP 50, so at most 150 rows come back.
                    // LaserMarking rows (Status null, ProcessingStatus 1) are lots ready for MP.
                    // LantaviaMo2Lot rows (Status null, child issue quantity above 0) are lots
                    // ready for JL. FAT rows are lots whose next unstarted operation after a
                    // finished one is at Steam or TESTING.
                    DataTable dt = LANTAVIAHelper.ExecuteTable(strConn, sql);
                    // A tenant with nothing to do is skipped before the login, so no token is
                    // requested for it.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        LANTAVIAHelper.WriteLogFile(" 没有要处理的铭牌、FAT数据", "");
                        continue;
                    }

                    LANTAVIAHelper.WriteLogFile("获取Token开始: ", "");

                    // All login fields are fixed except the password, which comes from the
                    // ABPMESPassword setting.
                    AuthenticateModel LoginInfo = new AuthenticateModel();
                    LoginInfo.UserNameOrEmailAddress = "integration_user";
                    LoginInfo.Password = LANTAVIAHelper.GetConfigString()["ABPMESPassword"];
                    LoginInfo.RememberClient = true;
                    LoginInfo.ClientType = "App";
                    LoginInfo.PdaTenantName = "draderex";
                    JsonContent = JsonConvert.SerializeObject(LoginInfo);
                    // .Result blocks this thread until the post completes.
                    AbpResultDto<AuthenticateResultModel> Result = HttpHelper.HttpClientPost<AbpResultDto<AuthenticateResultModel>>(LANTAVIAHelper.GetConfigString()["ABPMESToken"], JsonContent, null, "application/json", "", ApiType.ABP.ToString()).Result;


                    // Any login failure throws. The outer catch turns this into one log line and
                    // ends the run for all remaining tenants.
                    if (Result == null)
                    {
                        throw new Exception("获取Token失败");
                    }
                    if (!Result.Success)
                    {
                        throw new Exception(Result.Error.Message);
                    }
                    if (string.IsNullOrEmpty(Result.Result.AccessToken))
                    {
                        throw new Exception(" no access_token ");
                    }
                    AccessToken = Result.Result.AccessToken;

                    LANTAVIAHelper.WriteLogFile("获取Token结束: ", "");
                    // Rows are handled one by one. A failed step logs and moves on, leaving the
                    // source Status null, so the row can be selected again on a later run.
                    foreach (DataRow drSplit in dt.Rows)
                    {

                        string LotNo = ConvertExt.ToStringExt(drSplit["LotNo"]);//批号
                        string TableName = ConvertExt.ToStringExt(drSplit["TableName"]);
                        string PrimaryKeyName = ConvertExt.ToStringExt(drSplit["PrimaryKeyName"]);

                        // UserCode and UserName both take the login user name. LotNo is the only
                        // lookup key.
                        LantaviaLotOnWipDto LantaviaLotOnWipDto = new LantaviaLotOnWipDto();
                        LantaviaLotOnWipDto.UserCode = LoginInfo.UserNameOrEmailAddress;
                        LantaviaLotOnWipDto.UserName = LoginInfo.UserNameOrEmailAddress;
                        LantaviaLotOnWipDto.LotNo = LotNo;
                        JsonContent = JsonConvert.SerializeObject(LantaviaLotOnWipDto);

                        LANTAVIAHelper.WriteLogFile("查询跟踪单开始,表名:" + TableName + " ,序列号: " + LotNo, "");
                        AbpResultDto<LantaviaLotOnWipDto> LantaviaLotOnWipDtoResult = new AbpResultDto<LantaviaLotOnWipDto>();
                        LantaviaLotOnWipDtoResult = HttpHelper.HttpClientPost<AbpResultDto<LantaviaLotOnWipDto>>(LANTAVIAHelper.GetConfigString()["DRADEREXLotOnWip"] +@"/LantaviaLotOnWip/QueryLotNoInfo", JsonContent, null, "application/json", AccessToken, ApiType.ABP.ToString()).Result;
                        if (LantaviaLotOnWipDtoResult == null)
                        {
                            LANTAVIAHelper.WriteLogFile("查询跟踪单失败,表名:" + TableName + " ,序列号: " + LotNo, "");
                            continue;
                        }
                        if (LantaviaLotOnWipDtoResult.Success)
                        {
                            // The queried DTO replaces the request DTO and is posted unchanged to
                            // the begin step.
                            LantaviaLotOnWipDto = LantaviaLotOnWipDtoResult.Result;
                            // The work center must match the row's source: FAT needs STEAM or
                            // TESTING, LaserMarking needs MP and LantaviaMo2Lot needs JL. The enum
                            // member names are compared with the returned string, and a mismatch
                            // skips the row without flagging it.
                            if (TableName == "FAT")
                            {
                                if (LantaviaLotOnWipDto.WorkCenter != WorkCenterEnum.STEAM.ToString() && LantaviaLotOnWipDto.WorkCenter != WorkCenterEnum.TESTING.ToString())
                                {
                                    LANTAVIAHelper.WriteLogFile("工作中心: " + LantaviaLotOnWipDto.WorkCenter, "");
                                    continue;
                                }
                            }
                            if (TableName == "LaserMarking")
                            {
                                if (LantaviaLotOnWipDto.WorkCenter != WorkCenterEnum.MP.ToString())
                                {
                                    LANTAVIAHelper.WriteLogFile("工作中心: " + LantaviaLotOnWipDto.WorkCenter, "");
                                    continue;
                                }
                            }
                            if (TableName == "LantaviaMo2Lot")
                            {
                                if (LantaviaLotOnWipDto.WorkCenter != WorkCenterEnum.JL.ToString())
                                {
                                    LANTAVIAHelper.WriteLogFile("工作中心: " + LantaviaLotOnWipDto.WorkCenter, "");
                                    continue;
                                }
                            }

                        }
                        else
                        {
                            LANTAVIAHelper.WriteLogFile(LantaviaLotOnWipDtoResult.Error.Message, "");
                            continue;
                        }
                        LANTAVIAHelper.WriteLogFile("查询跟踪单结束,表名:" + TableName + " ,序列号: " + LotNo, "");

                        LANTAVIAHelper.WriteLogFile("装配开工开始,表名:" + TableName + " ,序列号: " + LotNo, "");
                        LANTAVIAUrl = LANTAVIAHelper.GetConfigString()["DRADEREXLotOnWip"] + @"/LantaviaLotOnWip/LotOnWipBegin4Assemble";
                        JsonContent = JsonConvert.SerializeObject(LantaviaLotOnWipDto);
                        LantaviaLotOnWipDtoResult = HttpHelper.HttpClientPost<AbpResultDto<LantaviaLotOnWipDto>>(LANTAVIAUrl, JsonContent, null, "application/json", AccessToken, ApiType.ABP.ToString()).Result;
                        if (LantaviaLotOnWipDtoResult == null)
                        {
                            LANTAVIAHelper.WriteLogFile("装配开工失败,表名:" + TableName + " ,序列号: " + LotNo, "");
                            continue;
                        }
                        if (LantaviaLotOnWipDtoResult.Success)
                        {
                            // The begin reply becomes the input of the final-end step, so that
                            // step posts the state the server returned.
                            LantaviaLotOnWipDto = LantaviaLotOnWipDtoResult.Result;

                        }
                        else
                        {
                            LANTAVIAHelper.WriteLogFile(LantaviaLotOnWipDtoResult.Error.Message, "");
                            continue;
                        }
                        LANTAVIAHelper.WriteLogFile("装配开工结束,表名:" + TableName + " ,序列号: " + LotNo, "");

                        LANTAVIAHelper.WriteLogFile("装配完工开始,表名:" + TableName + " ,序列号: " + LotNo, "");
                        LANTAVIAUrl = LANTAVIAHelper.GetConfigString()["DRADEREXLotOnWip"] + @"/LantaviaLotOnWip/LotOnWipFinalEnd4Assemble";
                        // The final end reports the whole lot as good. For example, LotQty 5 gives
                        // GoodQty 5, NGQty 0 and CollectQty 5.
                        LantaviaLotOnWipDto.GoodQty = LantaviaLotOnWipDto.LotQty;
                        LantaviaLotOnWipDto.NGQty = decimal.Zero;
                        LantaviaLotOnWipDto.CollectQty = LantaviaLotOnWipDto.LotQty;
                        JsonContent = JsonConvert.SerializeObject(LantaviaLotOnWipDto);
                        LantaviaLotOnWipDtoResult = HttpHelper.HttpClientPost<AbpResultDto<LantaviaLotOnWipDto>>(LANTAVIAUrl, JsonContent, null, "application/json", AccessToken, ApiType.ABP.ToString()).Result;
                        if (LantaviaLotOnWipDtoResult == null)
                        {
                            LANTAVIAHelper.WriteLogFile("装配完工失败,表名:" + TableName + " ,序列号: " + LotNo, "");
                            continue;
                        }
                        if (LantaviaLotOnWipDtoResult.Success)
                        {
                            LantaviaLotOnWipDto = LantaviaLotOnWipDtoResult.Result;

                        }
                        else
                        {
                            LANTAVIAHelper.WriteLogFile(LantaviaLotOnWipDtoResult.Error.Message, "");
                            continue;
                        }
                        LANTAVIAHelper.WriteLogFile("装配完工结束,表名:" + TableName + " ,序列号: " + LotNo, "");



                        // LantaviaMo2Lot is updated without a database prefix, so it resolves on
                        // the database of strConn. LaserMarking and FAT take ERPDB as {3}.
                        if (TableName == "LantaviaMo2Lot")
                        {
                            sql = @"
update [dbo].{0}
set Status='Y' 
where {2}='{1}'
";
                        }
                        else
                        {
                            sql = @"
update {3}.[dbo].{0}
set Status='Y' 
where {2}='{1}'
";
                        }
                        // The table name and key column come from the query's constant columns,
                        // and quotes in LotNo are doubled. For example, FAT row S1 gives "update
                        // ERPDB.[dbo].FAT set Status='Y' where SerialNo='S1'". Every branch
                        // requires Status to be null, so the flagged row drops out of later
                        // candidates.
                        sql = string.Format(sql, TableName, (LotNo ?? string.Empty).Replace("'", "''"), PrimaryKeyName, ERPDB);
                        int num = ConvertExt.ToInt(LANTAVIAHelper.ExecuteScalar(strConn, sql));
                        LANTAVIAHelper.WriteLogFile("修改设备数据状态,表名:" + TableName + " ,序列号: " + LotNo, "");
                    }

                }
            }
            catch (Exception e)
            {
                // Only the message is written, not the stack trace. The exception ends the run for
                // all remaining rows and tenants.
                LANTAVIAHelper.WriteLogFile("异常：" + e.Message, "");
            }
        }
    }
}
