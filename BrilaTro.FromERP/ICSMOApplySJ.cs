/*
 * Copies approved material requisition lines from each plant's ERP database into the local
 * ICSMOApply table. Execute(context) runs the work under a static lock and calls Execute(), which
 * loops over the plant rows and builds one T-SQL batch per plant on the local connection. Each
 * batch stages changed lines in #TempPick and adds any new attribute combination to LANTAVIAExtension.
 * It then deletes local lines whose ERP line is gone, updates lines already present and inserts
 * the rest. The order matters because the update and insert inner join LANTAVIAExtension to get
 * ExtensionID.
 */
using BrilaTro.FromERP;
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;
namespace BrilaTro.FromERP
{
    public class ICSMOApplySJ : IJob
    {
        /// <summary>
        /// Static, so every instance of this job in the process shares one lock and two runs never
        /// overlap.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The try covers the whole plant loop, so an exception for one plant is logged and the
        /// plants after it are not processed in this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string ConnString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable WorkPoint = LANTAVIAHelper.GetERPDB(ConnString);
                foreach (DataRow item in WorkPoint.Rows)
                {
                    string ERPDB1 = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string _WorkPoint = item["WorkPointCode"].ToString();
                    // The class name joined with the plant code, e.g. ICSMOApplySJ and WP01 give
                    // ICSMOApplySJWP01, so each plant passes its own value to LANTAVIAHelper.Time.
                    string flag = this.GetType().Name + _WorkPoint;
                    // The configured ERPDB value is a format string whose {0} takes the plant
                    // code, so each plant reads its own ERP database; it is re-read every pass so
                    // the unformatted template is used each time.
                    ERPDB1 = string.Format(ERPDB1, _WorkPoint);

                    #region 领料申请
                    // Stages lines whose header has a handler and no cSource, and whose verify
                    // time (else modify, else make time) is at or after @LastTime. Quantity is
                    // rounded up only when both mantissa flags on the item are '1', e.g. 2.3
                    // becomes 3. Each cFreeN is kept only when the item's bFreeN is 1, and an
                    // unmatched item blanks all ten. If #TempPick is empty, RETURN ends the batch
                    // there and nothing appended later runs.
                    string sql = @"SELECT  CAST(b.ID as VARCHAR(50)) AS ApplyID ,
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
                                        LEFT JOIN {1}.dbo.Inventory e ON a.cInvCode = e.cInvCode
                                        WHERE  ISNULL(b.cHandler,'')<> ''and b.cSource is null
                                        AND ISNULL(b.dnverifytime,ISNULL(b.dnmodifytime, b.dnmaketime))>=@LastTime
  update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    sql = LANTAVIAHelper.Time(nameSpace, flag, _WorkPoint, sql, "#TempPick");
                    // Inserts each combination not yet in LANTAVIAExtension for this plant. Colspan
                    // joins ProjectCode, batch, version, brand and cFree1 to cFree10 with '~';
                    // project P1 and batch B7 with everything else empty give P1~B7 followed by
                    // twelve tildes.
                    Dictionary<string, string> distionary1 = new Dictionary<string, string>();
                    distionary1.Add("ID", "NEWID()");
                    distionary1.Add("BatchCode", "a.cBatch");
                    distionary1.Add("version", "a.version");
                    distionary1.Add("brand", "a.brand");
                    distionary1.Add("ProjectCode", "a.ProjectCode");
                    distionary1.Add("cFree1", "a.cFree1");
                    distionary1.Add("cFree2", "a.cFree2");
                    distionary1.Add("cFree3", "a.cFree3");
                    distionary1.Add("cFree4", "a.cFree4");
                    distionary1.Add("cFree5", "a.cFree5");
                    distionary1.Add("cFree6", "a.cFree6");
                    distionary1.Add("cFree7", "a.cFree7");
                    distionary1.Add("cFree8", "a.cFree8");
                    distionary1.Add("cFree9", "a.cFree9");
                    distionary1.Add("cFree10", "a.cFree10");
                    distionary1.Add("Colspan", "a.Colspan");
                    distionary1.Add("MTIME", "GETDATE()");
                    distionary1.Add("MUSER", "'job'");
                    distionary1.Add("MUSERName", "'job'");
                    distionary1.Add("WorkPoint", "'" + _WorkPoint + "'");
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", distionary1) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    // Removes this plant's local lines whose ApplyDetailID matches no AutoID in
                    // the whole ERP MaterialAppVouchs table, not only the staged window. Rows with
                    // an empty ApplyDetailID are never deleted.
                    sql += @"--删除数据
                              --  DELETE ICSMOApply WHERE ApplyDetailID  IN (SELECT ApplyDetailID FROM ICSMOApply a left join {1}.dbo.MaterialAppVouchs b on a.ApplyDetailID=b.AutoID where b.AutoID is null) AND LEN(ApplyDetailID)>0

SELECT  a.ApplyDetailID INTO #tableICSMOApply
FROM ICSMOApply a With(NoLock)
LEFT JOIN {1}.dbo.[MaterialAppVouchs] b With(NoLock) ON a.ApplyDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   AND LEN(a.ApplyDetailID)>0

	DELETE ICSMOApply 
	WHERE WorkPoint='{0}' and  ApplyDetailID IN ( SELECT ApplyDetailID from #tableICSMOApply)

                                ";
                    // Column map shared by the update and the insert below. ExtensionID comes from
                    // the LANTAVIAExtension row with the same Colspan, which the extension insert above
                    // has just ensured exists.
                    Dictionary<string, string> distionary = new Dictionary<string, string>();
                    distionary.Add("ApplyCode", "a.ApplyCode");
                    distionary.Add("Sequence", "a.Sequence");
                    distionary.Add("SourceCode", "a.SourceCode");
                    distionary.Add("SourceSequence", "a.SourceSequence");
                    distionary.Add("InvCode", "a.InvCode");
                    distionary.Add("Quantity", "a.Quantity");
                    distionary.Add("Amount", "0");
                    distionary.Add("WHCode", "a.WHCode");
                    distionary.Add("Type", "1");
                    distionary.Add("Status", "a.Status");
                    distionary.Add("CreatePerson", "a.CreatePerson");
                    distionary.Add("CreateDateTime", "a.CreateDateTime");
                    distionary.Add("ApplyID", "a.ApplyID");
                    distionary.Add("ApplyDetailID", "a.ApplyDetailID");
                    distionary.Add("ExtensionID", "c.ID");
                    distionary.Add("MUSER", "a.MUSER");
                    distionary.Add("MUSERName", "a.MUSERName");
                    distionary.Add("MTIME", "a.MTIME");
                    distionary.Add("WorkPoint", "'" + _WorkPoint + "'");
                    // Refreshes lines already stored for this plant, matched on ApplyDetailID and
                    // WorkPoint.
                    sql += LANTAVIAHelper.UpdateSQL("b", distionary) + @" #TempPick a
                            INNER JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
 inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + _WorkPoint + @"' ";
                    // ID and IssueQuantity are added only after the update text was built, so
                    // existing lines keep their ID and issued quantity, while new lines get a
                    // NEWID() and 0.
                    distionary.Add("ID", "NEWID()");
                    distionary.Add("IssueQuantity", "'0'");
                    // Inserts only staged lines with no local row for this plant yet; because the
                    // update runs first, these new rows are not touched by it.
                    sql += LANTAVIAHelper.InsertSQL("ICSMOApply", distionary) + @"  #TempPick a
                            LEFT JOIN ICSMOApply b ON a.ApplyDetailID=b.ApplyDetailID  and a.WorkPoint=b.WorkPoint
        inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + _WorkPoint + "' ";
                    sql += " DROP TABLE #TempPick ";
                    sql += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApply";
                    // Fills {0} with the plant code and {1} with the formatted ERP database name
                    // throughout the assembled batch, including the helper-built parts; any
                    // literal brace added to the SQL would need doubling for string.Format.
                    sql = string.Format(sql, _WorkPoint, ERPDB1);
                    LANTAVIAHelper.ExecuteDate(ConnString, sql);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
