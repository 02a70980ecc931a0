/*
 * Copies ERP stock-transfer request lines into LANTAVIATransferApplication for each plant row returned
 * by LANTAVIAHelper.GetERPDB. For each plant, one SQL batch is built as text and run in a single call.
 * The batch stages changed ERP lines in #TempTrans, registers new attribute combinations in
 * LANTAVIAExtension, deletes local lines whose ERP detail row is gone, then updates matched lines and
 * inserts new ones. The order matters: the update and insert inner-join LANTAVIAExtension, so they
 * would skip lines whose combination was not registered first. The {0} and {1} placeholders are
 * filled only at the end.
 */
using BrilaTro.FromERP.SAPGetINV;
using BrilaTro.FromERP.SAPGetINVZS;
using log4net;
using log4net.Config;
using Microsoft.Exchange.WebServices.Data;
using NPOI.SS.Formula.Functions;
using Quartz;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Transactions;
using static System.Collections.Specialized.BitVector32;
using ZWMS_SK_MARA = BrilaTro.FromERP.SAPGetINV.ZWMS_SK_MARA;
using ZWMS_SK_MARA1 = BrilaTro.FromERP.SAPGetINV.ZWMS_SK_MARA1;

namespace BrilaTro.FromERP
{
    public class LANTAVIATransferSQ : IJob
    {
        /// <summary>
        /// Static, so every instance of the job shares it and runs inside one process never
        /// overlap.
        /// </summary>
        private static object key=new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
 
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");

                    this.Execute();

