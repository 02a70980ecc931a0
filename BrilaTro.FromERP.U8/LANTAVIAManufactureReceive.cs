/*
 * Copies production receipt lines from each work point's ERP database into the local
 * LANTAVIAManufactureReceive table on a Quartz schedule. The parameterless Execute loops over the
 * work points returned by LANTAVIAHelper.GetERPDB and builds one SQL script per work point. Each
 * script stages changed ERP rows in temp tables, adds any new extension rows, deletes local rows
 * whose ERP line is gone, then updates matching rows and inserts the rest. The script is run
 * against the local connection through LANTAVIAHelper.ExecuteDate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz entry point; it serialises runs and logs any failure instead of rethrowing it.
    /// </summary>
    public class LANTAVIAManufactureReceive : IJob

{
        /// <summary>
        /// Static, so every instance of this job in the process shares one lock and overlapping
        /// firings run one after another.
        /// </summary>
        private static object key = new object();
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
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Any exception from one work point is caught by the single outer catch, so the loop stops
        /// and the remaining work points wait for the next run.
        /// </summary>
        public void  Execute()
        {
            try
            {
                string LANTAVIAConnectStr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                foreach (DataRow workpoint in LANTAVIAHelper.GetERPDB(LANTAVIAConnectStr).Rows)
                {
                    // The configured ERPDB value is a format template, and {0} is filled with the
                    // work point code to give the ERP database name used as {1} in the script.
                    string LANTAVIAFromERPConnectStr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = workpoint["WorkPointCode"].ToString();
                    string icsjobname = this.GetType().Name + WorkPointCode;
                    LANTAVIAFromERPConnectStr = string.Format(LANTAVIAFromERPConnectStr, WorkPointCode);

                    // Type and Status are '1' for a non-negative quantity and '2' for a negative
                    // one, and the quantity is later stored as ABS. cFree1 to cFree10 keep a value
                    // only where the inventory flags that free field as used. Only rows whose
                    // modify time, or make time, is at or after @LastTime and whose cHandler is
                    // empty are staged. If nothing qualifies, RETURN ends the whole batch, so none
                    // of the later statements run.
                    string sql = @"  SELECT CAST(a.Autoid AS NVARCHAR(50)) AS ERPAutoid,
                                        b.cCode AS RCVCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
										b.cMPoCode  as SourceCode,
                                        CAST(e.SortSeq AS NVARCHAR(50)) as SourceSequence,
										a.cInvCode AS InvCode,
										a.iQuantity AS Quantity,
                                        isnull(a.iNum,0) as Amount,
										0 as RCVQuantity,
										 b.cWhCode AS WhCode,
										  CASE WHEN a.iQuantity>=0 THEN '1' ELSE '2' END AS Type,
                                         CASE WHEN a.iQuantity>=0 THEN '1' ELSE '2' END AS Status,
										  b.cMaker  as  CreatePerson,
										  b.dnmaketime as CreateDateTime,
										  a.ID as RCVID,
										  a.AutoID as RCVDetailID,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME,
										  isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN a.cFree1 ELSE '' END) as cFree1,
                                (case WHEN inv.bFree2=1 THEN a.cFree2 ELSE '' END) as cFree2,
                                (case WHEN inv.bFree3=1 THEN a.cFree3 ELSE '' END) as cFree3,
                                (case WHEN inv.bFree4=1 THEN a.cFree4 ELSE '' END) as cFree4,
                                (case WHEN inv.bFree5=1 THEN a.cFree5 ELSE '' END) as cFree5,
                                (case WHEN inv.bFree6=1 THEN a.cFree6 ELSE '' END) as cFree6,
                                (case WHEN inv.bFree7=1 THEN a.cFree7 ELSE '' END) as cFree7,
                                (case WHEN inv.bFree8=1 THEN a.cFree8 ELSE '' END) as cFree8,
                                (case WHEN inv.bFree9=1 THEN a.cFree9 ELSE '' END) as cFree9,
                                (case WHEN inv.bFree10=1 THEN a.cFree10 ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as WorkPoint
                                         INTO #TempMFR
                                         FROM {1}.dbo.rdrecords10 a 
                                        INNER JOIN {1}.dbo.rdrecord10 b ON a.ID = b.ID
										left join {1}.dbo.mom_orderdetail e on a.iMPoIds =e.MoDId
                                        LEFT JOIN {1}.dbo.Department c ON b.cDepCode = c.cDepCode
                                        LEFT JOIN {1}.dbo.Vendor d ON b.cVenCode = d.cVenCode
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        WHERE ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime AND ISNULL(b.cHandler, '')=''

                                          update #TempMFR set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempMFR
                                        IF NOT EXISTS(SELECT * FROM #TempMFR)
                                        RETURN";

                //添加时间点
                sql = LANTAVIAHelper.Time(nameSpace, icsjobname, WorkPointCode, sql, "#TempMFR");

                #region "扩展维度"
                // Column-to-expression map for new LANTAVIAExtension rows; each row gets a fresh
                // NEWID() and the current time.
                Dictionary<string, string> valueTE = new Dictionary<string, string>();
                valueTE.Add("ID", "NEWID()");
                valueTE.Add("BatchCode", "a.cBatch");
                valueTE.Add("version", "a.version");
                valueTE.Add("brand", "a.brand");
                valueTE.Add("ProjectCode", "a.ProjectCode");
                valueTE.Add("cFree1", "a.cFree1");
                valueTE.Add("cFree2", "a.cFree2");
                valueTE.Add("cFree3", "a.cFree3");
                valueTE.Add("cFree4", "a.cFree4");
                valueTE.Add("cFree5", "a.cFree5");
                valueTE.Add("cFree6", "a.cFree6");
                valueTE.Add("cFree7", "a.cFree7");
                valueTE.Add("cFree8", "a.cFree8");
                valueTE.Add("cFree9", "a.cFree9");
                valueTE.Add("cFree10", "a.cFree10");
                valueTE.Add("Colspan", "a.Colspan");
                valueTE.Add("MTIME", "GETDATE()");
                valueTE.Add("MUSER", "'job'");
                valueTE.Add("MUSERName", "'job'");
                valueTE.Add("WorkPoint", "'" + WorkPointCode + "'");


                // Inserts only the extension combinations whose Colspan is not yet stored for this
                // work point. This has to run before the receive update and insert, because both
                // inner join LANTAVIAExtension and would otherwise skip rows.
                sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", valueTE) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.Colspan=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                // The line break keeps the next generated statement from running into the WHERE
                // clause above.
                sql += "\r\n";
                #endregion

                // Removes local rows for this work point whose RCVDetailID no longer matches any
                // AutoID in the ERP rdrecords10. Rows with an empty RCVDetailID are left alone.
                // The leading DELETE line is only a SQL comment, but it still passes through
                // string.Format.
                sql += @"--删除数据
                                --DELETE LANTAVIAManufactureReceive WHERE RCVDetailID NOT IN (SELECT Autoid FROM {1}.dbo.rdrecords10)  AND LEN(RCVDetailID)>0

SELECT  a.RCVDetailID INTO #tableLANTAVIAManufactureReceive
FROM LANTAVIAManufactureReceive a With(NoLock)
LEFT JOIN {1}.dbo.[rdrecords10] b With(NoLock) ON a.RCVDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   AND LEN(RCVDetailID)>0

	DELETE LANTAVIAManufactureReceive 
	WHERE WorkPoint='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAManufactureReceive)

";

                #region "转入单数据"
                // This map is used first for the UPDATE and then extended for the INSERT, so the
                // keys added later never change existing rows. Adding a key that is already
                // present would throw.
                Dictionary<string, string> value = new Dictionary<string, string>();
                value.Add("RCVCode", "a.RCVCode");
                value.Add("Sequence", "a.Sequence");
                value.Add("SourceCode", "a.SourceCode");
                value.Add("SourceSequence", "a.SourceSequence");
                value.Add("InvCode", "a.InvCode");
                value.Add("Quantity", "ABS(a.Quantity)");
                value.Add("Amount", "a.Amount");
                value.Add("WHCode", "a.WHCode");
                value.Add("RCVDetailID", "a.RCVDetailID");
                value.Add("RCVID", "a.RCVID");
                value.Add("CreateDateTime", "a.CreateDateTime");
                value.Add("CreatePerson", "a.CreatePerson");
                value.Add("Status", "a.Status");
                value.Add("ExtensionID", "c.ID");
                value.Add("MTIME", "a.MTIME");
                value.Add("Type", "a.Type");
                // Updates rows that already exist for the same RCVDetailID and work point, and
                // links them to the extension row whose Colspan matches.
                sql += LANTAVIAHelper.UpdateSQL("b", value) + @" #TempMFR a
                            INNER JOIN LANTAVIAManufactureReceive b ON a.RCVDetailID=b.RCVDetailID   and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";
                // Audit fields, the work point and a new ID are set only on insert, so later
                // updates do not change them.
                value.Add("MUSER", "'job'");
                value.Add("MUSERName", "'job'");
                value.Add("WorkPoint", "'" + WorkPointCode + @"'");
                value.Add("ID", "NewID()");
                sql += "\r\n";
                // Inserts staged lines with no local row for the same RCVDetailID and work point,
                // which the LEFT JOIN detects as b.RCVID IS NULL.
                sql += LANTAVIAHelper.InsertSQL("LANTAVIAManufactureReceive", value) + @"  #TempMFR a
                            LEFT JOIN LANTAVIAManufactureReceive b ON a.RCVDetailID=b.RCVDetailID   and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE b.RCVID IS NULL and a.WorkPoint='" + WorkPointCode + @"' ";
                #endregion

                sql += " DROP TABLE #TempMFR ";

                sql += @"  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAManufactureReceive";
                // In the finished script, {0} becomes the work point code and {1} the ERP database
                // name. Any other literal brace in the SQL would make string.Format throw.
                sql = string.Format(sql, WorkPointCode, LANTAVIAFromERPConnectStr);
                // Runs the whole script, temp table drops included, as one batch on the local
                // connection.
                LANTAVIAHelper.ExecuteDate(LANTAVIAConnectStr, sql);
                }
            }catch(Exception e)
            {
                // Logged here and not rethrown, so the outer Execute sees a normal return and
                // still logs its end marker.
                log.Error(e.ToString());
            }
        }
    }
}
