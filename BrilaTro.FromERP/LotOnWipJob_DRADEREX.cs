/*
 * Pushes manufacturing lots through assembly start and finish in an ABP-based MES service, driven
 * by pending equipment records. For each tenant row from LANTAVIAHelper.GetERPDB, one query finds
 * lots whose next uncollected route operation is in a given work center and whose source record is
 * still unprocessed. The sources are LaserMarking for MP, LantaviaMo2Lot for JL, and FAT for Steam
 * or TESTING, with up to 50 lots each. The job then gets a token and, for each lot, queries its
 * tracking data, checks the work center, and posts begin and finish. Only after both succeed does
 * it set the source record's Status to 'Y'.
 */
using BrilaTro.FromERP.Enum;
using BrilaTro.FromERP.Model;
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP
{
    public class LotOnWipJob_DRADEREX : IJob
    {
        #region Fields

        /// <summary>
        /// Shared by all instances, so overlapping triggers of this job in one process run one
        /// after another.
        /// </summary>
        private static object key = new object();

        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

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
        /// One try wraps all tenants, so a token failure or any thrown exception ends the whole
        /// run. A failed lot only skips to the next lot.
        /// </summary>
        public void Execute() 
        {
            try
            {
                string connectStr = LANTAVIAHelper.GetConnectString();
                string nameSpace = GetType().Namespace;
                DataTable erp = LANTAVIAHelper.GetERPDB(connectStr);
                foreach (DataRow row in erp.Rows)
                {
                    DateTime myDate = new DateTime(2000, 1, 1, 0, 0, 0);
                    DateTime now = DateTime.Now;
                    // Used as-is, without formatting by tenant, as the ERP database name for {0}
                    // in the query and {3} in the status update.
                    string erpDBName = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId= row["TenantId"].ToString();
                    string tenantCode = row["TenantCode"].ToString();
                    string jobName = GetType().Name + tenantCode;
                    string paraContext = string.Empty;

                    #region 获取铭牌和FAT数据

                    // #TempMoRoute4MPOpInPreOp lists each route operation of the tenant's lots on
                    // orders not in initial status. seq2 numbers the operations of a lot by OpSeq,
                    // and Id is null while the operation has no wip record. A lot qualifies when
                    // its first operation is the target center with no record, or when an ended
                    // operation outside the center is followed by an unrecorded one inside it. For
                    // example, ops CUT (seq2 1, End) and MP (seq2 2, no record) select the lot for
                    // LaserMarking, since 1+1=2. The leading drop lets SELECT INTO succeed if the
                    // session still holds that table.
                    string sql = @"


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
                    // Quotes in the tenant id are doubled before it is placed inside the '{1}'
                    // literal.
                    sql = string.Format(sql, erpDBName, tenantId.Replace("'", "''"));
                    DataTable dataTable = LANTAVIAHelper.ExecuteTable(connectStr, sql);
                    // With nothing pending, the tenant is skipped before any token request.
                    if (dataTable == null || dataTable.Rows.Count == 0)
                    {
                        LANTAVIAHelper.WriteLogFile(" 没有要处理的铭牌、FAT数据", "");
                        continue;
                    }

                    #endregion

                    #region 接口

                    //2.2.查询序列号跟踪情况
                    //ABP框架    
                    //2.2.1 获取token
                    LANTAVIAHelper.WriteLogFile("获取Token开始: ", "");
                    // A token is requested once per tenant, for the fixed user 'jobuser' with the
                    // configured password, and used for every lot of that tenant.
                    AuthenticateModel loginUser = new AuthenticateModel();
                    loginUser.UserNameOrEmailAddress = "jobuser";
                    loginUser.Password = LANTAVIAHelper.GetConfigString()["ABPMESPassword"];
                    loginUser.RememberClient = true;
                    loginUser.ClientType = "App";
                    loginUser.PdaTenantName = "draderex";
                    paraContext = JsonConvert.SerializeObject(loginUser);
                    string URL = LANTAVIAHelper.GetConfigString()["ABPMESToken"];
                    AbpResultDto<AuthenticateResultModel> ares = HttpHelper.HttpClientPost<AbpResultDto<AuthenticateResultModel>>(URL, paraContext, null, "application/json", "", ApiType.ABP.ToString()).Result;
                    // A null result, an unsuccessful result or an empty token throws, which ends
                    // the run for all remaining tenants.
                    if (ares == null)
                    {
                        throw new Exception("获取Token失败");
                    }
                    if (!ares.Success)
                    {
                        throw new Exception(ares.Error.Message);
                    }
                    if (string.IsNullOrEmpty(ares.Result.AccessToken))
                    {
                        throw new Exception(" no " + "access_token" + " ");
                    }
                    LANTAVIAHelper.WriteLogFile("获取Token结束: ", "");
                    foreach (DataRow drow in dataTable.Rows)
                    {
                        //序列号
                        string LotNo = drow["LotNo"].ToStringExt();
                        string TableName = drow["TableName"].ToStringExt();
                        string PrimaryKeyName = drow["PrimaryKeyName"].ToStringExt();
                        //2.2.2、查询序列号跟踪情况
                        LantaviaLotOnWipDto dto = new LantaviaLotOnWipDto();
                        // The query sends only the user and the lot number; its result becomes the
                        // payload for the begin call.
                        dto.UserCode = loginUser.UserNameOrEmailAddress;
                        dto.UserName = loginUser.UserNameOrEmailAddress;
                        dto.LotNo = LotNo;
                        paraContext = JsonConvert.SerializeObject(dto);
                        LANTAVIAHelper.WriteLogFile("查询跟踪单开始,表名:" + TableName + " ,序列号: " + LotNo, "");
                        URL = LANTAVIAHelper.GetConfigString()["DRADEREXLotOnWip"] + "/LantaviaLotOnWip/QueryLotNoInfo";
                        AbpResultDto<LantaviaLotOnWipDto> lotOnWipResult = HttpHelper.HttpClientPost<AbpResultDto<LantaviaLotOnWipDto>>(URL, paraContext, null, "application/json", ares.Result.AccessToken, ApiType.ABP.ToString()).Result;
                        if (lotOnWipResult == null)
                        {
                            LANTAVIAHelper.WriteLogFile("查询跟踪单失败,表名:" + TableName + " ,序列号: " + LotNo, "");
                            continue;
                        }
                        // The lot's current work center must match its source: LaserMarking needs
                        // MP, LantaviaMo2Lot needs JL, and FAT needs STEAM or TESTING. The
                        // comparison uses the enum names, so letter case must agree. A skipped lot
                        // keeps a null Status and can be selected again on the next run.
                        if (lotOnWipResult.Success)
                        {
                            dto = lotOnWipResult.Result;
                            if (TableName == "LaserMarking")
                            {
                                if (dto.WorkCenter != WorkCenterEnum.MP.ToString())
                                {
                                    LANTAVIAHelper.WriteLogFile("工作中心: " + dto.WorkCenter, "");
                                    continue;
                                }
                            }
                            if (TableName == "LantaviaMo2Lot")
                            {
                                if (dto.WorkCenter != WorkCenterEnum.JL.ToString())
                                {
                                    LANTAVIAHelper.WriteLogFile("工作中心: " + dto.WorkCenter, "");
                                    continue;
                                }
                            }
                            if (TableName == "FAT")
                            {
                                if (dto.WorkCenter != WorkCenterEnum.STEAM.ToString() && dto.WorkCenter != WorkCenterEnum.TESTING.ToString())
                                {
                                    LANTAVIAHelper.WriteLogFile("工作中心: " + dto.WorkCenter, "");
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            LANTAVIAHelper.WriteLogFile(lotOnWipResult.Error.Message, "");
                            continue;
                        }
                        LANTAVIAHelper.WriteLogFile("查询跟踪单结束,表名:" + TableName + " ,序列号: " + LotNo, "");
                        //2.3.6.装配开工
                        //ABP框架   
                        LANTAVIAHelper.WriteLogFile("装配开工开始,表名:" + TableName + " ,序列号: " + LotNo, "");
                        URL = LANTAVIAHelper.GetConfigString()["DRADEREXLotOnWip"] + "/LantaviaLotOnWip/LotOnWipBegin4Assemble";
                        // Begin posts the dto returned by the query, and finish posts the dto
                        // returned by begin.
                        paraContext = JsonConvert.SerializeObject(dto);
                        lotOnWipResult = HttpHelper.HttpClientPost<AbpResultDto<LantaviaLotOnWipDto>>(URL, paraContext, null, "application/json", ares.Result.AccessToken, ApiType.ABP.ToString()).Result;
                        if (lotOnWipResult == null)
                        {
                            LANTAVIAHelper.WriteLogFile("装配开工失败,表名:" + TableName + " ,序列号: " + LotNo, "");
                            continue;
                        }
                        if (lotOnWipResult.Success)
                        {
                            dto = lotOnWipResult.Result;
                        }
                        else
                        {
                            LANTAVIAHelper.WriteLogFile(lotOnWipResult.Error.Message, "");
                            continue;
                        }
                        LANTAVIAHelper.WriteLogFile("装配开工结束,表名:" + TableName + " ,序列号: " + LotNo, "");

                        //2.3.7.装配完工
                        //ABP框架
                        LANTAVIAHelper.WriteLogFile("装配完工开始,表名:" + TableName + " ,序列号: " + LotNo, "");
                        URL = LANTAVIAHelper.GetConfigString()["DRADEREXLotOnWip"] + "/LantaviaLotOnWip/LotOnWipFinalEnd4Assemble";
                        // Finish reports the whole lot quantity as good, with zero rejects.
                        dto.GoodQty = dto.LotQty;
                        dto.NGQty = 0;
                        dto.CollectQty = dto.LotQty;
                        paraContext = JsonConvert.SerializeObject(dto);
                        lotOnWipResult = HttpHelper.HttpClientPost<AbpResultDto<LantaviaLotOnWipDto>>(URL, paraContext, null, "application/json", ares.Result.AccessToken, ApiType.ABP.ToString()).Result;
                        if (lotOnWipResult == null)
                        {
                            LANTAVIAHelper.WriteLogFile("装配完工失败,表名:" + TableName + " ,序列号: " + LotNo, "");
                            continue;
                        }
                        if (lotOnWipResult.Success)
                        {
                            dto = lotOnWipResult.Result;
                        }
                        else
                        {
                            LANTAVIAHelper.WriteLogFile(lotOnWipResult.Error.Message, "");
                            continue;
                        }
                        LANTAVIAHelper.WriteLogFile("装配完工结束,表名:" + TableName + " ,序列号: " + LotNo, "");
                        //修改设备同步原始数据状态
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
                        // Fills {0} table, {1} lot number with quotes doubled, {2} key column and
                        // {3} ERP database. For a FAT row with lot L this gives: update
                        // ERP.[dbo].FAT set Status='Y' where SerialNo='L'. Every row with that key
                        // value is marked, not only the selected Id.
                        sql = string.Format(sql, TableName, LotNo.Replace("'", "''"), PrimaryKeyName, erpDBName);
                        int x= LANTAVIAHelper.ExecuteScalar(connectStr,sql).ToInt();
                        LANTAVIAHelper.WriteLogFile("修改设备数据状态,表名:" + TableName + " ,序列号: " + LotNo, "");
                    }

                    #endregion
                }
               
            }
            catch (Exception ex)
            {
                // Only the exception message is written to the file log, not its type or stack.
                LANTAVIAHelper.WriteLogFile("异常：" + ex.Message, "");
            }

        }

        #endregion
    }
}
