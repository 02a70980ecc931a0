/*
 * Imports BOM component lines from Mes_BOMView in one configured ERP database into ICSSBOM for
 * every tenant, skipping components excluded by that tenant's BOMType rules. The Quartz entry
 * point runs the work behind a static lock, and the parameterless Execute builds one SQL script
 * per tenant for LANTAVIAHelper.ExecuteDate. Each script stages lines effective from today onward
 * and removes imported lines that now match an exclusion rule or have left Mes_BOMView. It then
 * updates matching rows and inserts new ones. A failure for one tenant is logged, and the next
 * tenant is still processed.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 定时任务接口获取数据
    /// LantaviaSBom_jalneren
    /// </summary>
    public class LantaviaSBom_jalneren : IJob
    {
        /// <summary>
        /// Static, so all instances of this job class in the process share it and only one run
        /// executes at a time.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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

        public void Execute()
        {
            try
            {
                string erpConnstr = LANTAVIAHelper.GetConnectString();
                string myNameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(erpConnstr);//获取ERP账套库
                // Each account-set row is one tenant; the try inside the loop keeps one tenant's
                // failure from stopping the rest.
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                    // One ERPDB setting serves every tenant and fills {1}; it is read again on
                    // each pass of the loop.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    string ErpID = dr["ErpID"].ToString();
                    string JobFlag = this.GetType().Name + TenantCode;

                    // The guards drop #TempBOM22, #TempPaiChuSet and #TempBOM_ToDel if they remain
                    // in the session, since the script does not drop them at the end. #TempBOM22
                    // takes lines effective from today's midnight whose parent status is not 'O';
                    // a null status also fails that test. Letter codes become text. The first two
                    // characters of the component number form 子阶料编码大类, e.g. "AB1234" gives "AB".
                    // ERPID joins the parent number and BillLevelSort with a space, e.g. "P1" and
                    // "0010" give "P1 0010".
                    string sqlstr = @"
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempBOM22'))
			 drop table #TempBOM22    
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempPaiChuSet'))
			 drop table #TempPaiChuSet
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempBOM_ToDel'))
			 drop table #TempBOM_ToDel


select   
 a.[ParentItemNumber] as 料品编码, 
  a.[ComponentItemNumber] as 子阶料编码,  
substring(a.[ComponentItemNumber] ,1,2) collate Chinese_PRC_CI_AS 子阶料编码大类,
a.ComponentItemDescription as 子阶料描述,
case   a.ParentItemStatus  when 'O' then '废弃的'  when 'A' then '现用的' else '' end ParentItemStatus,
A.ComponentItemUM,
A.ComponentItemPlanner, 
A.ComponentItemBuyer,
cast(A.ScrapPercent as nvarchar(50)) as  损耗,
case   a.ComponentItemMakeBuyCode  when 'B' then '采购'  
   when 'M' then '制造' when 'S' then '外加工' else '' end ComponentItemMakeBuyCode,
case   a.QuantityType  when 'I' then '每个物料'  when 'O' then '每个订单'  else '' end QuantityType,
a.RequiredQuantity  子阶料计量数量,
 a.InEffectivityDate 生效日期,
a.OutEffectivityDate 失效日期 ,
 A.InEffectivityDate as MTime,
 A.BillLevelSort ,     --ParentItemNumber 和 BillLevelSort 加起来是唯一的
A.ParentItemNumber+' '+A.BillLevelSort  collate Chinese_PRC_CI_AS ERPID
  INTO #TempBOM22
from  {1}.dbo.Mes_BOMView as A   WITH(NOLOCK) 
where 1=1 and   A.InEffectivityDate>=CAST(CAST(GETDATE() as date) as varchar(10)) + ' 00:00:00'
and a.ParentItemStatus!='O'




select vv.EnumText  大类,cast(''as nvarchar(50)) 单位,cast(''as nvarchar(500)) 关键字,   cast('只限制大类' as nvarchar(50))  TTYPE
into #TempPaiChuSet
from SysEnumValue vv with(nolock) 
where vv.EnumKey='BOMType' and isnull(Default1,'')=''    and isnull(Default2,'')=''   and vv.TenantId='{0}'
union  
select vv.EnumText  大类,cast(Default1 as nvarchar(50)) 单位,cast(''as nvarchar(500)) 关键字, cast('限制大类和单位' as nvarchar(50))  TTYPE
from SysEnumValue vv with(nolock) 
where vv.EnumKey='BOMType' and isnull(Default1,'')!=''    and isnull(Default2,'')='' and vv.TenantId='{0}'
union 
select vv.EnumText  大类,cast(Default1 as nvarchar(50)) 单位,cast( Default2 as nvarchar(500)) 关键字, cast('限制大类和单位和关键字' as nvarchar(50))  TTYPE
from SysEnumValue vv with(nolock) 
where vv.EnumKey='BOMType' and isnull(Default1,'')!=''    and isnull(Default2,'')!='' and vv.TenantId='{0}'

union 
select vv.EnumText  大类,cast('' as nvarchar(50)) 单位,cast( Default2 as nvarchar(500)) 关键字, cast('限制大类和关键字' as nvarchar(50))  TTYPE
from SysEnumValue vv with(nolock) 
where vv.EnumKey='BOMType' and isnull(Default1,'')=''    and isnull(Default2,'')!='' and vv.TenantId='{0}'

 

select bb.* into #TempBOM from #TempBOM22 bb
left join LantaviaInventory ii with(nolock) on bb.子阶料编码  collate Chinese_PRC_CI_AS=ii.itemcode 
and ii.TenantId='{0}'
where ii.itemcode  is  not  null  
and  not exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='只限制大类' and ss.大类=bb.子阶料编码大类)
and not exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='限制大类和单位' and ss.大类=bb.子阶料编码大类 and ii.itemunit=ss.单位 )
and not exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='限制大类和单位和关键字' and ss.大类=bb.子阶料编码大类 and ii.itemunit=ss.单位 and ii.itemname like '%'+ ss.关键字+'%')
and not exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='限制大类和关键字' and ss.大类=bb.子阶料编码大类 and ii.itemname like '%'+ ss.关键字+'%')



select bb.ERPID into #TempBOM_ToDel from #TempBOM22 bb
left join LantaviaInventory ii with(nolock) on bb.子阶料编码  collate Chinese_PRC_CI_AS=ii.itemcode 
and ii.TenantId='{0}'
where ii.itemcode  is  not  null  
and    exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='只限制大类' and ss.大类=bb.子阶料编码大类)
union 
select bb.ERPID   from #TempBOM22 bb
left join LantaviaInventory ii with(nolock) on bb.子阶料编码  collate Chinese_PRC_CI_AS=ii.itemcode 
and ii.TenantId='{0}'
where ii.itemcode  is  not  null   
and   exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='限制大类和单位' and ss.大类=bb.子阶料编码大类 and ii.itemunit=ss.单位 )
union 
select bb.ERPID  from #TempBOM22 bb
left join LantaviaInventory ii with(nolock) on bb.子阶料编码  collate Chinese_PRC_CI_AS=ii.itemcode 
and ii.TenantId='{0}'
where ii.itemcode  is  not  null  
and   exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='限制大类和单位和关键字' and ss.大类=bb.子阶料编码大类 and ii.itemunit=ss.单位 and ii.itemname like '%'+ ss.关键字+'%')
union 
select bb.ERPID  from #TempBOM22 bb
left join LantaviaInventory ii with(nolock) on bb.子阶料编码  collate Chinese_PRC_CI_AS=ii.itemcode 
and ii.TenantId='{0}'
where ii.itemcode  is  not  null  
and   exists(select 1 from #TempPaiChuSet ss 
    where ss.TTYPE='限制大类和关键字' and ss.大类=bb.子阶料编码大类 and ii.itemname like '%'+ ss.关键字+'%')


DELETE ICSSBOM 
	WHERE TenantId='{0}' and  ErpId IN ( SELECT ErpId from #TempBOM_ToDel)

                                                IF  (SELECT COUNT(1) FROM #TempBOM)>1
                                          BEGIN  ";
                    // Fills {0} with the tenant id and {1} with the ERP database. In this text
                    // each BOMType enum row of the tenant becomes a rule in #TempPaiChuSet:
                    // EnumText is the prefix, Default1 a unit and Default2 a name keyword, and
                    // which are blank picks the TTYPE. For example, unit set with keyword blank
                    // gives '限制大类和单位'. #TempBOM keeps lines whose component is in
                    // LantaviaInventory and matches no rule. #TempBOM_ToDel lists those matching
                    // any rule, and their rows are deleted. Components missing from
                    // LantaviaInventory land in neither list.
                    sqlstr = string.Format(sqlstr, TenantId, ERPDB);

                    // The BEGIN at the end of this text is closed by the " end " appended next, so
                    // the two must stay paired. The block only runs when #TempBOM holds more than
                    // one row, so a single staged line does not enter it.
                    sqlstr = LANTAVIAHelper.Time(myNameSpace, JobFlag, TenantId, sqlstr, "#TempBOM");

                    sqlstr += "\r\n";

                    // Runs after the block whatever the count: this tenant's rows whose ErpId
                    // matches no parent number plus BillLevelSort anywhere in Mes_BOMView, with no
                    // date filter, are collected in #tableICSSBOM and deleted.
                    sqlstr += @" end 
--删除数据
                              
SELECT ERPID  INTO #tableICSSBOM
FROM ICSSBOM a With(NoLock)
LEFT JOIN  {1}.dbo.Mes_BOMView b With(NoLock) ON a.ErpId=b.ParentItemNumber+' '+b.BillLevelSort  collate Chinese_PRC_CI_AS
WHERE b.ParentItemNumber+' '+b.BillLevelSort is null 
and  a.TenantId='{0}'
 

	DELETE ICSSBOM 
	WHERE TenantId='{0}' and  ErpId IN ( SELECT ErpId from #tableICSSBOM)
";

                    // Maps ICSSBOM columns to staged fields. SBOMVER receives the parent status
                    // text, SBItemECN the scrap percent, SBItemProject the quantity type, Location
                    // the BillLevelSort and SBItemContype the make-or-buy text.
                    Dictionary<string, string> columns = new Dictionary<string, string>();
                    columns.Add("SBOMVER", "a.ParentItemStatus");
                    columns.Add("ITEMCODE", "a.料品编码");
                    columns.Add("SBITEMCODE", "a.子阶料编码");
                    columns.Add("SBItemName", "''");
                    columns.Add("SBItemDesc", "a.子阶料描述");
                    columns.Add("SBSITEMCODE", "a.子阶料编码");
                    columns.Add("SBITEMQTY", "a.子阶料计量数量");
                    columns.Add("SEQ", "1");
                    columns.Add("SBItemECN", "a.损耗");
                    columns.Add("SBItemStatus", "'Y'");
                    columns.Add("SBItemEfftime", "a.生效日期");
                    columns.Add("SBItemInvtime", "a.失效日期");
                    columns.Add("SBItemProject", "a.QuantityType");
                    columns.Add("SBItemSeq", "0");
                    columns.Add("Location", "a.BillLevelSort");
                    columns.Add("LastModificationTime", "a.Mtime");
                    columns.Add("LastModifierUserId", "'job'");
                    columns.Add("LastModifierUserName", "'job'");
                    columns.Add("SBItemContype", "a.ComponentItemMakeBuyCode");
                    sqlstr += LANTAVIAHelper.UpdateSQL("b", columns) + @" #TempBOM a
                            INNER JOIN ICSSBOM b ON a.ErpId=b.ErpId 
                       WHERE b.TenantId='{0}'   ";

                    // Added after UpdateSQL has returned its text, so the key, creator fields and
                    // tenant appear only in the insert and later updates leave them alone.
                    columns.Add("ErpId", "A.ERPID");
                    columns.Add("CreationTime", "a.MTime");
                    columns.Add("CreatorUserId", "'job'");
                    columns.Add("CreatorUserName", "'job'");
                    columns.Add("TenantId", "'" + TenantId + "'");
                    sqlstr += "\r\n";
                    // Inserts staged lines that have no ICSSBOM row with the same ErpId for this
                    // tenant.
                    sqlstr += LANTAVIAHelper.InsertSQL("ICSSBOM", columns) + @"  #TempBOM a
                            LEFT JOIN ICSSBOM b ON a.ErpId=b.ErpId and b.TenantId='{0}' 
                            WHERE 1=1	and b.id is null  ";
                    // Drops only the two tables created without a guard; the three guarded ones
                    // stay until the session ends or the next script's guards drop them.
                    sqlstr += " DROP TABLE #TempBOM DROP TABLE #tableICSSBOM";
                    sqlstr = string.Format(sqlstr, TenantId, ERPDB, ErpID);

                    LANTAVIAHelper.ExecuteDate(erpConnstr, sqlstr);
                    }
                    catch (Exception ex)
                    {
                        // Logs the tenant code with the error and moves on to the next row.
                        log.Error(dr["TenantCode"] + " " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-tenant try, such as reading the
                // connection string or the account-set table.
                log.Error(ex.ToString());
            }
        }
    }
}
