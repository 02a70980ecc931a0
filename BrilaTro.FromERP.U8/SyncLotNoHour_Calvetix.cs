/*
 * Recomputes production hours for each lot and operation, per tenant, and writes them into
 * LantaviaLotNoHourData. The Quartz entry point serialises runs through a static lock and then
 * calls the parameterless Execute. That method walks the tenant rows, formats one T-SQL batch with
 * the tenant id, and runs it. The batch stages standard, collected and manual hours of closed lots
 * in temp tables, and substitutes the first-check interval less mixing time where one exists. It
 * then inserts new lot/operation rows and refreshes existing rows that are still unaltered with
 * status 'No'. A failure is logged per tenant, so one tenant does not stop the rest.
 */
using BrilaTro.FromERP.U8.Bll;
using log4net;
using Quartz;
using System;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 同步生产批量用时
    /// </summary>
    public class SyncLotNoHour_Calvetix : IJob
    {
        /// <summary>
        /// Static, so it is shared by every instance of this job class, and two triggers in the
        /// same process never run the batches at once.
        /// </summary>
        private static object key = new object();

       private  static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Everything, including the wait for the lock, sits inside the try, so any exception is
        /// logged here and Quartz never sees this job fail.
        /// </summary>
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
            catch (Exception oErr)
            {
                log.Error(oErr.ToString());
            }
        }

        /// <summary>
        /// When called directly, this runs without the lock taken above. The outer try covers only
        /// reading the connection string and the tenant list, because failures for one tenant are
        /// caught inside the loop.
        /// </summary>
        public void Execute()
        {
            try
            {
                string configConnStr = LANTAVIAHelper.GetConnectString();
                string sNamespce = this.GetType().Namespace;
                // Each DataRow from GetERPDB supplies TenantId, TenantCode and ErpID. The batch
                // runs on the configured connection, and the tenant only chooses rows through its
                // TenantId filter.
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(configConnStr).Rows)
                {
                    try
                    {

                    DateTime minTime = new DateTime(2000, 1, 1, 0, 0, 0);
                    DateTime date = DateTime.Now;

                    // The ERPDB setting is treated as a format template whose {0} receives the
                    // tenant id.
                    string sERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string erpId = dr["ErpID"].ToString();
                    // This is the ICSERPTime key for this job and tenant. For example, tenant code
                    // T01 gives SyncLotNoHour_CalvetixT01.
                    string className = this.GetType().Name + tenantCode;

                    sERPDB = string.Format(sERPDB, tenantId);

                    string sqlMaxTime = @"  SELECT top 1 ModifyDate FROM ICSERPTime where ClassName='" + className.Replace("'", "''") + "'";

                    // When ToDateOrNull yields null, for example because no row is stored for the
                    // key, the time falls back to 2000-01-01.
                    DateTime? oldMaxTime = ConvertExt.ToDateOrNull(LANTAVIAHelper.ExecuteScalar(configConnStr, sqlMaxTime));
                    if (oldMaxTime == null)
                        oldMaxTime = minTime;


                    // Stage one collects each operation of closed lots for this tenant that has no
                    // LantaviaLotNoHourData row yet, or whose row has a null AlterTime and status
                    // 'No'. Missing route standards become 0 through isnull. TotalTime is STime ×
                    // good quantity + RTime, and PTime is collected seconds / 3600. Example: STime
                    // 0.5, quantity 100 and RTime 2 give TotalTime 52, and 180000 seconds give
                    // PTime 50. With ManualTime 3, HourDiff is 1. With EqpCalcType 'True' and
                    // ResQty 2, EqpTotalTime is 26.5. Without WIP rows the quantity is null, so
                    // TotalTime is null.
                    string sqlSelect = @"


if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempSyncLotNoHour_Calvetix') and type='U')
DROP TABLE #tempSyncLotNoHour_Calvetix



if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempSyncJiaoBanLotHour_Calvetix') and type='U')
DROP TABLE #tempSyncJiaoBanLotHour_Calvetix

if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempSyncLotNoHour3_Calvetix') and type='U')
DROP TABLE #tempSyncLotNoHour3_Calvetix

select
a.*
,(a.PTime+cast( a.ManualTime as decimal(18,6) )) as MachiningTotalTime
,case when (a.EqpCalcType='True'and a.ResQty>0) then (a.PTime+cast( a.ManualTime as decimal(18,6) ))/a.ResQty
else 0 end as EqpTotalTime
,(a.PTime+cast( a.ManualTime as decimal(18,6) )-a.TotalTime) as HourDiff
 into #tempSyncLotNoHour_Calvetix
from 
(


select 
a.MoCode
,a.Lotno
,a.ItemCode
,a.OpCode
,a.MoPlanQty
,a.STime
,a.Rtime
,a.ResQty
,((a.STime*a.MoPlanQty)+a.Rtime) as TotalTime
,cast( cast( isnull( a.ProduceTime,0) as decimal(18,6)) /cast( 3600 as  decimal(18,6)) as decimal(18,6)) as PTime
,a.ManualTime

,a.Status
,a.TenantId
 ,a.CreationTime MTIME
 ,a.CreatorUserId
 ,a.CreatorUserName
 ,a.EqpCalcType

from
(
 select
 a.MoCode
 ,a.Lotno
 ,c.ItemCode
 --,b.ItemName
 ,e.OpCode
 ,e.OpSeq
 --,e2.OPName
 ,g2.GoodQty as MoPlanQty
 ,isnull( h1.Stime,0) STime
  ,isnull( h1.Rtime,0) RTime
  ,isnull(h1.ResQty,0)  ResQty
 ,isnull( g.ProduceTime,0) ProduceTime
 ,isnull(f.RecordingHours,0) as ManualTime
 --,0.00 as AlterTime
 ,'No' as Status
  ,'{0}' as TenantId
  ,GETDATE() CreationTime
  ,'job' as CreatorUserId
  ,'job' CreatorUserName
  ,h1.EqpCalcType
 from LantaviaMo2Lot a with(nolock)
join LantaviaMo  c on a.MoCode=c.MoCode and a.TenantId=c.TenantId
join LantaviaInventory b with(nolock) on c.ItemCode=b.ItemCode and c.TenantId=b.TenantId
join LantaviaMo2Route d with(nolock) on a.MoCode=d.MoCode and d.IsMRoute='Y' and a.TenantId=d.TenantId
join LantaviaLotRoute2Op e with(nolock) on a.Lotno=e.LotNo and a.TenantId=e.TenantId
join LantaviaOP e2 with(nolock) on e.OpCode=e2.OPCode and e.TenantId=e2.TenantId
left join
(
select sum(RecordingHours) RecordingHours,
t.LotNo,t.OpCode
from LantaviaManualRecording t with(nolock)
group by t.LotNo,t.OpCode
) f on a.Lotno=f.LotNo and e.OpCode=f.OpCode
left join
(select t.LotNo,t.OpCode,SUM( datediff(SS,t.BeginTime,t.EndTime)) ProduceTime from LantaviaLotOnWipDetail t with(nolock)
where t.CollectStatus='End' 
and t.IsHistory='N'
and t.CollectForm='Standard'
group by t.LotNo,t.OpCode
) g on a.Lotno=g.LotNo and e.OpCode=g.OpCode
left join
(
select t.LotNo,t.OpCode ,sum(t.GoodQty) GoodQty from LantaviaLotOnWip t with(nolock)group by t.LotNo,t.OpCode
) g2 on a.Lotno=g2.LotNo and e.OpCode=g2.OpCode
left join LantaviaItem2Route h  with(nolock)  on b.ItemCode=h.ItemCode and d.RouteCode=h.RouteCode and b.TenantId=h.TenantId
left join  LantaviaItemRoute2Op h1 with(nolock) on h.ItemCode=h1.ItemCode and h.RouteCode=h1.RouteCode  and e.OpCode=h1.OpCode and h.TenantId=h1.TenantId
left join LantaviaLotNoHourData h2 with(nolock) on a.Lotno=h2.Lotno and e.OpCode=h2.OpCode 
where 1=1
--and c.MoStatus='mostatus_close'
and a.LotStatus='lotstatus_close'
and c.Default6='0'
and a.TenantId='{0}'
and e.OpControl='10000000'
and ((h2.AlterTime is null and h2.Status='No' ) or h2.Id is null )
) a
where 1=1
) a



 select 
 a.Lotno,a.OpCode
 ,sum(JiaoBanTime) JiaoBanTime
 ,sum(JiaoBanTime)-sum(MixTime) RealJiaoBanTime
 , sum(MixTime) MixTime
 into #tempSyncJiaoBanLotHour_Calvetix
 from(

 select
b.Lotno
,a.OpCode
,(
	 select   cast( cast( SUM(MixTime) as decimal(18,6))/60 as decimal(18,6))  from LantaviaMixMain a1
	join LantaviaMixDetails b1 on a1.MixCode=b1.MixCode 
	where a1.ItemCode=c.ItemCode and a1.ProductQty=b.LotQty  and MixTime>0
) MixTime
,a.CreationTime as EndTime
,d.CreationTime as BeginTime
,cast (cast( datediff(SS,d.CreationTime,a.CreationTime) as decimal(18,6))/cast( 3600 as  decimal(18,6)) as  decimal(18,6)) as JiaoBanTime
from (
		select *
		from 
		(
		select t.* ,row_number() over(partition by t.lotno,t.opcode order by t.CreationTime desc) RowSeq
		from LantaviaLotMidCheckList t 
		where 1=1
		and t.SrcDocNo in (select MoCode  from #tempSyncLotNoHour_Calvetix)
		and t.CheckType='OP'
		and t.CheckClass='FirstCheck'
		) t where t.RowSeq=1
)   a 
 --join AbpTenants t with(nolock) on a.TenantId=t.Id
 join LantaviaMo2Lot b with(nolock)  on a.LotNo=b.Lotno and a.TenantId=b.TenantId
 join LantaviaMo c with(nolock)  on b.MoCode=c.MoCode and b.TenantId=c.TenantId
 join LantaviaLotOnWip d with(nolock)  on a.LotNo=d.LotNo and a.OpCode=d.OpCode and a.TenantId=d.TenantId
where 1=1
and c.SegCode='01040104'
and a.CheckType='OP'
and a.CheckClass='FirstCheck'
 ) a 
 group by a.lotno,a.OpCode



 select
 a.MoCode
 ,a.Lotno
,a.ItemCode
,a.OpCode
,a.MoPlanQty
,a.STime
,a.Rtime
,a.TotalTime
,a.PTime
,a.JiaoBanTime
,a.MixTime
,a.ManualTime
,a.ResQty
,a.Status
,a.TenantId
,a.MTIME
 ,a.CreatorUserId
 ,a.CreatorUserName
 ,a.EqpCalcType
,(a.PTime+cast( a.ManualTime as decimal(18,6) )) as MachiningTotalTime
,case when (a.EqpCalcType='True'and a.ResQty>0) then (a.PTime+cast( a.ManualTime as decimal(18,6) ))/a.ResQty
else 0 end as EqpTotalTime
,(a.PTime+cast( a.ManualTime as decimal(18,6) )-a.TotalTime) as HourDiff
into #tempSyncLotNoHour3_Calvetix
 from
 (
 select 
a.MoCode
,a.Lotno
,a.ItemCode
,a.OpCode
,a.MoPlanQty
,a.STime
,a.Rtime
,a.TotalTime
,case when c.RealJiaoBanTime is not null then c.RealJiaoBanTime 
else a.PTime end as PTime
 ,c.JiaoBanTime
 ,c.MixTime
,a.ManualTime
,a.MachiningTotalTime
,a.EqpTotalTime
,a.ResQty
,a.HourDiff
,a.Status
,a.TenantId
,a.MTIME
 ,a.CreatorUserId
 ,a.CreatorUserName
 ,a.EqpCalcType
from #tempSyncLotNoHour_Calvetix  a
left join #tempSyncJiaoBanLotHour_Calvetix c on a.Lotno=c.Lotno and a.OpCode=c.OpCode
) a



insert into LantaviaLotNoHourData (
 MoCode
 ,a.LotNo
 ,ItemCode
 ,OpCode
 ,Qty
 ,STime
 ,Rtime
 ,TotalTime
 ,RealTime
 ,JiaoBanTime
 ,MixTime
 ,ManualTime
,MachiningTotalTime
,EqpTotalTime
,ResQty
,HourDiff
 ,Status
 ,TenantId
 ,CreationTime
 ,CreatorUserId
 ,CreatorUserName
 )
select 
a.MoCode
,a.Lotno
,a.ItemCode
,a.OpCode
,a.MoPlanQty
,a.STime
,a.Rtime
,a.TotalTime
,a.PTime
 ,a.JiaoBanTime
 ,a.MixTime
,a.ManualTime
,a.MachiningTotalTime
,a.EqpTotalTime
,a.ResQty
,a.HourDiff
,a.Status
,a.TenantId
,a.MTIME
 ,a.CreatorUserId
 ,a.CreatorUserName
from #tempSyncLotNoHour3_Calvetix  a
left join LantaviaLotNoHourData b on a.Lotno=b.Lotno and a.OpCode=b.OpCode
where b.Id is null


update LantaviaLotNoHourData
set STime=a.STime
 ,Rtime=a.Rtime
 ,TotalTime=a.TotalTime
 ,RealTime=a.PTime
  ,JiaoBanTime=a.JiaoBanTime
 ,MixTime=a.MixTime
 ,ManualTime=a.ManualTime
,MachiningTotalTime=a.MachiningTotalTime
,EqpTotalTime=a.EqpTotalTime
,ResQty=a.ResQty
,HourDiff=a.HourDiff
,LastModificationTime=GETDATE()
,LastModifierUserId='job'
,LastModifierUserName='job'
from #tempSyncLotNoHour3_Calvetix  a
 join LantaviaLotNoHourData b on a.Lotno=b.Lotno and a.OpCode=b.OpCode
 where 1=1
 and b.AlterTime is null
 and b.Status='No'



";

                    // The tenant id fills both {0} slots, after its quotes are doubled. Any
                    // literal brace added to the SQL must be doubled for string.Format. Stage two
                    // takes the latest FirstCheck record per lot and operation, measures the hours
                    // from the WIP row's creation to that record, and subtracts mixing minutes /
                    // 60. For example, 08:00 to 10:30 is 2.5 hours; minus 30 minutes this gives
                    // 2.0, which replaces PTime. When no mix rows match, the sum is null and PTime
                    // stays as collected.
                    sqlSelect = string.Format(sqlSelect, tenantId.Replace("'", "''"));
                    // Later statements read temp tables made by earlier ones, so the batch goes in
                    // one call. Stage three recomputes MachiningTotalTime, EqpTotalTime and
                    // HourDiff from the substituted PTime. New lot/operation pairs are inserted
                    // with PTime as RealTime. Existing pairs are updated only while AlterTime is
                    // null and status is 'No', so rows with AlterTime set keep their values.
                    LANTAVIAHelper.ExecuteDate(configConnStr, sqlSelect);
                    }
                    catch (Exception tenantErr)
                    {
                        // Only this tenant is skipped, and the loop moves on to the next row.
                        log.Error(tenantErr.ToString());
                    }

                }




            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
