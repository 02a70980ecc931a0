/*
 * Copies BOM component lines from each tenant's U8 database into ICSSBOM as a Quartz job. For each
 * tenant row from GetERPDB that has a matching Workpoint_ERPDB entry, it builds one SQL batch and
 * runs it in a single call. The batch selects changed lines into #TempBOM, removes ICSSBOM rows
 * whose U8 component is gone, updates existing rows, inserts new ones, and drops both temp tables.
 * A static lock keeps runs inside one process from overlapping.
 */
#pragma warning disable CS1573 // 参数在 XML 注释中没有匹配的 param 标记(但其他参数有)
#pragma warning disable CS1572 // XML 注释中有 param 标记，但是没有这样的参数名
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// BOM  U8 BOM资料 → ICSSBOM
    /// </summary>
    public class LantaviaSBomFromU8_Caldabex : IJob
    {

        /// <summary>
        /// Shared by all instances, so concurrent triggers within this process run one at a time.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
                // The exception is logged and not rethrown, so the scheduler sees a finished run.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// (U8)获取BOM资料
        /// </summary>
        public void Execute()
        {
            try
            {
                #region
                // 加载连接串

                string conn = LANTAVIAHelper.GetConnectString();

                // Holds the declaring type's namespace, not its class name, and is passed to
                // LANTAVIAHelper.Time together with the per-tenant key.
                string classname = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Namespace;

                DataTable dt = LANTAVIAHelper.GetERPDB(conn);




                // The setting is a comma-separated list of workpoint|database pairs: "A|DB1,B|DB2"
                // yields two links.
                var Workpoint_ERPDB = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"].Split(',').ToList();

                var listDB = new List<WorkpointERPDBLink>();
                foreach (var item in Workpoint_ERPDB)
                {
                    // Split never returns null, so only the count matters. Entries without '|' are
                    // skipped, and segments after the second are ignored.
                    if (item.Split('|') != null && item.Split('|').Count() > 1)
                    {
                        var TempModel = new WorkpointERPDBLink()
                        {
                            Workpoint = item.Split('|')[0],
                            ERPDB = item.Split('|')[1],
                        };
                        listDB.Add(TempModel);
                    }
                }

                foreach (DataRow dr in dt.Rows)
                {
                    string TenantId = dr["TenantId"].ToString();//wms的租户ID
                    string TenantCode = dr["TenantCode"].ToString();//租户编码
                    string ERPID = dr["ErpID"].ToString();//U8数据ID / SAP组织ID
                    // Class name plus tenant code, so each tenant keeps its own last-run time.
                    string LastTimeKey = GetType().Name + TenantCode;//线程名称的key

                    // If a workpoint is listed twice, FindLast takes the later database. Tenants
                    // with no entry are not synced.
                    var DBModel = listDB.FindLast(a => a.Workpoint == TenantCode);
                    if (DBModel == null)
                    {
                        //没有查询到该工厂,跳过该租户
                        continue;
                    }
                    var ERPDB = DBModel.ERPDB;
                    #endregion
                    // @LastTime is not declared here and is left for LANTAVIAHelper.Time. The
                    // quantity is BaseQtyN/BaseQtyD, or 0 when the denominator is null or 0: 3/2
                    // gives 1.500000. RETURN stops the whole batch when nothing changed, so the
                    // later delete, update and insert don't run.
                    string sql = @"  

                            SELECT DISTINCT   
                             c.InvCode as   料品编码, 
                             f.InvCode as   子阶料编码, 
                            g2.cInvName as 子阶料名称,
                            '' 子阶料描述,
                            '' 项目号,
                            '' 工程变更号,
                           	D.BaseQtyN 子阶料计量数量分子,
                            d.BaseQtyD  子阶料计量数量分母,
							 Convert(decimal(18,6),	case when isnull( d.BaseQtyD,0)!=0 then 	D.BaseQtyN/  d.BaseQtyD   else 0 end ) 子阶料计量数量,
                            '' 子阶料物料版本,
                            d.EffBegDate 生效日期, 
                            d.EffEndDate 失效日期, 
                            d.SortSeq  次序,  
                            d.OpSeq  工序号,
                               a.Version   母料版本号  ,
                             ISNULL(a.ModifyDate, a.CreateDate)  as MTime
                            ,d.OpComponentId as ErpDetailID                
                            into  #TempBOM
                            FROM {1}.dbo.bom_bom a  With(NoLock)  -- BOM资料
                            INNER JOIN {1}.dbo.bom_parent b  With(NoLock) on	a.BomId = b.BomId --BOM母件资料
                            INNER JOIN {1}.dbo.bas_part c  With(NoLock) on b.ParentId = c.PartId  --物料表
                            INNER JOIN {1}.dbo.bom_opcomponent d  With(NoLock) on a.BomId=d.BomId --BOM子件资料
                            INNER JOIN {1}.dbo.bas_part f  With(NoLock) on d.ComponentId = f.PartId 
                            left join {1}.dbo.inventory g  With(NoLock) on c.InvCode=g.cInvCode  --存货档案
                            left join {1}.dbo.inventory g2  With(NoLock) on f.InvCode=g2.cInvCode  --存货档案  

                            WHERE    ISNULL(a.ModifyDate, a.CreateDate)>=@LastTime 

                                                IF NOT EXISTS(SELECT * FROM #TempBOM)
                                                 RETURN";

                    // Only {1} (the ERP database) occurs in this part. It is filled now because
                    // the whole batch is formatted again at the end with different arguments.
                    sql = string.Format(sql, ERPID, ERPDB);
                    //把取到的数据保存到临时表
                    sql = LANTAVIAHelper.Time(classname, LastTimeKey, TenantId, sql, "#TempBOM");
                    sql = sql + "\r\n";

                    // Collects this tenant's ICSSBOM rows whose ErpId has no OpComponentId left in
                    // U8, then deletes them.
                    sql = sql + @"--删除数据

 
                               
                        SELECT  a.ErpId INTO #tableICSSBOM
                        FROM ICSSBOM a With(NoLock) 
                         left join {1}.dbo.bom_opcomponent d  With(NoLock) on a.ErpId=d.OpComponentId   
                        WHERE d.OpComponentId is null 
                        and  a.TenantId='{0}'
 

	                        DELETE ICSSBOM 
	                        WHERE TenantId='{0}' and  ErpId IN ( SELECT ErpId from #tableICSSBOM)
";

                    // Maps ICSSBOM columns to source expressions in both update and insert. SEQ is
                    // always 1 and SBItemStatus is always 'Y'.
                    Dictionary<string, string> filDic = new Dictionary<string, string>();
                    filDic.Add("SBOMVER", "a.母料版本号");
                    filDic.Add("ITEMCODE", "a.料品编码");
                    filDic.Add("SBITEMCODE", "a.子阶料编码");
                    filDic.Add("SBItemName", "a.子阶料名称");
                    filDic.Add("SBSITEMCODE", "a.子阶料编码");
                    filDic.Add("SBITEMQTY", "a.子阶料计量数量");
                    filDic.Add("SEQ", "1");
                    filDic.Add("SBItemECN", "a.工程变更号");
                    filDic.Add("SBItemStatus", "'Y'");
                    filDic.Add("SBItemEfftime", "a.生效日期");
                    filDic.Add("SBItemInvtime", "a.失效日期");
                    filDic.Add("SBItemProject", "a.项目号");
                    filDic.Add("SBItemSeq", "a.次序");
                    filDic.Add("Location", "a.工序号");
                    filDic.Add("LastModificationTime", "a.Mtime");
                    filDic.Add("LastModifierUserId", "'job'");
                    filDic.Add("LastModifierUserName", "'job'");
                    // Alias c is LantaviaInventory in both the update and insert joins. The update
                    // matches it on the stored SBItemCode, the insert on the U8 child code.
                    filDic.Add("SBItemContype", "c.ItemContype");

                    // The source tables follow the generated text directly, so existing rows are
                    // matched by ErpDetailID = ErpId within the tenant.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", filDic) + @" #TempBOM a
                            INNER JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId
left join LantaviaInventory c on b.SBItemCode=c.ItemCode and b.TenantId=c.TenantId
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and c.TenantId=d.TenantId
                       WHERE b.TenantId='{0}'  ";
                    // Added only after the update text is built, so updates never change ErpId,
                    // creation fields or TenantId.
                    filDic.Add("ErpId", "convert(nvarchar(100), a.ErpDetailID)");
                    filDic.Add("CreationTime", "a.MTime");
                    filDic.Add("CreatorUserId", "'job'");
                    filDic.Add("CreatorUserName", "'job'");
                    // Concatenated as a quoted literal rather than a {0} placeholder.
                    filDic.Add("TenantId", "'" + TenantId + "'");

                    sql = sql + "\r\n";

                    // Inserts only lines with no ICSSBOM row for the same ErpId and tenant (b.id
                    // is null).
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSSBOM", filDic) + @"  #TempBOM a
                            LEFT JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId and b.TenantId='{0}'
left join LantaviaInventory c on a.子阶料编码=c.ItemCode and c.TenantId='{0}'
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and d.TenantId='{0}'
                            WHERE 1=1	and b.id is null 
	 ";

                    sql = sql + " DROP TABLE #TempBOM";
                    sql = sql + " DROP TABLE #tableICSSBOM";

                    // {0} becomes the tenant and {1} the ERP database in the parts added after the
                    // first format.
                    sql = string.Format(sql, TenantId, ERPDB, ERPID);
                    LANTAVIAHelper.ExecuteDate(conn, sql);
                }
            }
            catch (Exception ex)
            {
                // The try encloses the tenant loop, so one failure skips all remaining tenants for
                // this run.
                log.Error(ex.ToString());
            }
        }
    }
}
