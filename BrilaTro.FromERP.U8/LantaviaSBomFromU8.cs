/*
 * Copies BOM component lines from each tenant's ERP database into ICSSBOM by building one SQL
 * script per tenant and running it with LANTAVIAHelper.ExecuteDate. The Quartz entry point
 * serialises runs behind a static lock and calls the parameterless Execute. That method pairs each
 * ERP account-set row with a database name from the Workpoint_ERPDB setting. Each script stages
 * changed ERP lines in #TempBOM, deletes ICSSBOM rows whose ERP component line is gone, updates
 * matching rows, inserts new ones and drops its temp tables.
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
    /// LantaviaSBomFromU8
    /// </summary>
    public class LantaviaSBomFromU8 : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares it, and overlapping
        /// triggers wait for each other instead of writing ICSSBOM at the same time.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; any exception is logged and swallowed, so the scheduler does not see
        /// the run fail.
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

        public void Execute()
        {
            try
            {
                string erpConnstr = LANTAVIAHelper.GetConnectString();
                string myNameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(erpConnstr);//获取ERP账套库
                // Expects a comma-separated list of Workpoint|ERPDB pairs, e.g. "W1|DB1,W2|DB2"
                // gives two links.
                string[] workpoint_ERPDB = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"].Split(',');
                List<WorkpointERPDBLink> workpointERPDBLinkList = new List<WorkpointERPDBLink>();

                foreach (var item in workpoint_ERPDB)
                {
                    // An entry without a '|' splits into one part and is skipped; text after a
                    // second '|' is ignored, so "W1|DB1|x" still links W1 to DB1.
                    if (item.Split('|') != null && item.Split('|').Count() > 1)
                    {
                        WorkpointERPDBLink workpointERPDBLink = new WorkpointERPDBLink();
                        workpointERPDBLink.Workpoint = item.Split('|')[0];
                        workpointERPDBLink.ERPDB = item.Split('|')[1];
                        workpointERPDBLinkList.Add(workpointERPDBLink);
                    }
                }
                // The only catch is outside this loop, so an exception for one tenant ends
                // processing for every tenant after it in this run.
                foreach (DataRow dr in dt.Rows)
                {
                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    string ErpID = dr["ErpID"].ToString();
                    // Class name plus tenant code, e.g. code "T01" gives "LantaviaSBomFromU8T01";
                    // it is handed to LANTAVIAHelper.Time below.
                    string JobFlag = this.GetType().Name + TenantCode;
                    // Matches the tenant code against the Workpoint side. If a workpoint is listed
                    // twice the last pair wins, and a tenant with no pair is skipped.
                    WorkpointERPDBLink workpointERPDBLink = workpointERPDBLinkList.FindLast(a => a.Workpoint == TenantCode);
                    if (workpointERPDBLink == null)
                    {
                        continue;
                    }
                    string ERPDB = workpointERPDBLink.ERPDB;

                    // Stages ERP component lines whose BOM was modified on or after @LastTime,
                    // using the creation date when there is no modification date; {1} is the ERP
                    // database. The quantity is BaseQtyN/BaseQtyD converted to six decimals, e.g.
                    // 3 and 2 give 1.500000, and a null or zero denominator gives 0 rather than a
                    // divide error. When nothing is staged, RETURN ends the batch, so the
                    // deletion, update and insert appended later are skipped too.
                    string sqlstr = @"  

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
                    // Only {1} occurs in this part, so here it is filled with the ERP database
                    // name; @LastTime is not declared anywhere in the text built in this method.
                    sqlstr = string.Format(sqlstr, ErpID, ERPDB);
                    sqlstr = LANTAVIAHelper.Time(myNameSpace, JobFlag, TenantId, sqlstr, "#TempBOM");
                    sqlstr += "\r\n";
                    // Collects this tenant's ICSSBOM rows whose ErpId matches no
                    // bom_opcomponent.OpComponentId in the ERP database, then deletes them; {0}
                    // and {1} are filled by the final string.Format.
                    sqlstr += @"--删除数据

 
                               
                        SELECT  a.ErpId INTO #tableICSSBOM
                        FROM ICSSBOM a With(NoLock) 
                         left join {1}.dbo.bom_opcomponent d  With(NoLock) on a.ErpId=d.OpComponentId   
                        WHERE d.OpComponentId is null 
                        and  a.TenantId='{0}'
 

	                        DELETE ICSSBOM 
	                        WHERE TenantId='{0}' and  ErpId IN ( SELECT ErpId from #tableICSSBOM)
";

                    // Maps each ICSSBOM column to the SQL expression that supplies it, where a is
                    // #TempBOM and c is LantaviaInventory; quoted values such as 'Y' and 'job' are
                    // constants.
                    Dictionary<string, string> columns = new Dictionary<string, string>();
                    columns.Add("SBOMVER", "a.母料版本号");
                    columns.Add("ITEMCODE", "a.料品编码");
                    columns.Add("SBITEMCODE", "a.子阶料编码");
                    columns.Add("SBItemName", "a.子阶料名称");
                    columns.Add("SBSITEMCODE", "a.子阶料编码");
                    columns.Add("SBITEMQTY", "a.子阶料计量数量");
                    columns.Add("SEQ", "1");
                    columns.Add("SBItemECN", "a.工程变更号");
                    columns.Add("SBItemStatus", "'Y'");
                    columns.Add("SBItemEfftime", "a.生效日期");
                    columns.Add("SBItemInvtime", "a.失效日期");
                    columns.Add("SBItemProject", "a.项目号");
                    columns.Add("SBItemSeq", "a.次序");
                    columns.Add("Location", "a.工序号");
                    columns.Add("LastModificationTime", "a.Mtime");
                    columns.Add("LastModifierUserId", "'job'");
                    columns.Add("LastModifierUserName", "'job'");
                    columns.Add("SBItemContype", "c.ItemContype");
                    // Update half: staged lines join existing tenant rows on ErpDetailID = ErpId,
                    // so lines already imported take the current ERP values.
                    sqlstr += LANTAVIAHelper.UpdateSQL("b", columns) + @" #TempBOM a
                            INNER JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId
left join LantaviaInventory c on b.SBItemCode=c.ItemCode and b.TenantId=c.TenantId
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and c.TenantId=d.TenantId
                       WHERE b.TenantId='{0}'  ";

                    // Added after UpdateSQL has produced its text, so the ERP key, creation fields
                    // and tenant are written on insert and never changed by the update.
                    columns.Add("ErpId", "convert(nvarchar(100), a.ErpDetailID)");
                    columns.Add("CreationTime", "a.MTime");
                    columns.Add("CreatorUserId", "'job'");
                    columns.Add("CreatorUserName", "'job'");
                    columns.Add("TenantId", "'" + TenantId + "'");
                    sqlstr += "\r\n";
                    // The LEFT JOIN with b.id is null keeps only staged lines that have no ICSSBOM
                    // row for this tenant, leaving existing lines to the update above.
                    sqlstr += LANTAVIAHelper.InsertSQL("ICSSBOM", columns) + @"  #TempBOM a
                            LEFT JOIN ICSSBOM b ON a.ErpDetailID=b.ErpId and b.TenantId='{0}'
left join LantaviaInventory c on a.子阶料编码=c.ItemCode and c.TenantId='{0}'
left join LantaviaMainCategoryCode d on c.ItemMainCategoryCode=d.ItemMainCategoryCode and d.TenantId='{0}'
                            WHERE 1=1	and b.id is null 
	 ";

                    sqlstr += " DROP TABLE #TempBOM DROP TABLE #tableICSSBOM";

                    // Fills {0} with the tenant id and {1} with the ERP database in the appended
                    // parts; the staged part was already formatted.
                    sqlstr = string.Format(sqlstr, TenantId, ERPDB, ErpID);

                    // Sends the whole script on the GetConnectString connection, which reaches the
                    // ERP tables through the {1}.dbo prefix.
                    LANTAVIAHelper.ExecuteDate(erpConnstr, sqlstr);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
