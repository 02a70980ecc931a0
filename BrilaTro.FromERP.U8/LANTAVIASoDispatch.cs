/*
 * Copies shipment lines and customer return receipt lines for each work point from the ERP
 * database into the local ICSSDN table, as a Quartz job run under a static lock. Execute() builds
 * one SQL script per work point and runs it with ExecuteDate. The script gathers changed lines
 * into #TempSO and registers each new combination of project, batch and free attributes in
 * LANTAVIAExtension. It then deletes ICSSDN rows whose ERP line is gone, updates existing rows and
 * inserts new ones. Rows are matched on SDNDetailID and WorkPoint, and each links to its extension
 * row through the tilde-joined Colspan key.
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
    public class LANTAVIASoDispatch : IJob
    {
        /// <summary>
        /// Static, so overlapping triggers of this job wait for the run in progress.
        /// </summary>
        private static readonly object key = new object();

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
        public void Execute()
        {
            try
            {
                // Errors before or while building a work point's script reach the outer catch and
                // end the whole run; only errors from ExecuteDate are caught per work point.
                string constr = LANTAVIAHelper.GetConnectString();
                var name = GetType().Namespace;
                foreach (DataRow drWorkPoint in LANTAVIAHelper.GetERPDB(constr).Rows)
                {
                    // The template is read again for each work point so its {0} placeholder is
                    // still there; e.g. X_{0} with code 01 gives X_01.
                    var strERPDBKEY = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var strWordPointCode = drWorkPoint["WorkPointCode"].ToString();
                    // Per-work-point job key handed to Time together with the namespace.
                    var strJobKey = GetType().Name + strWordPointCode;
                    strERPDBKEY = string.Format(strERPDBKEY, strWordPointCode);
                    // The first branch takes shipment lines (SM_Ship status 2) as Type 1, and the
                    // second takes return receipt lines (PM_Receivement type 2, status 3) as Type
                    // 2. Both select the same columns so UNION ALL lines them up, and both limit
                    // the organisation code to this work point. Translation tables are joined on
                    // their zh-CN row. The shipment branch uses the current time as ArriveDate
                    // when ShipConfirmDate is null. Only rows with MTIME at or after @LastTime are
                    // kept.
                    var strInsertSQL = @"SELECT * into #TempSO FROM (
                                        SELECT A1.DocNo AS SDNCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        ISNULL(A2.SONo,'') AS SOCode,
                                        CAST(A2.SrcDocLineNo AS NVARCHAR(50)) AS SOSequence,
                                        A3.Code AS CusCode,
                                        A4.Name AS CusName,
                                        '1' AS Type,
                                        A5.Code AS InvCode,
                                        A7.Code AS WHCode,
                                        A2.ShipQtyInvAmount AS Quantity,
                                        0 as Amount,
                                        A1.CreatedBy AS CreatePerson,
                                        A1.CreatedOn  as CreateDateTime,
                                        '2' AS Status,
                                        CAST(A1.ID AS NVARCHAR(50)) AS SDNID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS SDNDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        isnull(A1.ShipConfirmDate,getdate()) AS ArriveDate,
                                isnull(A13.Code,'') ProjectCode,isnull(A2.LotInfo_LotCode,'') cBatch, ''  version ,'' brand,
                                '' as cFree1,
                                '' as cFree2,
                                '' as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                '' as EATTRIBUTE1
                                ,A11.Code as WorkPoint
                                FROM {1}.dbo.SM_Ship A1
                                LEFT JOIN {1}.dbo.SM_ShipLine A2 ON A2.Ship=A1.ID
                                LEFT JOIN {1}.dbo.CBO_Customer A3 ON A1.OrderBy_Customer=A3.ID
                                LEFT JOIN {1}.dbo.CBO_Customer_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_ItemMaster A5 ON A2.ItemInfo_ItemID=A5.ID
                                LEFT JOIN {1}.dbo.CBO_ItemMaster_Trl A6 ON A6.ID = A5.ID AND A6.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Wh A7 ON A2.WH=A7.ID
                                LEFT JOIN {1}.dbo.CBO_Wh_Trl A8 ON A8.ID = A7.ID AND A8.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_UOM A9 ON A2.InvUom=A9.ID
                                LEFT JOIN {1}.dbo.Base_UOM_Trl A10 ON A10.ID = A9.ID AND A10.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A11 ON A1.Org=A11.ID
                                LEFT JOIN {1}.dbo.Base_Organization_Trl A12 ON A12.ID = A11.ID AND A12.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Project A13 ON A2.Project=A13.ID
                                WHERE A1.Status=2  AND A11.Code='{0}'
                                UNION ALL
                                SELECT A1.DocNo AS SDNCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(10)) AS Sequence,
                                        A2.SrcDoc_SrcDocNo AS SOCode,
                                        CAST(A2.SrcDoc_SrcDocLineNo AS NVARCHAR(50)) AS SOSequence,
                                        A1.RtnCustomer_Code AS CusCode,
                                        A1.RtnCustomer_ShortName AS CusName,
                                        '2' AS Type,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        A6.Code AS WHCode,
                                        A2.ArriveQtyPU  AS Quantity,
                                        0 as Amount,
                                        A1.CreatedBy  AS CreatePerson,
                                        A1.CreatedOn  as CreateDateTime,
                                        '2' AS Status,
                                        CAST(A1.ID AS NVARCHAR(50)) AS SDNID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS SDNDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        A2.ArrivedTime AS ArriveDate,
                                isnull(A12.Code,'') ProjectCode,isnull(A13.LotCode,'') cBatch, ''  version ,'' brand,
                                '' as cFree1,
                                '' as cFree2,
                                '' as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                '' as EATTRIBUTE1
                                ,A10.Code as WorkPoint       
                                FROM {1}.dbo.PM_Receivement A1
                                LEFT JOIN {1}.dbo.PM_RcvLine A2 ON A2.Receivement=A1.ID
                                LEFT JOIN {1}.dbo.PM_RcvLine_Trl A3 ON A2.ID=A3.ID AND A3.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.PM_RcvDocType A4 ON A1.RcvDocType=A4.ID
                                LEFT JOIN {1}.dbo.PM_RcvDocType_Trl A5 ON A5.ID = A4.ID AND A5.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Wh A6 ON A2.Wh=A6.ID
                                LEFT JOIN {1}.dbo.CBO_Wh_Trl A7 ON A7.ID = A6.ID AND A7.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_UOM A8 ON A2.PriceUOM=A8.ID
                                LEFT JOIN {1}.dbo.Base_UOM_Trl A9 ON A9.ID = A8.ID AND A9.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A10 ON A1.Org=A10.ID
                                LEFT JOIN {1}.dbo.Base_Organization_Trl A11 ON A11.ID = A10.ID AND A11.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Project A12 ON A2.Project=A12.ID
                                LEFT JOIN {1}.dbo.Lot_LotMaster A13 ON A2.InvLot=A13.ID
                                WHERE A1.ReceivementType=2 AND A1.Status=3 AND A10.Code='{0}'
                                ) t
                                where t.MTIME>=@LastTime

                                  update #TempSO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempSO

                                        IF NOT EXISTS(SELECT * FROM #TempSO)
                                        RETURN";
                    // @LastTime is not declared in this text; Time gets the job key, work point
                    // and #TempSO, and its result becomes the script. As written, the RETURN ends
                    // the batch when #TempSO is empty, so none of the statements appended below
                    // run.
                    strInsertSQL = LANTAVIAHelper.Time(name, strJobKey, strWordPointCode, strInsertSQL, "#TempSO");

                    // Column map for new LANTAVIAExtension rows: keys are target columns, values
                    // are SQL expressions over #TempExtension a, with BatchCode taken from cBatch.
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
                    // Colspan is the fourteen attributes joined by '~' in a fixed order.
                    // ProjectCode P1, cBatch B7 and the rest empty give P1~B7~~~~~~~~~~~~, so
                    // lines with equal attributes share one extension row.
                    Extension2.Add("Colspan", "a.Colspan");
                    Extension2.Add("MTIME", "GETDATE()");
                    Extension2.Add("MUSER", "'job'");
                    Extension2.Add("MUSERName", "'job'");
                    Extension2.Add("WorkPoint", "'" + strWordPointCode + "'");
         

                    // The join rebuilds the key from the separate columns, which matches the
                    // stored Colspan because every part is non-null in #TempExtension. This insert
                    // must come before the ICSSDN statements, whose inner join to
                    // LANTAVIAExtension would otherwise drop lines with a new combination.
                    strInsertSQL = strInsertSQL + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", Extension2) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Collects the SDNDetailID of each local row for this work point whose
                    // shipment line (Type 1) or receipt line (Type 2) no longer exists in the ERP
                    // tables, then deletes those rows. The ERP ID is cast to text so it compares
                    // with the stored value.
                    strInsertSQL += @"--删除数据
                               -- DELETE ICSSDN WHERE SDNDetailID NOT IN  (SELECT CAST(AutoID as VARCHAR) FROM {1}.dbo.DispatchLists)
                                
                                SELECT * INTO #tableICSSDN FROM(
                                SELECT  a.SDNDetailID FROM ICSSDN a With(NoLock)
                                LEFT JOIN {1}.dbo.[SM_ShipLine] b With(NoLock) ON a.SDNDetailID=CAST(b.ID as VARCHAR)
	                            WHERE a.WorkPoint='{0}' AND a.Type='1' and b.ID IS NULL
                                UNION ALL 
                                SELECT  a.SDNDetailID FROM ICSSDN a With(NoLock)
                                LEFT JOIN {1}.dbo.[PM_RcvLine] b With(NoLock) ON a.SDNDetailID=CAST(b.ID as VARCHAR)
	                            WHERE a.WorkPoint='{0}' AND a.Type='2' and b.ID IS NULL
                                ) SDN

                                DELETE ICSSDN 
                                WHERE WorkPoint='{0}' and  SDNDetailID IN ( SELECT SDNDetailID from #tableICSSDN)

";
                    // Columns refreshed on existing rows; ExtensionID points each line at the
                    // LANTAVIAExtension row found through Colspan.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("SDNCode", "a.SDNCode");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("SOCode", "a.SOCode");
                    dic.Add("SOSequence", "a.SOSequence");
                    dic.Add("CusCode", "a.CusCode");
                    dic.Add("CusName", "a.CusName");
                    dic.Add("Type", "a.Type");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("WHCode", "a.WHCode");
                    dic.Add("ArriveDate", "a.ArriveDate");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("EATTRIBUTE1", "a.EATTRIBUTE1");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("Status", "a.Status");
                    dic.Add("SDNID", "a.SDNID");
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("SDNDetailID", "a.SDNDetailID");
                    // Existing rows matched on SDNDetailID and WorkPoint are overwritten with the
                    // ERP values. MTIME, ID, SDNQuantity and the MUSER columns are added to the
                    // map only after this, so the update leaves them unchanged.
                    strInsertSQL = strInsertSQL + LANTAVIAHelper.UpdateSQL("ICSSDN", dic) + @" #TempSO a
                            INNER JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + strWordPointCode + @"' ";
                    // From here on the map serves only the insert: new rows get a fresh ID,
                    // SDNQuantity 0 and job as the user.
                    dic.Add("MTIME", "a.MTIME");
                    dic.Add("ID", "NEWID()");
                    dic.Add("SDNQuantity", "0");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERNAME", "'job'");
                    dic.Add("WorkPoint", "'" + strWordPointCode + "'");
                    // Only #TempSO lines with no local match are inserted, so this insert and the
                    // update above cover separate rows.
                    strInsertSQL = strInsertSQL + LANTAVIAHelper.InsertSQL("ICSSDN", dic) + @"  #TempSO a
                            LEFT JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.SDNDetailID IS NULL and a.WorkPoint='" + strWordPointCode + @"' 
                            ";
                    strInsertSQL += " DROP TABLE #TempSO";
                    // The three temp tables are created earlier in the same batch and are dropped
                    // at its end.
                    strInsertSQL += " DROP TABLE #TempExtension DROP TABLE #tableICSSDN";
                    // Puts the work point code in {0} and the ERP database name in {1} across the
                    // whole script, appended parts included.
                    strInsertSQL = string.Format(strInsertSQL, strWordPointCode, strERPDBKEY);
                    try
                    {
                        LANTAVIAHelper.ExecuteDate(constr, strInsertSQL);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged with the work point code, and the loop goes on to
                        // the next work point.
                        log.Error(strWordPointCode + ":" + ex.ToString());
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
