/*
 * A Quartz job that creates lot rows for each planned unit of qualifying work orders, tenant by
 * tenant. For each tenant from the ERP list it loads the Mo2Lot label rule. It selects orders with
 * a positive planned quantity, an item linked to a manufacturing head whose contract number starts
 * with NK or FW, and no lot rows yet. It draws one serial per unit, inserts the lot rows and marks
 * the order released. The scheduler entry point serializes runs through a static lock, and errors
 * are logged, not rethrown.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Quartz;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// 简单测试在工单中自动产生LOT条码数据，方便后期打印LOT测试
    /// </summary>
    public class LantaviaAutoMo2Lot4JWX : IJob
    {
        /// <summary>
        /// Quartz entry point; the lock on the static key makes overlapping triggers in this
        /// process run one after another, and the context is not read.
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
                // Anything escaping is logged instead of being passed back to the scheduler.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// One try wraps the whole tenant loop, so an exception for one tenant stops all later
        /// tenants until the next run; calling this directly bypasses the lock.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string webName = GetType().Namespace;
                DataTable erpDt = LANTAVIAHelper.GetERPDB(connectString);

                foreach (DataRow item in erpDt.Rows)
                {
                    /*
                    step 001 读取租户ID及数据库名称
                    */
                    string linkServerDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // The tenant id is quoted through SqlText in every statement below.
                    string tenantId = item["TenantId"].ToString();
                    string tenantCode = item["TenantCode"].ToString();

                    //编码规则
                    string sql = $@"select RuleCode,a.Prefix,a.Suffix,a.DateCode,a.SerialLength,a.RuleSeq
from SysLabelRule a with(nolock) where RuleCode='Mo2Lot'  and TenantId='{SqlText(tenantId)}'  ";
                    // Only the first rule row feeds the serial parameters.
                    DataTable dtRule = LANTAVIAHelper.ExecuteTable(connectString, sql);
                    // A tenant without a Mo2Lot rule is skipped and the next tenant is processed.
                    if (dtRule == null || dtRule.Rows.Count == 0)
                        continue;
                    /*
                     * step 002 读取未生成LOT作业信息
                    供电信息临时工单带"NK"，电池工单带"FW”
                     */
                    string sql1 = $@"  select a.MoCode,a.MoSeq
,a.Id
,a.MoPlanQty
from LantaviaMo a with(nolock) where  
exists (
select ItemCode from LantaviaManufacturingHead t with(nolock) where (ContractNo like 'NK%' OR ContractNo like 'FW%')
and t.ItemCode=a.ItemCode
)
 and a.MoPlanQty>0
and not exists (select MoCode from LantaviaMo2Lot with(nolock) where MoCode=a.MoCode) 
and TenantId='{SqlText(tenantId)}' ";
                    // Orders that already have any LantaviaMo2Lot row are excluded, so a later run will
                    // not add lots to them again.
                    DataTable dt1 = LANTAVIAHelper.ExecuteTable(connectString, sql1);
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        string statusSql = "";
                        foreach (DataRow workOrderItem in dt1.Rows)
                        {
                            //计划产量
                            int moqty = ConvertExt.ToInt(workOrderItem["MoPlanQty"]);

                            string lotSql = "";
                            //工单状态变为下达
                            statusSql = statusSql + $@"
	  update icsmo
set MoStatus='mostatus_release',LastModificationTime=GETDATE(),LastModifierUserId='c65321b94c804dc26eb93a0ba67c8a2a',LastModifierUserName='jobuser'
where Id={ConvertExt.ToInt64(workOrderItem["Id"])} and MoStatus='mostatus_initial'  and TenantId='{SqlText(tenantId)}'   ";

                            //循环取计划产量生成数量的行
                            for (int i = 0; i < moqty; i++)
                            {
                                /*
                                 step004 调用编码规则取最大编号
                                 */
                                string serialCodeSql = $@"
  EXEC Addins_GetSerialCode '{SqlText(tenantId)}','LantaviaMo2Lot','Lotno','{SqlText(dtRule.Rows[0]["Prefix"].ToString())}','{SqlText(dtRule.Rows[0]["Suffix"].ToString())}','{SqlText(DateTime.Now.ToString(dtRule.Rows[0]["DateCode"].ToString()))}',{ConvertExt.ToInt(dtRule.Rows[0]["SerialLength"])},'{SqlText(ConvertExt.ToStringExt(dtRule.Rows[0]["RuleSeq"]))}'";
                                // One procedure call per unit; the date part is DateTime.Now
                                // formatted with the rule's DateCode string, so a DateCode of
                                // yyyyMMdd gives the current day as eight digits.
                                string lotno = ConvertExt.ToStringExt(LANTAVIAHelper.ExecuteScalar(connectString, serialCodeSql));//编码规则产生的流水号

                                /*
                                 step004 将流水插入LOT表
                                 */
                                lotSql = lotSql + $@"
 insert into LantaviaMo2Lot (MoId,MoCode,MoSeq,Lotno,LotSeq,LotQty,LotStatus,PrintTimes,TenantId,CreationTime,CreatorUserId,CreatorUserName)
 select {ConvertExt.ToInt64(workOrderItem["Id"])},'{SqlText(ConvertExt.ToStringExt(workOrderItem["MoCode"]))}',{ConvertExt.ToInt64(workOrderItem["MoSeq"])},'{SqlText(lotno)}',1,1,'lotstatus_new',0,'{SqlText(tenantId)}',GETDATE(),'c65321b94c804dc26eb93a0ba67c8a2a','jobuser'";
                            }

                            // All inserts for one order go out as one batch, and the status update
                            // is sent only after it returns; if the insert throws, the order keeps
                            // its status and the catch ends the run.
                            LANTAVIAHelper.ExecuteDate(connectString, lotSql);
                            LANTAVIAHelper.ExecuteDate(connectString, statusSql);
                            // Cleared so the next order's batch does not resend this order's
                            // update.
                            statusSql = "";
                        }
                        // Each order's status update runs right after its own lot insert. It only
                        // changes orders still in mostatus_initial.
                        if (statusSql != "")
                            LANTAVIAHelper.ExecuteDate(connectString, statusSql);

                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, as O'Neil becomes
        /// O''Neil; a null input stays null and interpolates as an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// One lock object shared by every instance of the job.
        /// </summary>
        private static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
