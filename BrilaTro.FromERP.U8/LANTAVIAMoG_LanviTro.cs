/*
 * Copies pending production orders from the remote manufacturing API into the local ICSMO and
 * ICSMOBOM tables, one order at a time. For each ERP entry returned by LANTAVIAHelper.GetERPDB, it
 * reads the ICSMESMoList rows for that org code that still have isin=0 and fetches each order's
 * detail by its YSID. The order lines and their material lines become two temp tables built only
 * from literal SELECTs. One SQL batch then updates matching rows, inserts missing ones and sets
 * isin=1, so an order leaves the pending list only when that batch runs.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Reflection;



using Aspose.Cells;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Security.Cryptography;




using Org.BouncyCastle.Asn1.X509;
using System.Net.NetworkInformation;

using System.Data.SqlClient;
using System.Transactions;
using System.Data.SqlTypes;

using Org.BouncyCastle.Utilities;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAMoG_LanviTro : IJob
    {
        /// <summary>
        /// Static lock shared by every instance of this class, so a trigger that fires while a run
        /// is still going waits until the earlier run ends; it is a different object from the list
        /// job's lock, so the two jobs can overlap.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions are logged here and not rethrown, so none reaches the scheduler.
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
        /// <summary>
        /// Errors are caught at two levels: one raised outside the order loop ends the whole run,
        /// while one raised for a single order is logged and the loop moves on to the next order.
        /// </summary>
        public void Execute()
        {
            try
            {

                // CESC is used only as a database prefix in CESC.DBO.ICSMESMoList, so the pending
                // list is addressed through the same connection as the ICSMO tables.
                string CESC = YSHepler.GetCESCConnectString();

                string ysurl = "";
                string token = "";

                // The token and base URL are read once per run and reused for every request below;
                // pars stays empty and is passed to every GET.
                token = YSHepler.GetToken();
                ysurl = YSHepler.GetSELECTURL();


                Dictionary<string, string> pars = new Dictionary<string, string>();

                string sqlConn = LANTAVIAHelper.GetConnectString();

                string classpath = this.GetType().Namespace;
                // From each row, ErpCode serves as the org code that selects pending rows and
                // fills WorkPoint, and TenantId scopes every ICSMO and ICSMOBOM lookup and insert.
                DataTable dataERP = LANTAVIAHelper.GetERPDB(sqlConn);

                foreach (DataRow rowERP in dataERP.Rows)
                {
                    string OrgCode = rowERP["ErpCode"].ToString();
                    string ErpIDERP = rowERP["ErpID"].ToString();
                    string TenantIdERP = rowERP["TenantId"].ToString();


                    // isin=0 marks orders not yet processed here; the org code goes through
                    // SqlText because it sits inside a quoted literal.
                    string sql = "SELECT * FROM " + CESC + ".DBO.ICSMESMoList WHERE OrgCode='" + SqlText(OrgCode) + "' and isin=0";

                    DataTable dtmocusker = LANTAVIAHelper.ExecuteTable(sqlConn, sql);

                    if (dtmocusker != null && dtmocusker.Rows.Count > 0)
                    {
                        // Each pending row carries YSID, the remote order id, and DepCode, which
                        // is written to both DepCode and SegCode.
                        foreach (DataRow mocodefrow in dtmocusker.Rows)
                        {
                            // If the HTTP call, JSON parsing or SQL building throws, nothing has
                            // been executed for this order yet, so it keeps isin=0 and is tried
                            // again on the next run.
                            try
                            {
                            string DImo = "";
                            string id = mocodefrow["YSID"].ToString();
                            string orgid = mocodefrow["Org"].ToString();
                            string str生产部门 = mocodefrow["DepCode"].ToString();


                            // Pauses 300 ms before each detail request, so consecutive order
                            // requests are spaced at least that far apart.
                            System.Threading.Thread.Sleep(300);
                            var res = JObject.Parse(YSHepler.PostByTokenGet(ysurl + "/yonbip/mfg/productionorder/detail?access_token=" + token + "&id=" + id, pars, ""));

                            // The API reports success in its own code field as the string "200";
                            // any other value is handled as a rejected order in the else branch.
                            if (((JValue)res["code"]).ToString() == "200")
                            {
                                // detailcount tells the first order line from later ones, since
                                // only the first SELECT may carry the INTO clause.
                                int detailcount = 0;
                                sql = "";

                                // Each entry of orderProduct is one order line; header values such
                                // as code, creator, createTime and transTypeName are repeated on
                                // every line's row.
                                foreach (JObject jvMO in res["data"]["orderProduct"])
                                {
                                    detailcount++;
                                    string strwl = JObject.Parse(YSHepler.PostByTokenGet(ysurl + "/yonbip/digitalModel/admindept/detail?access_token=" + token + "&id=" + str生产部门, pars, ""))["data"]["code"].ToString();

                                    string strMoCode = res["data"]?["code"] != null ? res["data"]["code"].ToString() : "";
                                    string strLineno = jvMO["lineNo"] != null ? jvMO["lineNo"].ToString() : "";
                                    string strProcode = jvMO["productCode"] != null ? jvMO["productCode"].ToString() : "";
                                    string strQty = jvMO["quantity"] != null ? jvMO["quantity"].ToString() : "";
                                    string strQty1 = jvMO["auxiliaryQuantity"] != null ? jvMO["auxiliaryQuantity"].ToString() : "";
                                    string strMID = res["data"]["id"] != null ? res["data"]["id"].ToString() : "";
                                    string  DetailID = jvMO["id"] != null ? jvMO["id"].ToString() : "";
                                    string CPerson = res["data"]?["creator"] != null ? res["data"]["creator"].ToString() : "";
                                    string CDateTime = res["data"]?["createTime"] != null ? res["data"]["createTime"].ToString() : "";
                                    string dueDate =  jvMO["finishDate"] != null ? jvMO["finishDate"].ToString() : "";
                                    string startDate = jvMO["startDate"] != null ? jvMO["startDate"].ToString() : "";
                                    string strMOType = res["data"]?["transTypeName"] != null ? res["data"]["transTypeName"].ToString() : "";

                                    

                                    // Builds one row of literals per order line with no FROM
                                    // clause; every value passes through SqlText because it sits
                                    // between quotes. As all columns are literals, the temp
                                    // table's types and widths come from these strings across the
                                    // union, while the CAST gives Colspan an nvarchar(500) type.
                                    string mo = @"        select '" + SqlText(DetailID) + @"' as ID,'" + SqlText(strMoCode) + @"' as MOCODE,'" + SqlText(strLineno) + @"' as Sequence,'" + SqlText(strProcode) + @"' as InvCode,
                                        '" + SqlText(strQty) + @"' as Quantity,'" + SqlText(CPerson) + @"' as CreatePerson,'" + SqlText(CDateTime) + @"' as CreateDateTime,
                                        '" + SqlText(strQty1) + @"' as Amount,'0' as RCVQuantity,'" + SqlText(str生产部门) + @"' as DepCode,'' as WHCode,'2' as MOStatus,'' as MOMemo,'2' as ERPStatus,
                                        '" + SqlText(startDate) + @"' as StartDate,'" + SqlText(dueDate) + @"' as DueDate,'" + SqlText(strMID) + @"' as MOID,'" + SqlText(DetailID) + @"' as MODetailID,
                                        '" + SqlText(strMOType) + @"' MOType,'" + SqlText(CDateTime) + @"' as MTIME,'' ProjectCode,'' cBatch, '' version ,'' brand,
                                        '' as cFree1,'' as cFree2,'' as cFree3,'' as cFree4,'' as cFree5,'' as cFree6,'' as cFree7,'' as cFree8,'' as cFree9,
                                        '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,'" + SqlText(OrgCode) + @"' WorkPoint    ";

                                    // SQL Server accepts INTO only in the first query of a UNION,
                                    // so two lines yield "select … INTO #TempMO union all select
                                    // …", which creates #TempMO with two rows.
                                    if (detailcount == 1)
                                    {
                                        sql = mo + @"      INTO #TempMO         ";
                                    }
                                    else
                                    {
                                        sql += " union all " + mo;
                                    }
                                }



                                // The material section uses the same scheme; detailcount1 counts
                                // materials across all order lines, so only the first material of
                                // the whole order opens #TempBOM.
                                int detailcount1 = 0;
                                DImo = "";
                                if (res.ContainsKey("data"))
                                {
                                    foreach (JObject jvBOM in res["data"]["orderProduct"])
                                    {
                                        // The order's createTime becomes MTIME on every material
                                        // row and later fills LastModificationTime and
                                        // CreationTime.
                                        string strbomtime = res["data"]?["createTime"] != null ? res["data"]["createTime"].ToString() : "";
                                        // Lines without an orderMaterial key, or with a null value
                                        // there, add no rows; if no line has materials, DImo stays
                                        // empty and only the order statements run.
                                        if (jvBOM.ContainsKey("orderMaterial"))
                                        {
                                            if (jvBOM["orderMaterial"] != null)
                                            {
                                                foreach (JObject jvference in jvBOM["orderMaterial"])
                                                {
                                                    detailcount1++;

                                                    string strMoCode1 = res["data"]?["code"] != null ? res["data"]["code"].ToString() : "";
                                                    string strLinenob = jvBOM["lineNo"] != null ? jvBOM["lineNo"].ToString() : "";
                                                    string strLinenoinverence = jvference["lineNo"] != null ? jvference["lineNo"].ToString() : "";
                                                    string strProcodeinverence = jvference["productCode"] != null ? jvference["productCode"].ToString() : "";
                                                    string strQtyinverence = jvference["recipientQuantity"] != null ? jvference["recipientQuantity"].ToString() : "";
                                                    string strQty1inverence = jvference["auxiliaryRecipientQuantity"] != null ? jvference["auxiliaryRecipientQuantity"].ToString() : "";
                                                    string strDetailIDb = jvBOM["id"] != null ? jvBOM["id"].ToString() : "";
                                                    string strDetailIDinverence = jvference["id"] != null ? jvference["id"].ToString() : "";
                                                    string strProcodeb = jvBOM["productCode"] != null ? jvBOM["productCode"].ToString() : "";
                                                    string strProcodes = jvference["productName"] != null ? jvference["productName"].ToString() : "";




                                                    // Each material row keeps its parent line's id as
                                                    // MODetailID and its own id as PickID, the key later
                                                    // matched against ICSMOBOM.ErpId; SupplyType is
                                                    // fixed at '3' and IssueQuantity at 0.
                                                    string bom = @"   SELECT '" + SqlText(strMoCode1) + @"' as MOCODE,'" + SqlText(strLinenob) + @"' as MoSeq,'" + SqlText(strProcodeb) + @"' as ITEMCODE,
                                        '" + SqlText(strDetailIDb) + @"' AS MODetailID ,'" + SqlText(strDetailIDinverence) + @"' AS PickID,'" + SqlText(strProcodeinverence) + @"' AS MOBITEMCODE,'" + SqlText(strLinenoinverence) + @"' AS Seq,
                                        '" + SqlText(strQtyinverence) + @"' AS Quantity,'" + SqlText(strQty1inverence) + @"' AS Amount,0 as IssueQuantity,'' as WHCode,'3' AS SupplyType,
                                        '" + SqlText(strbomtime) + @"' as MTIME,'' ProjectCode,'" + SqlText(strProcodes) + @"' AS MOBITEMNAME,
                                        '' cBatch,'' version ,'' brand,'' as cFree1,'' as cFree2,'' as cFree3,'' as cFree4,'' as cFree5,'' as cFree6,
                                        '' as cFree7,'' as cFree8,'' as cFree9,'' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'" + SqlText(OrgCode) + @"' WorkPoint   ";
                                                    if (detailcount1 == 1)
                                                    {
                                                        DImo = bom + @"      INTO #TempBOM         ";
                                                    }
                                                    else
                                                    {
                                                        DImo += " union all " + bom;
                                                    }
                                                }
                                            }
                                        }
                                        
                                    }
                                }
                                

                                // RETURN ends the whole batch, so when #TempMO has no rows the
                                // update, insert, material statements and isin update that follow
                                // are all skipped.
                                sql += @"
                              
                                        IF NOT EXISTS(SELECT * FROM #TempMO)
                                        RETURN   ";

                                // Keys are ICSMO column names and values are the SQL expressions,
                                // mostly over the #TempMO alias a, that fill them.
                                Dictionary<string, string> pairs = new Dictionary<string, string>();
                                pairs.Add("MoCode", "a.MOCODE");
                                pairs.Add("MoSeq", "a.Sequence");
                                pairs.Add("ItemCode", "a.InvCode");
                                pairs.Add("MoPlanQty", "a.Quantity");
                                pairs.Add("Amount", "a.Amount");
                                pairs.Add("DepCode", "a.DepCode");
                                pairs.Add("SegCode", "a.DepCode");
                                pairs.Add("WHCode", "a.WHCode");
                                pairs.Add("MoPlanStartDate", "a.StartDate");
                                pairs.Add("MoPlanEndDate", "a.DueDate");
                                pairs.Add("MOMemo", "a.MOMemo");
                                pairs.Add("MoUser", "a.CreatePerson");
                                pairs.Add("MODOWNDATE", "a.CreateDateTime");
                                pairs.Add("MOID", "a.MOID");
                                pairs.Add("MODetailID", "a.MODetailID");
                                pairs.Add("LastModifierUserId", "'job'");
                                pairs.Add("LastModifierUserName", "'job'");
                                pairs.Add("LastModificationTime", "a.MTIME");
                                pairs.Add("DocType", "a.MOType");
                                // The helper's output is followed directly by the source table and
                                // join, so every ICSMO row of this tenant whose MO code appears in
                                // #TempMO receives the mapped columns, with the modifier fields
                                // set to the literal 'job'.
                                sql += LANTAVIAHelper.UpdateSQL("b", pairs) + @" #TempMO a
                                        INNER JOIN ICSMO b ON a.Mocode=b.Mocode  
                                        WHERE b.TenantId='" + SqlText(TenantIdERP) + @"' ";

                                #region  工单计算冗余字段
                                // These keys are added after the update text has been built, so
                                // creation fields and initial values such as MOSTATUS
                                // mostatus_initial, zero quantities and MOVER '1' are written only
                                // on insert and never overwrite an existing order. Dictionary.Add
                                // throws on a key already present, so each column may be added
                                // only once.
                                pairs.Add("MoType", "'normal'");
                                pairs.Add("MOVER", "'1'");
                                pairs.Add("ProjectCode", "a.ProjectCode");
                                pairs.Add("MOINPUTQTY", "0");
                                pairs.Add("MOSCRAPQTY", "0");
                                pairs.Add("MOACTQTY", "0");
                                pairs.Add("CollectModel", "'SS'");
                                pairs.Add("CollectType", "'collecttype_one'");
                                pairs.Add("MoBom", "'1'");
                                pairs.Add("CreationTime", "a.MTime");
                                pairs.Add("CreatorUserId", "'job'");
                                pairs.Add("CreatorUserName", "'job'");
                                pairs.Add("TenantId", "'" + SqlText(TenantIdERP) + "'");
                                pairs.Add("MOSTATUS", "'mostatus_initial'");
                                // The left join with b.MoCode is null keeps only MO codes this
                                // tenant does not have yet, so processing the same order again
                                // updates rather than inserts.
                                sql += LANTAVIAHelper.InsertSQL("ICSMO", pairs) + @"  #TempMO a
                            LEFT JOIN ICSMO b on a.Mocode=b.Mocode and b.TenantId='" + SqlText(TenantIdERP) + @"'
                           WHERE 1=1	and b.MoCode is null
                            ";
                                #endregion

                                // #TempMO is dropped before the material statements create
                                // #TempBOM in the same batch.
                                sql += @" DROP TABLE #TempMO ";



                                // DImo is non-empty only when at least one material row was built.
                                if (DImo != "")
                                {
                                    // Same early exit as for #TempMO; it also skips the isin
                                    // update appended to DImo further down.
                                    DImo += @" 

                                        IF NOT EXISTS(SELECT * FROM #TempBOM)
                                        RETURN ";
                                    // Same scheme for ICSMOBOM, with expressions over #TempBOM as
                                    // a and LantaviaSBom as c.
                                    Dictionary<string, string> dictionaryBOM = new Dictionary<string, string>();

                                    dictionaryBOM.Add("MOCODE", "a.MOCODE");
                                    dictionaryBOM.Add("MoSeq", "a.MoSeq");
                                    dictionaryBOM.Add("Seq", "a.Seq");
                                    dictionaryBOM.Add("ITEMCODE", "a.ITEMCODE");
                                    dictionaryBOM.Add("MOBITEMCODE", "a.MOBITEMCODE");
                                    dictionaryBOM.Add("MOBITEMNAME", "a.MOBITEMNAME");
                                    dictionaryBOM.Add("MoBItemSpec", "''");
                                    dictionaryBOM.Add("MOBITEMSTATUS", "'0'");
                                    // Effective time, invalid time and quantity come from the
                                    // LantaviaSBom row c; the Quantity and Amount taken from the
                                    // order are not mapped.
                                    dictionaryBOM.Add("MOBITEMEFFTIME", "c.SBItemEfftime");
                                    dictionaryBOM.Add("MOBITEMINVTIME", "c.SBItemInvtime");
                                    dictionaryBOM.Add("MOBITEMQTY", "c.SBITEMQTY");

                                    dictionaryBOM.Add("MOBOMITEMUOM", "''");
                                    dictionaryBOM.Add("MOBOMLINE", "''");
                                    dictionaryBOM.Add("MOBITEMLOCATION", "a.WHCode");

                                    dictionaryBOM.Add("LastModifierUserId", "'job'");
                                    dictionaryBOM.Add("LastModifierUserName", "'job'");
                                    dictionaryBOM.Add("LastModificationTime", "a.Mtime");
                                    dictionaryBOM.Add("MOFAC", "''");
                                    // Existing material rows are matched by PickID against ErpId
                                    // within this tenant; the inner join with LantaviaSBom on
                                    // parent item and material item, under a fixed TenantId
                                    // literal, means a material without a LantaviaSBom row is
                                    // neither updated nor inserted.
                                    DImo += LANTAVIAHelper.UpdateSQL("b", dictionaryBOM) + @" #TempBOM a
                                        INNER JOIN ICSMOBOM b ON a.PickID=b.ErpId AND    B.TenantId='" + SqlText(TenantIdERP) + @"' 
INNER JOIN LantaviaSBom c ON a.ITEMCODE=c.ItemCode AND  a.MOBITEMCODE=c.SBItemCode and  c.TenantId='b615da9a2a976f36bf623a1a4bf424b7' 
";
                                    // Added after the update text, so ErpId and the creation
                                    // fields are set only on insert.
                                    dictionaryBOM.Add("ErpId", "a.PickID");
                                    dictionaryBOM.Add("CreationTime", "a.MTime");
                                    dictionaryBOM.Add("CreatorUserId", "'job'");
                                    dictionaryBOM.Add("CreatorUserName", "'job'");
                                    dictionaryBOM.Add("TenantId", "'" + SqlText(TenantIdERP) + "'");
                                    DImo += "\r\n";
                                    // Inserts only materials whose PickID has no ICSMOBOM row yet
                                    // for this tenant.
                                    DImo += LANTAVIAHelper.InsertSQL("ICSMOBOM", dictionaryBOM) + @"   #TempBOM a
                                        LEFT JOIN ICSMOBOM b ON a.PickID=b.ErpId AND  B.TenantId='" + SqlText(TenantIdERP) + @"'
INNER JOIN LantaviaSBom c ON a.ITEMCODE=c.ItemCode AND  a.MOBITEMCODE=c.SBItemCode and  c.TenantId='b615da9a2a976f36bf623a1a4bf424b7' 
                                        WHERE b.ErpId IS NULL 
                                        ";
                                    DImo += @" DROP TABLE #TempBOM ";

                                    // Placed after every material statement, so the order is
                                    // marked done only when neither RETURN fired.
                                    DImo += @"  update " + CESC + ".DBO.ICSMESMoList set isin = 1 WHERE OrgCode = '" + SqlText(OrgCode) + @"' and ysid = '" + SqlText(id) + @"' ";




                                    // The order and material statements reach the server together
                                    // as one batch in one call.
                                    sql += DImo;
                                    LANTAVIAHelper.ExecuteDate(sqlConn, sql);
                                }
                                else
                                {
                                    // Without materials, only the order statements and the isin
                                    // update run.
                                    sql += @"   update " + CESC + ".DBO.ICSMESMoList set isin = 1 WHERE OrgCode = '" + SqlText(OrgCode) + @"' and ysid = '" + SqlText(id) + @"' ";
                                    LANTAVIAHelper.ExecuteDate(sqlConn, sql);

                                }


                            }
                            else
                            {
                                // A non-200 reply still sets isin=1 and stores the API's message
                                // in MSG, so the rejected order is not requested again until isin
                                // is set back to 0.
                                sql = " update " + CESC + ".DBO.ICSMESMoList set isin=1,MSG='" + SqlText(res["message"].ToString()) + "' WHERE OrgCode='" + SqlText(OrgCode) + "' and ysid='" + SqlText(id) + "' ";
                                LANTAVIAHelper.ExecuteDate(sqlConn, sql);
                            }
                            }
                            catch (Exception ex)
                            {
                                // Logged only; the loop continues with the next pending order.
                                log.Error(ex.ToString());
                            }





                        }

                    }


                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }


        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. a'b is
        /// written as 'a''b'; null yields an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }

}
