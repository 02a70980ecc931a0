/*
 * Pulls item master data from a remote HTTP service for each tenant row returned by
 * LANTAVIAHelper.GetERPDB and upserts it into LantaviaInventory. Execute(context) is the Quartz
 * entry point; under a static lock it calls the parameterless Execute. For each tenant, that
 * method runs a timestamp batch through LANTAVIAHelper.Time, requests an access token and fetches
 * the item list with it. It then rewrites code prefixes and sends one SQL batch that stages the
 * items in a temp table, inserts new codes and updates existing ones. Exceptions are logged, not
 * rethrown.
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
    public class SyncItem_LorriNor : IJob
    {
        /// <summary>
        /// Static, so every instance of this job shares it and overlapping runs wait for each
        /// other.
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
        /// <summary>
        /// One try covers all tenants, so an exception for any tenant is logged and the remaining
        /// tenants wait for the next run.
        /// </summary>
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
                    // Tenant-specific key made of the class name plus the tenant code, used for
                    // the ICSERPTime lookup and passed to LANTAVIAHelper.Time.
                    var className = this.GetType().Name + TenantCode;

                    var SQL_MinDate = $@"
  SELECT top 1 ModifyDate FROM ICSERPTime where ClassName='{className.Replace("'", "''")}'";
                    DateTime? lastTime = ConvertExt.ToDateOrNull(LANTAVIAHelper.ExecuteScalar(connectStr, SQL_MinDate));
                    lastTime = lastTime == null ? minDate : lastTime;
                    // #TempItem holds one row whose MTIME is the current time as yyyy-MM-dd
                    // HH:mm:ss; the DROP appended after LANTAVIAHelper.Time's output removes it in
                    // the same batch. This batch runs before the HTTP calls, so it executes even
                    // if they later throw.
                    var sql = $@"
  select '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' as MTIME into  #TempItem ";


                    sql = LANTAVIAHelper.Time(nameSpace, className, TenantId, sql, "#TempItem");
                    sql += $@"DROP TABLE #TempItem";




                    LANTAVIAHelper.ExecuteDate(connectStr, sql);


                    #region ERP编码先转一遍

                    // Maps an ERP code prefix to the local one; e.g. WEP-001 matches WEP, becomes
                    // MSP-001, and after hyphen removal MSP001.
                    Dictionary<string, string> dicItemCode = new Dictionary<string, string>();


                    dicItemCode.Add("WEP", "MSP");
                    dicItemCode.Add("WEI", "MSI");
                    dicItemCode.Add("WP", "MS0P");
                    dicItemCode.Add("WEO", "MSO");
                    dicItemCode.Add("WEF", "MSF");
                    dicItemCode.Add("RMRD", "MSRM");


                    // Dictionary Keys and Values enumerate in matching order, so an index found in
                    // keys selects the paired entry in values.
                    List<string> keys = new List<string>();
                    keys.AddRange(dicItemCode.Keys.ToList());
                    List<string> values = new List<string>();
                    values.AddRange(dicItemCode.Values.ToList());

                    var tokenUrl = LANTAVIAHelper.GetConfigString()["LorriNorTokenUrl"];


                    // The sign is computed from the client id, the secret and the millisecond
                    // timestamp of nowDate, so those fields must be set before sign.
                    TokenInputDto inputToken = new TokenInputDto();
                    inputToken.route = "sj_token";
                    inputToken.grant_type = "password";
                    inputToken.client_id = LANTAVIAHelper.GetConfigString()["app_id"];
                    inputToken.client_secret = LANTAVIAHelper.GetConfigString()["app_secret"];
                    inputToken.timestamp = CommonExt.ToMillisecondsTimeStamp(nowDate);
                    inputToken.username = "api_token";
                    inputToken.sign = LANTAVIAHelper.ApiSign(inputToken.client_id, inputToken.client_secret, inputToken.timestamp);

                    inputToken.clientExplorer = "";
                    // .Result blocks until the POST finishes; a failed request surfaces here as an
                    // AggregateException, which the outer catch logs.
                    var ResultToken = BrilaTro.FromERP.HttpHelper.PostForm<TokenDto, TokenInputDto>(tokenUrl, inputToken, null).Result;



                    // Without a token the run stops: the exception ends this tenant and all later
                    // ones.
                    if (string.IsNullOrEmpty(ResultToken.access_token))
                    {
                        throw new Exception(" no access_token ");
                    }


                    ItemInputDto inputItem = new ItemInputDto();
                    inputItem.CustomerId = LANTAVIAHelper.GetConfigString()["LorriNorOrgCustomerId"];
                    inputItem.CASNo = "";
                    var data = JsonConvert.SerializeObject(inputItem); //数据串


                    var itemUrl = LANTAVIAHelper.GetConfigString()["LorriNorErpUrl"] + @"/BasicAssistingService/FromWeMec/APIItemToMES";




                    // ResultData
                    var Result4Item = HttpHelper.HttpClientPost<LorriNorResult<List<ItemDto>>>(itemUrl, data, null, "application/json", ResultToken.access_token, "").Result;



                    if (Result4Item.IsSuccess)
                    {




                        // An empty list returns from Execute itself, not just from this iteration,
                        // so later tenants are not processed in this run.
                        if (Result4Item.Data.Count == 0)
                        {
                            return;
                        }
                        // Stages the items as one SELECT per item joined by UNION ALL into
                        // #tempFromErp4ItemCode; a leftover table of that name is dropped first so
                        // SELECT INTO does not fail on an existing table.
                        var sqlDataItem = $@"
if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#tempFromErp4ItemCode') and type='U')
DROP TABLE #tempFromErp4ItemCode


select 
*
into #tempFromErp4ItemCode
from
(";
                        // Cleared for each item; every SELECT emits the same columns in the same
                        // order, as UNION ALL matches columns by position and takes their names
                        // from the first SELECT.
                        Dictionary<string, string> columns = new Dictionary<string, string>();
                        for (int j = 0; j < Result4Item.Data.Count; j++)
                        {
                            ItemDto item = Result4Item.Data[j];
                            columns.Clear();
                            // The first key the code starts with wins; codes without a listed
                            // prefix only lose their hyphens, e.g. AB-12 becomes AB12. ItemAddCode
                            // keeps the code as received.
                            var SubKey = keys.Where(x => item.ItemCode.StartsWith(x)).FirstOrDefault();
                            if (SubKey != null)
                            {
                                var value = values[keys.FindIndex(x => x == SubKey)];
                                columns.Add("ItemCode", (value + item.ItemCode.Substring(SubKey.Length)).Replace("-", ""));
                            }
                            else
                            {
                                columns.Add("ItemCode", item.ItemCode.Replace("-", ""));
                            }

                            columns.Add("ItemAddCode", item.ItemCode);
                            columns.Add("ItemName", item.ItemName);
                            columns.Add("ItemStd", item.ItemStd);
                            columns.Add("ItemDesc", item.ItemDesc);
                            columns.Add("ItemCasNo", item.ItemCasNo);
                            columns.Add("ItemMolecularFormula", item.ItemMolecularFormula);
                            columns.Add("ItemAttribute", item.ItemAttribute);
                            columns.Add("ItemMainCategoryCode", item.ItemMainCategoryCode);
                            columns.Add("ItemUnit", item.ItemUnit);
                            columns.Add("Itemmodel", item.Itemmodel);
                            columns.Add("GR", item.GR);
                            columns.Add("Mtime", item.Mtime.ToString("yyyy-MM-dd HH:mm:ss"));

                            columns.Add("Free1", item.Free1);
                            columns.Add("Free2", item.Free2);
                            columns.Add("Free3", item.Free3);
                            columns.Add("Free4", item.Free4);


                            if (j == 0)
                            {
                                sqlDataItem += " select ";

                            }
                            else
                            {
                                sqlDataItem += " union all ";


                                sqlDataItem += " select ";


                            }
                            // Each value becomes a quoted literal: single quotes are doubled for
                            // SQL, and braces are doubled because the batch later passes through
                            // string.Format, where a lone brace would be read as a format item. A
                            // null value becomes the empty literal ''.
                            foreach (KeyValuePair<string, string> keyValuePair in columns)
                            {
                                sqlDataItem += " '" + keyValuePair.Value?.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + "' as " + keyValuePair.Key + @" ,";


                            }
                            // Drops the comma after this SELECT's last column.
                            sqlDataItem = sqlDataItem.TrimEnd(',');

                        }
                        sqlDataItem += " ) a";
                        // Codes without a LantaviaInventory row for this tenant are inserted with
                        // fixed type and control values, the first character of ItemAttribute,
                        // Free1–Free4 as Default1–Default4 and Mtime as creation time. Codes
                        // already present get their descriptive fields and Default1–Default4
                        // overwritten, with Mtime as LastModificationTime.
                        sqlDataItem += @"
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
                        // Fills every {0} with the tenant id, single quotes doubled.
                        sqlDataItem = string.Format(sqlDataItem, TenantId.Replace("'", "''"));
                        LANTAVIAHelper.ExecuteDate(connectStr, sqlDataItem);
                    }
                    else
                    {
                        throw new Exception(Result4Item.Message);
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
