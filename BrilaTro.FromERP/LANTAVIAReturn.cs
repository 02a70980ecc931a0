/*
 * Copies verified material-return rows from each plant's ERP database into LANTAVIAReturn. The
 * scheduler entry point takes a class-wide lock and calls the parameterless Execute, which builds
 * one SQL batch per plant: changed returns go into #Return, their distinct dimension combinations
 * into #TempExtension, and then come the extension insert, the delete of vanished details, the
 * update of known rows and the insert of new ones, in that order. Return rows are matched on
 * ReturnDetailID, the ERP detail AutoID, together with WorkPoint. Each return row is tied to its
 * LANTAVIAExtension row through the Colspan string.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using log4net;
using System.Reflection;

//退料
namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies material returns from each plant's ERP database into LANTAVIAReturn,
    /// adding custom accounting dimensions to LANTAVIAExtension first.
    /// </summary>
    public class LANTAVIAReturn : IJob
    {
        /// <summary>
        /// Static lock object shared by every instance of this job class, not by other job classes.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; errors are logged here and not passed back to the scheduler.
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
            // One try around the plant loop: an exception for one plant stops the plants after it
            // in this run.
            try
            {
                string ConnectionString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(ConnectionString);
                foreach (DataRow row in dt.Rows)
                {
                    // Re-read for each plant because formatting below replaces the template with
                    // the plant's database name.
                    string sourceDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = row["WorkPointCode"].ToString();

                    string jobName = this.GetType().Name + WorkPointCode;

                    sourceDB = string.Format(sourceDB, WorkPointCode);
                    // Sequence numbers the lines of each return code by descending inventory code:
                    // items A, B and C on one return get C=1, B=2, A=3. A free item is copied only
                    // when the inventory's matching bFree flag is 1, otherwise it is blank. Only
                    // returns with a handler and a dVeriDate at or after @LastTime are taken.
                    // MTIME prefers close date, then dmDate, then dVeriDate.
                    string sql = @"       
                                select a.cCODE as ReturnCode,
                                a.cdepcode as DepCode,
                                isnull(b.cwhcode,'') as WHCode ,
                                b.cinvcode  as InvCode,
                                b.iquantity as Quantity,
                                Row_Number() OVER (PARTITION BY cCODE ORDER BY b.cinvcode desc) as Sequence,
                                ISNULL(a.dCloseDate ,ISNULL(a.dmDate ,a.dVeriDate)) AS MTIME,
                                a.iStatus as Status,
                                a.cMaker as CreatePerson ,
                                a.dmDate as CreateDateTime,
                                a.ID as ReturnID,
                                b.AutoID as ReturnDetailID,
                                '' ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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
                                INTO #Return
                                from  {1}.dbo.HY_DZ_BorrowOutBack a
                                inner join {1}.dbo.HY_DZ_BorrowOutBacks  b on a.ID =b.ID 
                                LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                WHERE ISNULL(a.cHandler, '')<>'' AND a.dVeriDate >=@LastTime
update #Return set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #Return
                                        IF NOT EXISTS(SELECT * FROM #Return)
                                        RETURN";




                    // LANTAVIAHelper.Time wraps the query with the @LastTime handling for this job and
                    // plant, keyed by namespace plus class name plus plant code.
                    string batchSql = LANTAVIAHelper.Time(nameSpace, jobName, WorkPointCode, sql, "#Return");



                    #region 自定义核算维度
                    // Inserts each distinct dimension combination missing from LANTAVIAExtension for
                    // this plant, before the return rows need it. The update and insert below
                    // inner-join on Colspan, so a return whose combination is absent would be
                    // dropped.
                    Dictionary<string, string> paramExtension = new Dictionary<string, string>();
                    // NEWID() gives each new extension row a fresh key; existing rows keep theirs
                    // because only missing combinations are inserted.
                    paramExtension.Add("ID", "NEWID()");
                    paramExtension.Add("BatchCode", "a.cBatch");
                    paramExtension.Add("version", "a.version");
                    paramExtension.Add("brand", "a.brand");
                    paramExtension.Add("ProjectCode", "a.ProjectCode");
                    paramExtension.Add("cFree1", "a.cFree1");
                    paramExtension.Add("cFree2", "a.cFree2");
                    paramExtension.Add("cFree3", "a.cFree3");
                    paramExtension.Add("cFree4", "a.cFree4");
                    paramExtension.Add("cFree5", "a.cFree5");
                    paramExtension.Add("cFree6", "a.cFree6");
                    paramExtension.Add("cFree7", "a.cFree7");
                    paramExtension.Add("cFree8", "a.cFree8");
                    paramExtension.Add("cFree9", "a.cFree9");
                    paramExtension.Add("cFree10", "a.cFree10");
                    // Colspan joins 14 fields with '~' in the order ProjectCode, batch, version,
                    // brand, cFree1 to cFree10. A batch of B1 with every other field blank gives a
                    // string of 13 tildes with B1 between the first and second.
                    paramExtension.Add("Colspan", "a.Colspan");

                    // Stamped with the database time at insert, not with the ERP change time.
                    paramExtension.Add("MTIME", "GETDATE()");
                    paramExtension.Add("MUSER", "'job'");
                    paramExtension.Add("MUSERName", "'job'");
                    paramExtension.Add("WorkPoint", "'" + WorkPointCode + "'");

                    batchSql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", paramExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    #endregion


                    // Removes LANTAVIAReturn rows of this plant whose ERP detail row no longer exists.
                    // It runs only when #Return is non-empty, because of the RETURN above.
                    batchSql += @"--删除数据
                                --DELETE LANTAVIAReturn WHERE ReturnDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.HY_DZ_BorrowOutBacks)
SELECT  a.ReturnDetailID INTO #tableICSSDN
FROM LANTAVIAReturn a With(NoLock)
LEFT JOIN {1}.dbo.[HY_DZ_BorrowOutBacks] b With(NoLock) ON a.ReturnDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL 

	DELETE LANTAVIAReturn 
	WHERE WorkPoint='{0}' and  ReturnDetailID IN ( SELECT ReturnDetailID from #tableICSSDN)
                                ";


                    #region 修改退料


                    // Shared by the update and then the insert, so the insert carries all these
                    // columns plus the two added later.
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("ReturnCode", "a.ReturnCode");
                    param.Add("DepCode", "a.DepCode");
                    param.Add("WHCode", "a.WHCode");
                    param.Add("InvCode", "a.InvCode");
                    param.Add("Quantity", "a.Quantity");
                    // Amount is always written as 0 and is not taken from ERP.
                    param.Add("Amount", "0");
                    param.Add("Sequence", "a.Sequence");
                    param.Add("Status", "a.Status ");
                    param.Add("CreatePerson", "a.CreatePerson");
                    param.Add("CreateDateTime", "a.CreateDateTime");
                    param.Add("ReturnID", "a.ReturnID");
                    param.Add("ReturnDetailID", "a.ReturnDetailID");
                    // Points the return at the extension row of the same Colspan and plant; the
                    // extension insert above has to run first for this join to find it.
                    param.Add("ExtensionID", "c.ID");
                    param.Add("MUSER", "'job'");
                    param.Add("MUSERName", "'job'");
                    param.Add("WorkPoint", "'" + WorkPointCode + "'");
                    param.Add("MTIME", "a.MTIME");
                    // Overwrites every listed column of existing rows, including MUSER and
                    // MUSERName, with the values from this run.
                    batchSql += LANTAVIAHelper.UpdateSQL("LANTAVIAReturn", param) + @" #Return a
                            INNER JOIN LANTAVIAReturn b ON a.ReturnDetailID=b.ReturnDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + "' ";


                    #endregion

                    #region 新增退料

                    // Only new rows get an ID and a ReturnQuantity of 0; updates leave both as
                    // they are.
                    param.Add("ID", "NEWID()");
                    param.Add("ReturnQuantity", "0");
                    batchSql += LANTAVIAHelper.InsertSQL("LANTAVIAReturn", param) + @"  #Return a
                            LEFT JOIN LANTAVIAReturn b ON a.ReturnDetailID=b.ReturnDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.ReturnDetailID IS NULL and a.WorkPoint='" + WorkPointCode + @"' 
                            ";
                    #endregion
                    // Reached only when #Return had rows, since the early RETURN otherwise ends
                    // the batch before the other temp tables exist.
                    batchSql += @"DROP TABLE #Return";
                    batchSql += @"  DROP TABLE #TempExtension  DROP TABLE #tableICSSDN";
                    // {0} is the plant code and {1} the ERP database name in every fragment
                    // appended above.
                    batchSql = string.Format(batchSql, WorkPointCode, sourceDB);
                    LANTAVIAHelper.ExecuteDate(ConnectionString, batchSql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

    }
}