                    log.Info("结束……………………………………………………………………");
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, so no exception reaches the scheduler.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Syncs every plant in turn; calling this directly bypasses the shared lock.
        /// </summary>
        public void Execute()
        {
            try
            {
                string strConn = LANTAVIAHelper.GetConnectString();

                string strNameSpace = this.GetType().Namespace;
                System.Data.DataTable dt = LANTAVIAHelper.GetERPDB(strConn);
                // Each row is one plant; its WorkPointCode selects the ERP database, the sync key
                // and every WorkPoint filter.
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    try
                    {

                    // The configured ERPDB value is a format template whose {0} takes the plant
                    // code, giving each plant its own ERP database name.
                    string erpDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string cWorkPoint = dr["WorkPointCode"].ToString();
                    string cKey = this.GetType().Name + cWorkPoint;
                    // Single quotes are doubled because this value is pasted into SQL string
                    // literals, e.g. plant A'B becomes 'A''B'.
                    string cWorkPointSql = cWorkPoint.Replace("'", "''");

                    erpDB = string.Format(erpDB, cWorkPoint);
                    //获取时间点
                    string sqlTransfer = @"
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
                                        FROM {1}.dbo.ST_AppTransVouch a 
                                        INNER JOIN {1}.dbo.ST_AppTransVouchs b ON a.cTVCode = b.cTVCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        WHERE  ISNULL(a.dnmodifytime, a.dnmaketime)>=@LastTime
  update #TempTrans set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempTrans
                                        IF NOT EXISTS(SELECT * FROM #TempTrans)
                                        RETURN";

                    // cKey joins the class name and plant code, so each plant gets its own key
                    // here. The staging keeps ERP lines whose modify time, or make time if never
                    // modified, is at or after @LastTime. It builds Colspan by joining fourteen
                    // attributes with '~': project P1, batch B7 and everything else empty gives
                    // P1~B7 followed by twelve '~'. A free field counts only when the item's
                    // bFreeN flag is 1.
                    sqlTransfer = LANTAVIAHelper.Time(strNameSpace, cKey, cWorkPoint, sqlTransfer, "#TempTrans");

                    //插入新数据


                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // Keys are LANTAVIAExtension columns and values are the SQL expressions that fill
                    // them; ID gets a fresh GUID per new combination.
                    dic.Add("ID", "NEWID()");
                    dic.Add("BatchCode", "a.cBatch");
                    dic.Add("version", "a.version");
                    dic.Add("brand", "a.brand");
                    dic.Add("ProjectCode", "a.ProjectCode");
                    dic.Add("cFree1", "a.cFree1");
                    dic.Add("cFree2", "a.cFree2");
                    dic.Add("cFree3", "a.cFree3");
                    dic.Add("cFree4", "a.cFree4");
                    dic.Add("cFree5", "a.cFree5");
                    dic.Add("cFree6", "a.cFree6");
                    dic.Add("cFree7", "a.cFree7");
                    dic.Add("cFree8", "a.cFree8");
                    dic.Add("cFree9", "a.cFree9");
                    dic.Add("cFree10", "a.cFree10");
                    dic.Add("Colspan", "a.Colspan");
                    dic.Add("MTIME", "GETDATE()");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");
                    dic.Add("WorkPoint", "'" + cWorkPointSql + "'");

                    // Inserts only combinations this plant lacks: the left join rebuilds the
                    // Colspan text from #TempExtension and keeps unmatched rows. Because
                    // #TempExtension was filled with a distinct select, a combination shared by
                    // many lines is inserted once.
                    sqlTransfer += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Collects this plant's local lines whose TransferDetailID matches no ERP
                    // autoID, then deletes them. This text follows the staging's IF NOT EXISTS ...
                    // RETURN, so deletions run only when some ERP line changed.
                    sqlTransfer += @"--删除数据
                               -- DELETE LANTAVIATransferApplication where ISNULL(TransferDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.ST_AppTransVouchs ) 

SELECT  ISNULL(a.TransferDetailID,'') TransferDetailID INTO #tableLANTAVIATransfer
FROM LANTAVIATransferApplication a With(NoLock)
LEFT JOIN {1}.dbo.[ST_AppTransVouchs] b With(NoLock) ON ISNULL(a.TransferDetailID,'')=b.autoID
		WHERE a.WorkPoint='{0}' and b.autoID IS NULL  

	DELETE LANTAVIATransferApplication 
	WHERE WorkPoint='{0}' and  ISNULL(TransferDetailID,'') IN ( SELECT TransferDetailID from #tableLANTAVIATransfer)

                                ";
                    sqlTransfer += "\r\n";

                    //更新数据
                    Dictionary<string, string> dicUpdate = new Dictionary<string, string>();
                    // The UPDATE and the INSERT below share this map; ExtensionID comes from the
                    // LANTAVIAExtension row (alias c) with the matching Colspan.
                    dicUpdate.Add("TransferNO", "a.TransferNO");
                    dicUpdate.Add("Sequence", "a.Sequence");
                    dicUpdate.Add("FromWarehouseCode", "a.FromWarehouseCode");
                    dicUpdate.Add("ToWarehouseCode", "a.ToWarehouseCode");
                    dicUpdate.Add("Status", "a.Status");
                    dicUpdate.Add("InvCode", "a.InvCode");
                    dicUpdate.Add("Quantity", "a.Quantity");
                    dicUpdate.Add("Amount", "a.Amount");
                    dicUpdate.Add("Type", "a.Type");
                    dicUpdate.Add("Memo", "a.Memo");
                    dicUpdate.Add("CreateDateTime", "a.CreateDateTime");
                    dicUpdate.Add("CreatePerson", "a.CreatePerson");
                    dicUpdate.Add("TransferID", "a.TransferID");
                    dicUpdate.Add("TransferDetailID", "a.TransferDetailID");
                    dicUpdate.Add("ExtensionID", "c.ID");
                    dicUpdate.Add("MUSER", "'job'");
                    dicUpdate.Add("MUSERNAME", "'job'");
                    dicUpdate.Add("WorkPoint", "'" + cWorkPointSql + "'");
                    dicUpdate.Add("MTIME", "a.MTIME");

                    sqlTransfer += "\r\n";

                    // Updates this plant's existing lines matched on TransferDetailID; the inner
                    // join to LANTAVIAExtension skips any line whose combination has no row.
                    sqlTransfer += LANTAVIAHelper.UpdateSQL("b", dicUpdate) + @" #TempTrans a
                            INNER JOIN LANTAVIATransferApplication b ON a.TransferDetailID=b.TransferDetailID    and a.WorkPoint=b.WorkPoint
                              inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + cWorkPointSql + @"' ";
                    // These two are added only after the UPDATE text is built, so updates never
                    // replace ID or reset TransferQuantity; new lines start at 0.
                    dicUpdate.Add("ID", "newid()");
                    dicUpdate.Add("TransferQuantity", "0");

                    sqlTransfer += "\r\n";
                    sqlTransfer += LANTAVIAHelper.InsertSQL("LANTAVIATransferApplication", dicUpdate) + @"  #TempTrans a
                            LEFT JOIN LANTAVIATransferApplication b ON a.TransferDetailID=b.TransferDetailID    and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.WorkPoint=c.WorkPoint
                            WHERE b.TransferDetailID IS NULL and a.WorkPoint='" + cWorkPointSql + "' ";

                    sqlTransfer += @"DROP TABLE #TempTrans";
                    sqlTransfer += @"  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIATransfer";

                    // Fills every {0} with the escaped plant code and every {1} with the plant's
                    // ERP database name; any other brace in the SQL text would make string.Format
                    // throw.
                    sqlTransfer = string.Format(sqlTransfer, cWorkPointSql, erpDB);
                    LANTAVIAHelper.ExecuteDate(strConn, sqlTransfer);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception outside the per-plant work is logged here; each plant's own
                // exception is logged inside the loop and the remaining plants still run.
                log.Error(ex.ToString());
            }
        }


    }
}
