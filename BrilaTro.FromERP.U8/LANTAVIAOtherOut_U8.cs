/*
 * Copies unapproved "other out" lines with positive quantity from each tenant's U8 database into
 * the LANTAVIAOtherOut table, keeping extension rows in step. It runs as a Quartz job. For every
 * tenant row from LANTAVIAHelper.GetERPDB it builds a single SQL batch and runs it with
 * LANTAVIAHelper.ExecuteDate. The batch stages source lines in #TempPick and registers new
 * attribute combinations in LANTAVIAExtension. It then deletes local lines whose source line is
 * gone, updates lines that already exist and inserts new ones. The extension insert must run
 * before the update and insert, because both inner-join on LANTAVIAExtension.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAOtherOut_U8 : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares one lock; Quartz normally creates a
        /// new job instance per firing, and an instance field would not keep overlapping firings in
        /// one process apart.
        /// </summary>
        private static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 调度执行业务
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // Overlapping firings in this process wait here, so only one sync batch runs at a
                // time.
                lock (key)
                {
                    log.Info($"开始……………………………………………………………………");
                    Execute();
                    log.Info($"结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the scheduler never sees a failed run.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Runs one full sync pass over every tenant; it can also be called directly, without the
        /// lock held by the scheduler entry point.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connString = LANTAVIAHelper.GetConnectString();
                string nameSpace = GetType().Namespace;
                //获取所有ERP对应租户
                DataTable ERPTable = LANTAVIAHelper.GetERPDB(connString);


                foreach (DataRow dr in ERPTable.Rows)
                {
                    // Collects the tenant's configured extra columns as a comma-led list that
                    // lands in the SELECT at placeholder {2}. For example, rows (ERPColumn
                    // "b.cDefine1", WMSColumn "Ext1") and ("", "Ext2") give ",b.cDefine1 AS
                    // Ext1,'' AS Ext2".
                    string Columns = "";

                    DataTable dt = LANTAVIAHelper.GetConfigStr(connString, "LANTAVIAOtherOut", dr["TenantId"].ToString());
                    foreach (DataRow item in dt.Rows)
                    {
                        // An empty ERPColumn still yields the WMS column, filled with an empty
                        // string, so the later update and insert can always read a.<WMSColumn>.
                        if (item["ERPColumn"].ToString() == "")
                        {
                            Columns = Columns + ",'' AS " + item["WMSColumn"].ToString();
                        }
                        else
                        {
                            Columns = Columns + "," + item["ERPColumn"].ToString() + " AS " + item["WMSColumn"].ToString();
                        }
                    }
                    string ERP = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();
                    string erpID = dr["ErpID"].ToString();
                    string identifier = this.GetType().Name + tenantCode;//任务标识，用于记录最后执行时间
                    // The ERPDB setting is a format pattern whose {0} is replaced by the tenant
                    // id. The resulting name fills {1}, the database prefix in front of ".dbo." in
                    // the batch.
                    ERP = string.Format(ERP, TenantId);
                    // Stages header+detail rows of RdRecord09/rdrecords09 that have no cHandler,
                    // positive iQuantity and a modify time (or make time) at or after @LastTime.
                    // It then fills Colspan as 14 '~'-joined parts: project, batch, version, brand
                    // and cFree1–cFree10. For instance, project "P1", batch "B1" and all else
                    // empty give "P1~B1" followed by twelve tildes. Free fields are blanked unless
                    // the inventory flags them. If nothing was staged, RETURN ends the batch, so
                    // no later statement runs, the delete included.
                    string commandText = @"    SELECT
                                        CAST(b.AutoID AS NVARCHAR(50)) AS OutDetailID,
                                        CAST(a.ID AS NVARCHAR(50)) AS OutID,
                                        isnull(c.ID,'') as TransferID,
                                        isnull(c.autoID,'') as TransferDetailID,
                                        a.cCode AS OutCode,
                                        a.dDate AS VoucherDate,
                                        a.cWhCode AS WarehouseCode,
                                        CAST(b.irowno AS NVARCHAR(50)) AS Sequence,
                                        b.cInvCode AS InvCode,
                                         CASE WHEN b.iQuantity>=0 THEN b.iQuantity ELSE -b.iQuantity END AS Quantity,
                                        ISNULL(b.iFQuantity,0) AS iFQuantity,
                                        ISNULL(b.iNum ,0) as Amount,
                                        CASE WHEN ISNULL(a.cHandler , '')='' THEN '1' ELSE '2' END AS Status,
                                        a.cMaker as CreatePerson,
                                        a.dnmaketime as CreateDateTime,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '出' AS TransType,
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
                                      ,  '{0}' as TenantId 
                                      
,(case when iQuantity>0 then '1' else '2' end) EATTRIBUTE2,(case when iQuantity>0 then '1' else '2' end) type
                                        {2}
                                        INTO #TempPick
                                        FROM {1}.dbo.RdRecord09 a 
                                        LEFT JOIN {1}.dbo.rdrecords09 b ON b.ID=a.ID
                                        LEFT JOIN {1}.dbo.TransVouchs c on b.iTrIds =c.autoID 
                                        LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        WHERE ISNULL(a.cHandler, '')='' and iQuantity>0 AND ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime
                                     update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";

                    // LANTAVIAHelper.Time receives the namespace, the per-tenant identifier, the
                    // tenant and the staging table name, and its result replaces the command
                    // before the remaining statements are appended.
                    commandText = LANTAVIAHelper.Time(nameSpace, identifier, TenantId, commandText, "#TempPick");
                    // Column map for inserting attribute combinations: the target column name maps
                    // to a source expression over #TempExtension (alias a), plus audit and tenant
                    // constants.
                    Dictionary<string, string> extensonDic = new Dictionary<string, string>();
                    extensonDic.Add("BatchCode", "a.cBatch");
                    extensonDic.Add("version", "a.version");
                    extensonDic.Add("brand", "a.brand");
                    extensonDic.Add("ProjectCode", "a.ProjectCode");
                    extensonDic.Add("cFree1", "a.cFree1");
                    extensonDic.Add("cFree2", "a.cFree2");
                    extensonDic.Add("cFree3", "a.cFree3");
                    extensonDic.Add("cFree4", "a.cFree4");
                    extensonDic.Add("cFree5", "a.cFree5");
                    extensonDic.Add("cFree6", "a.cFree6");
                    extensonDic.Add("cFree7", "a.cFree7");
                    extensonDic.Add("cFree8", "a.cFree8");
                    extensonDic.Add("cFree9", "a.cFree9");
                    extensonDic.Add("cFree10", "a.cFree10");
                    extensonDic.Add("Colspan", "a.Colspan");
                    extensonDic.Add("CreationTime", "GetDate()");
                    extensonDic.Add("CreatorUserId", "'job'");
                    extensonDic.Add("CreatorUserName", "'job'");
                    extensonDic.Add("TenantId", "'" + TenantId + "'");
                    // The ON clause rebuilds the key from the same fields in the same order as the
                    // Colspan update. The fields were ISNULL-ed or set to '' in staging, so the
                    // concatenation is never NULL. Only combinations not yet stored for this
                    // tenant are inserted.
                    commandText = commandText + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", extensonDic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Removes this tenant's LANTAVIAOtherOut lines whose OutDetailID no longer
                    // matches any AutoID in rdrecords09. This check covers all stored lines, not
                    // only those changed since @LastTime.
                    commandText += @"--删除数据
                               -- DELETE LANTAVIAOtherOut WHERE OutDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.rdrecords09)

                                SELECT  a.OutDetailID INTO #tableLANTAVIAOtherOut
                                FROM LANTAVIAOtherOut a With(NoLock)
                                LEFT JOIN {1}.dbo.[rdrecords09] b With(NoLock) ON a.OutDetailID= b.autoID
	                                WHERE a.TenantId='{0}' and b.autoID IS NULL    --and a.TransferID =''

                                DELETE LANTAVIAOtherOut 
                                WHERE TenantId='{0}' and  OutDetailID IN ( SELECT OutDetailID from #tableLANTAVIAOtherOut)

                                ";

                    // Shared column map for the update and then the insert of LANTAVIAOtherOut;
                    // values are expressions over #TempPick a, LANTAVIAExtension c, ICSINVENTORY d
                    // and LantaviaWarehouse e.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("OutCode", "a.OutCode");
                    dic.Add("WarehouseCode", "a.WarehouseCode");
                    dic.Add("WarehouseId", "e.ID");
                    dic.Add("WarehouseQuantity", "abs(a.Quantity)");
                    dic.Add("InitialQuantity", "0");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("InventoryId", "d.Id");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("Status", "a.Status");
                    dic.Add("Type", "1");
                    dic.Add("CreatePerson", "a.CreatePerson ");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("OutID", "a.OutID");
                    dic.Add("OutDetailID", "a.OutDetailID");
                    dic.Add("TransferID", "a.TransferID");
                    dic.Add("TransferDetailID", "a.TransferDetailID");
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("CreationTime", "GETDATE()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");
                    foreach (DataRow item in dt.Rows)
                    {
                        // Adds each configured WMS column as a.<name>, read from the aliases built
                        // into Columns. A WMSColumn equal to a key already in the map throws
                        // ArgumentException, which ends this pass for this and every later tenant.
                        dic.Add(item["WMSColumn"].ToString(), "a." + item["WMSColumn"].ToString());
                    }
                    // Refreshes lines already present for this tenant. The inner joins skip staged
                    // lines whose Colspan has no extension row or whose InvCode has no
                    // ICSINVENTORY item; the left join leaves WarehouseId NULL when the warehouse
                    // code is unknown.
                    commandText += LANTAVIAHelper.UpdateSQL("LANTAVIAOtherOut", dic) + @" #TempPick a
                            INNER JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";
                    // Added only after the update text is built, so updates keep the stored
                    // OutQuantity and only new lines start at 0.
                    dic.Add("OutQuantity", "0");
                    // Inserts staged lines with no stored line of the same OutDetailID and tenant,
                    // under the same joins as the update.
                    commandText += LANTAVIAHelper.InsertSQL("LANTAVIAOtherOut", dic) + @"  #TempPick a
                            LEFT JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            Left JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.OutID IS NULL and a.TenantId='" + TenantId + @"' 
                            ";
                    // Temp tables are dropped at the end so the next tenant's batch can create
                    // them again under the same names.
                    commandText += " DROP TABLE #TempPick";
                    commandText += "  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAOtherOut";
                    // The whole text, helper output included, goes through string.Format. {0} is
                    // the tenant, {1} the ERP database and {2} the extra columns, and any other
                    // literal brace would be read as a format item.
                    commandText = string.Format(commandText, TenantId, ERP, Columns, erpID);

                    LANTAVIAHelper.ExecuteDate(connString, commandText);
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the loop, so tenants after the failing one are not synced
                // until the next run.
                log.Error(ex.ToString());
            }
        }
    }
}
