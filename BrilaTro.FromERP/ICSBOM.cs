/*
 * Copies bill-of-materials component lines from each plant's ERP database into ICSSBOM as a Quartz
 * job. Execute(context) takes a static lock and calls the parameterless Execute, which loops over
 * the plants and builds one SQL batch for each. The batch stages changed BOM rows in #TempBOM and
 * deletes ICSSBOM rows whose component ID no longer exists in the ERP. It then updates rows
 * matched on parent and component part and inserts the rest. Unlike the issue and borrow jobs, it
 * writes nothing to LANTAVIAExtension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using Quartz;

namespace BrilaTro.FromERP
{
    public class ICSBOM : IJob
    {


        /// <summary>
        /// Lock object private to this job class, so overlapping triggers of the BOM job wait for
        /// each other.
        /// </summary>
        private static object key = new object();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; wraps the sync in the class lock and in start and end log lines.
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
            catch (Exception ex)
            {
                // Logged and swallowed, so the scheduler never sees a failed run.
                log.Error(ex.ToString());
            }


        }

        /// <summary>
        /// Takes no lock of its own; only calls routed through Execute(context) are serialised.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connstr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;

                // The plant list; each row's WorkPointCode yields a separate batch.
                DataTable dtw = LANTAVIAHelper.GetERPDB(connstr);

                foreach (DataRow row in dtw.Rows)
                {

                    // Any {0} in the ERPDB setting is replaced by the plant code to name that
                    // plant's ERP database.
                    string erpdb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = row["WorkPointCode"].ToString();
                    // Class name plus plant code, giving LANTAVIAHelper.Time a distinct name per plant.
                    string jobName = this.GetType().Name + WorkPointCode;
                    erpdb = string.Format(erpdb, WorkPointCode);

                    // Stages every BOM whose modify date, or create date when it was never
                    // modified, falls on or after @LastTime, with one row per parent, component,
                    // substitute and allocation combination after DISTINCT. The LEFT JOINs keep
                    // components without substitutes, leaving SBSITEMID and the Replace fields
                    // NULL, and components without work-order allocations, leaving moOpComponentId
                    // NULL. SEQ and SBITEMSEQ both carry SortSeq. If nothing qualifies, RETURN
                    // ends the batch before the delete, update and insert below.
                    string sql = @"  SELECT DISTINCT g.cInvDefine1,--存货自定义项1 
                                                            c.partID ITEMID,
                                                            f.partID SBITEMID,
                                                            K.partID SBSITEMID,
                                                            c.InvCode as   ITEMCODE,--存货编码 
                                                            f.InvCode as   SBITEMCODE,--存货编码 
                                                            K.InvCode as     SBSITEMCODE,--替代料编码 
                                                            d.BaseQtyD  SBITEMQTY, --BaseQtyD 基本用量-   --单机用量
                                                            d.BaseQtyN, --AuxBaseQtyN 辅助基本用量 
                                                            a.VersionEffDate  SBITEMEFFTIME,--VersionEffDate 版本生效日  
                                                            a.VersionEndDate  SBITEMINVTIME,--VersionEndDate 版本失效日  
                                                             d.SortSeq  SEQ, --SortSeq 序号 SEQ
                                                                d.SortSeq  SBITEMSEQ, --SortSeq 序号 SEQ
                                                             e.WIPType  SBITEMCONTYPE, --WIPType WIP属性(1入库/2工序/3领料/4虚拟)   ,
                                                              a.Version   SBOMVER ,--Version 母料版本号 
                                                a.AuditStatus,--Version BOM状态
                                                              a.CreateDate,a.CreateUser,a.ModifyDate,a.ModifyUser,a.cCurrentAuditor,--当前审批人 
                                                               d.CompScrap, --CompScrap 子件损耗率  
                                                               d.ByproductFlag, --ByproductFlag 是否联副产品  
                                                               d.ProductType, --ProductType 产出类型(1:空/2:联产品/3:副产品)
                                                                i.Factor ReplaceFactor,--替代比例 
                                                            i.EffBegDate ReplaceEffBegDate,--生效日期  
                                                            i.EffEndDate ReplaceEffEndDate,--失效日期   
                                                            ISNULL(a.ModifyDate, a.CreateDate) AS MTIME ,
                                                               a.RelsTime as cAuditDate, --审核时间 
                                                               i.ReplaceFlag,--是否替换料 
                                                               i.OpComponentId,-- 子件Id  
                                                             i.Sequence ReplaceSequence,--替代序号 
                                                                a.VersionDesc --VersionDesc 版本说明 
                                                            ,moall.OpComponentId   as moOpComponentId   --工单中使用的BOM子件  
                                      ,  '{0}' as WorkPoint                                               
                                                    into  #TempBOM
                                                    FROM {1}.dbo.bom_bom a  -- BOM资料
                                                    INNER JOIN {1}.dbo.bom_parent b on	a.BomId = b.BomId --BOM母件资料
                                                    INNER JOIN {1}.dbo.bas_part c on b.ParentId = c.PartId  --物料表
                                                    INNER JOIN {1}.dbo.bom_opcomponent d on a.BomId=d.BomId --BOM子件资料
                                                    INNER JOIN {1}.dbo.bas_part f on d.ComponentId = f.PartId
                                                    INNER JOIN {1}.dbo.bom_opcomponentopt e ON d.OptionsId=e.OptionsId -- 子件选项资料
                                                    left JOIN {1}.dbo.bom_opcomponentsub i ON d.OpComponentId =i.OpComponentId  --子件替代料
                                                    left join {1}.dbo.inventory g on c.InvCode=g.cInvCode  --存货档案
                                                    LEFT JOIN {1}.dbo.bas_part K ON K.PartId=i.PartId
                                                    
                                                    LEFT JOIN {1}.dbo.mom_moallocate  moall ON moall.OpComponentId=d.OpComponentId

                                                    WHERE    ISNULL(a.ModifyDate, a.CreateDate)>=@LastTime
                                                IF NOT EXISTS(SELECT * FROM #TempBOM)
                                                 RETURN";
                    // Passes the staging text to LANTAVIAHelper.Time with the per-plant job name and
                    // #TempBOM; the returned text replaces sql and everything else is appended to
                    // it.
                    sql = LANTAVIAHelper.Time(nameSpace, jobName, WorkPointCode, sql, "#TempBOM");
                    sql += "\r\n";
                    // Deletes this plant's ICSSBOM rows whose moOpComponentId has no
                    // bom_opcomponent row in the ERP database, regardless of date. Rows with a
                    // NULL moOpComponentId are collected by the LEFT JOIN, but the IN test never
                    // matches NULL, so those rows stay.
                    sql += @"--删除数据
                               -- DELETE ICSSBOM WHERE moOpComponentId NOT IN (SELECT OpComponentId FROM {1}.dbo.bom_opcomponent) 
SELECT  a.moOpComponentId INTO #tableICSSBOM
FROM ICSSBOM a With(NoLock)
LEFT JOIN {1}.dbo.[bom_opcomponent] b With(NoLock) ON a.moOpComponentId=b.OpComponentId
		WHERE a.WorkPoint='{0}' and b.OpComponentId IS NULL 

	DELETE ICSSBOM 
	WHERE WorkPoint='{0}' and  moOpComponentId IN ( SELECT moOpComponentId from #tableICSSBOM)
";
                    // Maps #TempBOM columns (alias a) to ICSSBOM; at this point it holds only
                    // ERP-derived columns, so the update below leaves MUSER, MUSERName and
                    // WorkPoint untouched. Keys must stay unique, since Dictionary.Add throws on a
                    // repeat.
                    Dictionary<string, string> dic = new Dictionary<string, string>();

                    dic.Add("SBOMVER", "a.SBOMVER");
                    dic.Add("ITEMID", "a.ITEMID");
                    dic.Add("SBITEMID", "a.SBITEMID");
                    dic.Add("SBSITEMID", "a.SBSITEMID");
                    dic.Add("ITEMCODE", "a.ITEMCODE");
                    dic.Add("SBITEMCODE", "a.SBITEMCODE");
                    dic.Add("SBSITEMCODE", "a.SBSITEMCODE");
                    dic.Add("SBITEMQTY", "a.SBITEMQTY");
                    dic.Add("BaseQtyN", "a.BaseQtyN");
                    dic.Add("SBITEMEFFTIME", "a.SBITEMEFFTIME");
                    dic.Add("SBITEMINVTIME", "a.SBITEMINVTIME");
                    dic.Add("SEQ", "a.SEQ");
                    dic.Add("SBITEMCONTYPE", "a.SBITEMCONTYPE");
                    dic.Add("CreateDate", "a.CreateDate");
                    dic.Add("CreateUser", "a.CreateUser");
                    dic.Add("ModifyDate", "a.ModifyDate");
                    dic.Add("ModifyUser", "a.ModifyUser");
                    dic.Add("cCurrentAuditor", "a.cCurrentAuditor");
                    dic.Add("CompScrap", "a.CompScrap");
                    dic.Add("ByproductFlag", "a.ByproductFlag");
                    dic.Add("ProductType", "a.ProductType");
                    dic.Add("ReplaceFactor", "a.ReplaceFactor");
                    dic.Add("ReplaceEffBegDate", "a.ReplaceEffBegDate");
                    dic.Add("ReplaceEffEndDate", "a.ReplaceEffEndDate");
                    dic.Add("VersionDesc", "a.VersionDesc");
                    dic.Add("SBITEMSEQ", "a.SBITEMSEQ");
                    // ERP modify date, falling back to the create date.
                    dic.Add("MTIME", "a.MTIME");
                    dic.Add("moOpComponentId", "a.moOpComponentId");
                    dic.Add("AuditStatus", "a.AuditStatus");

                    // The match key is ITEMID, SBITEMID and plant only; version, substitute and
                    // allocation columns are overwritten, not matched.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempBOM a
                            INNER JOIN ICSSBOM b ON a.ITEMID=b.ITEMID AND a.SBITEMID=b.SBITEMID    and a.WorkPoint=b.WorkPoint 
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";
                    // Added after the update text is built, so only newly inserted rows receive
                    // the job user and the plant code.
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");
                    dic.Add("WorkPoint", "'" + WorkPointCode + "'");
                    sql += "\r\n";
                    // Inserts staged rows where the LEFT JOIN found no ICSSBOM row with a non-null
                    // ITEMCODE on the same key. Several staged rows sharing a new ITEMID and
                    // SBITEMID pair are all inserted in the same run.
                    sql += LANTAVIAHelper.InsertSQL("ICSSBOM", dic) +
                             @"  #TempBOM a
                            LEFT JOIN ICSSBOM b ON a.ITEMID=b.ITEMID AND a.SBITEMID=b.SBITEMID    and a.WorkPoint=b.WorkPoint 
                            WHERE b.ITEMCODE IS NULL and a.WorkPoint='" + WorkPointCode + @"' ";
                    // Temp-table cleanup, reached only when #TempBOM had rows.
                    sql += " DROP TABLE #TempBOM DROP TABLE #tableICSSBOM";
                    // Substitutes the plant code for {0} and the ERP database name for {1}
                    // throughout the batch, so any literal brace in sql must be doubled.
                    sql = string.Format(sql, WorkPointCode, erpdb);
                    LANTAVIAHelper.ExecuteDate(connstr, sql);
                }
            }
            catch (Exception ex)
            {
                // Because the catch sits outside the loop, one plant's failure skips the plants
                // after it.
                log.Error(ex.ToString());
            }



        }



    }
}
