/*
 * Quartz job that pulls the item master from a remote HTTP service and upserts it into
 * LantaviaInventory for each tenant returned by GetERPDB. For each tenant it runs a temp-table
 * statement through LANTAVIAHelper.Time, gets an access token by a signed password grant, and
 * posts the configured customer id. It then builds one SQL batch: a literal-valued UNION ALL
 * select into a temp table, an insert of items the tenant lacks, and an update of existing ones.
 * Item codes are rewritten first: a known prefix is swapped and all hyphens are removed. Runs are
 * serialised by a static lock, and any exception is logged and stops the remaining tenants.
 */
using BrilaTro.FromERP.U8.Extension;
using BrilaTro.FromERP.U8.Model;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Lifetime;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// SyncItem_LorriNor
    /// </summary>
    public class SyncItem_LorriNor : IJob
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
  select '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + @"' as MTIME into  #TempItem ";
                    //添加时间
                    strInputSql = LANTAVIAHelper.Time(ns, jobName, WorkPointCode: TenantId, strInputSql, TableName: "#TempItem");

                    // The DROP is appended to the script that Time returns, so the temp table is
                    // removed in the same execution that created it.
                    strInputSql += "DROP TABLE #TempItem";


                    // This runs before the token and item requests, so it executes even when those
                    // requests later fail.
                    LANTAVIAHelper.ExecuteDate(ConnectString, strInputSql);






                    // Prefix translation table for item codes: a code that starts with a key has
                    // that key replaced by its value.
                    Dictionary<String, String> dic = new Dictionary<string, string>();

                    dic.Add("WEP", "MSP");
                    dic.Add("WEI", "MSI");
                    dic.Add("WP", "MS0P");
                    dic.Add("WEO", "MSO");
                    dic.Add("WEF", "MSF");
                    dic.Add("RMRD", "MSRM");
                    var dicList = new List<string>();
                    // The Keys and Values of one unchanged Dictionary enumerate in matching order,
                    // so index n of dicList pairs with index n of dicList2.
                    dicList.AddRange(dic.Keys.ToList());

                    var dicList2 = new List<string>();
                    dicList2.AddRange(dic.Values.ToList());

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




                    // Requests the items for the configured customer id, with CASNo left empty.
                    var itemInput = new ItemInputDto()
                    {
                        CustomerId =LANTAVIAHelper.GetConfigString()["LorriNorOrgCustomerId"],
                        CASNo = ""
                    };
                    string inputJson = JsonConvert.SerializeObject(itemInput);
                    var result = HttpHelper.HttpClientPost<LorriNorResult<List<ItemDto>>>(LANTAVIAHelper.GetConfigString()["LorriNorErpUrl"] + "/BasicAssistingService/FromPriraTor/APIItemToMES", inputJson, null, "application/json", tokenResult.access_token).Result;
                    if (result.IsSuccess)
                    {
                        // An empty list returns from the whole method, not only this tenant, so
                        // later tenants are skipped in this run.
                        if (result.Data.Count==0)
                        {
                            return;
                        }



                        // The batch first drops any leftover #tempFromErp4ItemCode so that SELECT
                        // INTO can create it afresh.
                        var sql = @"
if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempFromErp4ItemCode') and type='U')
DROP TABLE #tempFromErp4ItemCode


select 
*
into #tempFromErp4ItemCode
from
(";

                        // One dictionary is reused for every record. After Clear the same
                        // seventeen keys are added in the same order, which keeps the columns of
                        // every UNION ALL branch aligned.
                        Dictionary<string, string> dic2 = new Dictionary<string, string>();
                        for (int i = 0; i < result.Data.Count; i++)
                        {
                            var item = result.Data[i];
                            dic2.Clear();
                            // Takes the first prefix the code starts with; since no key is a
                            // prefix of another, at most one can match. Trace: WEP-001 matches
                            // WEP, which maps to MSP, giving MSP-001 and then MSP001 once the
                            // hyphens are removed.
                            var subKey = dicList.Where(x => item.ItemCode.StartsWith(x)).FirstOrDefault();
                            if (subKey!=null)
                            {
                                var subKey2 = dicList2[dicList.FindIndex(x => x == subKey)];

                                dic2.Add("ItemCode", (subKey2 + item.ItemCode.Substring(subKey.Length)).Replace("-", ""));
                            }
                            else
                            {
                                // A code without a known prefix only loses its hyphens, so AB-12
                                // becomes AB12.
                                dic2.Add("ItemCode", item.ItemCode.Replace("-", ""));
                            }
                           
                            // The untouched code is kept as ItemAddCode, while ItemCode holds the
                            // translated form that the upsert joins on.
                            dic2.Add("ItemAddCode", item.ItemCode);
                            dic2.Add("ItemName", item.ItemName);
                            dic2.Add("ItemStd", item.ItemStd);
                            dic2.Add("ItemDesc", item.ItemDesc);
                            dic2.Add("ItemCasNo", item.ItemCasNo);
                            dic2.Add("ItemMolecularFormula", item.ItemMolecularFormula);
                            dic2.Add("ItemAttribute", item.ItemAttribute);
                            dic2.Add("ItemMainCategoryCode", item.ItemMainCategoryCode);

                            dic2.Add("ItemUnit", item.ItemUnit);
                            dic2.Add("Itemmodel", item.Itemmodel);
                            dic2.Add("GR", item.GR);

                            dic2.Add("Mtime", item.Mtime.ToString("yyyy-MM-dd HH:mm:ss"));
                            dic2.Add("Free1", item.Free1);
                            dic2.Add("Free2", item.Free2);
                            dic2.Add("Free3", item.Free3);
                            dic2.Add("Free4", item.Free4);
   
                            // The first record opens with select and each later record is joined
                            // by union all.
                            if (i == 0)
                            {
                                sql += " select ";
                            }
                            else
                            {
                                sql += " union all ";
                                sql += " select ";
                            }

                            foreach (var it in dic2)
                            {
                                // SqlText doubles the quotes, and braces are then doubled so that
                                // the later String.Format restores them: a{1} becomes a{{1}} here
                                // and a{1} again afterwards. A null value yields the empty literal
                                // ''.
                                sql += " '" + SqlText(it.Value)?.Replace("{", "{{").Replace("}", "}}") + "' as " + it.Key + " ,";
                            }

                            // Removes the comma left after the last column of this branch.
                            sql = sql.TrimEnd(',');

                        }

                        sql += " ) a";


                        // New items get fixed type and control values and only the first character
                        // of ItemAttribute. Existence is checked on the translated ItemCode within
                        // this tenant.
                        sql += @"
insert into LantaviaInventory 
(ItemCode,ItemAddCode,ItemName,ItemDesc,ItemStd,ItemType,ItemControlType,ItemContype
,ItemAttribute,ItemUnit,ItemMainCategoryCode,ItemModel,ItemCasNo,ItemMolecularFormula,GR,Default1,Default2,Default3,Default4
 ,CreationTime,CreatorUserId,CreatorUserName,TenantId)

select  a.ItemCode,a.ItemAddCode,a.ItemName,a.ItemDesc,a.ItemStd,'itemtype_finishedproduct','item_control_lot','item_control_nocontrol'
,left( a.ItemAttribute,1),a.ITEMUnit,a.ItemMainCategoryCode,a.ITEMMODEL,a.ItemCasNo,a.ItemMolecularFormula,a.GR,a.Free1,a.Free2,a.Free3,a.Free4
,Mtime,'job','job','{0}'
from #tempFromErp4ItemCode a
left join LantaviaInventory b with(nolock) on a.itemcode=b.itemcode and b.TenantId='{0}'
where 1=1
and b.id is null
";

                        // Existing items are refreshed from the same temp rows. The type and
                        // control columns are not in the SET list, so they keep their current
                        // values.
                        sql += @"

update LantaviaInventory 
set
ItemName=a.ItemName,ItemDesc=a.ItemDesc,ItemStd=a.ItemStd,ItemAttribute=left( a.ItemAttribute,1) ,ITEMUnit=a.ITEMUnit,ItemMainCategoryCode=a.ItemMainCategoryCode,ITEMMODEL=a.ITEMMODEL
,ItemCasNo=a.ItemCasNo,ItemMolecularFormula=a.ItemMolecularFormula,Default1=a.Free1,Default2=a.Free2,Default3=a.Free3,Default4=a.Free4
,LastModificationTime=a.Mtime,LastModifierUserId='job',LastModifierUserName='job'
from #tempFromErp4ItemCode  a
left join LantaviaInventory b with(nolock) on a.itemcode=b.itemcode and b.TenantId='{0}'
where 1=1
and b.Id  is not null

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
