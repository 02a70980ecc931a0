/*
 * Copies ERP stock transfer lines from each site's database into LANTAVIATransfer, building and running
 * one T-SQL batch per site. A static lock serializes runs of the job. The parameterless Execute
 * walks the site list from LANTAVIAHelper.GetERPDB and formats the ERP database name for each site.
 * Each batch stages changed transfer lines in #TempTrans and registers new attribute combinations
 * in LANTAVIAExtension. It then deletes the site's records whose ERP detail line no longer exists,
 * updates matching records and inserts new ones, in that order, because ExtensionID is looked up
 * by Colspan.
 */
using log4net;
using Quartz;
using System;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class LANTAVIATransfer : IJob
    {
        /// <summary>
        /// Shared by all instances, so overlapping triggers of this job in one process run one
        /// after another.
        /// </summary>
        private static object key = new object();
        private static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point that logs start and end. Exceptions are only logged, so the scheduler
        /// never sees a failed run.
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
        /// Each site has its own try, so an exception on one site is logged and the remaining sites
        /// still run.
        /// </summary>
        public void Execute()
        {
            try
            {
                var connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connectString);
                foreach (DataRow r in dt.Rows)
                {
                    try
                    {
                    // The pattern is read again on each iteration because DBName is overwritten
                    // with the formatted name, e.g. "ERP_{0}" becomes "ERP_01" for site "01".
                    string DBName = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workPointCode = r["WorkPointCode"].ToString();
                    // Key for LANTAVIAHelper.Time made from the type name and site, e.g.
                    // "LANTAVIATransfer01".
                    var keyName = this.GetType().Name + workPointCode;
                    DBName = string.Format(DBName, workPointCode);
                    // Stages every transfer line whose modify time, or else make time, is at or
                    // after @LastTime; there is no other filter. Status and Type are both '1'
                    // while the voucher has no verifier and '2' once it has one. Amount falls back
                    // to 0, and the batch value comes from cMoLotCode. Free attributes are kept
                    // only where the item enables them. Colspan joins project, batch, version,
                    // brand and the ten free values with '~'. #TempExtension keeps each distinct
                    // combination once. An empty stage ends the batch at RETURN, so nothing is
                    // written or deleted.
                    string SQL = @"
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
 ,  '{0}' as WorkPoint   
                                        INTO  #TempTrans
                                        FROM {1}.dbo.TransVouch a 
                                        INNER JOIN {1}.dbo.TransVouchs b ON a.cTVCode = b.cTVCode
                                        --inner join LANTAVIAWarehouse c on a.cOWhCode= c.WarehouseCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        --inner join LANTAVIALocation d on c.ID=d.WHID
                                        WHERE  ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime
  update #TempTrans set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempTrans
                                        IF NOT EXISTS(SELECT * FROM #TempTrans)
                                        RETURN";
                    // Passes the script, the staged table name and the per-site key to
                    // LANTAVIAHelper.Time and continues with the script it returns.
                    SQL = LANTAVIAHelper.Time(nameSpace, keyName, workPointCode, SQL, "#TempTrans");
                    System.Collections.Generic.Dictionary<string, string> para = new System.Collections.Generic.Dictionary<string, string>();
                    // New LANTAVIAExtension rows get a GUID, the staged attribute values and 'job' as
                    // the modifying user.
                    para.Add("ID", "NEWID()");
                    para.Add("BatchCode", "a.cBatch");
                    para.Add("version", "a.version");
                    para.Add("brand", "a.brand");
                    para.Add("ProjectCode", "a.ProjectCode");
                    para.Add("cFree1", "a.cFree1");
                    para.Add("cFree2", "a.cFree2");
                    para.Add("cFree3", "a.cFree3");
                    para.Add("cFree4", "a.cFree4");
                    para.Add("cFree5", "a.cFree5");
                    para.Add("cFree6", "a.cFree6");
                    para.Add("cFree7", "a.cFree7");
                    para.Add("cFree8", "a.cFree8");
                    para.Add("cFree9", "a.cFree9");
                    para.Add("cFree10", "a.cFree10");
                    para.Add("Colspan", "a.Colspan");
                    para.Add("MTIME", "GETDATE()");
                    para.Add("MUSER", "'job'");
                    para.Add("MUSERName", "'job'");
                    para.Add("WorkPoint", "'" + workPointCode + "'");
                    // Only combinations missing for this site are inserted, matched by rebuilding
                    // the '~' key from the staged columns against Colspan.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", para) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Deletes the site's records whose TransferDetailID has no matching ERP
                    // autoID. Unlike the requisition job there is no length filter, so a null ID
                    // enters both the lookup and the delete as ''.
                    SQL += @"--删除数据
                               -- DELETE LANTAVIATransfer where ISNULL(TransferDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.TransVouchs ) 

SELECT  ISNULL(a.TransferDetailID,'') TransferDetailID INTO #tableLANTAVIATransfer
FROM LANTAVIATransfer a With(NoLock)
LEFT JOIN {1}.dbo.[TransVouchs] b With(NoLock) ON ISNULL(a.TransferDetailID,'')=b.autoID
		WHERE a.WorkPoint='{0}' and b.autoID IS NULL  

	DELETE LANTAVIATransfer 
	WHERE WorkPoint='{0}' and  ISNULL(TransferDetailID,'') IN ( SELECT TransferDetailID from #tableLANTAVIATransfer)

                                ";
                    // Newline separators keep the next generated statement apart from the text
                    // before it.
                    SQL += @"
";
                    // Column list for the update. The insert reuses it after two more entries are
                    // added, and ExtensionID comes from the matching LANTAVIAExtension row, alias c.
                    para = new System.Collections.Generic.Dictionary<string, string>();
                    para.Add("TransferNO", "a.TransferNO");
                    para.Add("Sequence", "a.Sequence");
                    para.Add("FromWarehouseCode", "a.FromWarehouseCode");
                    para.Add("ToWarehouseCode", "a.ToWarehouseCode");
                    para.Add("Status", "a.Status");
                    para.Add("InvCode", "a.InvCode");
                    para.Add("Quantity", "a.Quantity");
                    para.Add("Amount", "a.Amount");
                    para.Add("Type", "a.Type");
                    para.Add("Memo", "a.Memo");
                    para.Add("CreateDateTime", "a.CreateDateTime");
                    para.Add("CreatePerson", "a.CreatePerson");
                    para.Add("TransferID", "a.TransferID");
                    para.Add("TransferDetailID", "a.TransferDetailID");
                    para.Add("ExtensionID", "c.ID");
                    // Updated and inserted records always carry 'job' as the modifying user,
                    // unlike the requisition job, which copies the ERP maker.
                    para.Add("MUSER", "'job'");
                    para.Add("MUSERNAME", "'job'");
                    para.Add("WorkPoint", "'" + workPointCode + "'");
                    para.Add("MTIME", "a.MTIME");
                    SQL += @"
";
                    // Updates the site's records whose TransferDetailID matches a staged line. The
                    // inner join to LANTAVIAExtension requires the combination to exist, which the
                    // earlier insert ensures.
                    SQL += LANTAVIAHelper.UpdateSQL("b", para) + @" #TempTrans a
                            INNER JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.WorkPoint=b.WorkPoint
                              inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + workPointCode + "' ";

                    // Added after UpdateSQL was built, so only new records get a GUID and a zero
                    // transferred quantity, and existing values stay untouched.
                    para.Add("ID", "newid()");
                    para.Add("TransferQuantity", "0");
                    SQL += @"
";
                    // Inserts staged lines that have no record with the same TransferDetailID and
                    // site, so a line updated above is not inserted again.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIATransfer", para) + @"  #TempTrans a
                            LEFT JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.WorkPoint=c.WorkPoint
                            WHERE b.TransferDetailID IS NULL and a.WorkPoint='" + workPointCode + "' ";
                    SQL += @"DROP TABLE #TempTrans";
                    SQL += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIATransfer";
                    // Replaces {0} with the site code and {1} with the ERP database name
                    // everywhere, including the delete fragment.
                    SQL = string.Format(SQL, workPointCode, DBName);
                    // Sends the whole script in one call, so the temp tables remain visible to
                    // each statement until they are dropped.
                    LANTAVIAHelper.ExecuteDate(connectString, SQL);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
