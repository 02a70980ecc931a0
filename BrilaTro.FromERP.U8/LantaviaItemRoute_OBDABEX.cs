/*
 * Copies approved manufacturing routings and their operations from an ERP database into
 * LantaviaItem2Route and LantaviaItemRoute2Op, one tenant at a time. The Quartz entry point takes
 * a static lock so that overlapping triggers run one after another. It logs any failure and does
 * not rethrow it. The worker loop builds one T-SQL batch per tenant from the tenant's org id, the
 * last synced time and the configured ERP database, then runs it through
 * LANTAVIAHelper.ExecuteDate. The batch itself moves the stored sync time forward in ICSERPTime,
 * so the next run reads only routes changed since then.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaItemRoute_OBDABEX : Quartz.IJob
    {
        /// <summary>
        /// Static, so this lock is shared by every instance of this job class in the process, not
        /// only by one scheduled instance.
        /// </summary>
        static object key = new object();
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions from the sync are logged here and not rethrown, so the job returns normally
        /// to Quartz even when a tenant failed.
        /// </summary>
        public void Execute(Quartz.IJobExecutionContext context)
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
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Works through the tenants from LANTAVIAHelper.GetERPDB in order. The catch rethrows, so
        /// a failure on one tenant ends the loop, and the tenants after it wait for the next run.
        /// </summary>
        public void Execute() {
            try
            {
              

                string con = LANTAVIAHelper.GetConnectString();

                string NameSpace = GetType().Namespace;

                DataTable DT1 = LANTAVIAHelper.GetERPDB(con);
                foreach (DataRow row in DT1.Rows)
                {
                    // Every tenant uses the same configured ERP database name, which goes into the
                    // SQL unchanged as {2}.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = row["TenantId"].ToString();
                    string TenantCode = row["TenantCode"].ToString();
                    string org = row["ErpID"].ToString();//org

                    // The job name is the class name plus the tenant code, e.g. tenant code T01
                    // gives LantaviaItemRoute_OBDABEXT01. With the namespace and tenant id, it
                    // keys both the GetTime lookup and the ICSERPTime row that the batch updates
                    // at the end.
                    string JobName = GetType().Name + TenantCode;
                    // Time becomes {1}. A route counts as changed when the routing, or any of its
                    // operations, has ModifiedOn at or after this time.
                    string Time = ConvertExt.ToStringBz(LANTAVIAHelper.GetTime(con, NameSpace, JobName, TenantId));

                    // The batch first collects the changed status 2 routings of org {0} into
                    // #TempCBOItemRouteDetail, one row per operation. Run and setup times are
                    // converted to hours from the unit name (hour, second, minute, day), e.g.
                    // RunTime 90 in minutes gives 1.5. Any other unit gives NULL, which later
                    // isnull calls turn into 0. The route code joins item code, version code and
                    // alternate type with underscores. opseq numbers the operations of each route
                    // code by Sequence, so sequences 10, 20, 30 become 1, 2, 3.
                    string sql = @"




declare @RouteModifiedTime DateTime2='2000-01-01 00:00:00';


 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOItemRouteMain'))
                         drop table #TempCBOItemRouteMain 

 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOItemRouteDetail'))
                         drop table #TempCBOItemRouteDetail 

if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOItemRouteDetailOld'))
drop table #TempCBOItemRouteDetailOld 


select DISTINCT EffectiveDate,DisableDate
,ITEM.Code+'_'+RoutingVersionCode+'_'+ cast(AlternateType as nvarchar) AS ROUTECODE
,isnull(vvv.枚举值描述,'')  as AlternateType,
ITEM.Code+'_'+RoutingVersionCode+'_'+isnull(vvv.枚举值描述,'') AS  RouteDesc,RoutingVersionCode,RoutingVersion,
u9route.CreatedOn as RouteCreateTime,u9route.ModifiedOn as RouteModifiedTime
,opu9.Sequence as OpControlSeq,
opstdu9.Code as OpCode,opu9.CreatedOn as opCreateTime,opu9.ModifiedOn as OpModifiedTime
,opstdu9t.Description as OpDesc
,opu9.DescFlexField_PrivateDescSeg1 AS HourRate
,opu9.DescFlexField_PrivateDescSeg2 as EqpCalcType
,opu9.DescFlexField_PrivateDescSeg5 as 工艺备注新
,u9route.ID as routeID,opu9.ID as OPID,work.Code AS SegCode,u9Group.Code as CrewCode,u9route.Lot,'' as MesOpcode,
case when timeuom.Name='小时' then cast (opu9.RunTime as decimal(18,6))
     when timeuom.Name='秒' then cast (opu9.RunTime/3600 as decimal(18,6))
	 when timeuom.Name='分' then cast (opu9.RunTime/60 as decimal(18,6))
	 when timeuom.Name='天' then cast (opu9.RunTime*24 as decimal(18,6))
	 end as Stime,
 case when timeuom.Name='小时' then cast (opu9.SetupTime as decimal(18,6))
     when timeuom.Name='秒' then cast (opu9.SetupTime/3600 as decimal(18,6))
	 when timeuom.Name='分' then cast (opu9.SetupTime/60 as decimal(18,6))
	 when timeuom.Name='天' then cast (opu9.SetupTime*24 as decimal(18,6))
	 end as  Rtime,
'' as resName,0 PerResUsage,0 PerResOutput,
	 case when IsSubcOperation='0' THEN 'N'
	 else 'Y' end as IsSubcOperation,ITEM.Code as ItemCode
,row_number() over(partition by ITEM.Code+'_'+RoutingVersionCode+'_'+ cast(AlternateType as nvarchar) order by opu9.Sequence asc) opseq
into #TempCBOItemRouteDetail
    from 
{2}.DBO.CBO_Routing u9route  with(nolock) 
LEFT JOIN {2}.DBO.CBO_Routing_Trl u9routetrl  with(nolock) on u9routetrl.ID=u9route.ID  and u9routetrl.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.CBO_ItemMaster ITEM  with(nolock) ON ITEM.ID=ItemMaster
LEFT JOIN {2}.DBO.CBO_Operation opu9  with(nolock) on opu9.Routing=u9route.ID
LEFT JOIN {2}.DBO.CBO_Operation_Trl opu9trl  with(nolock) on opu9.ID=opu9trl.ID  and opu9trl.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.CBO_StdOperation opstdu9  with(nolock) on opstdu9.id=opu9.StdOperation
LEFT JOIN {2}.dbo.CBO_StdOperation_trl opstdu9t  with(nolock) on opstdu9.id=opstdu9t.id  AND opstdu9t.SysMLFlag= 'zh-CN'
LEFT JOIN {2}.DBO.CBO_ShiftGroup  u9Group  with(nolock) on u9Group.ID=opu9.ShiftGroup
LEFT JOIN {2}.DBO.CBO_WorkCenter work  with(nolock) on work.ID=opu9.WorkCenter
LEFT JOIN {2}.DBO.CBO_WorkCenter_Trl worktrl  with(nolock) on work.ID=worktrl.ID and worktrl.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.Base_UOM_Trl timeuom  with(nolock) on timeuom.ID=opu9.TimeUOM and timeuom.sysmlflag='zh-CN'
left join 
(
select  b.EVALUE 枚举值,c.NAME 枚举值描述  from   {2}.dbo.UBF_Sys_ExtEnumType a  with(nolock) 
LEFT JOIN {2}.dbo.UBF_Sys_ExtEnumType_TRL TT   with(nolock) ON TT.ID=A.ID AND TT.SYSMLFLAG='zh-CN'
left join   {2}.dbo.UBF_Sys_ExtEnumValue b  with(nolock) on a.ID=b.ExtEnumType
left join   {2}.dbo.UBF_Sys_ExtEnumValue_Trl c  with(nolock) on b.id=c.ID and  c.SYSMLFLAG='zh-CN'
 WHERE a.Code like 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum'
) vvv on vvv.枚举值=u9route.AlternateType
WHERE u9route.org={0}  And (u9route.ModifiedOn>='{1}' 
or  exists( select 1 from  {2}.DBO.CBO_Operation opu92 where opu92.Routing=u9route.ID and  opu92.ModifiedOn>='{1}' )  ) 
and u9route.status=2
--and u9route.ApproveDate is not null



SELECT  item.Code+'_'+u9route.RoutingVersionCode+ '_'+cast(u9route.AlternateType as nvarchar) as RouteCode,
item.Code as ItemCode,
opstdu9.Code as OpCode
into #TempCBOItemRouteDetailOld
FROM {2}.DBO.CBO_Routing u9route with(nolock)
LEFT JOIN {2}.DBO.CBO_Operation opu9 with(nolock) on opu9.Routing=u9route.ID
LEFT JOIN {2}.DBO.CBO_Operation_TRL opu9trl with(nolock) on opu9trl.ID=opu9.ID
LEFT JOIN {2}.DBO.CBO_StdOperation opstdu9  with(nolock) on opstdu9.id=opu9.StdOperation
LEFT JOIN {2}.DBO.CBO_ItemMaster item with(nolock) on u9route.ItemMaster=item.ID
WHERE u9route.org={0}



select @RouteModifiedTime=max(RouteModifiedTime)   from #TempCBOItemRouteDetail

select 
 a.ItemCode,a.RouteCode,a.RouteDesc,a.EffectiveDate,a.DisableDate,a.RoutingVersion,a.AlternateType
into #TempCBOItemRouteMain
from #TempCBOItemRouteDetail a
group by a.ItemCode, a.RouteCode,a.RouteDesc,a.RouteDesc,a.EffectiveDate,a.DisableDate,a.RoutingVersion,a.AlternateType

--select @RouteModifiedTime
--select * from #TempCBOItemRouteMain


delete a
from LantaviaItem2Route  a with(nolock)
left join #TempCBOItemRouteDetailOld b  on   a.RouteCode=b.RouteCode and a.ItemCode=b.ItemCode
 WHERE a.TenantId='{5}' and  b.ROUTECODE is null  

  
  DELETE  a
FROM LantaviaItemRoute2Op a with(nolock)
left join #TempCBOItemRouteDetailOld b  on  a.RouteCode=b.RouteCode and a.ItemCode=b.ItemCode   and a.OpCode=b.OpCode
  WHERE a.TenantId='{5}' and  b.OpCode is null  


 --select *from  #TempCBOItemRouteMain


insert into LantaviaItem2Route
(a.ItemId,a.RouteId
,ItemCode,RouteCode
,IsRef
,TenantId,Default4,Default5
,CreatorUserId,CreatorUserName,CreationTime) 
select 
inv.Id,route.Id
,a.ItemCode
,a.RouteCode
,'Y'
,'{5}',a.RoutingVersion,a.AlternateType,'job','job',getdate()
from #TempCBOItemRouteMain a
left join LantaviaItem2Route b  with (nolock )  on  a.RouteCode=b.RouteCode and a.ItemCode=b.ItemCode and b.TenantId='{5}'
left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
left join LantaviaInventory inv with(nolock) on a.ItemCode=inv.itemCode and  inv.TenantId='{5}'
where b.id is null



insert into LantaviaItemRoute2Op
  ([ItemId] ,[RouteId],[OpId]
 ,[ItemCode],[OpDesc],[RouteCode] ,[OpCode] ,[OpSeq]
           ,[OpControlSeq] ,[OpControl],[OptionalOp] ,[IdMergeRule]
           ,[OpLevel],[ParallelOp] ,[TenantId],Default1
           ,[CreationTime],[CreatorUserId] ,[CreatorUserName]
           ,[Rtime],[Stime] ,[ResQty])
select inv.Id,route.Id,op.Id
,a.ItemCode,op.OPDesc,a.RouteCode,a.OpCode,a.opseq
 ,a.OpControlSeq,'100000000','N' ,'0'
 ,'A','N','{5}',a.工艺备注新
			 ,GETDATE(),'job','job'
			,isnull(A.RTIME,0) ,isnull(A.STIME,0),0
from #TempCBOItemRouteDetail a
left join LantaviaItemRoute2Op b with (nolock )on  a.ItemCode=b.ItemCode and a.RouteCode=b.RouteCode and a.OpCode=b.OpCode and b.TenantId='{5}'
left join LantaviaInventory inv with(nolock) on a.ItemCode=inv.itemCode and  inv.TenantId='{5}'
left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
left join LantaviaOp op with (nolock ) on a.OpCode=op.OpCode and op.TenantId='{5}'
where b.id is null



update LantaviaItem2Route
set Default4=b.RoutingVersion
,Default5=b.AlternateType
,LastModificationTime=getdate()
,LastModifierUserId='job'
,LastModifierUserName='job'
from LantaviaItem2Route a
left join #TempCBOItemRouteMain b on  a.ItemCode=b.ItemCode and a.RouteCode=b.RouteCode
where 1=1
and a.TenantId='{5}'
and b.RouteDesc is not null


update LantaviaItemRoute2Op
set  
[OpDesc] =op.[OpDesc]
,[OpSeq] =b.opseq
,[OpControlSeq] =b.OpControlSeq
,[Rtime]=isnull(b.RTIME,0),[Stime]=isnull(b.STIME,0)
,[ResQty]=0
,Default1=b.工艺备注新
from LantaviaItemRoute2Op a with (nolock )
left join #TempCBOItemRouteDetail b on a.ItemCode=b.itemCode and a.RouteCode=b.RouteCode and a.OpCode=b.OpCode 
--left join LantaviaInventory inv with(nolock) on a.ItemCode=inv.itemCode and  inv.TenantId='{5}'
--left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
left join LantaviaOp op with (nolock ) on a.OpCode=op.OpCode and op.TenantId='{5}'
where 1=1
and a.TenantId='{5}' 
and b.RouteDesc is not null


   UPDATE ICSERPTime SET ModifyDate=isnull(@RouteModifiedTime,ModifyDate),LastModificationTime=GETDATE(),LastModifierUserName='job'  ,LastModifierUserId='job'
                                WHERE Namespace='{3}' AND ClassName='{4}' AND TenantId='{5}'

";

                    // Placeholders: {0} org, {1} last sync time, {2} ERP database, {3} namespace,
                    // {4} job name, {5} tenant id. The SQL text must hold no other braces, or
                    // string.Format throws.
                    sql = string.Format(sql, org, Time, ERPDB, NameSpace, JobName, TenantId);

                    // #TempCBOItemRouteDetailOld lists every route and operation of the org with
                    // no time or status filter. The two deletes therefore remove only links and
                    // route operations that no longer exist in the ERP at all. The inserts add
                    // only pairs that have no row yet for the tenant. They look up ItemId, RouteId
                    // and OpId by code through left joins, so a code missing from
                    // LantaviaInventory, LantaviaRoute or LantaviaOp leaves that id NULL.
                    log.Info("开始同步产品途程,途程工序");
                    // The updates rewrite only rows matched in the changed set. ICSERPTime then
                    // gets the newest RouteModifiedTime. With no changed routes, MAX yields NULL
                    // and isnull keeps the old ModifyDate. Because the next run compares with >=,
                    // a route at exactly that time is read again; the inserts skip it as existing
                    // and the updates write the same values.
                    LANTAVIAHelper.ExecuteDate(con, sql);

                    log.Info("结束同步产品途程,途程工序");

    
                }

            }
            catch (System.Exception ex)
            {
                // Rethrown so the Quartz entry point logs it, which also ends the loop over the
                // remaining tenants.
                throw ex;
            }
            
        }
    }
}
