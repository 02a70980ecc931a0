/*
 * Two Quartz jobs that copy production orders from a remote production-order web API into local
 * SQL Server tables. The list job pages through orders audited since its last recorded run time
 * and merges their ids into the queue table ICSMESMoList with ISIN set to 0. The detail job reads
 * those ISIN=0 rows for each configured ERP organisation and fetches each order's detail. It then
 * upserts the order lines into ICSMO, the material lines into ICSMOBOM and the process steps into
 * LantaviaWwMoRoute2Op, and sets ISIN to 1. Each job serialises its own runs with a private static
 * lock and logs, rather than rethrows, any exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Web.UI.WebControls;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Detail job: turns each queued order id into rows in the order, BOM and routing tables by
    /// building one T-SQL batch per order from temporary tables.
    /// </summary>
    public class LANTAVIAMo_LanviTro : IJob
    {
        /// <summary>
        /// Static, so it is shared by every instance of this class only; the list class has its own
        /// key, so the two jobs can still run at the same time.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);




        /// <summary>
        /// Quartz entry point. The lock makes a second trigger that fires while a run is in
        /// progress wait, and not overlap with it. Exceptions are logged here and are not passed
        /// back to the scheduler.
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
        /// Doubles each single quote so that a value can sit inside a '...' SQL literal, for
        /// example O'Neil becomes O''Neil. A null input gives null, and string concatenation turns
        /// that into an empty literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs one full pass over every configured organisation. Any exception escapes to the
        /// single catch at the end, so a failure stops the remaining rows and organisations for
        /// this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                // Used as a database-name prefix in the form DataCenter + ".DBO.ICSMESMoList", not
                // as a connection string. Every statement goes over the ICSdb connection.
                string DataCenter = YSHepler.GetCESCConnectString();
                string SELECTURL = "";
                string token = "";

                // The token and base URL are read once and reused for every detail and department
                // request in this run.
                token = YSHepler.GetToken();
                SELECTURL = YSHepler.GetSELECTURL();

                Dictionary<string, string> param = new Dictionary<string, string>();
                string ICSdb = LANTAVIAHelper.GetConnectString();



                // One row per ERP organisation. Its ErpCode filters the queue and its TenantId
                // scopes every target-table join.
                DataTable dt_ERPDB = LANTAVIAHelper.GetERPDB(ICSdb);

                foreach (DataRow dr_ERPDB in dt_ERPDB.Rows)
                {
                    string ERP_ORG = dr_ERPDB["ErpCode"].ToString();

                    string ERPID = dr_ERPDB["ErpID"].ToString();


                    string TenantId = dr_ERPDB["TenantId"].ToString();



                    // Only rows with isin=0 are picked up. A row leaves this set when one of the
                    // batches below sets isin=1, or when it is deleted.
                    string SQL = "SELECT * FROM " + DataCenter + ".DBO.ICSMESMoList" +

                        " WHERE OrgCode='" + ERP_ORG + "' and isin=0";



                    DataTable dt = LANTAVIAHelper.ExecuteTable(ICSdb, SQL);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            string productionDepartmentCode = "";
                            string YSID = dr["YSID"].ToString();

                            string Org = dr["Org"].ToString();
                            string DepCode = dr["DepCode"].ToString();
                            // Pauses 300 ms before each detail request, so 200 queued rows take at
                            // least 60 seconds.
                            Thread.Sleep(300);


                            // YSID is the order id stored by the list job. The reply is parsed as
                            // JSON, and its code field is compared as the string "200".
                            JObject Body = JObject.Parse(YSHepler.PostByTokenGet(SELECTURL +
                           "/yonbip/mfg/productionorder/detail?access_token=" + token + "&id=" + YSID, param, ""));

                            if (Body["code"].ToString() == "200")
                            {


                                // An _emptyResult marker in data leads to the queue row for this
                                // order being deleted, so it is not fetched again.
                                if (Body["data"]["_emptyResult"] != null)
                                {
                                    SQL = SQL + " DELETE " + DataCenter + ".DBO.ICSMESMoList " +
                                        " WHERE OrgCode='" + ERP_ORG + "' and ysid='" + SqlText(YSID) + "' ";

                                    LANTAVIAHelper.ExecuteDate(ICSdb, SQL);
                                }
                                else
                                {

                                    // i counts product lines so that the first one can create
                                    // #TempMO. SQL is cleared here and from now on accumulates
                                    // this order's batch.
                                    int i = 0;
                                    SQL = "";

                                    // Every orderProduct line becomes one row of #TempMO.
                                    foreach (JToken item in Body["data"]["orderProduct"])
                                    {
                                        JObject MO_Object = (JObject)item;
                                        i = i + 1;


                                        // DepCode holds the department id taken from the list job.
                                        // This lookup turns it into the department code, which is
                                        // stored as DepCode, while the raw id goes into DepID.
                                        productionDepartmentCode = SqlText(JObject.Parse(YSHepler.PostByTokenGet(SELECTURL +
                           "/yonbip/digitalModel/admindept/detail?access_token=" + token + "&id=" + DepCode, param, ""))["data"]["code"].ToString());




                                        string code1 = SqlText(Body["data"] != null && Body["data"]["code"] != null ? Body["data"]["code"].ToString() : "");
                                        string seq_row = SqlText(MO_Object["lineNo"] != null ? MO_Object["lineNo"].ToString() : "");
                                        string itemCode_code = SqlText(MO_Object["productCode"] != null ? MO_Object["productCode"].ToString() : "");
                                        string Quantity = SqlText(MO_Object["quantity"] != null ? MO_Object["quantity"].ToString() : "");//计量单位数量
                                        string Amount = SqlText(MO_Object["auxiliaryQuantity"] != null ? MO_Object["auxiliaryQuantity"].ToString() : "");
                                        string ID = SqlText(Body["data"]["id"] != null ? Body["data"]["id"].ToString() : "");
                                        string YIDSID = SqlText(MO_Object["id"] != null ? MO_Object["id"].ToString() : "");
                                        string CreatePerson = SqlText(Body["data"] != null && Body["data"]["creator"] != null ? Body["data"]["creator"].ToString() : "");
                                        string CreateDateTime = SqlText(Body["data"] != null && Body["data"]["createTime"] != null ? Body["data"]["createTime"].ToString() : "");
                                        string DueDate = SqlText(MO_Object["finishDate"] != null ? MO_Object["finishDate"].ToString() : "");
                                        string StartDate = SqlText(MO_Object["startDate"] != null ? MO_Object["startDate"].ToString() : "");//计划开始时间
                                        string MOType = SqlText(Body["data"] != null && Body["data"]["transTypeName"] != null ? Body["data"]["transTypeName"].ToString() : "");


                                        // A FROM-less SELECT of literals, one per product line.
                                        // The order-level fields (code, id, creator, createTime,
                                        // transTypeName) repeat on every line. MOStatus and
                                        // ERPStatus are fixed at '2', and RCVQuantity is fixed at
                                        // '0'.
                                        string comm =
                                        "        select '" + YIDSID + "' as ID,'" + code1 + "' as MOCODE,'" + seq_row + "' as Sequence,'" + itemCode_code + "' as InvCode,\r\n" +
                                        "                                        '" + Quantity + "' as Quantity,'" + CreatePerson + "' as CreatePerson,'" + CreateDateTime + "' as CreateDateTime,'" + SqlText(DepCode) + "' as DepID,\r\n" +
                                        "                                        '" + Amount + "' as Amount,'0' as RCVQuantity,'" + productionDepartmentCode + "' as DepCode,'' as WHCode,'2' as MOStatus,'' as MOMemo,'2' as ERPStatus,\r\n" +
                                        "                                        '" + StartDate + "' as StartDate,'" + DueDate + "' as DueDate,'" + ID + "' as MOID,'" + YIDSID + "' as MODetailID,\r\n" +
                                        "                                        '" + MOType + "' MOType,'" + CreateDateTime + "' as MTIME,'' ProjectCode,'' cBatch, '' version ,'' brand,\r\n" +
                                        "                                        '' as cFree1,'' as cFree2,'' as cFree3,'' as cFree4,'' as cFree5,'' as cFree6,'' as cFree7,'' as cFree8,'' as cFree9,\r\n" +
                                        "                                        '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,'" + ERP_ORG + "' WorkPoint    ";
                                        // For three lines this yields "SELECT … INTO #TempMO union
                                        // all SELECT … union all SELECT …", a single statement
                                        // that creates a three-row temp table.
                                        if (i == 1)//第一条创建临时表
                                        {
                                            SQL = comm + "      INTO #TempMO         ";
                                        }
                                        else
                                        {
                                            SQL = SQL + " union all ";
                                            SQL = SQL + comm;
                                        }
                                    }




                                    // k and h count material and process rows across all product
                                    // lines of the order, so one #TempBOM and one #TempMoOp hold
                                    // the rows for every line.
                                    int k = 0;
                                    int h = 0;
                                    string BomSql = "";
                                    string Routinesql = "";
                                    foreach (JToken item in Body["data"]["orderProduct"])
                                    {
                                        JObject MO_Object = (JObject)item;



                                        string creat_data = SqlText(Body["data"] != null && Body["data"]["createTime"] != null ? Body["data"]["createTime"].ToString() : "");


                                        // Lines without orderMaterial or orderProcess add nothing,
                                        // and the related SQL string stays empty when no line has
                                        // any.
                                        if (MO_Object["orderMaterial"] != null)
                                        {
                                            foreach (JToken BomItem in MO_Object["orderMaterial"])
                                            {
                                                JObject BOM_Object = (JObject)BomItem;
                                                k = k + 1;



                                                string MoCode = SqlText(Body["data"] != null && Body["data"]["code"] != null ? Body["data"]["code"].ToString() : "");
                                                string MoSeq = SqlText(MO_Object["lineNo"] != null ? MO_Object["lineNo"].ToString() : "");
                                                string Seq = SqlText(BOM_Object["lineNo"] != null ? BOM_Object["lineNo"].ToString() : "");
                                                string ComponentItemCode = SqlText(BOM_Object["productCode"] != null ? BOM_Object["productCode"].ToString() : "");//商品编码
                                                string Quantity = SqlText(BOM_Object["recipientQuantity"] != null ? BOM_Object["recipientQuantity"].ToString() : "");//计量单位数量
                                                string Amount = SqlText(BOM_Object["auxiliaryRecipientQuantity"] != null ? BOM_Object["auxiliaryRecipientQuantity"].ToString() : "");//辅计量单位数量                                                

                                                string ID = SqlText(MO_Object["id"] != null ? MO_Object["id"].ToString() : "");//订单行id
                                                string PickID = SqlText(BOM_Object["id"] != null ? BOM_Object["id"].ToString() : "");

                                                string itemCode_code = SqlText(MO_Object["productCode"] != null ? MO_Object["productCode"].ToString() : "");

                                                string ComponentItemName = SqlText(BOM_Object["productName"] != null ? BOM_Object["productName"].ToString() : "");//商品名称


                                                string comm =
                                                "   SELECT '" + MoCode + "' as MOCODE,'" + MoSeq + "' as MoSeq,'" + itemCode_code + "' as ITEMCODE,\r\n" +
                                                "                                        '" + ID + "' AS MODetailID ,'" + PickID + "' AS PickID,'" + ComponentItemCode + "' AS MOBITEMCODE,'" + Seq + "' AS Seq,\r\n" +
                                                "                                        '" + Quantity + "' AS Quantity,'" + Amount + "' AS Amount,0 as IssueQuantity,'' as WHCode,'3' AS SupplyType,\r\n" +
                                                "                                        '" + creat_data + "' as MTIME,'' ProjectCode,'" + ComponentItemName + "' AS MOBITEMNAME,\r\n" +
                                                "                                        '' cBatch,'' version ,'' brand,'' as cFree1,'' as cFree2,'' as cFree3,'' as cFree4,'' as cFree5,'' as cFree6,\r\n" +
                                                "                                        '' as cFree7,'' as cFree8,'' as cFree9,'' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan\r\n" +
                                                "                                        ,'" + ERP_ORG + "' WorkPoint   ";
                                                if (k == 1)//第一条创建临时表
                                                {
                                                    BomSql = comm + "      INTO #TempBOM         ";
                                                }
                                                else
                                                {
                                                    // Appends a {0} placeholder and fills it with the
                                                    // new SELECT through string.Format. After each pass
                                                    // no placeholder is left, so the next pass again has
                                                    // exactly one.
                                                    BomSql = BomSql + " union all {0} ";
                                                    BomSql = string.Format(BomSql, comm);
                                                }
                                            }
                                        }

                                        if (MO_Object["orderProcess"] != null)
                                        {

                                            foreach (JToken BomItem in MO_Object["orderProcess"])
                                            {
                                                JObject BOM_Object = (JObject)BomItem;
                                                h = h + 1;



                                                string MoOpID = SqlText(BOM_Object["id"] != null ? BOM_Object["id"].ToString() : "");
                                                string MoID = SqlText(BOM_Object["orderId"] != null ? BOM_Object["orderId"].ToString() : "");
                                                string MoDetailId = SqlText(BOM_Object["orderProductId"] != null ? BOM_Object["orderProductId"].ToString() : "");
                                                string OpCode = SqlText(BOM_Object["operationCode"] != null ? BOM_Object["operationCode"].ToString() : "");
                                                string comm =
                                                "   SELECT '" + MoOpID + "' as MoOpID,'" + MoID + "' as MoID,'" + MoDetailId + "' as MoDetailId,\r\n" +
                                                "                                        '" + OpCode + "' AS OpCode";

                                                if (h == 1)//第一条创建临时表
                                                {
                                                    Routinesql = comm + "      INTO #TempMoOp         ";
                                                }
                                                else
                                                {
                                                    Routinesql = Routinesql + " union all {0} ";
                                                    Routinesql = string.Format(Routinesql, comm);
                                                }


                                            }


                                        }



                                    }
                                    // RETURN ends the whole batch, so when #TempMO is empty
                                    // nothing after it runs, including the isin update that is
                                    // appended later.
                                    SQL = SQL +
                                      "\r\n                              \r\n                                        IF NOT EXISTS(SELECT * FROM #TempMO)\r\n                                        RETURN   ";

                                    // Maps target column to a SQL expression. Values prefixed a.
                                    // read #TempMO columns, and quoted values such as 'job' are
                                    // literals. DepCode and SegCode both take the department code.
                                    Dictionary<string, string> Param = new Dictionary<string, string>();
                                    Param.Add("MoCode", "a.MOCODE");
                                    Param.Add("MoSeq", "a.Sequence");
                                    Param.Add("ItemCode", "a.InvCode");
                                    Param.Add("MoPlanQty", "a.Quantity");
                                    Param.Add("Amount", "a.Amount");
                                    Param.Add("DepCode", "a.DepCode");
                                    Param.Add("SegCode", "a.DepCode");
                                    Param.Add("DepId", "a.DepID");
                                    Param.Add("WHCode", "a.WHCode");
                                    Param.Add("MoPlanStartDate", "a.StartDate");
                                    Param.Add("MoPlanEndDate", "a.DueDate");
                                    Param.Add("MOMemo", "a.MOMemo");
                                    Param.Add("MoUser", "a.CreatePerson");
                                    Param.Add("MODOWNDATE", "a.CreateDateTime");
                                    Param.Add("MOID", "a.MOID");
                                    Param.Add("MODetailID", "a.MODetailID");
                                    Param.Add("LastModifierUserId", "'job'");
                                    Param.Add("LastModifierUserName", "'job'");
                                    Param.Add("LastModificationTime", "a.MTIME");
                                    Param.Add("DocType", "a.MOType");
                                    // Updates existing ICSMO rows that match on order code and
                                    // line sequence within this tenant. The text after the
                                    // helper's output supplies the source alias a and the join.
                                    SQL = SQL + LANTAVIAHelper.UpdateSQL("b", Param) + " #TempMO a\r\n" +
                                        "                                        INNER JOIN ICSMO b ON a.Mocode=b.Mocode and  a.Sequence=b.MoSeq\r\n" +
                                        "                                        WHERE b.TenantId='" + TenantId + "' ";
                                    // These insert-only columns are added to the same dictionary,
                                    // so the insert writes every updated column plus creation,
                                    // status and zeroed quantity fields. Adding a key twice would
                                    // make Dictionary.Add throw.
                                    Param.Add("MoType", "'normal'");
                                    Param.Add("MOVER", "'1'");
                                    Param.Add("ProjectCode", "a.ProjectCode");
                                    Param.Add("MOINPUTQTY", "0");
                                    Param.Add("MOSCRAPQTY", "0");
                                    Param.Add("MOACTQTY", "0");
                                    Param.Add("CollectModel", "'SS'");
                                    Param.Add("CollectType", "'collecttype_one'");
                                    Param.Add("MoBom", "'1'");
                                    Param.Add("CreationTime", "a.MTime");
                                    Param.Add("CreatorUserId", "'job'");
                                    Param.Add("CreatorUserName", "'job'");
                                    Param.Add("TenantId", "'" + TenantId + "'");
                                    Param.Add("MOSTATUS", "'mostatus_initial'");
                                    // The LEFT JOIN with b.MoCode is null inserts only the lines
                                    // that are not yet in ICSMO for this tenant. Together with the
                                    // update above, this makes a rerun update rows instead of
                                    // duplicating them.
                                    SQL = SQL + LANTAVIAHelper.InsertSQL("ICSMO", Param) + "  #TempMO a\r\n" +
                                            "                            LEFT JOIN ICSMO b on a.Mocode=b.Mocode  and  a.Sequence=b.MoSeq  and b.TenantId='" + TenantId + "'\r\n" +
                                            "                           WHERE 1=1\tand b.MoCode is null\r\n" +
                                            "                            ";

                                    SQL = SQL + " DROP TABLE #TempMO ";

                                    // BOM statements run only when at least one material row was
                                    // built. Otherwise the else branch just marks the queue row
                                    // done.
                                    if (BomSql != "")
                                    {

                                        BomSql = BomSql +
                                      " \r\n\r\n                                        IF NOT EXISTS(SELECT * FROM #TempBOM)\r\n                                        RETURN ";

                                        Dictionary<string, string> BomParam = new Dictionary<string, string>();
                                        BomParam.Add("MOCODE", "a.MOCODE");
                                        BomParam.Add("MoSeq", "a.MoSeq");
                                        BomParam.Add("Seq", "a.Seq");
                                        BomParam.Add("ITEMCODE", "a.ITEMCODE");
                                        BomParam.Add("MOBITEMCODE", "a.MOBITEMCODE");
                                        BomParam.Add("MOBITEMNAME", "a.MOBITEMNAME");
                                        BomParam.Add("MoBItemSpec", "''");
                                        BomParam.Add("MOBITEMSTATUS", "'0'");
                                        BomParam.Add("MOBITEMEFFTIME", "c.SBItemEfftime");
                                        BomParam.Add("MOBITEMINVTIME", "c.SBItemInvtime");
                                        BomParam.Add("MOBITEMQTY", "c.SBITEMQTY");
                                        BomParam.Add("MOBOMITEMUOM", "''");
                                        BomParam.Add("MOBOMLINE", "''");
                                        BomParam.Add("MOBITEMLOCATION", "a.WHCode");
                                        BomParam.Add("LastModifierUserId", "'job'");
                                        BomParam.Add("LastModifierUserName", "'job'");
                                        BomParam.Add("LastModificationTime", "a.Mtime");
                                        BomParam.Add("MOFAC", "''");

                                        // Both joins are inner joins, so a material is updated
                                        // only if it already exists in ICSMOBOM by PickID and also
                                        // has a LantaviaSBom row for the same parent and component
                                        // codes. Quantity and effective and invalid times come
                                        // from LantaviaSBom, not from the order.
                                        BomSql = BomSql + LANTAVIAHelper.UpdateSQL("b", BomParam) + " #TempBOM a\r\n" +
                                            "                                        INNER JOIN ICSMOBOM b ON a.PickID=b.ErpId AND    B.TenantId='" + TenantId + "' \r\nINNER JOIN LantaviaSBom c ON a.ITEMCODE=c.ItemCode AND  a.MOBITEMCODE=c.SBItemCode and  c.TenantId='b615da9a2a976f36bf623a1a4bf424b7' \r\n";
                                        // ErpId stores the material line id, and it is the key
                                        // that the update and insert use to find an existing row.
                                        BomParam.Add("ErpId", "a.PickID");
                                        BomParam.Add("CreationTime", "a.MTime");
                                        BomParam.Add("CreatorUserId", "'job'");
                                        BomParam.Add("CreatorUserName", "'job'");
                                        BomParam.Add("TenantId", "'" + TenantId + "'");
                                        BomSql = BomSql + "\r\n";
                                        // Inserts the materials whose PickID is not yet in
                                        // ICSMOBOM for this tenant. The inner join to LantaviaSBom
                                        // still drops components without a matching entry there.
                                        BomSql = BomSql + LANTAVIAHelper.InsertSQL("ICSMOBOM", BomParam) + "   #TempBOM a\r\n" +
                                            "                                        LEFT JOIN ICSMOBOM b ON a.PickID=b.ErpId AND  B.TenantId='" + TenantId + "'\r\nINNER JOIN LantaviaSBom c ON a.ITEMCODE=c.ItemCode AND  a.MOBITEMCODE=c.SBItemCode and  c.TenantId='b615da9a2a976f36bf623a1a4bf424b7' \r\n" +
                                            "                                        WHERE b.ErpId IS NULL \r\n" +
                                            "                                        ";

                                        BomSql = BomSql + " DROP TABLE #TempBOM ";

                                        // Setting isin=1 removes the order from the detail job's
                                        // queue. Because it is in the same batch, it runs only if
                                        // the batch reaches this point without a RETURN.
                                        BomSql = BomSql + "  update " + DataCenter + ".DBO.ICSMESMoList set isin = 1 WHERE OrgCode = '" + ERP_ORG + "' and ysid = '" + SqlText(YSID) + "' ";
                                        BomSql = string.Format(BomSql, ERP_ORG);

                                        SQL = SQL + BomSql;
                                        // Sends the order, BOM and queue-update statements as one
                                        // batch over the ICSdb connection.
                                        LANTAVIAHelper.ExecuteDate(ICSdb, SQL);
                                    }
                                    else
                                    {
                                        SQL = SQL + "   update " + DataCenter + ".DBO.ICSMESMoList set isin = 1 WHERE OrgCode = '" + ERP_ORG + "' and ysid = '" + SqlText(YSID) + "' ";
                                        LANTAVIAHelper.ExecuteDate(ICSdb, SQL);
                                    }
                                    // The batch sent here, in both branches, is the accumulated
                                    // SQL text with the routing statements or the isin update
                                    // appended after it.
                                    if (Routinesql != "")
                                    {
                                        Routinesql = Routinesql +
                                      " \r\n\r\n                                        IF NOT EXISTS(SELECT * FROM #TempMoOp)\r\n                                        RETURN ";

                                        Dictionary<string, string> moOpParam = new Dictionary<string, string>();
                                        moOpParam.Add("MoOpID", "a.MoOpID");
                                        moOpParam.Add("MoID", "a.MoID");
                                        moOpParam.Add("MoDetailId", "a.MoDetailId");
                                        moOpParam.Add("MoOpCode", "a.OpCode");

                                        moOpParam.Add("TenantId", "'" + TenantId + "'");
                                        // Unlike the other tables, which take the order's
                                        // createTime, the creation time here is the job machine's
                                        // local clock formatted in the current culture.
                                        moOpParam.Add("CreationTime", "'" + DateTime.Now.ToString() + "'");
                                        moOpParam.Add("CreatorUserId", "'job'");
                                        moOpParam.Add("CreatorUserName", "'job'");

                                        Routinesql = Routinesql + "\r\n";
                                        // Inserts a process step only when no row with the same
                                        // order id, line id and step id exists for the tenant.
                                        // Existing steps are never updated.
                                        Routinesql = Routinesql + LANTAVIAHelper.InsertSQL("LantaviaWwMoRoute2Op", moOpParam) + "   #TempMoOp a\r\n" +
                                            "                                        LEFT JOIN LantaviaWwMoRoute2Op b ON a.MoID=b.MoID and a.MoDetailId = b.MoDetailId and a.MoOpID = b.MoOpID AND  B.TenantId='" + TenantId + "'\r\n" +
                                            "                                        WHERE b.MoDetailId IS NULL and b.MoID IS NULL and b.MoOpID IS NULL\r\n" +
                                            "                                        ";

                                        Routinesql = Routinesql + " DROP TABLE #TempMoOp ";

                                        Routinesql = Routinesql + "  update " + DataCenter + ".DBO.ICSMESMoList set isin = 1 WHERE OrgCode = '" + ERP_ORG + "' and ysid = '" + SqlText(YSID) + "' ";
                                        Routinesql = string.Format(Routinesql, ERP_ORG);

                                        SQL = SQL + Routinesql;
                                        LANTAVIAHelper.ExecuteDate(ICSdb, SQL);
                                    }
                                    else
                                    {
                                        SQL = SQL + "   update " + DataCenter + ".DBO.ICSMESMoList set isin = 1 WHERE OrgCode = '" + ERP_ORG + "' and ysid = '" + SqlText(YSID) + "' ";
                                        LANTAVIAHelper.ExecuteDate(ICSdb, SQL);
                                    }

                                }
                            }
                            else
                            {
                                //现存ERP的数据,未查到->直接修改状态为已执行即可
                                SQL = " update " + DataCenter + ".DBO.ICSMESMoList set isin=1,MSG='" + SqlText(Body["message"].ToString()) + "' WHERE OrgCode='" + ERP_ORG + "' and ysid='" + SqlText(YSID) + "' ";
                                // The API's message is stored in MSG, so the reason the order was
                                // not imported stays on the queue row.
                                LANTAVIAHelper.ExecuteDate(ICSdb, SQL);
                            }


                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Any failure, including a missing JSON property or a SQL error, ends the pass
                // here. Rows already marked stay marked, and the rest are retried on the next
                // trigger because they still have isin=0.
                log.Error(ex.ToString());
            }
        }

    }



    /// <summary>
    ///清单
    /// </summary>
    public class LANTAVIAMo_LanviTroList : IJob
    {
        /// <summary>
        /// This lock is separate from the detail job's, so it only prevents overlapping runs of the
        /// list job.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point, with the same locking and logging pattern as the detail job.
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
        ///获取清单列表
        /// </summary>
        public void Execute()
        {
            try
            {
                // DataCenter is again used as a database-name prefix in SQL text. The bulk copy in
                // BulkInsertUsers connects with its own connection string.
                string DataCenter = YSHepler.GetCESCConnectString();
                string LANTAVIA_DB = LANTAVIAHelper.GetConnectString();
                string NameSpace = this.GetType().Namespace;
                foreach (DataRow dr_ERPDB in LANTAVIAHelper.GetERPDB(LANTAVIA_DB).Rows)
                {
                    // A format string from configuration. Its {0} is filled with the organisation
                    // code, and the result is passed as argument {1} to the final statement.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string ERP_ORG = dr_ERPDB["ErpCode"].ToString();
                    string TenantId = dr_ERPDB["TenantId"].ToString();
                    // The class name plus the organisation code keys the last-run time, so each
                    // organisation keeps its own audit-time window.
                    string JOBName = this.GetType().Name + ERP_ORG;
                    ERPDB = string.Format(ERPDB, ERP_ORG);



                    string SELECTURL = "";

                    string CreateTime = "";

                    string token = "";
                    token = YSHepler.GetToken();

                    SELECTURL = YSHepler.GetSELECTURL();
                    // The start of the audit window is taken from the first row of the last-run
                    // lookup, and Convert.ToDateTime parses it below.
                    CreateTime = YSHepler.GetlastTime(LANTAVIA_DB, NameSpace, JOBName, ERP_ORG, TenantId, "", "#TempMFR").Rows[0]["DateTime"].ToString();




                    string id = "";

                    // Asks the org service for the organisation with this code, disabled ones
                    // included, to get its internal orgId.
                    ORG orgQuery = new ORG();
                    orgQuery.includeDisabled = true;
                    string[] strs = { ERP_ORG };
                    orgQuery.code = strs;

                    string jsonStr = JsonConvert.SerializeObject(orgQuery);


                    JObject orgResult = JObject.Parse(YSHepler.HttpPost(SELECTURL + "/yonbip/digitalModel/queryOrgFuncList?access_token=" + token, jsonStr, "", "POST"));
                    // If the org query does not return "200", id stays empty and the list query is
                    // sent with an empty orgId.
                    if (orgResult["code"].ToString() == "200")
                    {
                        id = orgResult["data"][0]["orgId"].ToString();
                    }


                    // Requests page 1 of orders with status "1" for this organisation, 500 per
                    // page.
                    DYS listQuery = new DYS();
                    listQuery.pageSize = 500;
                    listQuery.pageIndex = 1;
                    listQuery.status = "1";
                    listQuery.orgId = id;
                    simple auditTime = new simple();
                    // The window runs from the last recorded time to now. The same end value is
                    // saved later as the next run's start, so consecutive runs cover adjacent
                    // windows.
                    auditTime.open_auditTime_begin = Convert.ToDateTime(CreateTime).ToString("yyyy-MM-dd HH:mm:ss");
                    auditTime.open_auditTime_end = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    listQuery.simple = auditTime;
                    jsonStr = JsonConvert.SerializeObject(listQuery);
                    JObject listResult = JObject.Parse(YSHepler.HttpPost(SELECTURL + "/yonbip/mfg/productionorder/list?access_token=" + token, jsonStr, "", "POST"));
                    string sql = "";
                    if (listResult["code"].ToString() == "200")
                    {

                        // Orders are deduplicated by id within the page before the merge. A MERGE
                        // whose source holds two rows for the same target row fails, and if the
                        // row is absent it would insert duplicates.
                        BulkInsertUsers(JsonConvert.DeserializeObject<List<InvLists>>(listResult["data"]["recordList"].ToString()).GroupBy(p => p.id).Select(g => g.First()).ToList(), ERP_ORG, id);



                        // Clears the staging table after each page, because BulkInsertUsers merges
                        // everything in it and must see only the current page.
                        sql = @" delete " + DataCenter + ".DBO.ICSMESMoLists ";
                        LANTAVIAHelper.ExecuteDate(LANTAVIA_DB, sql);

                        // The first reply reports the last page. Pages 2 to endPageIndex are
                        // requested with the same window, and a page whose reply is not "200" is
                        // skipped.
                        int EndPageIndex = Convert.ToInt32(listResult["data"]["endPageIndex"].ToString());

                        if (EndPageIndex > 1)
                        {
                            for (int i = 2; i <= EndPageIndex; i++)
                            {
                                listQuery.pageIndex = i;
                                jsonStr = JsonConvert.SerializeObject(listQuery);
                                listResult = JObject.Parse(YSHepler.HttpPost(SELECTURL + "/yonbip/mfg/productionorder/list?access_token=" + token, jsonStr, "", "POST"));
                                if (listResult["code"].ToString() == "200")
                                {
                                    BulkInsertUsers(JsonConvert.DeserializeObject<List<InvLists>>(listResult["data"]["recordList"].ToString()).GroupBy(p => p.id).Select(g => g.First()).ToList(), ERP_ORG, id);


                                    sql = @" delete " + DataCenter + ".DBO.ICSMESMoLists ";
                                    LANTAVIAHelper.ExecuteDate(LANTAVIA_DB, sql);
                                }
                            }
                        }

                    }

                    // Puts the window's end time into #TempMO for the helper that records the run
                    // time, and clears the staging table once more. This runs whether or not the
                    // list call returned 200.
                    sql = "select '" + auditTime.open_auditTime_end + "' MTIME into  #TempMO   delete " + DataCenter + ".DBO.ICSMESMoLists ";
                    sql = LANTAVIAHelper.Time(NameSpace, JOBName, TenantId, sql, "#TempMO");
                    sql = sql + @"  DROP TABLE #TempMO ";

                    // {0} becomes the organisation code and {1} the ERP database name, wherever
                    // the helper's text uses them.
                    sql = string.Format(sql, ERP_ORG, ERPDB);
                    LANTAVIAHelper.ExecuteDate(LANTAVIA_DB, sql);
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }




        /// <summary>
        /// Request body for the org lookup, serialised as
        /// {"includeDisabled":true,"code":["&lt;org&gt;"]}.
        /// </summary>
        public class ORG
        {
            public bool includeDisabled { get; set; }
            public string[] code { get; set; }
        }
        /// <summary>
        /// List-query body. Json.NET serialises these public fields under their own names, with
        /// simple nested as an object.
        /// </summary>
        public class DYS
        {
            public int pageIndex;
            public int pageSize;
            public string status;
            public string orgId;
            public simple simple;
        }
        public class simple
        {
            public string open_auditTime_begin;
            public string open_auditTime_end;
        }
        /// <summary>
        /// Only these three fields are read from each recordList entry, and other properties in the
        /// reply are ignored.
        /// </summary>
        public class InvLists
        {
            public string id;
            public string code;
            public string productionDepartmentId;
        }
        /// <summary>
        /// Stages one page of orders and merges it into the queue. Exceptions are logged and not
        /// rethrown, so the caller still clears the staging table and moves on.
        /// </summary>
        private static void BulkInsertUsers(List<InvLists> users, string WorkPoint, string ORG)
        {
            try
            {
                // Connection string for the database that holds both ICSMESMoLists and
                // ICSMESMoList, since both names below are unqualified.
                string DataCenter = YSHepler.GetYSString();

                // 创建临时表结构
                DataTable table = new DataTable();
                table.Columns.Add("YSID", typeof(string));
                table.Columns.Add("Org", typeof(string));
                table.Columns.Add("OrgCode", typeof(string));
                table.Columns.Add("CODE", typeof(string));
                table.Columns.Add("DepCode", typeof(string));
                table.Columns.Add("ISIN", typeof(int));

                foreach (var user in users)
                {
                    // Org is the internal orgId and OrgCode is the organisation code. The detail
                    // job filters on OrgCode, while the merge matches on Org.
                    table.Rows.Add(user.id, ORG, WorkPoint, user.code, user.productionDepartmentId, 0);
                }

                // 执行批量覆盖
                using (SqlConnection conn = new SqlConnection(DataCenter))
                {
                    conn.Open();
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                    {
                        // SqlBulkCopy appends to the staging table, so rows from earlier pages
                        // must already have been deleted or they would be merged again.
                        bulkCopy.DestinationTableName = "ICSMESMoLists";
                        // 映射源列到目标列
                        bulkCopy.ColumnMappings.Add("YSID", "YSID");
                        bulkCopy.ColumnMappings.Add("Org", "Org");
                        bulkCopy.ColumnMappings.Add("OrgCode", "OrgCode");
                        bulkCopy.ColumnMappings.Add("CODE", "CODE");
                        bulkCopy.ColumnMappings.Add("DepCode", "DepCode");
                        bulkCopy.ColumnMappings.Add("ISIN", "ISIN");
                        bulkCopy.WriteToServer(table);
                    }

                    // Matches on YSID and Org. Orders already queued are reset to ISIN=0, so
                    // re-audited orders are fetched again by the detail job, and new orders are
                    // inserted with ISIN=0.
                    using (SqlCommand mergeCommand = new SqlCommand(@"
                        MERGE INTO ICSMESMoList AS Target
                        USING ICSMESMoLists AS Source
                        ON Target.YSID = Source.YSID and Target.Org = Source.Org
                        WHEN MATCHED THEN
                        UPDATE SET Target.ISIN = 0
                        WHEN NOT MATCHED BY TARGET THEN
                        INSERT (YSID, Org, ISIN,OrgCode,CODE,DepCode)
                        VALUES (Source.YSID, Source.Org,0, Source.OrgCode,Source.CODE,Source.DepCode);", conn))
                    {
                        mergeCommand.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception ex)
            {
                // Covers bulk-copy and merge failures. The page is then not queued, but the caller
                // still deletes the staging table.
                log.Error(ex.ToString());
            }

        }
    }





}
