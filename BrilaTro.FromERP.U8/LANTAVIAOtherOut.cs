/*
 * Two Quartz jobs copy ERP document lines into local tables, once for each tenant row that
 * LANTAVIAHelper.GetERPDB returns: LANTAVIAOtherOut reads InvDoc_MiscShip/InvDoc_MiscShipL into
 * LANTAVIAOtherOut, and LANTAVIAOtherIn_U8 reads RdRecord08/rdrecords08 into LANTAVIAOtherIn. For
 * each tenant, a job builds a single T-SQL batch. The batch stages changed source lines in a temp
 * table, adds new attribute combinations to LANTAVIAExtension, deletes local rows whose source
 * line is gone, updates matched rows, inserts new rows and then drops its temp tables.
 * LANTAVIAHelper supplies the connection, the per-tenant column mappings, the Time rewrite, the
 * INSERT/UPDATE heads and the execution. string.Format fills the {0}–{3} placeholders only after
 * every section has been appended.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz job for the InvDoc_MiscShip source. Execute(context) only serialises and logs, while
    /// Execute() does the per-tenant work and can also be called directly.
    /// </summary>
    public class LANTAVIAOtherOut : IJob
    {
        /// <summary>
        /// The key is static per class, so overlapping triggers of this job in one process run one
        /// at a time. LANTAVIAOtherIn_U8 has its own key and can run alongside it.
        /// </summary>
        private static object key = new object();

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The Quartz context is not read, and every exception is logged rather than rethrown, so
        /// the scheduler sees no failed run.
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
        /// Tenants are processed in the order GetERPDB returns them. The try encloses the whole
        /// loop, so an exception for one tenant is logged and every later tenant is skipped in this
        /// run; this includes a SQL error or a duplicate dictionary key.
        /// </summary>
        public void Execute()
        {
            try
            {
                var connstr = LANTAVIAHelper.GetConnectString();
                // This is the namespace, not the class name, so both jobs in this file pass the
                // same value to LANTAVIAHelper.Time and are told apart only by UpdateKey.
                var classname = this.GetType().Namespace;

                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connstr).Rows)
                {
                    string outColumns = "";
                    // Mapping rows are looked up by this class's name and the tenant's TenantId.
                    // Each row pairs an ERPColumn expression with a WMSColumn alias.
                    var ConfigTable = LANTAVIAHelper.GetConfigStr(connstr, nameof(LANTAVIAOtherOut), dr["TenantId"].ToString());
                    foreach (DataRow row1 in ConfigTable.Rows)
                    {
                        // An empty ERPColumn still yields the alias, filled with an empty string,
                        // so the WMS column exists in #TempPick for the UPDATE and INSERT below.
                        // Each fragment starts with a comma because {2} follows TenantId in the
                        // SELECT list; for example, ERPColumn A1.DocNo with WMSColumn Remark gives
                        // ",A1.DocNo AS Remark".
                        if (row1["ERPColumn"].ToString() == "")
                        {
                            outColumns += ",'' AS " + row1["WMSColumn"].ToString();
                        }
                        else
                        {
                            outColumns += "," + row1["ERPColumn"].ToString() + " AS " + row1["WMSColumn"].ToString();
                        }
                    }
                    // The ERPDB setting is itself a format string that takes the tenant id. The
                    // result fills {1} in front of .dbo, so it must be a name that can prefix a
                    // multipart table name.
                    var erpconnect = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var tenant = dr["TenantId"].ToString();
                    var code = dr["TenantCode"].ToString();
                    // ErpID fills {3}, which the WHERE compares with Base_Organization.ID, so only
                    // that organisation's documents are staged.
                    var ProductionLineCode = dr["ErpID"].ToString();

                    // The key is the class name plus TenantCode; for example, code T01 gives
                    // LANTAVIAOtherOutT01, one key per tenant for the Time call.
                    var UpdateKey = this.GetType().Name + code;
                    erpconnect = string.Format(erpconnect, tenant);

                    // The staging query keeps lines with Status below 2 that changed since
                    // @LastTime, and skips warehouses whose private segment 1 is '02'. Quantity
                    // keeps its sign, Status is fixed at '1', and version, brand and cFree are
                    // blank. Colspan joins 14 attribute fields with '~'; for example, ProjectCode
                    // P1 and batch B7 with the rest empty give P1~B7 followed by twelve tildes.
                    // The RETURN ends the batch when nothing qualified, so the statements appended
                    // below do not run.
                    string sqlSelect2 = @"     SELECT distinct
                                        CAST(A2.ID AS NVARCHAR(50)) AS OutDetailID,
                                        CAST(A1.ID AS NVARCHAR(50)) AS OutID,
                                        '' as TransferID,
                                        '' as TransferDetailID,
                                        A1.DocNo AS OutCode,
                                        A1.BusinessDate AS VoucherDate,
                                        A3.Code AS WarehouseCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        A2.StoreUOMQty AS Quantity,
                                        0 as Amount,
                                        '1' AS Status,
                                        A1.CreatedBy as CreatePerson,
                                        A1.CreatedOn as CreateDateTime,
                                        ISNULL(A2.LotInfo_LotCode,'')  AS cBatch,
                                        '出' AS TransType,
                                        A25.Name as TransUnit,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        isnull(A5.Code,'') ProjectCode, '' version ,'' brand,
                                        '' as cFree1,
                                        '' as cFree2,
                                        '' as cFree3,
                                        '' as cFree4,
                                        '' as cFree5,
                                        '' as cFree6,
                                        '' as cFree7,
                                        '' as cFree8,
                                        '' as cFree9,
                                        '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as TenantId 
                                        {2}
                                        INTO #TempPick
                                        FROM {1}.dbo.InvDoc_MiscShip A1 
                                        LEFT JOIN {1}.dbo.InvDoc_MiscShipL A2 ON A2.MiscShip=A1.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh A3 ON A2.Wh=A3.ID
                                        LEFT JOIN {1}.dbo.Base_Organization A4 ON A1.Org=a4.ID
                                        LEFT JOIN {1}.dbo.CBO_Project A5 ON A2.Project=A5.ID
                                       LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (A2.TradeUOM = A24.[ID]) 
                                       LEFT JOIN {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                                        WHERE A1.Status<2 AND A4.ID='{3}' 
                                        --下面条件为示例客户独有，U9存储地点表私有段1维护了02后，杂收发，采购订单同步时不同步对应存储地点的行，
                                        --不维护或者维护其他内容则正常同步，其他项目如果也用到了相同的私有段，尽量不要使用02作为维护值
                                        AND ISNULL(A3.DescFlexField_PrivateDescSeg1,'')!='02' 
                                        AND ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime

                                     update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";

                    // @LastTime is used above without a declaration. The batch passes through
                    // LANTAVIAHelper.Time with UpdateKey, the tenant and the #TempPick name, and
                    // the returned text replaces it before the remaining sections are appended.
                    sqlSelect2 = LANTAVIAHelper.Time(classname, UpdateKey, tenant, sqlSelect2, "#TempPick");
                    // Keys are LANTAVIAExtension columns and values are source expressions over
                    // #TempExtension a. The constant 'job' and GetDate() stamp the creator and
                    // creation time.
                    var sqlwhere3 = new Dictionary<string, string>();
                    sqlwhere3.Add("BatchCode", "a.cBatch");
                    sqlwhere3.Add("version", "a.version");
                    sqlwhere3.Add("brand", "a.brand");
                    sqlwhere3.Add("ProjectCode", "a.ProjectCode");
                    sqlwhere3.Add("cFree1", "a.cFree1");
                    sqlwhere3.Add("cFree2", "a.cFree2");
                    sqlwhere3.Add("cFree3", "a.cFree3");
                    sqlwhere3.Add("cFree4", "a.cFree4");
                    sqlwhere3.Add("cFree5", "a.cFree5");
                    sqlwhere3.Add("cFree6", "a.cFree6");
                    sqlwhere3.Add("cFree7", "a.cFree7");
                    sqlwhere3.Add("cFree8", "a.cFree8");
                    sqlwhere3.Add("cFree9", "a.cFree9");
                    sqlwhere3.Add("cFree10", "a.cFree10");
                    sqlwhere3.Add("Colspan", "a.Colspan");
                    sqlwhere3.Add("CreationTime", "GetDate()");
                    sqlwhere3.Add("CreatorUserId", "'job'");
                    sqlwhere3.Add("CreatorUserName", "'job'");
                    sqlwhere3.Add("TenantId", "'" + tenant + "'");
                    // The table source is appended directly after the helper's text. The LEFT JOIN
                    // … IS NULL keeps only combinations not already stored for this tenant, so a
                    // rerun does not insert a Colspan a second time.
                    sqlSelect2 += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", sqlwhere3) +
                        @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    // Local rows for this tenant are collected when their OutDetailID no longer
                    // matches any InvDoc_MiscShipL line and their TransferID is empty. The
                    // collection uses NOLOCK reads into #tableLANTAVIAOtherOut, and the rows are
                    // then deleted.
                    sqlSelect2 += @"--删除数据
                               -- DELETE LANTAVIAOtherOut WHERE OutDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.rdrecords09)

                                SELECT  a.OutDetailID INTO #tableLANTAVIAOtherOut
                                FROM LANTAVIAOtherOut a With(NoLock)
                                LEFT JOIN {1}.dbo.[InvDoc_MiscShipL] b With(NoLock) ON a.OutDetailID= b.ID
	                                WHERE a.TenantId='{0}' and b.ID IS NULL    and a.TransferID =''

                                DELETE LANTAVIAOtherOut 
                                WHERE TenantId='{0}' and  OutDetailID IN ( SELECT OutDetailID from #tableLANTAVIAOtherOut)

                                ";

                    // One column map serves both the UPDATE and the INSERT. Keys are
                    // LANTAVIAOtherOut columns, and values are expressions over #TempPick a,
                    // extension row c, inventory row d and warehouse row e.
                    var sqlwhere1 = new Dictionary<string, string>();
                    sqlwhere1.Add("OutCode", "a.OutCode");
                    sqlwhere1.Add("WarehouseCode", "a.WarehouseCode");
                    // e comes from a LEFT JOIN, so WarehouseId is NULL when the warehouse code has
                    // no LantaviaWarehouse row, and the line is still written.
                    sqlwhere1.Add("WarehouseId", "e.ID");
                    // WarehouseQuantity takes the absolute value, while Quantity keeps the ERP
                    // sign; for example, -3 stores 3 and -3.
                    sqlwhere1.Add("WarehouseQuantity", "abs(a.Quantity)");
                    sqlwhere1.Add("InitialQuantity", "0");
                    sqlwhere1.Add("Sequence", "a.Sequence");
                    sqlwhere1.Add("InvCode", "a.InvCode");
                    sqlwhere1.Add("InventoryId", "d.Id");
                    sqlwhere1.Add("Quantity", "a.Quantity");
                    sqlwhere1.Add("Amount", "a.Amount");
                    sqlwhere1.Add("Status", "a.Status");
                    sqlwhere1.Add("Type", "1");
                    sqlwhere1.Add("CreatePerson", "a.CreatePerson ");
                    sqlwhere1.Add("CreateDateTime", "a.CreateDateTime");
                    sqlwhere1.Add("OutID", "a.OutID");
                    sqlwhere1.Add("OutDetailID", "a.OutDetailID");
                    sqlwhere1.Add("TransferID", "a.TransferID");
                    sqlwhere1.Add("TransferDetailID", "a.TransferDetailID");
                    // c.ID links each line to the LANTAVIAExtension row for its Colspan. The
                    // extension insert earlier in the batch makes sure that row exists before this
                    // join.
                    sqlwhere1.Add("ExtensionID", "c.ID");
                    // The run time is used here, whereas the inbound job copies the staged MTIME.
                    sqlwhere1.Add("CreationTime", "GETDATE()");
                    sqlwhere1.Add("CreatorUserId", "'job'");
                    sqlwhere1.Add("CreatorUserName", "'job'");
                    sqlwhere1.Add("TenantId", "'" + tenant + "'");
                    // Each configured WMSColumn is copied from the #TempPick column of the same
                    // name. A WMSColumn equal to a key already added makes Dictionary.Add throw,
                    // which ends the run for this tenant and all later ones.
                    foreach (DataRow item in ConfigTable.Rows)
                    {
                        sqlwhere1.Add(item["WMSColumn"].ToString(), "a." + item["WMSColumn"].ToString());
                    }
                    // Existing rows with the same OutDetailID and tenant are rewritten only when
                    // both the extension row and an ICSINVENTORY item with that code exist. A line
                    // whose item is missing is neither updated nor inserted.
                    sqlSelect2 += LANTAVIAHelper.UpdateSQL("LANTAVIAOtherOut", sqlwhere1)+@" #TempPick a
                            INNER JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenant + "' ";

                    // This is added after the UPDATE text is built, so OutQuantity is set to 0
                    // only on newly inserted rows, and existing rows keep their value.
                    sqlwhere1.Add("OutQuantity", "0");
                    // Only staged lines with no local row of that OutDetailID for the tenant are
                    // inserted, tested by b.OutID IS NULL. They face the same inventory and
                    // extension inner joins as the update.
                    sqlSelect2 += LANTAVIAHelper.InsertSQL("LANTAVIAOtherOut", sqlwhere1) + @"  #TempPick a
                            LEFT JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.OutID IS NULL and a.TenantId='" + tenant + @"' 
                            ";

                    // The drops run only when the RETURN above was not taken.
                    sqlSelect2 += " DROP TABLE #TempPick";

                    sqlSelect2 += "  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAOtherOut";
                    // Format runs once over the whole batch: {0} is the tenant id, {1} the ERP
                    // database prefix, {2} the extra columns and {3} ErpID. The helper output and
                    // the concatenated tenant id are part of the format text, so any brace in them
                    // would make string.Format throw.
                    sqlSelect2 = string.Format(sqlSelect2, tenant, erpconnect, outColumns, ProductionLineCode);

                    // The batch runs on connstr, and the ERP tables are reached through the {1}
                    // prefix on that same connection.
                    LANTAVIAHelper.ExecuteDate(connstr, sqlSelect2);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Same pipeline as LANTAVIAOtherOut, reading RdRecord08/rdrecords08 into LANTAVIAOtherIn, with
    /// its own lock and logger.
    /// </summary>
    public class LANTAVIAOtherIn_U8 : IJob
    {
        /// <summary>
        /// This key is separate from LANTAVIAOtherOut's, so only runs of this job are serialised
        /// against each other.
        /// </summary>
        private static object key = new object();

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The context is ignored, and failures are logged, not rethrown.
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
        /// As in the outbound job, the try encloses the tenant loop, so one exception stops the
        /// remaining tenants for this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                var connstr = LANTAVIAHelper.GetConnectString();
                var classname = this.GetType().Namespace;

                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connstr).Rows)
                {
                    string outColumns = "";
                    // Mappings are looked up under the fixed name LANTAVIAOtherIn with TenantCode,
                    // whereas the outbound job passes its class name with TenantId.
                    var ConfigTable = LANTAVIAHelper.GetConfigStr(connstr, "LANTAVIAOtherIn", dr["TenantCode"].ToString());
                    foreach (DataRow row1 in ConfigTable.Rows)
                    {
                        if (row1["ERPColumn"].ToString() == "")
                        {
                            outColumns += ",'' AS " + row1["WMSColumn"].ToString();
                        }
                        else
                        {
                            outColumns += "," + row1["ERPColumn"].ToString() + " AS " + row1["WMSColumn"].ToString();
                        }
                    }
                    var erpconnect = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var tenant = dr["TenantId"].ToString();

                    var code = dr["TenantCode"].ToString();
                    var ProductionLineCode = dr["ErpID"].ToString();

                    // The key is LANTAVIAOtherIn_U8 plus TenantCode, so it stays distinct from the
                    // outbound job's key for the same tenant.
                    var UpdateKey = this.GetType().Name + code;
                    erpconnect = string.Format(erpconnect, tenant);

                    // The staging query keeps lines of documents with an empty cHandler that
                    // changed since ISNULL(dnmodifytime, dnmaketime) >= @LastTime, so Status is
                    // '1' for every staged row. Quantity is made non-negative, and type and
                    // EATTRIBUTE2 are '1' only for positive iQuantity; for example, -5 gives
                    // Quantity 5 and type '2'. A cFreeN value is kept only when Inventory flags
                    // bFreeN = 1. TransferID values come from the optional TransVouchs link.
                    string sqlSelect2 = @"SELECT  
                                        CAST(b.AutoID AS NVARCHAR(50)) AS InDetailID,
                                        CAST(a.ID AS NVARCHAR(50)) AS InID,
                                        a.cCode AS InCode,
                                        a.cWhCode AS WarehouseCode,
                                        isnull(c.ID,'') as TransferID,
                                        isnull(c.autoID,'') as TransferDetailID,
                                        CAST(b.irowno AS NVARCHAR(50)) AS Sequence,
                                        b.cInvCode AS InvCode,
                                        CASE WHEN b.iQuantity>=0 THEN b.iQuantity ELSE -b.iQuantity END AS Quantity,
                                        ISNULL(b.iNum,0) as Amount,
                                        a.cMaker as CreatePerson,
                                        a.dnmaketime as CreateDateTime,
                                        a.dDate AS VoucherDate,
                                        CASE WHEN ISNULL(a.cHandler , '')='' THEN '1' ELSE '2' END AS Status,
                                        ISNULL(b.iFQuantity,0) AS iFQuantity,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '入' AS TransType,
                                        ISNULL(a.dnverifytime, a.dnmaketime) AS MTIME,
 isnull(b.cItemCode,'') ProjectCode, '' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(b.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(b.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(b.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(b.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(b.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(b.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(b.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(b.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(b.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(b.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                      ,  '{0}' as TenantId ,
--b.cDefine22 EATTRIBUTE1 ,
(case when iQuantity>0 then '1' else '2' end) EATTRIBUTE2 ,(case when iQuantity>0 then '1' else '2' end) type
                                        {2}
                                        INTO #TempPickIN
                                        FROM {1}.dbo.RdRecord08 a 
                                        LEFT JOIN {1}.dbo.rdrecords08 b ON a.ID=b.ID
                                        LEFT JOIN {1}.dbo.TransVouchs c on b.iTrIds =c.autoID 
                                         LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime

 update #TempPickIN set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPickIN
                                        IF NOT EXISTS(SELECT * FROM #TempPickIN)
                                        RETURN";

                    // Same Time call as the outbound job, this time naming #TempPickIN.
                    sqlSelect2 = LANTAVIAHelper.Time(classname, UpdateKey, tenant, sqlSelect2, "#TempPickIN");

                    // This is the same extension insert, and both jobs write LANTAVIAExtension
                    // keyed by Colspan and tenant. A combination already stored by either job is
                    // therefore reused rather than added again.
                    var sqlwhere3 = new Dictionary<string, string>();
                    sqlwhere3.Add("BatchCode", "a.cBatch");
                    sqlwhere3.Add("version", "a.version");
                    sqlwhere3.Add("brand", "a.brand");
                    sqlwhere3.Add("ProjectCode", "a.ProjectCode");
                    sqlwhere3.Add("cFree1", "a.cFree1");
                    sqlwhere3.Add("cFree2", "a.cFree2");
                    sqlwhere3.Add("cFree3", "a.cFree3");
                    sqlwhere3.Add("cFree4", "a.cFree4");
                    sqlwhere3.Add("cFree5", "a.cFree5");
                    sqlwhere3.Add("cFree6", "a.cFree6");
                    sqlwhere3.Add("cFree7", "a.cFree7");
                    sqlwhere3.Add("cFree8", "a.cFree8");
                    sqlwhere3.Add("cFree9", "a.cFree9");
                    sqlwhere3.Add("cFree10", "a.cFree10");
                    sqlwhere3.Add("Colspan", "a.Colspan");
                    sqlwhere3.Add("CreationTime", "GetDate()");
                    sqlwhere3.Add("CreatorUserId", "'job'");
                    sqlwhere3.Add("CreatorUserName", "'job'");
                    sqlwhere3.Add("TenantId", "'" + tenant + "'");
                    sqlSelect2 += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", sqlwhere3) +
                        @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    // No transfer filter is active here, so every local row for the tenant whose
                    // InDetailID matches no rdrecords08 AutoID is deleted.
                    sqlSelect2 += @"--删除数据
                                --DELETE LANTAVIAOtherIn WHERE InDetailID NOT IN (SELECT AutoID FROM {1}.dbo.rdrecords08)

                                SELECT  a.InDetailID INTO #tableLANTAVIAOtherIn
                                FROM LANTAVIAOtherIn a With(NoLock)
                                LEFT JOIN {1}.dbo.rdrecords08 b With(NoLock) ON a.InDetailID= b.AutoID
	                                WHERE a.TenantId='{0}' and b.AutoID IS NULL    --and TransferDetailID=''

                                DELETE LANTAVIAOtherIn 
                                WHERE TenantId='{0}' and  InDetailID IN ( SELECT InDetailID from #tableLANTAVIAOtherIn)

";

                    // This is the outbound map with In-prefixed names, plus LocationCode set to an
                    // empty string.
                    var sqlwhere1 = new Dictionary<string, string>();
                    sqlwhere1.Add("InCode", "a.InCode");
                    sqlwhere1.Add("WarehouseCode", "a.WarehouseCode");
                    sqlwhere1.Add("WarehouseId", "e.ID");
                    sqlwhere1.Add("WarehouseQuantity", "abs(a.Quantity)");
                    sqlwhere1.Add("LocationCode", "''");
                    sqlwhere1.Add("Sequence", "a.Sequence");
                    sqlwhere1.Add("InvCode", "a.InvCode");
                    sqlwhere1.Add("Quantity", "a.Quantity");
                    sqlwhere1.Add("InitialQuantity", "0");
                    sqlwhere1.Add("Amount", "a.Amount");
                    sqlwhere1.Add("Status", "a.Status");
                    sqlwhere1.Add("InventoryId", "d.Id");
                    sqlwhere1.Add("Type", "1");
                    sqlwhere1.Add("CreatePerson", "a.CreatePerson");

                    sqlwhere1.Add("CreateDateTime", "a.CreateDateTime");
                    sqlwhere1.Add("InID", "a.InID");
                    sqlwhere1.Add("InDetailID", "a.InDetailID");
                    sqlwhere1.Add("TransferID", "a.TransferID");
                    sqlwhere1.Add("TransferDetailID", "a.TransferDetailID");
                    sqlwhere1.Add("ExtensionID", "c.ID");
                    // CreationTime takes the staged MTIME (verify time, else make time) rather
                    // than the run time.
                    sqlwhere1.Add("CreationTime", "a.MTime");
                    sqlwhere1.Add("CreatorUserId", "'job'");
                    sqlwhere1.Add("CreatorUserName", "'job'");
                    sqlwhere1.Add("TenantId", "'" + tenant + "'");
                    // A WMSColumn that repeats an existing key makes Dictionary.Add throw and
                    // stops all remaining tenants.
                    foreach (DataRow item in ConfigTable.Rows)
                    {
                        sqlwhere1.Add(item["WMSColumn"].ToString(), "a." + item["WMSColumn"].ToString());
                    }
                    // The UPDATE target is passed as alias b, which the FROM below binds to
                    // LANTAVIAOtherIn. Both sides of the join append a.TransType, so rows match on
                    // InDetailID and tenant. As in the outbound job, the inventory item must exist
                    // and the warehouse is optional.
                    sqlSelect2 += LANTAVIAHelper.UpdateSQL("b", sqlwhere1) + @" #TempPickIN a
                            INNER JOIN LANTAVIAOtherIn b ON a.InDetailID+a.TransType=b.InDetailID+a.TransType and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + tenant + "' ";

                    // This is added after the UPDATE text is built, so InQuantity 0 goes only into
                    // inserted rows.
                    sqlwhere1.Add("InQuantity", "0");

                    // New lines are those with no local row of that InDetailID for the tenant,
                    // tested by b.ID IS NULL.
                    sqlSelect2 += LANTAVIAHelper.InsertSQL("LANTAVIAOtherIn", sqlwhere1) + @"  #TempPickIN a
                            LEFT JOIN LANTAVIAOtherIn b ON a.InDetailID+a.TransType=b.InDetailID+a.TransType and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + tenant + @"' 
                            ";

                    sqlSelect2 += "DROP TABLE #TempPickIN";

                    // As in the outbound job, these drops are skipped when the RETURN ended the
                    // batch early.
                    sqlSelect2 += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIAOtherIn";
                    // One Format pass fills {0} with the tenant id, {1} with the ERP prefix and
                    // {2} with the extra columns across the whole batch.
                    sqlSelect2 = string.Format(sqlSelect2, tenant, erpconnect, outColumns, ProductionLineCode);

                    // The batch runs once per tenant; a failure here is logged by the catch below
                    // and ends the loop.
                    LANTAVIAHelper.ExecuteDate(connstr, sqlSelect2);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
