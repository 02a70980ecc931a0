/*
 * Quartz job that pulls the customer master from a remote HTTP service and upserts it into
 * LantaviaCustomer for each tenant returned by GetERPDB. For each tenant it runs a small
 * temp-table statement through LANTAVIAHelper.Time, gets an access token by a signed password
 * grant, and posts the configured customer id. It then turns the returned list into one SQL batch:
 * a literal-valued UNION ALL select into a temp table, an insert of codes the tenant lacks, and an
 * update of existing ones. Runs are serialised by a static lock, and any exception is logged and
 * stops the remaining tenants.
 */
using BrilaTro.FromERP.U8.Extension;
using BrilaTro.FromERP.U8.Model;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting.Lifetime;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// SyncCustomer_LorriNor
    /// </summary>
    public class SyncCustomer_LorriNor : IJob
    {
        /// <summary>
        /// Static, so every instance shares it and overlapping triggers run one after another.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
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
                string ConnectString = LANTAVIAHelper.GetConnectString();
                string ns = GetType().Namespace;

                DataTable dataTableTenant = LANTAVIAHelper.GetERPDB(ConnectString);
                foreach (DataRow rowTenant in dataTableTenant.Rows)
                {
                    var beginTime = new DateTime(2000, 1, 1, 0, 0, 0);
                    var currentTime = DateTime.Now;
                    var strErpDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // TenantId fills the {0} slots of the upsert batch; TenantCode only forms the
                    // job name.
                    var TenantId = rowTenant["TenantId"].ToString();
                    var TenantCode = rowTenant["TenantCode"].ToString();
                    var erpid = rowTenant["ErpID"].ToString();
                    var jobName = GetType().Name + TenantCode;

                    strErpDB = String.Format(strErpDB, TenantId);

                    //1.获取上次执行时间
                    string sqlTime = @"  SELECT top 1 ModifyDate FROM ICSERPTime where ClassName='" + SqlText(jobName) + "'";
                    // When the lookup yields null, the value falls back to beginTime, which is
                    // 2000-01-01.
                    var modifyTime = LANTAVIAHelper.ExecuteScalar(ConnectString, sqlTime).ToDateOrNull() ?? beginTime;





                    //2.1拼接客户端sql语句
                    string strInputSql = @"
  select '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + @"' as MTIME into  #TempCustomer ";
                    //添加时间
                    strInputSql = LANTAVIAHelper.Time(ns, jobName, WorkPointCode: TenantId, strInputSql, TableName: "#TempCustomer");

                    // The DROP is appended to the script that Time returns, so the temp table is
                    // removed in the same execution that created it.
                    strInputSql += "DROP TABLE #TempCustomer";


                    // This runs before the token and customer requests, so it executes even when
                    // those requests later fail.
                    LANTAVIAHelper.ExecuteDate(ConnectString, strInputSql);




                    //Insert Or Update


                    var tokenUrl = LANTAVIAHelper.GetConfigString()["LorriNorTokenUrl"];

                    var tokenInputDto = new TokenInputDto()
                    {
                        route = "sj_token",
                        grant_type = "password",
                        client_id = LANTAVIAHelper.GetConfigString()["app_id"],
                        client_secret = LANTAVIAHelper.GetConfigString()["app_secret"],
                        timestamp = currentTime.ToMillisecondsTimeStamp(),
                        username = "api_token"
                    };
                    // The signature is computed from the client id, the secret and the millisecond
                    // timestamp, so the timestamp has to be set before this call and left
                    // unchanged afterwards.
                    tokenInputDto.sign = LANTAVIAHelper.ApiSign(tokenInputDto.client_id, tokenInputDto.client_secret, tokenInputDto.timestamp);
                    tokenInputDto.clientExplorer = "";
                    var tokenResult = HttpHelper.PostForm<TokenDto, TokenInputDto>(tokenUrl, tokenInputDto, null).Result;
                    // A missing token throws into the outer catch, which ends the run for all
                    // remaining tenants.
                    if (string.IsNullOrEmpty(tokenResult.access_token))
                    {
                        throw new Exception(" no access_token ");
                    }



                    var customerInput = new CustomerInputDto()
                    {
                        CustomerId = LANTAVIAHelper.GetConfigString()["LorriNorOrgCustomerId"],
                    };
                    var inputJson = JsonConvert.SerializeObject(customerInput);
                    // Posts the customer id as JSON along with the access token, then blocks on
                    // .Result for the typed response.
                    var result = HttpHelper.HttpClientPost<LorriNorResult<List<CustomerDto>>>(LANTAVIAHelper.GetConfigString()["LorriNorErpUrl"] + "/BasicAssistingService/FromPriraTor/APICustomerToMES", inputJson, null, "application/json", tokenResult.access_token).Result;
                    if (result.IsSuccess)
                    {
                        // An empty list returns from the whole method, not only this tenant, so
                        // later tenants are skipped in this run.
                        if (result.Data.Count==0)
                        {
                            return;
                        }



                        // The batch first drops any leftover #tempFromErp4Customer so that SELECT
                        // INTO can create it afresh.
                        var sql = @"

if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempFromErp4Customer') and type='U')
DROP TABLE #tempFromErp4Customer

select 
*
into #tempFromErp4Customer
from
(";

                        // One dictionary is reused for every record. After Clear the same twelve
                        // keys are added in the same order, which keeps the columns of every UNION
                        // ALL branch in matching positions.
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        for (int i = 0; i < result.Data.Count; i++)
                        {
                            var item = result.Data[i];
                            dic.Clear();
                            dic.Add("CusCode", item.CusCode);
                            dic.Add("CusName", item.CusName);
                            dic.Add("CusAbbName", item.CusAbbName);
                            dic.Add("CusAddress", item.CusAddress);
                            dic.Add("CusPerson", item.CusPerson);
                            dic.Add("CusPhone", item.CusPhone);
                            dic.Add("CusEmail", item.CusEmail);
                            dic.Add("Mtime", item.Mtime.ToString("yyyy-MM-dd HH:mm:ss"));
                            dic.Add("Free1", item.Free1);
                            dic.Add("Free2", item.Free2);
                            dic.Add("Free3", item.Free3);
                            dic.Add("Free4", item.Free4);
   
                            // The first record opens with select and each later record is joined
                            // by union all, giving select … union all select … inside the derived
                            // table.
                            if (i == 0)
                            {
                                sql += " select ";
                            }
                            else
                            {
                                sql += " union all ";
                                sql += " select ";
                            }

                            foreach (var it in dic)
                            {
                                // SqlText doubles the quotes, and braces are then doubled because
                                // the finished batch goes through String.Format: a{1} becomes
                                // a{{1}} here and turns back into a{1} after formatting. A null
                                // value yields the empty literal ''.
                                sql += " '" + SqlText(it.Value)?.Replace("{", "{{").Replace("}", "}}") + "' as " + it.Key + " ,";
                            }

                            // Removes the comma left after the last column, so "'x' as Free4 ,"
                            // ends as "'x' as Free4 ".
                            sql = sql.TrimEnd(',');

                        }

                        sql += " ) a";


                        // Inserts only the codes that have no row for this tenant (b.id is null),
                        // stamping creation with Mtime and the fixed user 'job'.
                        sql += @"
insert into LantaviaCustomer
(CusCode,CusName,CusShortName,ContactUser,ContactPhone,ContactAddress,ContactEmail,Default1,Default2,Default3,Default4
 ,CreationTime,CreatorUserId,CreatorUserName,TenantId)
 
select  a.CusCode,a.CusName,CusAbbName,CusPerson,CusPhone,CusAddress,CusEmail, Free1,Free2,Free3,Free4
,Mtime,'job','job','{0}'
from #tempFromErp4Customer a
 left join LantaviaCustomer b  with(nolock) on a.CusCode=b.CusCode and b.TenantId='{0}'
where 1=1
and b.id is null
";
                        sql += @"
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

                        // Fills every {0} with TenantId, which is why brace characters in the data
                        // were doubled above.
                        sql = String.Format(sql, TenantId);



                        LANTAVIAHelper.ExecuteDate(ConnectString, sql);
                    }
                    else
                    {
                        // A failed response throws its message into the outer catch, which ends
                        // the run.
                        throw new Exception(result.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Doubles quotes for SQL literals, so it's becomes it''s; null is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
     
    }
}
