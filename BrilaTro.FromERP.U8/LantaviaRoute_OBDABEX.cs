/*
 * Synchronises ERP routings and their operations into LantaviaRoute and LantaviaRoute2Op for each
 * tenant. Execute(context) holds a static lock and logs any exception, while Execute() builds one
 * SQL batch per tenant with string.Format and runs it with ExecuteDate. Each batch stages routings
 * with status 2 that changed since the tenant's last sync time. It then deletes local routes and
 * route operations no longer present in the ERP, inserts new ones, updates the existing ones and
 * moves the tenant's ICSERPTime ModifyDate forward. There is no per-tenant catch, so a failure
 * ends the run for every remaining tenant.
 */
using System;
using System.Data;
using Quartz;



namespace BrilaTro.FromERP.U8
{
    public class LantaviaRoute_OBDABEX : IJob
    {

        #region 私有变量
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static lock shared by all instances of this class only, so overlapping triggers of this
        /// job wait for the running one.
        /// </summary>
        static Object key = new Object();
        #endregion

        /// <summary>
        /// Quartz entry point. Whatever Execute() rethrows is logged here and not passed on to the
        /// scheduler.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始" + "……………………………………………………………………");
                    this.Execute();
                    log.Info("结束" + "……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }




        #region 接口开始
        public void Execute()
        {
            try
            {
                //获取ICS 数据库连接字符串
                string lantaviaConnectString = LANTAVIAHelper.GetConnectString();
                //获取命名空间
                string libName = this.GetType().Namespace;
                // One batch per tenant row from GetERPDB, built from its TenantId, TenantCode and
                // ErpID. No column mapping from configuration is used here.
                foreach (DataRow orgdr in LANTAVIAHelper.GetERPDB(lantaviaConnectString).Rows)
                {
                    //获取ERPDB
                    string erpConnectString = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = orgdr["TenantId"].ToString(); //公司信息
                    string TenantCode = orgdr["TenantCode"].ToString(); //公司信息
                    string ErpId = orgdr["ErpID"].ToString();

                    // Per-tenant key passed to GetTime for the last sync time. The batch's final
                    // statement writes the new time to ICSERPTime under the same ClassName.
                    string ClassName = this.GetType().Name + TenantCode;
                    //最后同步时间
                    string LastTime = ConvertExt.ToStringBz(LANTAVIAHelper.GetTime(lantaviaConnectString, libName, ClassName, TenantId));

                    // Stages routings of organisation {0} with status 2 where the routing, or any
                    // of its operations, has ModifiedOn at or after '{1}'. RouteCode joins item
                    // code, version code and numeric AlternateType with underscores; item A1,
                    // version V1, type 0 gives A1_V1_0. opseq renumbers each route's operations by
                    // Sequence, so sequences 10, 20, 30 become 1, 2, 3. #TempCBORouteDetailOld
                    // holds every route/operation pair of the organisation, without the status or
                    // time filter, and the deletes compare against it.
                    string sql = @"



declare @RouteModifiedTime DateTime2='2000-01-01 00:00:00';


 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBORouteMain'))
                         drop table #TempCBORouteMain 

 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBORouteDetail'))
                         drop table #TempCBORouteDetail 

if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBORouteDetailOld'))
drop table #TempCBORouteDetailOld 

select DISTINCT EffectiveDate,DisableDate,ITEM.Code+'_'+RoutingVersionCode+'_'+ cast(AlternateType as nvarchar) AS RouteCode,
isnull(vvv.枚举值描述,'')  as AlternateType,
ITEM.Code+'_'+RoutingVersionCode+'_'+isnull(vvv.枚举值描述,'') AS  RouteDesc,RoutingVersionCode,RoutingVersion,
u9route.CreatedOn as RouteCreateTime,u9route.ModifiedOn as RouteModifiedTime
,opu9.Sequence as OpControlSeq
,opstdu9.Code as OpCode
,opu9.CreatedOn as opCreateTime
,opu9.ModifiedOn as OpModifiedTime
,opstdu9t.Description as OpDesc
,opu9.DescFlexField_PrivateDescSeg1 AS HourRate
,opu9.DescFlexField_PrivateDescSeg2 as EqpCalcType,
u9route.ID as routeID,opu9.ID as OPID
,work.Code AS SegCode
,u9Group.Code as CrewCode
,u9route.Lot
,'' as MesOpcode
,row_number() over(partition by ITEM.Code+'_'+RoutingVersionCode+'_'+ cast(AlternateType as nvarchar) order by opu9.Sequence asc) opseq
into #TempCBORouteDetail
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
left join (select  b.EVALUE 枚举值,c.NAME 枚举值描述  from   {2}.dbo.UBF_Sys_ExtEnumType a  with(nolock) 
LEFT JOIN {2}.dbo.UBF_Sys_ExtEnumType_TRL TT   with(nolock) ON TT.ID=A.ID AND TT.SYSMLFLAG='zh-CN'
left join   {2}.dbo.UBF_Sys_ExtEnumValue b  with(nolock) on a.ID=b.ExtEnumType
left join   {2}.dbo.UBF_Sys_ExtEnumValue_Trl c  with(nolock) on b.id=c.ID and  c.SYSMLFLAG='zh-CN'
 WHERE a.Code like 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum') vvv on vvv.枚举值=u9route.AlternateType
WHERE u9route.org={0}  And (u9route.ModifiedOn>='{1}' or  
exists( select 1 from  {2}.DBO.CBO_Operation opu92 
where opu92.Routing=u9route.ID and  opu92.ModifiedOn>='{1}' )  ) 
and u9route.status=2
--and u9route.ApproveDate is not null




SELECT  item.Code+'_'+u9route.RoutingVersionCode+ '_'+cast(u9route.AlternateType as nvarchar) as RouteCode,
item.Code as ItemCode,
opstdu9.Code as OpCode
into #TempCBORouteDetailOld
FROM {2}.DBO.CBO_Routing u9route with(nolock)
LEFT JOIN {2}.DBO.CBO_Operation opu9 with(nolock) on opu9.Routing=u9route.ID
LEFT JOIN {2}.DBO.CBO_Operation_TRL opu9trl with(nolock) on opu9trl.ID=opu9.ID
LEFT JOIN {2}.DBO.CBO_StdOperation opstdu9  with(nolock) on opstdu9.id=opu9.StdOperation
LEFT JOIN {2}.DBO.CBO_ItemMaster item with(nolock) on u9route.ItemMaster=item.ID
WHERE u9route.org={0}



select @RouteModifiedTime=max(RouteModifiedTime)   from #TempCBORouteDetail

select 
a.RouteCode,a.RouteDesc,a.EffectiveDate,a.DisableDate,a.RoutingVersion,a.AlternateType
into #TempCBORouteMain
from #TempCBORouteDetail a
group by a.RouteCode,a.RouteDesc,a.RouteDesc,a.EffectiveDate,a.DisableDate,a.RoutingVersion,a.AlternateType

--select @RouteModifiedTime
--select * from #TempCBORouteMain


delete a
from LantaviaRoute  a with(nolock)
left join #TempCBORouteDetailOld b  on a.ROUTECODE=b.ROUTECODE
 WHERE a.TenantId='{5}' and  b.ROUTECODE is null  

  
  DELETE  a
FROM ICSROUTE2OP a with(nolock)
left join #TempCBORouteDetailOld b  on a.ROUTECODE=b.ROUTECODE AND a.OpCode=b.OpCode
  WHERE a.TenantId='{5}' and  b.OpCode is null  


insert into LantaviaRoute
(a.RouteCode,RouteName,RouteDesc,RouteType,EffDate,IvlDate,Enabled,TenantId,Default4,Default5,CreatorUserId,CreatorUserName,CreationTime) 
select a.RouteCode,a.RouteDesc,a.RouteDesc,'Normal',a.EffectiveDate,a.DisableDate,'Y','{5}',a.RoutingVersion,a.AlternateType,'job','job',getdate()
from #TempCBORouteMain a
left join LantaviaRoute b with (nolock ) on a.RouteCode=b.RouteCode and b.TenantId='{5}'
where b.id is null



insert into [LantaviaRoute2Op]
  ([RouteId] ,[OpId]  ,[RouteCode] ,[OpDesc] ,[OpCode] ,[OpSeq] ,[OpControlSeq] ,[OPControl] ,[IsMaterial]
           ,[IsMerge] ,[OpLevel] ,[ParallelOp] ,[Memo]
           ,[TenantId] ,[Default1] ,[Default2]  ,[Default3],[Default4],[Default5]
           ,[Default6] ,[Default7]  ,[Default8] ,[Default9] ,[Default10]
           ,[CreationTime],[CreatorUserId],[CreatorUserName])
select route.Id,op.Id,a.RouteCode,op.OPDesc,a.OpCode,a.opseq,a.OpControlSeq,'100000000','N'
             ,'N','A','N',null
			 ,'{5}',null,null,null,null,null
			 ,null,null,null,null,null
			 ,GETDATE(),'job','job'
from #TempCBORouteDetail a
left join [LantaviaRoute2Op] b with (nolock )on  a.RouteCode=b.RouteCode and a.OpCode=b.OpCode and b.TenantId='{5}'
left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
left join LantaviaOp op with (nolock ) on a.OpCode=op.OpCode and op.TenantId='{5}'
where b.id is null



update LantaviaRoute
set RouteName=b.RouteDesc
,RouteDesc=b.RouteDesc
,EffDate=b.EffectiveDate
,IvlDate=b.DisableDate
,Default4=b.RoutingVersion
,Default5=b.AlternateType
,LastModificationTime=getdate()
,LastModifierUserId='job'
,LastModifierUserName='job'
from LantaviaRoute a with (nolock ) 
left join #TempCBORouteMain b on  a.RouteCode=b.RouteCode 
where 1=1
and a.TenantId='{5}'
and b.RouteDesc is not null


update [LantaviaRoute2Op]
set  
[OpDesc] =op.[OpDesc]
,[OpSeq] =b.opseq
,[OpControlSeq] =b.OpControlSeq
from [LantaviaRoute2Op] a with (nolock )
left join #TempCBORouteDetail b on  a.RouteCode=b.RouteCode and a.OpCode=b.OpCode 
left join LantaviaRoute route with (nolock ) on a.RouteCode=route.RouteCode and route.TenantId='{5}'
left join LantaviaOp op with (nolock ) on a.OpCode=op.OpCode and op.TenantId='{5}'
where 1=1
and a.TenantId='{5}' 
and b.RouteDesc is not null


   UPDATE ICSERPTime SET ModifyDate=isnull(@RouteModifiedTime,ModifyDate),LastModificationTime=GETDATE(),LastModifierUserName='job'  ,LastModifierUserId='job'
                                WHERE Namespace='{3}' AND ClassName='{4}' AND TenantId='{5}'

";

                    // Placeholders: {0} is ErpId as the organisation ID, {1} the last sync time
                    // text, {2} the ERP database prefix, {3} the namespace, {4} ClassName and {5}
                    // TenantId. The last three locate the ICSERPTime row the batch updates.
                    sql = string.Format(sql, ErpId, LastTime, erpConnectString, libName, ClassName, TenantId);
                    //插入
                    log.Info("开始同步途程,途程工序");
                    // LantaviaRoute is filled before LantaviaRoute2Op because each new route
                    // operation looks up its RouteId by RouteCode. OpId comes from LantaviaOp and
                    // stays null when no operation with that code exists. If nothing changed,
                    // max() over the empty staging table sets @RouteModifiedTime to NULL, and the
                    // final isnull keeps the stored ModifyDate.
                    LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);
                    log.Info("结束同步途程,途程工序");

                }


            }
            catch (Exception ex)
            {
                // Rethrows with the original stack, so Execute(context) logs it. The tenants after
                // the failing one are not processed in this run.
                throw;
            }

        }
        #endregion

    }
}
