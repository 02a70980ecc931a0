/*
 * Copies purchase orders with business type 325 from the ERP into local LantaviaOpOutOrder headers
 * and LantaviaOpOutOrderDetail lines, once for each tenant row. The Quartz entry point runs the
 * sync under a static lock and logs failures. The parameterless Execute loops over the tenants and
 * reads each one's stored sync time. It then sends one SQL batch per tenant that stages ERP rows
 * in temp tables, deletes local orders and lines gone from the ERP organization, inserts missing
 * ones, updates existing ones and writes the newest modification time back to ICSERPTime.
 */
using BrilaTro.FromERP.U8;
using Quartz;
using System;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaOpOutOrder : IJob
    {
        /// <summary>
        /// Static, so overlapping firings of this job in one process run one after the other.
        /// </summary>
        static object key = new object();
        /// <summary>
        /// 日志
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Failures are logged and not rethrown; the stored sync time stays unchanged unless the
        /// batch reached its last statement.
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
        /// No lock and no logging here. An exception from one tenant ends the loop for all tenants
        /// after it.
        /// </summary>
        public void Execute()
        {
            try
            {

                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;



                DataTable tenantTable = LANTAVIAHelper.GetERPDB(connectString);

                foreach (DataRow dr in tenantTable.Rows)
                {
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string erpId = dr["ErpID"].ToString();
                    // Per-tenant key of the ICSERPTime row; for example, tenant code T01 gives
                    // LantaviaOpOutOrderT01.
                    string className = this.GetType().Name + tenantCode;
                    // Used without any rewind. As {1} it both filters the changed orders and seeds
                    // @RouteModifiedTime, so a run that finds no lines writes the same time back.
                    string ModifyDate = LANTAVIAHelper.GetTime(connectString, nameSpace, className, tenantId).ToStringBz();
                  // A purchase order is picked when its header or any of its lines changed since
                  // {1}. Then its lines with status 2 or higher in organization {0} are taken.
                  // Status codes 0 to 5 become Chinese labels through the CASE expressions, and
                  // any other code gives null. DeliveryDate is the earliest ship-line date of each
                  // line. The Main table groups the detail rows into one row for each set of
                  // header values.
                  string sql = @"
declare @RouteModifiedTime DateTime2='{1}';


 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOOpOutOrderMain'))
                         drop table #TempCBOOpOutOrderMain 

 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOOpOutOrderDetail'))
                         drop table #TempCBOOpOutOrderDetail 

if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempCBOOpOutOrderDetailOld'))
drop table #TempCBOOpOutOrderDetailOld 



 
select  po.docno DocNo,
pol.doclineno DocLineNo,
po.BusinessDate as DocDate,
 case po.status
when 2 then '已核准'
when 1 then '审核中'
when 3 then '自然关闭'
when 5 then '超额关闭'
when 4 then '短缺关闭'
when 0 then '开立' end DocStatus,
biz.枚举值描述 DocType,
Supplier.name VendorName,
 po.Supplier_Code VendorCode,
 oper.Name as BusinessUser,
 cct.name Currency,
dept.Name as DeptName,

material.code ItemCode,
material.name ItemName,
material.specs ItemStd, 
posl.DeliveryDate DeliveryDate,
pol.FinallyPriceTC FinalPrice,
pol.TotalMnyTC FinalPriceWithTax,
pol.ReqQtyTU NeedQty,
pol.PurQtyTU PurchaseQty,
pol.TotalTaxTC TaxAmount,
pol.NetMnyTC NoTaxAmount,
pr.docno PRDocNo,
prl.doclineno PRDocLineNo ,
PRDocType.name PRDocType,
case pol.status
when 2 then '已核准'
when 1 then '审核中'
when 3 then '自然关闭'
when 5 then '超额关闭'
when 4 then '短缺关闭'
when 0 then '开立' end DocLineStatus
 ,isnull(pol.ModifiedOn, po.ModifiedOn) as RouteModifiedTime
 ,po.Id as ErpId
 ,pol.Id as ErpDetailId
 ,pol.SrcDocInfo_SrcDocLineNo SrcDocLineNo
,pol.SrcDocInfo_SrcDocNo SrcDocNo
 into #TempCBOOpOutOrderDetail
from   {2}.dbo.PM_POLine pol  with(nolock) 
LEFT JOIN {2}.dbo.CBO_ItemMaster material with(nolock)  on material.id=pol.ItemInfo_ItemID 
left join 
( 
select min( DeliveryDate)  DeliveryDate, POLine 
from {2}.dbo.PM_POShipLine  with(nolock) 
group by  POLine
) posl on posl.POLine=pol.id
LEFT JOIN {2}.dbo.PM_PurchaseOrder po  with(nolock) ON po.ID=pol.PurchaseOrder    
left join {2}.dbo.CBO_Supplier_trl Supplier  with(nolock) on Supplier.id=po.Supplier_Supplier and Supplier.sysmlflag='zh-CN' 
left join {2}.dbo.Base_Currency_Trl cct  with(nolock) on po.tc=cct.id and cct.sysmlflag='zh-CN' 
left JOIN {2}.dbo.PR_PRLine prl  with(nolock) ON pol.SrcDocInfo_SrcDocLine_EntityID=prl.id
left join {2}.dbo.PR_PR pr  with(nolock) on  prl.PR=pr.ID  
left JOIN {2}.dbo.PR_PRDocType_trl PRDocType  with(nolock) on PRDocType.id = pr.PRDocType and PRDocType.sysmlflag='zh-CN'
left join 
(
select  b.EVALUE 枚举值,c.NAME 枚举值描述  from  {2}.dbo.UBF_Sys_ExtEnumType a    with(nolock)
left join  {2}.dbo.UBF_Sys_ExtEnumValue b   with(nolock)on a.ID=b.ExtEnumType
left join  {2}.dbo.UBF_Sys_ExtEnumValue_Trl c  with(nolock) on b.id=c.ID and  c.SYSMLFLAG='zh-CN'
 WHERE a.Code like 'UFIDA.U9.Base.Doc.BusinessTypeEnum'
 
) biz on biz.枚举值=po.BizType
 left join {2}.dbo.CBO_Operators_trl oper on po.PurOper= oper.id  and oper.sysmlflag='zh-CN'
 left join {2}.dbo.CBO_Department_trl dept on po.PurDept=dept.id  and dept.sysmlflag='zh-CN'
 where  po.BizType=325 -- 排除标准采购
 and  pol.status>=2
 and pol.CurrentOrg={0}
And (po.ModifiedOn>='{1}' 
or  exists( select 1 from  {2}.DBO.PM_POLine t where po.ID=t.PurchaseOrder  and  t.ModifiedOn>='{1}' )  ) 



 --select * from #TempCBOOpOutOrderDetail


SELECT  po.docno DocNo,
pol.doclineno DocLineNo
into #TempCBOOpOutOrderDetailOld
from   {2}.dbo.PM_POLine pol  with(nolock) 
LEFT JOIN {2}.dbo.CBO_ItemMaster material with(nolock)  on material.id=pol.ItemInfo_ItemID 
LEFT JOIN {2}.dbo.PM_PurchaseOrder po  with(nolock) ON po.ID=pol.PurchaseOrder    
WHERE pol.CurrentOrg={0}


select @RouteModifiedTime=isnull(max(RouteModifiedTime),@RouteModifiedTime)   from #TempCBOOpOutOrderDetail


select 
a.DocNo,
a.DocDate,
a.DocStatus,
a.DocType,
a.DeptName,
a.BusinessUser,
a.ErpId,
a.Currency,
VendorName,
VendorCode
into #TempCBOOpOutOrderMain
from #TempCBOOpOutOrderDetail a
group by a.DocNo,
a.DocDate,
a.DocStatus,
a.DocType,
a.DeptName,
a.BusinessUser,
a.ErpId,
a.Currency,
VendorName,
VendorCode


--select @RouteModifiedTime
--select * from #TempCBOOpOutOrderMain


delete a
from LantaviaOpOutOrder  a with(nolock)
left join #TempCBOOpOutOrderDetailOld b  on a.DocNo=b.DocNo
 WHERE a.TenantId='{5}' and  b.DocNo is null  

  
  DELETE  a
FROM LantaviaOpOutOrderDetail a with(nolock)
left join #TempCBOOpOutOrderDetailOld b  on   a.DocNo=b.DocNo and a.DocLineNo=b.DocLineNo
  WHERE a.TenantId='{5}' and  b.DocNo is null  


 --select *from  #TempCBOOpOutOrderMain


insert into LantaviaOpOutOrder
(   [ErpId]
,[DocNo] ,[DocStatus] ,[DocDate] ,[VendorCode] ,[VendorName] ,[Currency]
,[DeptCode] ,[BusinessUser]
,[Memo] ,TenantId
,[CreationTime] ,[CreatorUserId] ,[CreatorUserName]) 

select 
a.ErpId
,a.DocNo,a.DocStatus,a.DocDate,a.[VendorCode],a.[VendorName],a.Currency
,a.DeptName,a.[BusinessUser]
,'','{5}'
,getdate(),'job','job'
from #TempCBOOpOutOrderMain a
left join LantaviaOpOutOrder b  with (nolock )  on a.DocNo=b.DocNo  and b.TenantId='{5}'
where b.id is null



insert into LantaviaOpOutOrderDetail
  ([DocNo] ,[DocLineNo] ,[DocLineStatus] ,[ErpDetailId]
  ,SrcDocNo,SrcDocLineNo
,[ItemCode] ,[NeedQty],[PurchaseQty]
,[DeliveryDate],[FinalPrice],[FinalPriceWithTax]
,[NoTaxAmount],[TaxAmount]
,[Memo]
,TenantId
,[CreationTime]
,[CreatorUserId]
,[CreatorUserName])
select 
a.docno,a.doclineno,a.DocLineStatus,a.ErpDetailId
  ,a.SrcDocNo,a.SrcDocLineNo
,a.ItemCode,a.NeedQty,0
,a.[DeliveryDate],a.[FinalPrice],a.FinalPriceWithTax
,a.NoTaxAmount,a.TaxAmount
,'','{5}'
,getdate(),'job','job'
from #TempCBOOpOutOrderDetail a
left join LantaviaOpOutOrderDetail b with (nolock )on  a.DocNo=b.DocNo and a.DoclineNo=b.DoclineNo and b.TenantId='{5}'
where b.id is null



update LantaviaOpOutOrder
set [DeptCode]=b.DeptName,
 [BusinessUser]=b.[BusinessUser],
 Currency=b.Currency
,LastModificationTime=getdate()
,LastModifierUserId='job'
,LastModifierUserName='job'
from LantaviaOpOutOrder a
left join #TempCBOOpOutOrderMain b on  a.DocNo=b.DocNo 
where 1=1
and a.TenantId='{5}'
and b.DocNo is not null


update LantaviaOpOutOrderDetail
set  [DocLineStatus]=b.DocLineStatus
,[NeedQty]=b.[NeedQty]
,[PurchaseQty]=b.[PurchaseQty]
,[DeliveryDate]=b.[DeliveryDate]
,[FinalPrice]=b.[FinalPrice]
,[FinalPriceWithTax]=b.[FinalPriceWithTax]
,[NoTaxAmount]=b.[NoTaxAmount]
,[TaxAmount]=b.[TaxAmount]
from LantaviaOpOutOrderDetail a with (nolock )
left join #TempCBOOpOutOrderDetail b on a.DocNo=b.DocNo and a.DoclineNo=b.DoclineNo
where 1=1
and a.TenantId='{5}' 
and b.DocNo is not null


   UPDATE ICSERPTime SET ModifyDate=@RouteModifiedTime,LastModificationTime=GETDATE(),LastModifierUserName='job'  ,LastModifierUserId='job'
                              WHERE Namespace='{3}' AND ClassName='{4}' AND TenantId='{5}'



";



                    // The Old table lists every line of the organization whatever its type or
                    // status, so the deletes drop only headers whose DocNo and lines whose DocNo
                    // plus DocLineNo are gone from it. Headers match on DocNo, lines on DocNo plus
                    // DocLineNo. New lines are inserted with PurchaseQty 0. The detail update that
                    // follows in the same batch then sets PurchaseQty from the ERP for every
                    // matched line, including the new ones. The header update stores the
                    // department name in DeptCode.
                    sql = string.Format(sql, erpId, ModifyDate, erpDb, nameSpace, className, tenantId);
                    log.Info("开始同步工序委外订单,订单明细");
                    // Sends the whole script as one command; it starts by dropping its temp tables
                    // if they still exist.
                    LANTAVIAHelper.ExecuteDate(connectString, sql);
                    log.Info("结束同步工序委外订单,订单明细");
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
