/*
 * Copies miscellaneous shipment lines from each tenant's ERP database into the local
 * LANTAVIAOtherOut table when Quartz fires the job. For each tenant row, one T-SQL batch is built
 * and run: changed ERP lines are staged in #TempPick, new attribute combinations are added to
 * LANTAVIAExtension, lines deleted in the ERP are removed, and existing lines are updated before
 * missing ones are inserted. The static lock serializes runs inside the process. Each tenant's
 * batch runs under its own try/catch, so a failure is logged and the next tenant still runs.
 */
using Quartz;
using System;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    /// <summary>其它业务单据</summary>
    public class LANTAVIAOtherOut_MisaRel : IJob
    {
        /// <summary>
        /// Shared by every instance, so two overlapping runs of this job in one process wait for
        /// each other instead of writing the same rows at once.
        /// </summary>
        static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. Every exception is logged and swallowed, so the scheduler never sees
        /// this job fail.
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
        /// <summary>更新数据</summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;

                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connectString).Rows)
                {
                    // The configured database name is a format template, read again for each
                    // tenant and filled with that tenant's WorkPointCode, so each tenant resolves
                    // to its own ERP database.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    //租户ID
                    string TenantId = dr["WorkPointCode"].ToString();
                    // This local shadows the static lock field. It pairs the class name with the
                    // tenant, so each tenant gets its own key for LANTAVIAHelper.Time.
                    string key = this.GetType().Name + TenantId;

                    ERPDB = string.Format(ERPDB,TenantId);
                    // {0} is the tenant code and {1} is the ERP database; both are filled by
                    // string.Format near the end. Colspan joins fourteen attribute fields with
                    // '~'. For example, project P1 with batch B7 and every other field empty gives
                    // P1~B7 followed by twelve tildes. If no line changed, RETURN ends the batch,
                    // so none of the statements appended after it run.
                    string sSql = @"     SELECT
                                        CAST(A2.ID AS NVARCHAR(50)) AS OutDetailID,
                                        CAST(A1.ID AS NVARCHAR(50)) AS OutID,
                                        '' as TransferID,
                                        '' as TransferDetailID,
                                        A1.DocNo AS OutCode,
                                        A1.BusinessDate AS VoucherDate,
                                        A3.Code AS cWhCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(50)) AS Sequence,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        A2.StoreUOMQty AS iQuantity,
                                        0 as Amount,
                                        '1' AS Status,
                                        A1.CreatedBy as CreatePerson,
                                        A1.CreatedOn as CreateDateTime,
                                        ISNULL(A2.LotInfo_LotCode,'')  AS cBatch,
                                        '出' AS TransType,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                        isnull(A5.Code,'') ProjectCode, '' version ,'' brand,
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
                                        ,A4.Code as WorkPoint       
                                        INTO #TempPick
                                        FROM {1}.dbo.InvDoc_MiscShip A1 
                                        LEFT JOIN {1}.dbo.InvDoc_MiscShipL A2 ON A2.MiscShip=A1.ID
                                        LEFT JOIN {1}.dbo.CBO_Wh A3 ON A2.Wh=A3.ID
                                        LEFT JOIN {1}.dbo.Base_Organization A4 ON A1.Org=a4.ID
                                        LEFT JOIN {1}.dbo.CBO_Project A5 ON A2.Project=A5.ID
                                        WHERE A1.Status<2 AND A4.Code='{0}' AND ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime

                                     update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick
                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // Time receives the staging script, the per-tenant key and the #TempPick name
                    // before anything else is appended. This script reads @LastTime but does not
                    // declare it.
                    sSql = LANTAVIAHelper.Time(nameSpace, key, TenantId, sSql, "#TempPick");
                    // Each entry maps a target column to the SQL expression that fills it. The
                    // text appended after the helper call supplies the source rows and joins.
                    Dictionary<string, string> dic = new Dictionary<string, string>();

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
                    dic.Add("WorkPoint", "'" + TenantId + "'");
                    // Adds only the attribute combinations that do not yet exist for this work
                    // point. The rebuilt key matches Colspan because project and batch were
                    // already turned from NULL into '' in #TempPick, and the other fields are
                    // literal ''.
                    sSql +=
                    LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";




                    // Removes local lines whose detail ID no longer exists in the ERP
                    // shipment-line table. The IDs are collected into a temp table first, then
                    // deleted for this work point only.
                    sSql += @"--删除数据
                               -- DELETE LANTAVIAOtherOut WHERE OutDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.rdrecords09)

                                SELECT  a.OutDetailID INTO #tableLANTAVIAOtherOut
                                FROM LANTAVIAOtherOut a With(NoLock)
                                LEFT JOIN {1}.dbo.[InvDoc_MiscShipL] b With(NoLock) ON a.OutDetailID= b.ID
	                                WHERE a.WorkPoint='{0}' and b.ID IS NULL   

                                DELETE LANTAVIAOtherOut 
                                WHERE WorkPoint='{0}' and  OutDetailID IN ( SELECT OutDetailID from #tableLANTAVIAOtherOut)

                                ";
                    dic = new Dictionary<string, string>();
                    dic.Add("OutCode", "a.OutCode");
                    dic.Add("WHCode", "a.cWhCode");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.iQuantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("Status", "a.Status");
                    dic.Add("CreatePerson", "a.CreatePerson ");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("OutID", "a.OutID");
                    dic.Add("OutDetailID", "a.OutDetailID");
                    dic.Add("TransferID", "a.TransferID");
                    dic.Add("TransferDetailID", "a.TransferDetailID");
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");
                    dic.Add("WorkPoint", "'" + TenantId + "'");
                    dic.Add("MTIME", "a.MTIME");
                    // Refreshes lines already present for this work point. The inner join to
                    // LANTAVIAExtension requires the extension insert above to run first; a line
                    // whose Colspan has no extension row is neither updated nor inserted.
                    sSql +=
                    LANTAVIAHelper.UpdateSQL("LANTAVIAOtherOut", dic) + @" #TempPick a
                            INNER JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + TenantId + @"' ";
                    // ID and OutQuantity are added only after the update was built. An update
                    // therefore keeps a row's existing ID and OutQuantity, and only new rows start
                    // with a fresh ID and zero.
                    dic.Add("ID", "NEWID()");
                    dic.Add("OutQuantity", "0");
                    // Inserts staged lines that have no local row with the same detail ID and work
                    // point.
                    sSql +=
                    LANTAVIAHelper.InsertSQL("LANTAVIAOtherOut", dic) + @"  #TempPick a
                            LEFT JOIN LANTAVIAOtherOut b ON a.OutDetailID=b.OutDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.OutID IS NULL and a.WorkPoint='" + TenantId + @"' 
                            ";
                    sSql += "DROP TABLE #TempPick";
                    sSql += "  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAOtherOut";
                    // Format fills every {0} and {1} in the whole script. Any other brace in the
                    // text, including in the helper output, would make string.Format throw.
                    sSql = string.Format(sSql, TenantId, ERPDB);


                    // Catching here keeps one tenant's SQL failure from stopping the loop over the
                    // remaining tenants.
                    try
                    {
                        LANTAVIAHelper.ExecuteDate(connectString, sSql);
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
