/*
 * Copies manufacturing-order routings and their operations from the ERP database into the local
 * LantaviaMo2Route and LantaviaMoRoute2Op tables, once for each tenant row. The Quartz entry point
 * runs the sync behind a static lock and logs any failure. The parameterless Execute loops over
 * the tenants, reads each tenant's stored sync time and sends one SQL batch. That batch stages ERP
 * rows in temp tables, deletes local rows that are gone from the ERP, inserts new rows, updates
 * existing operations and writes the new sync time back to ICSERPTime, keyed by namespace, class
 * name plus tenant code, and tenant id.
 */
using BrilaTro.FromERP.U8;
using Quartz;
using System;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaMoRoute_OBDABEX : IJob
    {
        /// <summary>
        /// Static, so it is shared by every instance of this job; two overlapping firings in one
        /// process run one after the other instead of syncing the same tenants at the same time.
        /// </summary>
        static object key = new object();
        /// <summary>
        /// 日志
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions from the sync are logged and not rethrown, so the scheduler sees each run as
        /// finished. The sync time is written only by the batch's last statement, so a batch that
        /// fails before it leaves the stored time as it was.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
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
        /// Unlike the entry point, this neither locks nor logs. An exception from one tenant leaves
        /// the loop, so the remaining tenants are skipped in that run.
        /// </summary>
        public void Execute()
        {
            try
            {

                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;



                // Each row is one tenant; the loop reads its TenantId, TenantCode and ErpID
                // columns.
                DataTable tenantTable = LANTAVIAHelper.GetERPDB(connectString);

                foreach (DataRow dr in tenantTable.Rows)
                {
                    // The ERP database name is pasted in as {2} in front of every ERP table, so
                    // the batch runs on the local connection and reaches the ERP through
                    // three-part names.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    // Becomes {0}, the organization ID that the ERP operation rows must belong to.
                    string erpId = dr["ErpID"].ToString();
                    // Per-tenant key of the ICSERPTime row; for example, tenant code T01 gives
                    // LantaviaMoRoute_OBDABEXT01.
                    string className = this.GetType().Name + tenantCode;
                    // The stored sync time is moved back five minutes, so changes near the
                    // previous cut-off are read again. The overlap does no harm because inserts
                    // skip rows that already exist and updates rewrite the same values. For
                    // example, a stored 10:00 makes the batch read changes since 09:55.
                    string ModifyDate = LANTAVIAHelper.GetTime(connectString, nameSpace, className, tenantId).AddMinutes(-5).ToStringBz();
                    // Placeholders: {0} is the organization ID and {1} the lower bound for
                    // modification times. {2} is the ERP database. {3}, {4} and {5} are the
                    // namespace, class name and tenant id of the ICSERPTime row, and {5} also tags
                    // every local row. The detail temp table takes operations of orders in
                    // DocState 2 or 3 whose order or any operation changed since {1}. It drops
                    // operation numbers that contain a dot, so the later cast to int gets dot-free
                    // values. It numbers rows per order and route code by ascending OperationNum
                    // into opseq; three operations get 1, 2, 3.
                    string sql = @"

declare @RouteModifiedTime DateTime2='2000-01-01 00:00:00';


 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOMoRouteMain'))
                         drop table #TempCBOMoRouteMain 

 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOMoRouteDetail'))
                         drop table #TempCBOMoRouteDetail 

if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOMoRouteDetailOld'))
drop table #TempCBOMoRouteDetailOld 



 
SELECT
a.DocNo MoCode
,1 as MoSeq
,b.CreatedOn 生产单工序创建时间
,b.CreatedBy 生产单工序创建人
,isnull(b.ModifiedOn,b.CreatedOn) RouteModifiedTime
,b.ModifiedBy 生产单工序修改人
,r.RoutingVersionCode
,r.ID 工艺路线ID
,b.OperationNum OpControlSeq
,bb.OpDescription 工单工序说明 
,opstdu9.Code as OpCode
,opstdu9t.Description as OpDesc
,w.Code 工作中心编码
,ww.Name 工作中心名称
,o.Code 工序组织
,item.Code+'_'+r.RoutingVersionCode+'_'+ cast(r.AlternateType as nvarchar) AS ROUTECODE
,ITEM.Code+'_'+RoutingVersionCode+'_'+isnull(vvv.枚举值描述,'') AS  RouteDesc
,isnull(vvv.枚举值描述,'')  as AlternateType
,CAST ( b.PlanProductQty AS VARCHAR ( 255 ) ) 计划生产数量
,CAST ( b.TotalQueueQty AS VARCHAR ( 255 ) ) 排队数量
,CAST ( b.QueueQty AS VARCHAR ( 255 ) ) 计划排队数量
,CAST ( b.ProcessQty AS VARCHAR ( 255 ) ) 加工数量
,CAST ( b.TransferringQty AS VARCHAR ( 255 ) ) 待转移数量
,CAST ( b.NetRejectQty AS VARCHAR ( 255 ) ) 净拒收数量
,CAST ( b.TotalScrapQty AS VARCHAR ( 255 ) ) 报废数量
,CAST ( b.RejectQty AS VARCHAR ( 255 ) ) 拒绝数量
,CAST ( b.ReworkQty AS VARCHAR ( 255 ) ) 返工数量 
,h.SetupLaborHours 人工准备工时
,h.RunLaborHours 人工加工工时        
,h.RunMachineHours 机器加工工时        
,h.SetupMachineHours 机器准备工时        
,h.IdleHours 空闲工时         
,b.PlanStartDate 
,b.PlanCompleteDate
 ,case when b.IsSubcontract='0' THEN 'N'
	 else 'Y' end as IsWW
,row_number() over(partition by a.DocNo,ITEM.Code+'_'+RoutingVersionCode+'_'+ cast(AlternateType as nvarchar) order by b.OperationNum asc) opseq
into #TempCBOMoRouteDetail
FROM
{2}.dbo.MO_MO a
left join {2}.dbo.CBO_ItemMaster item with(nolock) on a.ItemMaster=item.ID 
inner JOIN {2}.dbo.MO_MOOperation b with(nolock) ON b.MO= a.ID
LEFT JOIN {2}.dbo.MO_MOOperation_Trl bb with(nolock) ON b.ID= bb.ID AND bb.SysMLFlag= 'zh-CN'
LEFT JOIN {2}.dbo.CBO_StdOperation opstdu9  with(nolock) on opstdu9.id=b.StdOp
LEFT JOIN {2}.dbo.CBO_StdOperation_trl opstdu9t  with(nolock) on opstdu9.id=opstdu9t.id  AND opstdu9t.SysMLFlag= 'zh-CN'
LEFT JOIN {2}.dbo.CBO_Routing r with(nolock) ON a.Routing= r.ID
LEFT JOIN {2}.dbo.CBO_WorkCenter w with(nolock) ON b.WorkCenter= w.ID
LEFT JOIN {2}.dbo.CBO_WorkCenter_Trl ww with(nolock) ON ww.ID= w.ID    AND ww.SysMLFlag= 'zh-CN'
LEFT JOIN {2}.dbo.Base_Organization o with(nolock) ON b.OpOrg= o.ID 
LEFT JOIN {2}.dbo.MO_MOWorkHour h with(nolock) on h.MO=a.ID AND h.MOOperation=b.ID
left join 
(
select  b.EVALUE 枚举值,c.NAME 枚举值描述  from   {2}.dbo.UBF_Sys_ExtEnumType a  with(nolock) 
LEFT JOIN {2}.dbo.UBF_Sys_ExtEnumType_TRL TT   with(nolock) ON TT.ID=A.ID AND TT.SYSMLFLAG='zh-CN'
left join   {2}.dbo.UBF_Sys_ExtEnumValue b  with(nolock) on a.ID=b.ExtEnumType
left join   {2}.dbo.UBF_Sys_ExtEnumValue_Trl c  with(nolock) on b.id=c.ID and  c.SYSMLFLAG='zh-CN'
WHERE a.Code like 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum'
) vvv on vvv.枚举值=r.AlternateType
WHERE 1=1
and (a.DocState=2 or a.DocState=3)
and item.Code+'_'+r.RoutingVersionCode+'_'+ cast(r.AlternateType as nvarchar) is not null
and o.ID={0}
And (  a.ModifiedOn>='{1}' 
or  exists( select 1 from  {2}.dbo.MO_MOOperation opu92 
where opu92.mo=a.ID and   (opu92.ModifiedOn>='{1}' or opu92.CreatedOn>='{1}'))  ) 
and charindex('.', b.OperationNum)<=0
--and b.OperationNum='0.010'
--and u9route.ApproveDate is not null



SELECT  item.Code+'_'+u9route.RoutingVersionCode+ '_'+cast(u9route.AlternateType as nvarchar) as RouteCode,
a.DocNo as MoCode,
opstdu9.Code as OpCode
into #TempCBOMoRouteDetailOld
    FROM  {2}.dbo.MO_MO a with(nolock)
LEFT JOIN {2}.DBO.CBO_ItemMaster item with(nolock) on a.ItemMaster=item.ID 
left join {2}.DBO.CBO_Routing u9route with(nolock) ON a.Routing= u9route.ID
inner JOIN {2}.dbo.MO_MOOperation b with(nolock) ON b.MO= a.ID
LEFT JOIN {2}.dbo.CBO_Operation oo with(nolock) ON b.Operation= oo.ID
LEFT JOIN {2}.DBO.CBO_Operation_Trl opu9trl  with(nolock) on oo.ID=opu9trl.ID  and opu9trl.sysmlflag='zh-CN'
LEFT JOIN {2}.DBO.CBO_StdOperation opstdu9  with(nolock) on opstdu9.id=b.StdOp
WHERE a.org={0}
and item.Code+'_'+u9route.RoutingVersionCode+ '_'+cast(u9route.AlternateType as nvarchar) is not null


select @RouteModifiedTime=max(RouteModifiedTime)   from #TempCBOMoRouteDetail


--select * from #TempCBOMoRouteDetail 
select 
 a.MoCode,a.MoSeq,a.RouteCode
into #TempCBOMoRouteMain
from #TempCBOMoRouteDetail a
group by  a.MoCode,a.MoSeq,a.RouteCode

--select @RouteModifiedTime
--select * from #TempCBOMoRouteMain


delete a
from [LantaviaMo2Route]  a with(nolock)
left join #TempCBOMoRouteDetailOld b  on a.MoCode=b.MoCode and a.RouteCode=b.RouteCode 
 WHERE a.TenantId='{5}' and  b.MoCode is null  

  
  DELETE  a
FROM LantaviaMoRoute2Op a with(nolock)
left join #TempCBOMoRouteDetailOld b  on  a.RouteCode=b.RouteCode and a.MoCode=b.MoCode  and a.OpCode=b.OpCode
  WHERE a.TenantId='{5}' and  b.OpCode is null  


 --select *from  #TempCBOMoRouteMain


insert into [LantaviaMo2Route]
(MoId,RouteId
,MoCode,MoSeq
,RouteCode
,IsMRoute
,TenantId
,CreatorUserId,CreatorUserName,CreationTime) 
select 
mo.Id,route.Id
,a.MoCode,a.MoSeq
,a.RouteCode
,'Y'
,'{5}','job','job',getdate()
from #TempCBOMoRouteMain a
left join [LantaviaMo2Route] b  with (nolock )  on  a.RouteCode=b.RouteCode and a.MoCode=b.MoCode   and b.TenantId='{5}'
left join LantaviaMo mo with(nolock) on a.Mocode=mo.MoCode and  mo.TenantId='{5}'
left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
where b.id is null
and mo.id>0


insert into LantaviaMoRoute2Op
  ([MoId]  ,[RouteId] ,[OpId]
,[MoCode],[MoSeq] ,[RouteCode]
 ,[OpCode],[OpSeq],[OpControl],IdMergeRule
,[OpLevel],[OpControlSeq],[ParallelOp]
,[Memo],[TenantId],Default1,Default2,Default3
,[CreationTime],[CreatorUserId],[CreatorUserName]
,PlanStartDate,PlanCompleteDate)
select mo.Id,route.Id,op.Id
,a.MoCode,a.MoSeq,a.RouteCode
,a.OpCode,a.opseq,(case when A.IsWW ='Y' then '100001000'  else '100000000' end)
,0
,'A',cast( a.OpControlSeq as int),'N'
,'','{5}',a.OpControlSeq,a.工作中心名称,a.工作中心编码
,getdate(),'job','job'
	,a.PlanStartDate,a.PlanCompleteDate		
from #TempCBOMoRouteDetail a
left join LantaviaMoRoute2Op b with (nolock )on  a.MoCode=b.MoCode and a.RouteCode=b.RouteCode and a.OpCode=b.OpCode and b.TenantId='{5}'
left join LantaviaMo mo with(nolock) on a.Mocode=mo.MoCode and  mo.TenantId='{5}'
left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
left join LantaviaOp op with (nolock ) on a.OpCode=op.OpCode and op.TenantId='{5}'
where b.id is null
and mo.id>0
and op.Id>0


--update [LantaviaMo2Route]
--set Default4=b.RoutingVersion
--,Default5=b.AlternateType
--,LastModificationTime=getdate()
--,LastModifierUserId='job'
--,LastModifierUserName='job'
--from [LantaviaMo2Route] a
--left join #TempCBOMoRouteMain b on  a.ItemCode=b.ItemCode and a.RouteCode=b.RouteCode
--where 1=1
--and a.TenantId='{5}'
--and b.RouteDesc is not null


update LantaviaMoRoute2Op
set  
[OpSeq] =b.opseq
,[OpControlSeq] =b.OpControlSeq
,Default1=b.OpControlSeq
,PlanStartDate=b.PlanStartDate,PlanCompleteDate=b.PlanCompleteDate
,Default2=b.工作中心名称
,Default3=b.工作中心编码
from LantaviaMoRoute2Op a with (nolock )
left join #TempCBOMoRouteDetail b on a.MoCode=b.MoCode and a.RouteCode=b.RouteCode and a.OpCode=b.OpCode 
--left join LantaviaInventory inv with(nolock) on a.ItemCode=inv.itemCode and  inv.TenantId='{5}'
--left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
left join LantaviaOp op with (nolock ) on a.OpCode=op.OpCode and op.TenantId='{5}'
where 1=1
and a.TenantId='{5}' 
and b.RouteDesc is not null
and b.OpCode  is not null


   UPDATE ICSERPTime SET ModifyDate=isnull(@RouteModifiedTime,ModifyDate),LastModificationTime=GETDATE(),LastModifierUserName='job'  ,LastModifierUserId='job'
                               WHERE Namespace='{3}' AND ClassName='{4}' AND TenantId='{5}'


";



                    // The Old table has no date filter and holds every order, route and operation
                    // code of the organization, so the two deletes remove only this tenant's local
                    // rows with no ERP match. A row is inserted only if it is absent and
                    // LantaviaMo (and, for operations, LantaviaOp) already holds its code;
                    // otherwise this run skips it. Subcontracted operations get OpControl
                    // 100001000, all others 100000000. When no detail rows were found, max() gives
                    // null and isnull keeps the stored ModifyDate.
                    sql = string.Format(sql, erpId, ModifyDate, erpDb, nameSpace, className, tenantId);
                    log.Info("开始同步工单途程,工单途程工序");
                    // The script begins by dropping its temp tables if they still exist, so it can
                    // create them again under the same names.
                    LANTAVIAHelper.ExecuteDate(connectString, sql);
                    log.Info("结束同步工单途程,工单途程工序");
                }
            }
            catch (Exception ex)
            {
                // Passed up so that the Quartz entry point logs it.
                throw ex;
            }
        }
    }
}
