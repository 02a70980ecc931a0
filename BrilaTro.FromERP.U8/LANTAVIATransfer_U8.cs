/*
 * Copies ERP transfer vouchers into the local LANTAVIATransfer table, tenant by tenant, as a
 * scheduled Quartz job. The Quartz entry point serializes runs and logs them. The worker then
 * builds one long T-SQL batch per tenant and runs it on the local connection. That batch stages
 * changed ERP lines in #TempTrans, records new attribute combinations in LANTAVIAExtension,
 * deletes local unverified rows whose ERP line is gone, then updates matching rows and inserts new
 * ones. Placeholders {0} to {3} stay in the text until one String.Format at the end fills in
 * tenant ID, ERP database name, extra columns and ERP id.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 调拨单信息
    /// </summary>
    public class LANTAVIATransfer_U8 : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares one lock and runs of
        /// this job never overlap.
        /// </summary>
        static object key = new object();
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point. Any exception is logged here and not rethrown, so the scheduler
        /// treats every run as finished.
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
        /// The try wraps the whole tenant loop, so an exception for one tenant ends the run and the
        /// remaining tenants wait for the next trigger.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                //查询多个数据库infor
                DataTable erpDB = LANTAVIAHelper.GetERPDB(connectString);
                foreach (DataRow item in erpDB.Rows)
                {
                    // Extra select columns come from per-tenant config. For example, rows
                    // (ERPColumn "b.cDefine1", WMSColumn "Ext1") and ("", "Ext2") give
                    // ",b.cDefine1 AS Ext1,'' AS Ext2". That text fills {2} after the TenantId
                    // column, so each WMSColumn becomes a column of #TempTrans.
                    string addCol = "";
                    DataTable dt = LANTAVIAHelper.GetConfigStr(connectString, "LANTAVIATransfer", item["TenantId"].ToString());
                    foreach (DataRow dtItem in dt.Rows)
                    {
                        if (dtItem["ERPColumn"].ToString() == "")
                        {
                            addCol += ",'' AS " + dtItem["WMSColumn"].ToString();
                        }
                        else
                        {
                            addCol += "," + dtItem["ERPColumn"].ToString() + " AS " + dtItem["WMSColumn"].ToString();
                        }
                    }
                    //获取数据库名称
                    string erpName = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantID = item["TenantId"].ToString();
                    string tenantCode = item["TenantCode"].ToString();

                    //转储方式2：通过配置数据库字符串实现根据租户ID找到相应ERP数据库
                    //传入参数从ICSConfig传入
                    string erpid = item["ErpID"].ToString();

                    //转储方式3：直接指定数据库
                    string jobName = this.GetType().Name + tenantCode;
                    // The configured ERPDB value is formatted with the tenant ID, so a {0} in it
                    // yields a per-tenant database name. The result fills {1} as the prefix of the
                    // TransVouch, TransVouchs and Inventory tables.
                    erpName = String.Format(erpName, TenantID);

                    // Status and Type are both '1' while the voucher has no verifier and '2' once
                    // it is verified. Free fields are copied only when the Inventory item flags
                    // them, otherwise they are ''. Colspan is cast to NVARCHAR(500) so the later
                    // UPDATE has room for the joined key of 14 fields. For ProjectCode 'P1',
                    // cBatch 'B7' and all else empty, the key is 'P1~B7' followed by twelve
                    // tildes. The first IF NOT EXISTS ... RETURN ends the entire batch when no
                    // line changed since @LastTime, so nothing appended later runs, the delete
                    // step included.
                    string viewCmd = @"
                                        SELECT a.cTVCode AS TransferNO,
                                        CAST(b.irowno AS NVARCHAR(50)) AS Sequence,
                                        a.cOWhCode AS FromWarehouseCode,
                                        --d.LocationCode as FromLocationCode,
                                        a.cIWhCode AS ToWarehouseCode,
                                        CASE WHEN ISNULL(a.cVerifyPerson  , '')='' THEN '1' ELSE '2' END AS Status,
                                        b.cInvCode AS InvCode,
                                        b.iTVQuantity AS Quantity,
                                        isnull(b.iTVNum,0) as Amount,
                                         CASE WHEN ISNULL(a.cVerifyPerson, '')='' THEN '1' ELSE '2' END AS Type,
                                        a.cTVMemo as Memo,
                                        a.cMaker  as CreatePerson,
                                        a.dnmaketime as CreateDateTime,
                                        a.ID as TransferID,
                                        CAST(b.autoID AS NVARCHAR(50)) AS TransferDetailID,
                                        ISNULL(a.dnmodifytime, a.dnmaketime) AS MTIME,
                                        isnull(b.cItemCode,'') ProjectCode,isnull(b.cMoLotCode,'') cBatch,'' version ,'' brand,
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
                                        {2}
                                        INTO  #TempTrans
                                        FROM {1}.dbo.TransVouch a 
                                        INNER JOIN {1}.dbo.TransVouchs b ON a.cTVCode = b.cTVCode
                                        --inner join LANTAVIAWarehouse c on a.cOWhCode= c.WarehouseCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        --inner join LANTAVIALocation d on c.ID=d.WHID
                                        WHERE  ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime
  update #TempTrans set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempTrans
                                        IF NOT EXISTS(SELECT * FROM #TempTrans)
                                        RETURN";
                    // @LastTime, read by the WHERE clause, is not declared in the text built here.
                    // The command passes through Time, along with the job name, tenant and staging
                    // table, before the later steps are appended.
                    viewCmd = LANTAVIAHelper.Time(nameSpace, jobName, TenantID, viewCmd, "#TempTrans");
                    // Maps LANTAVIAExtension target columns to source expressions. BatchCode is
                    // filled from the staged cBatch value.
                    Dictionary<string, string> colExten = new Dictionary<string, string>();
                    colExten.Add("BatchCode", "a.cBatch");
                    colExten.Add("version", "a.version");
                    colExten.Add("brand", "a.brand");
                    colExten.Add("ProjectCode", "a.ProjectCode");
                    colExten.Add("cFree1", "a.cFree1");
                    colExten.Add("cFree2", "a.cFree2");
                    colExten.Add("cFree3", "a.cFree3");
                    colExten.Add("cFree4", "a.cFree4");
                    colExten.Add("cFree5", "a.cFree5");
                    colExten.Add("cFree6", "a.cFree6");
                    colExten.Add("cFree7", "a.cFree7");
                    colExten.Add("cFree8", "a.cFree8");
                    colExten.Add("cFree9", "a.cFree9");
                    colExten.Add("cFree10", "a.cFree10");
                    colExten.Add("Colspan", "a.Colspan");
                    colExten.Add("CreationTime", "GetDate()");
                    colExten.Add("CreatorUserId", "'job'");
                    colExten.Add("CreatorUserName", "'job'");
                    colExten.Add("TenantId", "'" + TenantID + "'");

                    // Inserts only combinations whose rebuilt key has no LANTAVIAExtension row for
                    // this tenant, so each Colspan is stored once per tenant. The join rebuilds
                    // the key from its parts in the same order as the Colspan UPDATE.
                    viewCmd += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", colExten) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    // Removes only this tenant's Type '1' rows, those unverified at their last
                    // sync, whose TransferDetailID matches no ERP line autoID. Rows synced as
                    // verified stay even after their ERP line is gone.
                    viewCmd += @"--删除数据
                               -- DELETE LANTAVIATransfer where ISNULL(TransferDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.TransVouchs ) 

                                SELECT  ISNULL(a.TransferDetailID,'') TransferDetailID INTO #tableLANTAVIATransfer
                                FROM LANTAVIATransfer a With(NoLock)
                                LEFT JOIN {1}.dbo.[TransVouchs] b With(NoLock) ON ISNULL(a.TransferDetailID,'')=b.autoID
	                                WHERE a.TenantId='{0}' and b.autoID IS NULL  and a.Type='1'

                                DELETE LANTAVIATransfer 
                                WHERE TenantId='{0}' and  ISNULL(TransferDetailID,'') IN ( SELECT TransferDetailID from #tableLANTAVIATransfer)
                                AND Type='1'

                                IF NOT EXISTS(SELECT * FROM #TempTrans)
                                RETURN
                                ";
                    viewCmd += "\r\n";
                    #region 训练营代ci
                    // Target column to source expression map for the UPDATE. Aliases a, c, d, e
                    // and f refer to the joins appended below.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("TransferNO", "a.TransferNO");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("FromWarehouseId", "e.id");
                    dic.Add("ToWarehouseId", "f.id");
                    dic.Add("InventoryId", "d.id");
                    dic.Add("WarehouseQuantity", "a.Quantity");

                    dic.Add("FromWarehouseCode", "a.FromWarehouseCode");
                    dic.Add("ToWarehouseCode", "a.ToWarehouseCode");
                    // Source transfer lines carry no location, so both ends get location id 0 and
                    // an empty code.
                    dic.Add("FromLocationId", "0");
                    dic.Add("FromLocationCode", "''");
                    dic.Add("ToLocationId", "0");
                    dic.Add("ToLocationCode", "''");

                    dic.Add("Status", "a.Status");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("Type", "a.Type");
                    dic.Add("Memo", "a.Memo");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("TransferID", "a.TransferID");
                    dic.Add("TransferDetailID", "a.TransferDetailID");
                    dic.Add("ExtensionID", "c.ID");

                    // Each configured WMSColumn is copied from the same-named #TempTrans column
                    // built through addCol. Dictionary.Add throws when a WMSColumn repeats an
                    // existing key such as "Memo", and that ends the whole run.
                    foreach (DataRow viewItem in dt.Rows)
                    {
                        dic.Add(viewItem["WMSColumn"].ToString(), "a." + viewItem["WMSColumn"].ToString());
                    }
                    viewCmd += "\r\n";
                    // Because of the inner joins, a local row is updated only when its Colspan has
                    // an extension row and its InvCode exists in ICSINVENTORY for the tenant. The
                    // warehouse joins are left joins, so an unknown warehouse code leaves its id
                    // NULL.
                    viewCmd += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempTrans a
                            INNER JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.FromWarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            left JOIN LantaviaWarehouse f ON a.ToWarehouseCode=f.WarehouseCode   and a.TenantId=f.TenantId
                            WHERE a.TenantId='" + TenantID + "' ";
                    // These entries are added after the UPDATE text is generated. Creation stamps
                    // and the zero quantities therefore go only into inserted rows, and an update
                    // never resets them.
                    dic.Add("CreationTime", "GetDate()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantID + "'");
                    dic.Add("InitialQuantity", "0");
                    dic.Add("TransferQuantity", "0");

                    viewCmd += "\r\n";
                    // Inserts staged lines that have no local row with the same TransferDetailID
                    // for this tenant. It uses the same extension and inventory requirements as
                    // the update.
                    viewCmd += LANTAVIAHelper.InsertSQL("LANTAVIATransfer", dic) + @"  #TempTrans a
                            LEFT JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.FromWarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            left JOIN LantaviaWarehouse f ON a.ToWarehouseCode=f.WarehouseCode   and a.TenantId=f.TenantId
                            WHERE b.TransferDetailID IS NULL and a.TenantId='" + TenantID + "' ";
                    #endregion
                    viewCmd += "DROP TABLE #TempTrans";
                    viewCmd += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIATransfer";
                    // A single Format fills {0} tenant ID, {1} ERP database, {2} extra columns and
                    // {3} ERP id. Any other brace in the batch, including one inside a config
                    // column name, would make Format throw.
                    viewCmd = String.Format(viewCmd, TenantID, erpName, addCol, erpid);
                    // The whole batch for one tenant is sent in one call.
                    LANTAVIAHelper.ExecuteDate(connectString, viewCmd);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

    }
}
