/*
 * Finds ERP items in organization 01 that have no standard working hours record yet, prices each
 * against a configured duration rule, and posts all results to one configured web endpoint. There
 * are three passes: whole machines, valve body parts and drive parts. All three passes add to one
 * shared request list, and each pass keeps its own list of items that matched no rule. Those
 * unmatched lists are logged once all passes finish. Quartz calls Execute(context), which holds a
 * static lock and then runs Execute(). At most one POST is sent per run, and only when at least
 * one item matched.
 */
using MySql.Data.MySqlClient;
using Quartz;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Web;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 创建定额工时
    /// </summary>
    public class LANTAVIAAddStdWorkHourFromMES : IJob
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This static object is shared by every instance of the job class, so runs inside one
        /// process take turns rather than overlapping.
        /// </summary>
        private static object key = new object();

        /// <summary>
        /// Quartz entry point. The lock keeps a second trigger waiting until the current run ends.
        /// Anything thrown here is logged and not rethrown, so Quartz never sees the job fail.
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
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                // The endpoint URL is read from the connectionStrings entry APIAddStdWorkHour in
                // this assembly's own .config file. If that entry is missing, the indexer returns
                // null and this line throws. The run then ends through the catch at the bottom
                // instead of reaching the empty check below.
                string requrlHead = GetConfig().ConnectionStrings.ConnectionStrings["APIAddStdWorkHour"].ConnectionString;
                #region 创建定额工时接口

                log.Info("获取创建定额工时接口 " + requrlHead);
                // An empty URL ends the run before any database query is made.
                if (string.IsNullOrEmpty(requrlHead))
                {
                    return;
                }

                string dbConStr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                // Each of these three lists collects readable descriptions of items whose model
                // matched no rule. They are logged only after all three passes.
                var notInMatchIntegral = new List<string>();//整机未匹配到条件配置的料号
                var notInMatchIntegralDriver = new List<string>();//本体部未匹配到条件配置的料号
                var notInMatchDriver = new List<string>();//驱动部未匹配到条件配置的料号
                // Matched items from all three passes build up here and are sent together in one
                // request.
                var itemList = new List<AddStdWorkHourItem>();
                //第1步：整机
                string querySql_Fastener = @"select a.code,mf.Id as MFId,mfvb.ValueModel,mfvb.NominalDiameter,ISNULL(SpecialRequirement_ValveBodySpec,'') as SpecialRequirement from ERP.U9DB.dbo.CBO_ItemMaster a
	                        join (select ROW_NUMBER() over(partition by ManufacturingSerial order by Id desc) as MFIdFlag,Id,ItemModel,ManufacturingSerial,TenantId from LantaviaManufacturingHead ) mf 
                        on mf.MFIdFlag = 1 and a.code = mf.ManufacturingSerial --and mf.TenantId = ''
	                        join LantaviaMfValveBodySpec mfvb on mf.Id = mfvb.MFId
	                        left join ERP.U9DB.dbo.CA_StdWorkingHours b
                        on a.Id = b.ItemMaster
	                        LEFT OUTER JOIN ERP.U9DB.dbo.Base_Organization AS oo 
                        ON oo.ID = a.Org 
	                        where oo.Code = '01' and b.id is null and a.code like 'KA%' and mfvb.ValueModel is not null";
                // The query selects items coded KA% in organization 01 that have no
                // CA_StdWorkingHours row. Each is joined to the newest manufacturing head for its
                // serial (ROW_NUMBER by Id descending, flag 1) and to that head's valve body spec
                // with a non-null ValueModel. Items already given hours drop out on later runs.
                var query_Fastener = LANTAVIAHelper.ExecuteTable(dbConStr, querySql_Fastener);

                if (query_Fastener != null)
                {
                    log.Info($"查询到整机待统计数量：{query_Fastener.Rows.Count.ToString()}。");
                    //查询条件
                    string queryConditionSql_Fastener = @"select ItemModel,Type,NominalDiameter+'A' as NominalDiameter,Coefficient,ManHour,AdditiveManHour,ISNULL(SpecialRequirement,'') as SpecialRequirement
                    from LantaviaProductionDurationStatistics
                    where Type = 0  --and TenantId = ''";
                    // This loads the Type 0 rules. An A is appended to each rule's
                    // NominalDiameter, so a rule stored as 50 is compared as 50A against the
                    // spec's diameter text.
                    var queryCondition_Fastener = LANTAVIAHelper.ExecuteTable(dbConStr, queryConditionSql_Fastener);
                    if (queryCondition_Fastener != null)
                    {
                        foreach (DataRow row in query_Fastener.Rows)
                        {
                            // Only the first five characters of the valve model take part in
                            // matching. For example, Q41F-16C is matched as Q41F-, and a model of
                            // five characters or fewer is used whole.
                            string valueModel = row["ValueModel"].ToString().Length > 5 ? row["ValueModel"].ToString().Substring(0, 5) : row["ValueModel"].ToString();
                            // DataTable.Select filters the rules in memory on the truncated model
                            // and the diameter. When several rules match, only the first returned
                            // row is used.
                            var results = queryCondition_Fastener?.Select("ItemModel='" + valueModel + "' and NominalDiameter = '" + row["NominalDiameter"].ToString() + "'");
                            if (results.Length > 0)
                            {
                                decimal mhh_h = ConvertExt.ToDecimal(results[0]["ManHour"]);
                                decimal mhh_m = ConvertExt.ToDecimal(results[0]["AdditiveManHour"]);
                                decimal coefficient = ConvertExt.ToDecimal(results[0]["Coefficient"]);
                                // Work hour is (ManHour + AdditiveManHour) × Coefficient / 60. For
                                // example, 90 + 30 with coefficient 1.5 gives 120 × 1.5 / 60 = 3.
                                // Every item gets organization 01 and department 080502.
                                itemList.Add(new AddStdWorkHourItem { ORGCode = "01", WorkHour = (mhh_h + mhh_m) * coefficient / 60, CreatedByCode = "", DepartmentCode = "080502", ItemCode = row["code"].ToString() });
                            }
                            else
                            {
                                // The item is left out of the request and recorded with its model,
                                // special requirement and diameter so the missing rule can be
                                // found.
                                notInMatchIntegral.Add(row["code"].ToString() + "(阀门型号:" + row["ValueModel"].ToString() + ",特殊规格:" + row["SpecialRequirement"].ToString() + ",口径:" + row["NominalDiameter"].ToString() + ");");
                            }
                        }
                    }
                    else
                    {
                        // Without a rules table the whole machine pass adds nothing, and its items
                        // stay pending for the next run.
                        log.Info($"整机待统计数量：{query_Fastener.Rows.Count}。但未查询到整机条件配置，已跳过生成。");
                    }
                }
                else
                {
                    log.Info($"查询到整机待统计数量：0。");
                }

                //第2步：阀本体
                string strSQL_Body = @"select b.MFId,a.code,mfvb.ValueModel,mfvb.NominalDiameter,ISNULL(SpecialRequirement_ValveBodySpec,'') as SpecialRequirement from ERP.U9DB.dbo.CBO_ItemMaster a
	                    join (select ROW_NUMBER() over(partition by PartItemCode order by MFId desc) as Flag,PartItemCode,MFId from LANTAVIAPartItem where PartItemName = '阀本体部') b -- and TenantId = ''
                    on a.code = b.PartItemCode and b.Flag = 1
	                    join LantaviaMfValveBodySpec mfvb on b.MFId = mfvb.MFId
	                    left join ERP.U9DB.dbo.CA_StdWorkingHours c on a.Id = c.ItemMaster
	                    LEFT OUTER JOIN ERP.U9DB.dbo.Base_Organization AS oo ON oo.ID = a.Org 
                    where oo.Code = '01' and c.id is null and a.code like 'A2001%'";
                // This pass covers items coded A2001% that have no hours record. Each is linked
                // through the newest MFId of the part item named 阀本体部 (valve body) to its valve
                // body spec. There is no non-null ValueModel filter here: a null model becomes an
                // empty string and only matches a rule whose ItemModel is empty.
                var table_Body = LANTAVIAHelper.ExecuteTable(dbConStr, strSQL_Body);
                if (table_Body != null)
                {
                    log.Info($"查询到本体部待统计数量：{table_Body.Rows.Count.ToString()}。");
                    //查询条件
                    string queryConditionSql_Body = @"select ItemModel,Type,NominalDiameter+'A' as NominalDiameter,Coefficient,ManHour,AdditiveManHour,ISNULL(SpecialRequirement,'') as SpecialRequirement
                    from LantaviaProductionDurationStatistics
                    where Type = 1  --and TenantId = ''";
                    // Type 1 rules are the valve body rules, diameter-suffixed in the same way as
                    // in the first pass.
                    var queryCondition_Body = LANTAVIAHelper.ExecuteTable(dbConStr, queryConditionSql_Body);
                    if (queryCondition_Body != null)
                    {
                        foreach (DataRow row in table_Body.Rows)
                        {
                            string valueModel = row["ValueModel"].ToString().Length > 5 ? row["ValueModel"].ToString().Substring(0, 5) : row["ValueModel"].ToString();
                            var results = queryCondition_Body?.Select("ItemModel='" + valueModel + "' and NominalDiameter = '" + row["NominalDiameter"].ToString() + "'");
                            if (results.Length > 0)
                            {
                                decimal mhh_h = ConvertExt.ToDecimal(results[0]["ManHour"]);
                                decimal mhh_m = ConvertExt.ToDecimal(results[0]["AdditiveManHour"]);
                                decimal coefficient = ConvertExt.ToDecimal(results[0]["Coefficient"]);
                                // Same formula, organization and department as the whole machine
                                // pass.
                                itemList.Add(new AddStdWorkHourItem { ORGCode = "01", WorkHour = (mhh_h + mhh_m) * coefficient / 60, CreatedByCode = "", DepartmentCode = "080502", ItemCode = row["code"].ToString() });
                            }
                            else
                            {
                                // This list is the one logged as valve body parts at the end.
                                notInMatchIntegralDriver.Add(row["code"].ToString() + "(阀门型号:" + row["ValueModel"].ToString() + ",特殊规格:" + row["SpecialRequirement"].ToString() + ",口径:" + row["NominalDiameter"].ToString() + ");");
                            }
                        }
                    }
                    else
                    {
                        log.Info($"本体部待统计数量：{table_Body.Rows.Count}。但未查询到本体部条件配置，已跳过生成。");
                    }
                }
                else
                {
                    log.Info($"查询到本体部待统计数量：0。");
                }

                //第3步：驱动部
                string strSQL = @"select d.DriveModel,case when ISNULL(d.HandwheelMechanism,'NON') = 'NON' then 1 else 0 end as HandwheelMechanism,b.MFId,a.code
                        from ERP.U9DB.dbo.CBO_ItemMaster a
	                        join (select ROW_NUMBER() over(partition by PartItemCode order by MFId desc) as Flag,PartItemCode,MFId from LANTAVIAPartItem where PartItemName = '驱动部') b
                        on a.code = b.PartItemCode and b.Flag = 1
	                        join LantaviaMfDriverSpec d on b.MFId = d.MFId
	                        left join ERP.U9DB.dbo.CA_StdWorkingHours c on a.Id = c.ItemMaster
	                        LEFT OUTER JOIN ERP.U9DB.dbo.Base_Organization AS oo ON oo.ID = a.Org 
                        where oo.Code = '01' and c.id is null and a.code like 'A2002%'";
                // This pass covers items coded A2002% with no hours record, linked through the
                // newest 驱动部 (drive part) MFId to the drive spec. The handwheel field becomes 1
                // when it is null or NON and 0 otherwise, so the rule column must hold those same
                // values.
                var table = LANTAVIAHelper.ExecuteTable(dbConStr, strSQL);
                if (table != null)
                {
                    log.Info($"查询到驱动部待统计数量：{table.Rows.Count.ToString()}。");
                    //查询条件
                    string queryConditionSql = @"select ItemModel,Type,Coefficient,ManHour,AdditiveManHour,HandwheelMechanism
                                        from LantaviaProductionDurationStatistics
                                        where Type = 2 --and TenantId = ''";
                    // Type 2 rules have no diameter. They match on drive model and the handwheel
                    // flag only.
                    var querycondition = LANTAVIAHelper.ExecuteTable(dbConStr, queryConditionSql);
                    if (querycondition != null)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            string driveModel = row["DriveModel"].ToString().Length > 5 ? row["DriveModel"].ToString().Substring(0, 5) : row["DriveModel"].ToString();
                            // The handwheel flag is compared as the text 1 or 0, not as a number.
                            var results = querycondition?.Select("ItemModel='" + driveModel + "' and HandwheelMechanism = '" + row["HandwheelMechanism"].ToString() + "'");
                            if (results.Length > 0)
                            {
                                decimal mhh_h = ConvertExt.ToDecimal(results[0]["ManHour"]);
                                decimal mhh_m = ConvertExt.ToDecimal(results[0]["AdditiveManHour"]);
                                decimal coefficient = ConvertExt.ToDecimal(results[0]["Coefficient"]);
                                itemList.Add(new AddStdWorkHourItem { ORGCode = "01", WorkHour = (mhh_h + mhh_m) * coefficient / 60, CreatedByCode = "", DepartmentCode = "080502", ItemCode = row["code"].ToString() });
                            }
                            else
                            {
                                notInMatchDriver.Add(row["code"].ToString() + "(驱动型号:" + row["DriveModel"].ToString() + ",是否有手轮机构:" + row["HandwheelMechanism"].ToString() + ");");
                            }
                        }
                    }
                    else
                    {
                        log.Info($"驱动部待统计数量：{table.Rows.Count}。但未查询到驱动部条件配置，已跳过生成。");
                    }
                }
                else
                {
                    log.Info($"查询到驱动部待统计数量：0。");
                }
                // Unmatched items are logged one line per pass, and only for passes that had any.
                if (notInMatchIntegral.Any())
                {
                    log.Info("未匹配到统计条件的整机料号：" + string.Join(",", notInMatchIntegral) + "。");
                }
                if (notInMatchIntegralDriver.Any())
                {
                    log.Info("未匹配到统计条件的本体部料号：" + string.Join(",", notInMatchIntegralDriver) + "。");
                }
                if (notInMatchDriver.Any())
                {
                    log.Info("未匹配到统计条件的驱动部料号：" + string.Join(",", notInMatchDriver) + "。");
                }
                // The full request body is logged whether or not it is then sent.
                log.Info("创建定额工时Req：" + Newtonsoft.Json.JsonConvert.SerializeObject(itemList));
                if (itemList.Any())
                {
                    // The list is posted as a JSON array and the call blocks until it returns. The
                    // reply is read into IsOK and Message. A failed or empty reply is only logged
                    // and not retried. Items that did not get hours still lack a record, so the
                    // next run selects them again.
                    var res = HttpHelper.HttpClientPost<AddStdWorkHourReq>(requrlHead, Newtonsoft.Json.JsonConvert.SerializeObject(itemList)).GetAwaiter().GetResult();
                    if (res != null)
                    {
                        if (res.IsOK)
                        {
                            log.Info("请求成功。" + res.Message);
                        }
                        else
                        {
                            log.Info("请求失败。" + res.Message);
                        }
                    }
                    else
                    {
                        log.Info("未拿到响应，请求失败。");
                    }
                }
                else
                {
                    log.Info("无需请求。");
                }
                #endregion 创建定额工时接口

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// This opens the calling assembly's path plus .config (for example X.dll becomes
        /// X.dll.config) as a mapped exe configuration. A missing file throws FileNotFoundException
        /// before any parsing is attempted.
        /// </summary>
        public static System.Configuration.Configuration GetConfig()
        {
            Assembly curAssembly = Assembly.GetCallingAssembly();
            string fileName = string.Format("{0}.config", curAssembly.Location);
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName + "路径下的文件未找到！");
            }
            try
            {
                ExeConfigurationFileMap exeFileMap = new ExeConfigurationFileMap { ExeConfigFilename = fileName };
                return ConfigurationManager.OpenMappedExeConfiguration(exeFileMap, ConfigurationUserLevel.None);
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// One entry of the posted JSON array. Newtonsoft serializes it using these property names as
    /// they stand.
    /// </summary>
    public class AddStdWorkHourItem
    {
        /// <summary>
        /// 组织编码
        /// </summary>
        public string ORGCode { get; set; }

        /// <summary>
        /// 料号
        /// </summary>
        public string ItemCode { get; set; }

        /// <summary>
        /// 维护人编码
        /// </summary>
        public string CreatedByCode { get; set; }

        /// <summary>
        /// 工作时长
        /// </summary>
        public decimal WorkHour { get; set; }

        /// <summary>
        /// 部门编号
        /// </summary>
        public string DepartmentCode { get; set; }
    }

    /// <summary>
    /// Shape of the endpoint's reply. IsOK decides whether Message is logged as success or failure.
    /// </summary>
    public class AddStdWorkHourReq
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsOK { get; set; }

        /// <summary>
        /// 消息描述
        /// </summary>
        public string Message { get; set; }
    }
}
