/*
 * Execute(context) takes a static lock and calls Execute(), which loops over the work points from
 * GetERPDB and sends one SQL batch for each. Each batch stages changed return lines in
 * #TempPOArrive and computes a Colspan key there. It then adds missing LANTAVIAExtension rows from
 * #TempExtension and deletes target rows whose ERP line is gone. Last, it updates existing rows
 * and inserts new ones, each linked to its extension row. The staging query keeps only records
 * whose modify time, or make time when unmodified, is at or after @LastTime.
 */
using Quartz;
using System;
using System.Linq;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies purchase return lines from the ERP database into LANTAVIAPurchaseReceive,
    /// one work point at a time. Only rows with negative quantity, the ordinary purchase business
    /// type and no handler are taken.
    /// </summary>
    public class LANTAVIAPurchaseReceive : IJob
    {
        /// <summary>
        /// Static, so all instances of this job class share one lock object, and runs in the same
        /// process are serialized.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Exceptions are logged and swallowed, so Quartz sees every run as finished.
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
        /// The catch sits outside the loop, so a failure at one work point skips the work points
        /// after it for this run.
        /// </summary>
        public void Execute()
        {
            try
            {

                string ConnectString = @LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                System.Data.DataTable dt = LANTAVIAHelper.GetERPDB(ConnectString);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = dr["WorkPointCode"].ToString();
                    // Appending the work point gives Time a separate class name for each work
                    // point.
                    string ClassName = this.GetType().Name + WorkPoint;
                    erpDb = string.Format(erpDb, WorkPoint);
                    // The CAST gives Colspan a width of 500 so the later UPDATE has room for the
                    // joined key. That UPDATE wraps every part in ISNULL, so a null part becomes
                    // an empty segment. Every staged row gets RCVQuantity 0 and Status '1'.
                    string sql = @"  SELECT CAST(a.Autoid AS NVARCHAR(50)) AS ERPAutoid,
                                        b.cCode AS RCVCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
										b.cSource  as SourceCode,
                                        CAST(f.irowno AS NVARCHAR(50)) as SourceSequence,
										a.cInvCode AS InvCode,
										a.iQuantity AS Quantity,
                                        isnull(a.iNum,0) as Amount,
										0 as RCVQuantity,
										 b.cWhCode AS WhCode,
										 --b.bredvouch as Type,
										  '1' as Status,
										  b.cMaker  as  CreatePerson,
										  b.dnmaketime as CreateDateTime,
										  a.ID as RCVID,
										  a.AutoID as RCVDetailID,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME,
										  isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
 ,  '{0}' as WorkPoint   
                                         INTO #TempPOArrive
                                        FROM {1}.dbo.RdRecords01 a 
                                        INNER JOIN {1}.dbo.RdRecord01 b ON a.ID = b.ID
                                        LEFT JOIN {1}.dbo.Department c ON b.cDepCode = c.cDepCode
                                        LEFT JOIN {1}.dbo.Vendor d ON b.cVenCode = d.cVenCode
                                        LEFT JOIN {1}.dbo.PO_Podetails e ON a.iPOsID = e.ID
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.PU_ArrivalVouchs f on a.iArrsId=f.Autoid
                                        WHERE ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime AND b.cBusType IN ('普通采购') AND a.iQuantity<0 AND ISNULL(b.cHandler, '')=''

                                          update #TempPOArrive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPOArrive
                                        IF NOT EXISTS(SELECT * FROM #TempPOArrive)
                                        RETURN";

                    // The temp table name tells LANTAVIAHelper.Time which table it tracks. @LastTime
                    // comes from the text it adds.
                    sql = LANTAVIAHelper.Time(nameSpace, ClassName, WorkPoint, sql, "#TempPOArrive");
                    // Colspan is copied from the key already stored in #TempExtension instead of
                    // being rebuilt here.
                    System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
                    dictionary.Add("ID", "NEWID()");
                    dictionary.Add("BatchCode", "a.cBatch");
                    dictionary.Add("version", "a.version");
                    dictionary.Add("brand", "a.brand");
                    dictionary.Add("ProjectCode", "a.ProjectCode");
                    dictionary.Add("cFree1", "a.cFree1");
                    dictionary.Add("cFree2", "a.cFree2");
                    dictionary.Add("cFree3", "a.cFree3");
                    dictionary.Add("cFree4", "a.cFree4");
                    dictionary.Add("cFree5", "a.cFree5");
                    dictionary.Add("cFree6", "a.cFree6");
                    dictionary.Add("cFree7", "a.cFree7");
                    dictionary.Add("cFree8", "a.cFree8");
                    dictionary.Add("cFree9", "a.cFree9");
                    dictionary.Add("cFree10", "a.cFree10");
                    dictionary.Add("Colspan", "a.Colspan");
                    dictionary.Add("MTIME", "GETDATE()");
                    dictionary.Add("MUSER", "'job'");
                    dictionary.Add("MUSERName", "'job'");
                    dictionary.Add("WorkPoint", "'" + WorkPoint + "'");
                    // Inserts from the distinct #TempExtension rows whose rebuilt key and work
                    // point have no LANTAVIAExtension row yet.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dictionary) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // The line break keeps the delete section on its own line after the insert.
                    sql += "\r\n";
                    // Deletes rows at this work point whose non-empty RCVDetailID has no Autoid in
                    // RdRecords01. The check runs against all of RdRecords01, not only the
                    // negative lines staged above. It runs only when the early RETURN did not
                    // fire.
                    sql += @"--删除数据
                              --  DELETE LANTAVIAPurchaseReceive WHERE RCVDetailID NOT IN  (SELECT Autoid FROM {1}.dbo.RdRecords01)  AND LEN(RCVDetailID)>0

SELECT  a.RCVDetailID INTO #tableLANTAVIAPurchaseReceive
FROM LANTAVIAPurchaseReceive a With(NoLock)
LEFT JOIN {1}.dbo.[RdRecords01] b With(NoLock) ON a.RCVDetailID=b.Autoid
		WHERE a.WorkPoint='{0}' and b.Autoid IS NULL   AND LEN(a.RCVDetailID)>0

	DELETE LANTAVIAPurchaseReceive 
	WHERE WorkPoint='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAPurchaseReceive)

";
                    System.Collections.Generic.Dictionary<string, string> dictionary2 = new System.Collections.Generic.Dictionary<string, string>();
                    dictionary2.Add("RCVCode", "a.RCVCode");
                    dictionary2.Add("Sequence", "a.Sequence");
                    dictionary2.Add("SourceCode", "a.SourceCode");
                    dictionary2.Add("SourceSequence", "a.SourceSequence");
                    dictionary2.Add("InvCode", "a.InvCode");
                    // The staged rows all have negative quantities, so ABS stores them as
                    // positive: -5 becomes 5.
                    dictionary2.Add("Quantity", "ABS(a.Quantity)");
                    dictionary2.Add("Amount", "a.Amount");
                    dictionary2.Add("WHCode", "a.WHCode");
                    dictionary2.Add("RCVDetailID", "a.RCVDetailID");
                    dictionary2.Add("RCVID", "a.RCVID");
                    dictionary2.Add("CreateDateTime", "a.CreateDateTime");
                    dictionary2.Add("CreatePerson", "a.CreatePerson");
                    dictionary2.Add("Status", "a.Status");
                    // ExtensionID comes from the joined extension row c, so the update and the
                    // insert both need that join to find a match.
                    dictionary2.Add("ExtensionID", "c.ID");
                    dictionary2.Add("MTIME", "a.MTIME");
                    // The value is unquoted, so the expression is the number 2, not text.
                    dictionary2.Add("Type", "2");
                    // Updates target rows matched on RCVDetailID and work point, and only those
                    // whose Colspan has an extension row.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", dictionary2) + @" #TempPOArrive a
                            INNER JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPoint + @"' ";

                    // These keys are added after UpdateSQL has used the map, so they apply to
                    // inserts only. Existing rows keep their RCVQuantity, while new rows start at
                    // the staged 0. Dictionary.Add throws if any of these keys was already added
                    // above.
                    dictionary2.Add("MUSER", "'job'");
                    dictionary2.Add("MUSERName", "'job'");
                    dictionary2.Add("WorkPoint", "'" + WorkPoint + "'");
                    dictionary2.Add("ID", "NewID()");
                    dictionary2.Add("RCVQuantity", "a.RCVQuantity");
                    sql += "\r\n";
                    // Inserts staged rows that have no target row with the same RCVDetailID at
                    // this work point and that do have an extension row.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAPurchaseReceive", dictionary2) + @"  #TempPOArrive a
                            LEFT JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE b.RCVDetailID IS NULL and a.WorkPoint='" + WorkPoint + @"' ";                    
                    // The trailing space of the previous literal keeps DROP apart from the WHERE
                    // clause.
                    sql += "DROP TABLE #TempPOArrive";
                    sql += "  DROP TABLE #TempExtension DROP TABLE #tableLANTAVIAPurchaseReceive";
                    // Replaces {0} with the work point and {1} with the ERP database across all
                    // appended text, helper output included.
                    sql = string.Format(
                          sql, WorkPoint, erpDb);
                    // The batch runs in one call, so its temp tables stay visible from creation to
                    // the final DROP.
                    LANTAVIAHelper.ExecuteDate(ConnectString, sql);

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
               
            }
        }
    }
}
