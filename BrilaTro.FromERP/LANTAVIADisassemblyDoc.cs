/*
 * Quartz job that copies unverified rows of cVouchType '14' from each work point's ERP
 * AssemVouch/AssemVouchs tables into LANTAVIADisassemblyDoc, along with the attribute combinations
 * they use in LANTAVIAExtension. The scheduled Execute takes a static lock and calls the
 * parameterless Execute. For each work point returned by LANTAVIAHelper.GetERPDB, that method
 * builds one T-SQL batch and runs it through LANTAVIAHelper.ExecuteDate. Within the batch, changed
 * rows are staged in a temp table and new extension keys are inserted first. Detail rows whose ERP
 * line has vanished are then deleted, existing lines are updated and new ones inserted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Quartz;

namespace BrilaTro.FromERP
{
    public class LANTAVIADisassemblyDoc : IJob
    {
        /// <summary>
        /// Static, so the lock in Execute(IJobExecutionContext) is shared by every instance of this
        /// class in the process, and two triggers cannot run the sync at the same time.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log =
           log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
            catch (Exception er)
            {
                // Errors are logged and not rethrown, so the scheduler sees the run as finished
                // normally.
                log.Error(er.ToString());
            }
        }

        /// <summary>
        /// 更新拆卸单到ICSDisassemblyDoc
        /// </summary>
        public void Execute()
        {
            try
            {
                string Conn = LANTAVIAHelper.GetConnectString();
                // The namespace is the job key passed to LANTAVIAHelper.Time, and timekey narrows
                // it to one work point.
                string jobkey = this.GetType().Namespace;

                DataTable PoList = LANTAVIAHelper.GetERPDB(Conn);

                foreach (DataRow dataRow in PoList.Rows)
                {
                    // Read again on each pass because the variable is overwritten by string.Format
                    // below; reusing the formatted value would lose the {0} slot for the next work
                    // point.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string workpointkey = dataRow["WorkPointCode"].ToString();
                    // Single quotes are doubled because this value goes inside '{0}' SQL literals,
                    // e.g. A'B becomes A''B; ERPDB is formatted with the unescaped code.
                    string workpointsql = workpointkey.Replace("'", "''");
                    // Example: work point 01 gives timekey LANTAVIADisassemblyDoc01.
                    string timekey = this.GetType().Name + workpointkey;
                    ERPDB = string.Format(ERPDB, workpointkey);

                    //拆卸单ICSDisassemblyDoc

                    string sql = @"SELECT  CAST(b.ID as VARCHAR(50)) AS EATTRIBUTE ,
		                                b.cAVCode AS DABDOCCode,
		                                b.cDepCode AS DepCode,
		                                ISNULL(a.cWhCode,'')  AS WHCode ,
                                        CAST(a.irowno as VARCHAR(50)) AS Sequence ,
		                                a.cInvCode AS InvCode ,
		                                a.iAVQuantity AS Quantity ,
		                                isnull(a.iAVNum,0)  as Amount,
                                   
		                                CASE WHEN a.bAVType='套件'THEN '1' ELSE '2' END AS DABDOCType,
		                                CASE WHEN ISNULL(b.cVerifyPerson  , '')='' THEN '1' ELSE '2' END AS Status,
		                                isnull(b.cMaker,'') as CreatePerson,
		                                b.dnmaketime as CreateDateTime,
		                                CAST(a.ID as VARCHAR(50)) AS DABDOCID ,
                                        CAST(a.autoID as VARCHAR(50)) AS DABDOCDetailID ,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME,
                                isnull(a.cItemCode,'') ProjectCode,isnull(a.cAVBatch,'') cBatch,'' version ,'' brand,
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
                                      ,  '{0}' as WorkPoint       
		                                INTO  #TempPickAssem
		                                FROM {1}.dbo.AssemVouchs a 
		                                INNER JOIN {1}.dbo.AssemVouch b ON a.ID = b.ID
                                        LEFT JOIN {1}.dbo.Inventory e ON a.cInvCode = e.cInvCode
		                                WHERE  ISNULL(b.cVerifyPerson,'')='' AND b.cVouchType='14'
		                                AND ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime

                               update #TempPickAssem set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPickAssem
		                                IF NOT EXISTS(SELECT * FROM #TempPickAssem)
		                                RETURN";
                    // The script uses @LastTime, which LANTAVIAHelper.Time is passed the job, site and
                    // temp table names to handle; the incremental window is therefore tracked per
                    // class name plus work point.
                    sql = LANTAVIAHelper.Time(jobkey, timekey, workpointkey, sql, "#TempPickAssem");

                    // The staging script above keeps only rows with no verifier, so Status is '1'
                    // for each. Free fields are blanked unless the item's bFreeN flag is 1, and a
                    // missing Inventory row also gives ''. Colspan joins fourteen parts with '~',
                    // e.g. project P1, batch B2 and nothing else gives P1~B2 followed by twelve
                    // '~'. When nothing changed since @LastTime, IF NOT EXISTS … RETURN ends the
                    // batch, so the insert, delete, update and drop steps appended below do not
                    // run.
                    Dictionary<string, string> MDFE = new Dictionary<string, string>();
                    // Keys are LANTAVIAExtension columns and values are SQL expressions over
                    // #TempExtension aliased as a; NEWID() gives each new row a fresh GUID.
                    MDFE.Add("ID", "NEWID()");
                    MDFE.Add("BatchCode", "a.cBatch");

                    MDFE.Add("version", "a.version");
                    MDFE.Add("brand", "a.brand");
                    MDFE.Add("ProjectCode", "a.ProjectCode");
                    MDFE.Add("cFree1", "a.cFree1");
                    MDFE.Add("cFree2", "a.cFree2");
                    MDFE.Add("cFree3", "a.cFree3");
                    MDFE.Add("cFree4", "a.cFree4");
                    MDFE.Add("cFree5", "a.cFree5");
                    MDFE.Add("cFree6", "a.cFree6");
                    MDFE.Add("cFree7", "a.cFree7");
                    MDFE.Add("cFree8", "a.cFree8");
                    MDFE.Add("cFree9", "a.cFree9");
                    MDFE.Add("cFree10", "a.cFree10");

                    // Colspan is copied as built in the staging table and becomes the key the
                    // detail update and insert join on.
                    MDFE.Add("Colspan", "a.Colspan");
                    MDFE.Add("MTIME", "GETDATE()");
                    MDFE.Add("MUSER", "'job'");
                    MDFE.Add("MUSERName", "'job'");
                    // '{0}' stays a placeholder until the final string.Format fills in the escaped
                    // work point.
                    MDFE.Add("WorkPoint", "'{0}'");
                    // Only combinations not yet stored for this work point are added: the
                    // concatenation rebuilt from #TempExtension columns is compared with stored
                    // Colspan, and WHERE b.Colspan IS NULL keeps the unmatched ones. This must
                    // precede the detail steps, which inner join LANTAVIAExtension and would drop
                    // lines whose combination had no row.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", MDFE) +
                        @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    sql += @"
";
                    // Detail rows for this work point whose DABDOCDetailID matches no autoID in
                    // AssemVouchs are collected and then deleted; LEN>0 leaves rows with an empty
                    // detail ID alone.
                    sql += @"--删除数据
                                --DELETE LANTAVIADisassemblyDoc WHERE DABDOCDetailID NOT IN (SELECT autoID FROM {1}.dbo.AssemVouchs ) AND LEN(DABDOCDetailID)>0
SELECT  a.DABDOCDetailID INTO #tableLANTAVIADisassemblyDoc
FROM LANTAVIADisassemblyDoc a With(NoLock)
LEFT JOIN {1}.dbo.[AssemVouchs] b With(NoLock) ON a.DABDOCDetailID=b.autoID
		WHERE a.WorkPoint='{0}' and b.autoID IS NULL     AND LEN(a.DABDOCDetailID)>0" + "\r\n" +
@"
	DELETE LANTAVIADisassemblyDoc 
	WHERE WorkPoint='{0}' and  DABDOCDetailID IN ( SELECT DABDOCDetailID from #tableLANTAVIADisassemblyDoc)" + "\r\n" +
@"
                                ";

                    // Keys are LANTAVIADisassemblyDoc columns, and values are expressions over
                    // #TempPickAssem (a) and LANTAVIAExtension (c).
                    Dictionary<string, string> MDE = new Dictionary<string, string>();
                    MDE.Add("DABDOCCode", "a.DABDOCCode");
                    MDE.Add("DepCode", "a.DepCode");
                    MDE.Add("WHCode", "a.WHCode");
                    MDE.Add("Sequence", "a.Sequence");
                    MDE.Add("InvCode", "a.InvCode");
                    MDE.Add("Quantity", "a.Quantity");
                    MDE.Add("Amount", "a.Amount");
                    MDE.Add("DABDOCType", "a.DABDOCType");
                    MDE.Add("Status", "a.Status");
                    MDE.Add("CreatePerson", "a.CreatePerson");
                    MDE.Add("CreateDateTime", "a.CreateDateTime");
                    MDE.Add("DABDOCID", "a.DABDOCID");
                    MDE.Add("DABDOCDetailID", "a.DABDOCDetailID");
                    MDE.Add("ExtensionID", "c.ID");
                    // Existing lines, matched on detail ID and work point, are refreshed in place,
                    // including their ExtensionID taken from the matching Colspan.
                    sql += LANTAVIAHelper.UpdateSQL("b", MDE) + @" #TempPickAssem a
                            INNER JOIN LANTAVIADisassemblyDoc b ON a.DABDOCDetailID=b.DABDOCDetailID  and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='{0}' ";

                    // The insert reuses the update's column mapping and extends it with a new
                    // GUID, a zero DABDOCQuantity and job audit fields.
                    MDE.Add("ID", "NEWID()");
                    MDE.Add("DABDOCQuantity", "0");

                    MDE.Add("MUSER", "'job'");
                    MDE.Add("MUSERName", "'job'");
                    // New lines keep the source's modify time, falling back to its make time,
                    // whereas extension rows are stamped with GETDATE().
                    MDE.Add("MTIME", "a.MTIME");
                    MDE.Add("WorkPoint", "'{0}'");
                    // Only staged lines with no existing row for this detail ID and work point are
                    // inserted.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIADisassemblyDoc", MDE) + @"  #TempPickAssem a
                            LEFT JOIN LANTAVIADisassemblyDoc b ON a.DABDOCDetailID=b.DABDOCDetailID  and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL  and a.WorkPoint='{0}' ";
                    // These drops run only when the batch was not ended early by the RETURN.
                    sql += @" DROP TABLE #TempPickAssem ";
                    sql += @"  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIADisassemblyDoc";



                    // Fills every {0} with the escaped work point and every {1} with the ERP
                    // database name across the whole accumulated batch.
                    sql = string.Format(sql, workpointsql, ERPDB);


                    // Runs once per work point; an exception here leaves the loop, so later work
                    // points are skipped until the next run.
                    LANTAVIAHelper.ExecuteDate(Conn, sql);
                }


            }
            catch (Exception er)
            {

                // Logged and swallowed, so the catch in the scheduled Execute never sees these
                // errors.
                log.Error(er.ToString());
            }
        }

    }


}
