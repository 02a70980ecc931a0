/*
 * Quartz job that, for each tenant from GetERPDB, first runs a timestamp batch through
 * LANTAVIAHelper.Time and then requests an access token from the LorriNorTokenUrl endpoint. With
 * that token it fetches customers from the ERP customer service and upserts them into
 * LantaviaCustomer for the tenant. The token must come first because its access_token is passed to
 * HttpClientPost. The upsert is one SQL batch: the customer list becomes a temp table built from
 * union all literal selects, then missing rows are inserted and existing ones updated. Any
 * exception ends the run for all remaining tenants and is logged.
 */
using BrilaTro.FromERP.Extension;
using BrilaTro.FromERP.Model;
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class SyncCustomer_LorriNor : IJob
    {
        /// <summary>
        /// Static, so every instance of this job in the process shares one lock, and runs started
        /// through Execute(context) never overlap.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
                var connectStr = LANTAVIAHelper.GetConnectString();
                var nameSpace = this.GetType().Namespace;
                var tablesErp = LANTAVIAHelper.GetERPDB(connectStr);
                foreach (DataRow rowErp in tablesErp.Rows)
                {


                    var minDate = new DateTime(2000, 1, 1, 00, 00, 00);
                    var nowDate = DateTime.Now;

                    var TenantId = rowErp["TenantId"].ToString();
                    var TenantCode = rowErp["TenantCode"].ToString();
                    var className = this.GetType().Name + TenantCode;

                    var SQL_MinDate = $@"
  SELECT top 1 ModifyDate FROM ICSERPTime where ClassName='{className.Replace("'", "''")}'";
                    DateTime? lastTime = ConvertExt.ToDateOrNull(LANTAVIAHelper.ExecuteScalar(connectStr, SQL_MinDate));
                    lastTime = lastTime == null ? minDate : lastTime;
                    // Builds a one-row temp table holding the current time as MTIME. The batch is
                    // handed to Time with the tenant id and table name, the drop is appended, and
                    // the whole batch runs before any ERP call.
                    var sql = $@"
  select '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' as MTIME into  #TempCustomer ";


                    sql = LANTAVIAHelper.Time(nameSpace, className, TenantId, sql, "#TempCustomer");
                    sql += $@"DROP TABLE #TempCustomer";




                    LANTAVIAHelper.ExecuteDate(connectStr, sql);


                    #region ERP编码先转一遍


                    var tokenUrl = LANTAVIAHelper.GetConfigString()["LorriNorTokenUrl"];


                    // Password-grant request. The timestamp is nowDate in milliseconds, and sign
                    // is computed from the client id, secret and that timestamp, so all three must
                    // be set before ApiSign is called.
                    TokenInputDto inputToken = new TokenInputDto();
                    inputToken.route = "sj_token";
                    inputToken.grant_type = "password";
                    inputToken.client_id = LANTAVIAHelper.GetConfigString()["app_id"];
                    inputToken.client_secret = LANTAVIAHelper.GetConfigString()["app_secret"];
                    inputToken.timestamp = CommonExt.ToMillisecondsTimeStamp(nowDate);
                    inputToken.username = "api_token";
                    inputToken.sign = LANTAVIAHelper.ApiSign(inputToken.client_id, inputToken.client_secret, inputToken.timestamp);

                    inputToken.clientExplorer = "";
                    var ResultToken = BrilaTro.FromERP.HttpHelper.PostForm<TokenDto, TokenInputDto>(tokenUrl, inputToken, null).Result;



                    // Throwing here leaves the tenant loop, so later tenants are skipped until the
                    // next run.
                    if (string.IsNullOrEmpty(ResultToken.access_token))
                    {
                        throw new Exception(" no access_token ");
                    }


                    CustomerInputDto input4Customer = new CustomerInputDto();
                    input4Customer.CustomerId = LANTAVIAHelper.GetConfigString()["LorriNorOrgCustomerId"];
                    var data = JsonConvert.SerializeObject(input4Customer); //数据串


                    var customerUrl = LANTAVIAHelper.GetConfigString()["LorriNorErpUrl"] + @"/BasicAssistingService/FromWeMec/APICustomerToMES";




                    // ResultData
                    var Result4Customer = HttpHelper.HttpClientPost<LorriNorResult<List<CustomerDto>>>(customerUrl, data, null, "application/json", ResultToken.access_token, "").Result;



                    if (Result4Customer.IsSuccess)
                    {




                        // An empty customer list returns from Execute, which also skips the
                        // remaining tenants.
                        if (Result4Customer.Data.Count == 0)
                        {
                            return;
                        }
                        var sqlDataCus = $@"

if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempFromErp4Customer') and type='U')
DROP TABLE #tempFromErp4Customer

select 
*
into #tempFromErp4Customer
from
(";
                        // One dictionary is reused and cleared for each customer; its entries
                        // become the columns of that customer's select.
                        Dictionary<string, string> columns = new Dictionary<string, string>();
                        for (int j = 0; j < Result4Customer.Data.Count; j++)
                        {
                            CustomerDto customer = Result4Customer.Data[j];
                            columns.Clear();
                            columns.Add("CusCode", customer.CusCode);
                            columns.Add("CusName", customer.CusName);
                            columns.Add("CusAbbName", customer.CusAbbName);
                            columns.Add("CusAddress", customer.CusAddress);
                            columns.Add("CusPerson", customer.CusPerson);
                            columns.Add("CusPhone", customer.CusPhone);
                            columns.Add("CusEmail", customer.CusEmail);
                            // Mtime is sent as text and becomes CreationTime on insert and
                            // LastModificationTime on update.
                            columns.Add("Mtime", customer.Mtime.ToString("yyyy-MM-dd HH:mm:ss"));

                            columns.Add("Free1", customer.Free1);
                            columns.Add("Free2", customer.Free2);
                            columns.Add("Free3", customer.Free3);
                            columns.Add("Free4", customer.Free4);


                            // The first customer starts with select and later ones with union all
                            // select, forming the single derived table a.
                            if (j == 0)
                            {
                                sqlDataCus += " select ";

                            }
                            else
                            {
                                sqlDataCus += " union all ";


                                sqlDataCus += " select ";


                            }
                            foreach (KeyValuePair<string, string> keyValuePair in columns)
                            {
                                // Quotes are doubled for SQL, and braces are doubled because
                                // string.Format runs on the batch later. For example, A{1} becomes
                                // A{{1}} here and turns back into A{1} after formatting. A null
                                // value yields an empty literal.
                                sqlDataCus += " '" + keyValuePair.Value?.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + "' as " + keyValuePair.Key + @" ,";


                            }
                            // Removes the trailing comma after the last column of this select.
                            sqlDataCus = sqlDataCus.TrimEnd(',');

                        }
                        sqlDataCus += " ) a";
                        // The insert adds customers whose CusCode has no row for the tenant. The
                        // update runs afterwards over matching rows, which now include the ones
                        // just inserted. Every {0} stands for the tenant id.
                        sqlDataCus += @"
insert into LantaviaCustomer
(CusCode,CusName,CusShortName,ContactUser,ContactPhone,ContactAddress,ContactEmail,Default1,Default2,Default3,Default4
 ,CreationTime,CreatorUserId,CreatorUserName,TenantId)
 
select  a.CusCode,a.CusName,CusAbbName,CusPerson,CusPhone,CusAddress,CusEmail, Free1,Free2,Free3,Free4
,Mtime,'job','job','{0}'
from #tempFromErp4Customer a
 left join LantaviaCustomer b  with(nolock) on a.CusCode=b.CusCode and b.TenantId='{0}'
where 1=1
and b.id is null

update LantaviaCustomer
set
CusName=a.CusName,CusShortName=a.CusAbbName,ContactUser=a.CusPerson,ContactPhone=a.CusPhone,ContactAddress=a.CusAddress,ContactEmail=a.CusEmail
,Default1=a.Free1,Default2=a.Free2,Default3=a.Free3,Default4=a.Free4
,LastModificationTime=a.Mtime,LastModifierUserId='job',LastModifierUserName='job'
from #tempFromErp4Customer a
 left join LantaviaCustomer b  with(nolock) on a.CusCode=b.CusCode and b.TenantId='{0}'
where 1=1
and b.id is not null



";
                        // Fills every {0} with the tenant id, with its quotes doubled; this is
                        // also where the doubled braces collapse back to single ones.
                        sqlDataCus = string.Format(sqlDataCus, TenantId.Replace("'", "''"));



                        LANTAVIAHelper.ExecuteDate(connectStr, sqlDataCus);
                    }
                    else
                    {
                        // A failed ERP result is thrown with its message and logged by the catch
                        // below, which ends the run.
                        throw new Exception(Result4Customer.Message);
                    }

                    #endregion





                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());

            }

        }



    }
}
