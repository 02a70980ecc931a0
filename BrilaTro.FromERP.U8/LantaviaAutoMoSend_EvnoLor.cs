/*
 * For each tenant row from GetERPDB, this job picks up to 50 of the newest work orders still in
 * initial status. It then logs in to the MES API as that tenant to get an access token and calls
 * MoSend once per order. A static lock keeps runs in one process from overlapping. A failure on
 * one order is logged and the next order is tried. A token failure throws out of the tenant loop,
 * so tenants after it are skipped for that run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Reflection;
using Quartz;
using System.Net.Mail;
using System.Timers;
using System.Linq;
using BrilaTro.FromERP.U8.Model;
using BrilaTro.FromERP.Model;
using Newtonsoft.Json;
using BrilaTro.FromERP.U8.Enum;
using Aspose.Cells;
using MySql.Data.MySqlClient;



namespace BrilaTro.FromERP.U8
{
    /// <summary>
    ///工单自动下发
    /// </summary>
    public class LantaviaAutoMoSend_EvnoLor : IJob
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        private static object key = new object();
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
                string dbConStr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
 
                DataTable dtDB = LANTAVIAHelper.GetERPDB(dbConStr);
                foreach (DataRow drDB in dtDB.Rows)
                {
                    DateTime dateTime = new DateTime(2000, 1, 1, 0, 0, 0);
                    DateTime dateTimeNow = DateTime.Now;


                    string strDBCode = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string tenantID = drDB["TenantId"].ToString();

                    string tenantCode = drDB["TenantCode"].ToString();

                    string strPath = this.GetType().Name + tenantCode;

                    string strSql = string.Empty;
                    string strReq = string.Empty;

 


                    // The temp table is dropped first if the session already has one. Joining
                    // AbpTenants keeps only orders whose tenant row exists.
                    strSql = @"


   if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#TempWaitSendMoList') and type='U')
DROP TABLE #TempWaitSendMoList

select top 50
a.Id
,a.MoCode
into #TempWaitSendMoList
from LantaviaMo a
 join AbpTenants t with(nolock) on a.TenantId=t.Id
where 1=1
and a.TenantId='{0}'
and a.MoStatus='mostatus_initial'
order by a.CreationTime desc


select * from #TempWaitSendMoList
";
                    // Single quotes are doubled so the tenant id stays one SQL literal in the {0}
                    // slot. For example, O'X becomes O''X.
                    strSql = string.Format(strSql, tenantID.Replace("'", "''"));

                    DataTable dtMo = LANTAVIAHelper.ExecuteTable(dbConStr, strSql);
                    // A tenant with no pending orders is skipped before any login call is made.
                    if (dtMo == null || dtMo.Rows.Count == 0)
                    {

                        continue;
                    }
 
                    log.Error("获取Token开始: ");
                    // PdaTenantName carries the tenant code so the token is issued for this
                    // tenant, and the password comes from the MESAPIPassword setting.
                    strReq = JsonConvert.SerializeObject(new AuthenticateModel
                    {
                        UserNameOrEmailAddress = "demo_user",
                        Password = LANTAVIAHelper.GetConfigString()["MESAPIPassword"],
                        RememberClient = true,
                        ClientType = "App",
                        PdaTenantName= tenantCode
                    });

                    // The call blocks on Result. A null reply, Success false, or an empty
                    // AccessToken each throws and ends the whole run.
                    var token = HttpHelper.HttpClientPost<AbpResultDto<AuthenticateResultModel>>(LANTAVIAHelper.GetConfigString()["MESAPI"] + "/TokenAuth/Authenticate", strReq,null, "application/json", "", ApiType.ABP.ToString()).Result;
                    if (token == null)
                    {
                        throw new Exception("获取Token失败");
                    }

                    if (!token.Success)
                    {
                        throw new Exception(token.Error.Message);
                    }

                    if (string.IsNullOrEmpty(token.Result.AccessToken))
                    {
                        throw new Exception(" no access_token ");
                    }
                    log.Error("获取Token结束: ");

                    #region 生产工单下发 

                    foreach (DataRow dr in dtMo.Rows)
                    {
                        try
                        {
                            
                        
                        // Each order is sent on its own as a one-element id list, for example
                        // [123]. One rejected order therefore does not block the others.
                        long Id = ConvertExt.ToInt64(dr["Id"]);
                        string MoCode = ConvertExt.ToStringExt(dr["MoCode"]);
                        log.Error("工单下发开始,工单代码:" + MoCode);
 

                            List<long> listId = new List<long>();
                            listId.Add(Id);
                            //  请求参数
                            strReq = JsonConvert.SerializeObject(listId);
                            var rep = HttpHelper.HttpClientPost<AbpResultDto<LantaviaMoEditDto>>(LANTAVIAHelper.GetConfigString()["MESAPI"] + "/services/app/LantaviaMo/MoSend", strReq, null, "application/json", token.Result.AccessToken, ApiType.ABP.ToString()).Result;
                            // A reply with Success false is logged and the loop moves on. A null
                            // reply throws here and is handled by the per-order catch.
                            if (!rep.Success)
                            {
                                log.Error(rep.Error.Message);
                                continue; 
                            }
                            log.Error("工单下发结束,工单代码:" + MoCode);
                        #endregion


                    }
                        catch (Exception ex)
                        {
                            // Only the message is logged, not the stack trace, and the remaining
                            // orders for this tenant still go out.
                            log.Error("异常：" + ex.Message);

                         }

                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("异常：" + ex.Message);
            }
        }
    }
}
