/*
 * Copies stock transfer lines for production material requisitions from each site's ERP database
 * into ICSMOApply, using one generated T-SQL batch per site. Execute(context) serializes runs and
 * logs the start and end of each run. The parameterless Execute then loops over the sites returned
 * by LANTAVIAHelper.GetERPDB. For each site the batch stages changed lines in #TempPick, adds missing
 * attribute combinations to LANTAVIAExtension, deletes the site's records whose ERP line is gone,
 * updates matching records and inserts the rest. That order matters, because the update and the
 * insert both join LANTAVIAExtension to fill ExtensionID.
 */
using log4net;
using Quartz;
using System;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class ICSMOApply : IJob
    {
        /// <summary>
        /// Static, so every instance of this job in the process shares one lock, and a second
        /// trigger waits until the running pass ends.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// Logger named after the declaring type, which reflection finds in the static initializer.
        /// </summary>
        private static ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point. Failures are logged and not rethrown, so the scheduler sees every
        /// run as finished.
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
        /// Builds and runs one batch per site. Each site has its own try, so an error on one
        /// site is logged and the sites after it are still synced.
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
                    // The ERPDB setting is a format pattern with {0} standing for the site code: a
                    // pattern "ERP_{0}" with site "01" gives "ERP_01". It is read again on each
                    // row because DBName is overwritten by the formatted value.
                    string DBName = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workPointCode = r["WorkPointCode"].ToString();
                    // Per-job, per-site key for LANTAVIAHelper.Time: "ICSMOApply" plus site "01" gives
                    // "ICSMOApply01".
                    var keyName = this.GetType().Name + workPointCode;
                    DBName = string.Format(DBName, workPointCode);
                    // {0} is the site code and {1} the ERP database name. Both are filled by the
                    // single string.Format at the end, so later fragments may use them too, and no
                    // literal brace may appear in the text. Only lines with a handler, the shown
                    // cSource value and a first non-null verify, modify or make time at or after
                    // @LastTime are staged. The quantity is rounded up when both inventory flags
                    // are '1', so 2.3 becomes 3. Colspan joins the attributes with '~'. If nothing
                    // is staged, RETURN ends the batch before any write or delete.
                    string SQL = @"SELECT  CAST(b.ID as VARCHAR(50)) AS ApplyID ,
                                        b.cCode AS ApplyCode ,
                                        CAST(a.AutoID as VARCHAR(50)) AS ApplyDetailID ,
                                        CAST(a.irowno as VARCHAR(50)) AS Sequence ,
                                        ISNULL(a.cmocode,'') AS SourceCode ,
                                        a.imoseq AS SourceSequence ,
                                        
                                        ISNULL(a.cInvCode,'')  AS InvCode ,
                                        CASE WHEN e.bCutMantissa='1' AND e.bKCCutMantissa='1' THEN CEILING(a.iQuantity) ELSE a.iQuantity END  AS Quantity ,
                                        a.fOutQuantity AS DemandQuantity,
                                        ISNULL(a.cWhCode,'')  AS WHCode ,
                                        e.cComUnitCode AS ComUnitCode ,
                                        '2' AS Status ,
                                        b.cMaker AS MUSER ,
                                        '' AS MUSERName ,
                                        b.dModifyDate AS VoucherDate ,
                                        b.cMaker as CreatePerson,
                                        b.dnmaketime as CreateDateTime,
                                        ISNULL(b.dnverifytime,ISNULL(b.dnmodifytime, b.dnmaketime)) AS MTIME ,
                                        '1' AS MoveType ,
                                        '' AS ORDERNO ,
                                        '' AS DepCode,
                                isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
                                (case WHEN e.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN e.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN e.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN e.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN e.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN e.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN e.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN e.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN e.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN e.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as WorkPoint
                                        INTO  #TempPick
                                        FROM {1}.dbo.MaterialAppVouchs a 
                                        INNER JOIN {1}.dbo.MaterialAppVouch b ON a.ID = b.ID	          
                                        LEFT JOIN {1}.dbo.mom_orderdetail c ON a.iMPoIds = c.MoDId 
                                        LEFT JOIN {1}.dbo.mom_order d ON c.MoId  = d.MoId
                                        LEFT JOIN {1}.dbo.Inventory e ON a.cInvCode = e.cInvCode
                                        WHERE  ISNULL(b.cHandler,'')<> ''and b.cSource='生产订单'
                                        AND ISNULL(b.dnverifytime,ISNULL(b.dnmodifytime, b.dnmaketime))>=@LastTime
  update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // The per-site key and the staged table name go to LANTAVIAHelper.Time, whose
                    // returned script is extended below.
                    SQL = LANTAVIAHelper.Time(nameSpace, keyName, workPointCode, SQL, "#TempPick");
                    System.Collections.Generic.Dictionary<string, string> para = new System.Collections.Generic.Dictionary<string, string>();
                    // Columns for new LANTAVIAExtension rows: one row per distinct combination, each
                    // with a fresh GUID and 'job' as the modifying user.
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
                    // A combination is added only when no LANTAVIAExtension row of the same site has
                    // that Colspan. The join rebuilds the key from the staged columns, which are
                    // already '' rather than NULL, so the concatenation is never NULL.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", para) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // Removes site records whose ApplyDetailID no longer matches any ERP line
                    // AutoID, and skips empty IDs. The check covers all of the site's records, not
                    // only the staged ones.
                    SQL += @"--删除数据
                              --  DELETE ICSMOApply WHERE ApplyDetailID  IN (SELECT ApplyDetailID FROM ICSMOApply a left join {1}.dbo.MaterialAppVouchs b on a.ApplyDetailID=b.AutoID where b.AutoID is null) AND LEN(ApplyDetailID)>0

SELECT  a.ApplyDetailID INTO #tableICSMOApply
FROM ICSMOApply a With(NoLock)
LEFT JOIN {1}.dbo.[MaterialAppVouchs] b With(NoLock) ON a.ApplyDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   AND LEN(a.ApplyDetailID)>0

	DELETE ICSMOApply 
	WHERE WorkPoint='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSMOApply)

                                ";
                    // Fresh dictionary holding the column list shared by the update and, with two
                    // more entries, by the insert. ExtensionID comes from alias c, the
                    // LANTAVIAExtension row that matches the line's Colspan.
                    para = new System.Collections.Generic.Dictionary<string, string>();
                    para.Add("ApplyCode", "a.ApplyCode");
                    para.Add("Sequence", "a.Sequence");
                    para.Add("SourceCode", "a.SourceCode");
                    para.Add("SourceSequence", "a.SourceSequence");
                    para.Add("InvCode", "a.InvCode");
                    para.Add("Quantity", "a.Quantity");
                    para.Add("Amount", "0");                     
                    para.Add("WHCode", "a.WHCode");
                    para.Add("Type", "1");
                    para.Add("Status", "a.Status");
                    para.Add("CreatePerson", "a.CreatePerson");
                    para.Add("CreateDateTime", "a.CreateDateTime");
                    para.Add("ApplyID", "a.ApplyID");
                    para.Add("ApplyDetailID", "a.ApplyDetailID");
                    para.Add("ExtensionID", "c.ID");
                    para.Add("MUSER", "a.MUSER");
                    para.Add("MUSERName", "a.MUSERName");
                    para.Add("MTIME", "a.MTIME");
                    para.Add("WorkPoint", "'" + workPointCode + "'");
                    // Existing records are matched on ApplyDetailID and site. Because of the inner
                    // join to LANTAVIAExtension, a line is written only when its combination exists,
                    // and the insert above makes sure it does.
                    SQL += LANTAVIAHelper.UpdateSQL("b", para) + @" #TempPick a
                            INNER JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + workPointCode + "' ";

                    // These entries are added only after UpdateSQL is built. That way updates keep
                    // each record's ID and issued quantity, while new records get a GUID and zero.
                    para.Add("ID", "NEWID()");
                    para.Add("IssueQuantity", "'0'");
                    // Inserts staged lines that have no record for the same ApplyDetailID and
                    // site. Lines just updated already have one, so each line is either updated or
                    // inserted, never both.
                    SQL += LANTAVIAHelper.InsertSQL("ICSMOApply", para) + @"  #TempPick a
                            LEFT JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + workPointCode + "' ";

                    SQL += " DROP TABLE #TempPick ";
                    SQL += "  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";
                    // With site "01" and database "ERP_01", every {0} and {1} is replaced,
                    // including those in the delete fragment.
                    SQL = string.Format(SQL, workPointCode, DBName);
                    // The whole batch runs in one call, so the temp tables stay visible to all of
                    // its statements.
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
