/*
 * Copies transfer-in lines from the ERP into LANTAVIATransfer as Type '1' rows, with one batch per
 * work point. Execute takes the WorkPointCode of each row from LANTAVIAHelper.GetERPDB and builds
 * a batch. The batch fills #TempTrans with changed, approved transfer-in lines of the organization
 * with that code and adds unseen attribute combinations to LANTAVIAExtension. It then deletes rows
 * whose ERP line is gone, updates existing rows and inserts new ones. The batch is formatted with
 * the work point code and database name, then executed. Each work point has its own catch, so a
 * failure is logged and the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Quartz;
using log4net;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIATransfer_MisaRel : IJob
    {
        /// <summary>
        /// Shared by all instances, so scheduled runs never overlap within the process.
        /// </summary>
        private static readonly object key = new object();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; exceptions are logged and not rethrown.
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
        public void Execute()
        {
            try
            {
                string constr = LANTAVIAHelper.GetConnectString();
                // Passed as the job name, with the key, to LANTAVIAHelper.Time.
                var name = GetType().Namespace;
                foreach (DataRow drWorkPoint in LANTAVIAHelper.GetERPDB(constr).Rows)
                {
                    // Scoped to one work point, so an exception is logged and the next work point
                    // still runs.
                    try
                    {
                    // The template is formatted with the work point code, not a tenant id, giving
                    // the database name that prefixes the ERP tables.
                    var strERPDBKEY = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var strWordPointCode = drWorkPoint["WorkPointCode"].ToString();
                    // Class name plus work point code, so each work point gets its own key in
                    // LANTAVIAHelper.Time.
                    var strJobKey = GetType().Name + strWordPointCode;
                    strERPDBKEY = string.Format(strERPDBKEY, strWordPointCode);
                    // FromWarehouseCode is the subline's out warehouse (A6) and ToWarehouseCode is
                    // the line's in warehouse (A3). Project and lot come from the subline. With no
                    // DISTINCT, a line with several sublines gives several rows with the same
                    // TransferDetailID. Only approved documents of the organization whose Code is
                    // {0} and that changed on or after @LastTime are read, and RETURN leaves the
                    // batch when none are found.
                    var strInsertSQL = @"
                                        SELECT A1.DocNo AS TransferNO,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        A6.Code AS FromWarehouseCode,
                                        --d.LocationCode as FromLocationCode,
                                        A3.Code AS ToWarehouseCode,
                                        '1' AS Status,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        A2.StoreUOMQty AS Quantity,
                                        0 as Amount,
                                        '1' AS Type,
                                        A14.Memo as Memo,
                                        A1.CreatedBy as CreatePerson,
                                        A1.CreatedOn as CreateDateTime,
                                        A1.ID as TransferID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS TransferDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        isnull(A12.Code,'') ProjectCode,isnull(A5.LotInfo_LotCode,'') cBatch,'' version ,'' brand,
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
                                        ,A13.Code as WorkPoint   
                                        INTO  #TempTrans
                                        FROM {1}.dbo.InvDoc_TransferIn A1
                                        LEFT JOIN {1}.dbo.InvDoc_TransINLine A2 ON A2.TransferIn=A1.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh A3 ON A2.TransInWh=A3.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.InvDoc_TransINSubLine A5 ON A2.ID=A5.TransINLine
                                        LEFT JOIN {1}.dbo.CBO_Wh A6 ON A5.TransOutWh=A6.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh_Trl A7 ON A7.ID = A6.ID AND A7.SysMLFlag='zh-CN'
                                        LEFT JOIN {1}.dbo.Base_Organization A8 ON A1.Org=A8.ID
                                        LEFT JOIN {1}.dbo.[CBO_Project] as A11 on (A2.[Project] = A11.[ID])  
                                        LEFT JOIN {1}.dbo.[CBO_Project] as A12 on (A5.[Project] = A12.[ID]) 
                                        LEFT JOIN {1}.dbo.Base_Organization A13 ON A1.Org=A13.ID
                                        LEFT JOIN {1}.dbo.InvDoc_TransferIn_Trl A14 ON A14.ID=A1.ID
                                        where ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime and A1.Status=1 AND A13.Code='{0}' 

                                update #TempTrans set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempTrans
                                        IF NOT EXISTS(SELECT * FROM #TempTrans)
                                        RETURN";
                    // Handed over with {0} and {1} still unformatted; they are filled only at the
                    // end.
                    strInsertSQL = LANTAVIAHelper.Time(name, strJobKey, strWordPointCode, strInsertSQL, "#TempTrans");
                    // Each new combination gets a NEWID() key and the work point code as a
                    // literal.
                    Dictionary<string, string> Extension2 = new Dictionary<string, string>();
                    Extension2.Add("ID", "NEWID()");
                    Extension2.Add("BatchCode", "a.cBatch");
                    Extension2.Add("version", "a.version");
                    Extension2.Add("brand", "a.brand");
                    Extension2.Add("ProjectCode", "a.ProjectCode");
                    Extension2.Add("cFree1", "a.cFree1");
                    Extension2.Add("cFree2", "a.cFree2");
                    Extension2.Add("cFree3", "a.cFree3");
                    Extension2.Add("cFree4", "a.cFree4");
                    Extension2.Add("cFree5", "a.cFree5");
                    Extension2.Add("cFree6", "a.cFree6");
                    Extension2.Add("cFree7", "a.cFree7");
                    Extension2.Add("cFree8", "a.cFree8");
                    Extension2.Add("cFree9", "a.cFree9");
                    Extension2.Add("cFree10", "a.cFree10");
                    Extension2.Add("Colspan", "a.Colspan");
                    Extension2.Add("MTIME", "GETDATE()");
                    Extension2.Add("MUSER", "'job'");
                    Extension2.Add("MUSERName", "'job'");
                    Extension2.Add("WorkPoint", "'" + strWordPointCode + "'");

                   

                    // Inserts only Colspan values that have no LANTAVIAExtension row in this work
                    // point.
                    strInsertSQL = strInsertSQL + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", Extension2) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // The -- lines are SQL comments. The rest deletes this work point's rows whose
                    // TransferDetailID, with NULL read as '', matches no InvDoc_TransINLine ID; no
                    // Type filter applies here.
                    strInsertSQL += @"--删除数据
                               -- DELETE LANTAVIATransfer where ISNULL(TransferDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.TransVouchs ) 

                                SELECT  ISNULL(a.TransferDetailID,'') TransferDetailID INTO #tableLANTAVIATransfer
                                FROM LANTAVIATransfer a With(NoLock)
                                LEFT JOIN {1}.dbo.[InvDoc_TransINLine] b With(NoLock) ON ISNULL(a.TransferDetailID,'')=b.ID
	                                WHERE a.WorkPoint='{0}' and b.ID IS NULL  

                                DELETE LANTAVIATransfer 
                                WHERE WorkPoint='{0}' and  ISNULL(TransferDetailID,'') IN ( SELECT TransferDetailID from #tableLANTAVIATransfer)

                                ";
                    strInsertSQL += "\r\n";
                    // Keys name LANTAVIATransfer columns and values read #TempTrans (a) and
                    // LANTAVIAExtension (c). The audit columns get 'job' and the line's
                    // modification time.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    
                    dic.Add("TransferNO", "a.TransferNO");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("FromWarehouseCode", "a.FromWarehouseCode");
                    dic.Add("ToWarehouseCode", "a.ToWarehouseCode");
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
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERNAME", "'job'");
                    dic.Add("WorkPoint", "'" + strWordPointCode + "'");
                    dic.Add("MTIME", "a.MTIME");
                    strInsertSQL += "\r\n";
                    // Existing rows are matched by TransferDetailID and work point, and the inner
                    // join skips a line whose Colspan has no extension row.
                    strInsertSQL = strInsertSQL + LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempTrans a
                            INNER JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.WorkPoint=b.WorkPoint
                              inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + strWordPointCode + @"' ";
                    // Added after the update text is built, so only inserted rows get a new ID and
                    // TransferQuantity 0.
                    dic.Add("ID", "newid()");
                    dic.Add("TransferQuantity", "0");

                    strInsertSQL += "\r\n";
                    // Inserts lines that have no row with that TransferDetailID in the work point,
                    // under the same extension join as the update.
                    strInsertSQL = strInsertSQL + LANTAVIAHelper.InsertSQL("LANTAVIATransfer", dic) + @"  #TempTrans a
                            LEFT JOIN LANTAVIATransfer b ON a.TransferDetailID=b.TransferDetailID    and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan     and a.WorkPoint=c.WorkPoint
                            WHERE b.TransferDetailID IS NULL and a.WorkPoint='" + strWordPointCode + @"' ";
                    strInsertSQL += "DROP TABLE #TempTrans";
                    strInsertSQL += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIATransfer";
                    // Only {0} (work point code) and {1} (database name) are supplied. If the
                    // batch contains {2} or higher, or an undoubled literal brace, Format throws
                    // FormatException.
                    strInsertSQL = string.Format(strInsertSQL, strWordPointCode, strERPDBKEY);
                    // A single call runs the work point's whole batch.
                    LANTAVIAHelper.ExecuteDate(constr, strInsertSQL);
                    }
                    catch (Exception exPoint)
                    {
                        log.Error(exPoint.ToString());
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
