/*
 * Copies verified outsourced-order material lines from each plant's ERP database into ICSOOPick,
 * using one SQL batch per plant. Execute(context) runs Execute() under a class-wide lock, and
 * Execute() reads the plant list, builds each batch and runs it. The batch stages changed lines in
 * #TempBOM and adds any missing LANTAVIAExtension rows from their distinct Colspan keys. It then
 * deletes this plant's picks whose material line is gone from the ERP, updates the picks that
 * match and inserts the new ones. Extension rows must exist before the pick update and insert,
 * because both take ExtensionID from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Services;
using Quartz;
using RestSharp;
using Newtonsoft.Json;
using Microsoft.SqlServer.Server;
using System.Web.Services.Description;
using System.Data.Odbc;
using Microsoft.Exchange.WebServices.Data;
using log4net;
using Quartz.Impl.AdoJobStore.Common;
using NPOI.HSSF.Record;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies outsourced-order material picks for each plant into ICSOOPick,
    /// creating the LANTAVIAExtension rows they reference first.
    /// </summary>
    public class ICSOOPick : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares one lock, and a second trigger waits
        /// for the running sync to end instead of running the same batches at the same time.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {

                    log.Info(@"开始……………………………………………………………………");
                    Execute();

                    log.Info(@"结束……………………………………………………………………");
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the scheduler never receives a
                // failure from this job.
                log.Error(ex.ToString());
            }

        }

        /// <summary>
        /// Runs the sync for every plant and needs no scheduler context. One try wraps the whole
        /// loop, so an exception in one plant's batch skips the plants after it until the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;

                #region 获取工厂
                // One row per plant; only its WorkPointCode column is read below.
                DataTable workpoint = LANTAVIAHelper.GetERPDB(connectString);
                #endregion
                foreach (DataRow dr in workpoint.Rows)
                {
                    // The template is read again for each plant because it is formatted in place
                    // below. The plant code fills its {0}, so each plant can name its own ERP
                    // database.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workpointcode = dr["WorkPointCode"].ToString();
                    string jobName = this.GetType().Name + workpointcode;
                    erpDb = string.Format(erpDb, workpointcode);
                    #region 获取需要传递的数据
                    // {0} is the plant code and {1} the ERP database; the Format call at the end
                    // fills both. Sequence counts each detail's materials from the highest
                    // MOMaterialsID down, so 10, 11 and 12 become 3, 2 and 1. Quantity is rounded
                    // up (2.3 becomes 3) only when both cut-mantissa flags are '1'. A free field
                    // stays empty unless the item enables it. Colspan joins fourteen fields with
                    // '~', so a line whose only value is batch B1 gets '~B1' followed by twelve
                    // tildes, and that string keys its extension row.
                    string strSql = @"SELECT  a.MoDetailsID as OODetailID,
                                       a.MOMaterialsID as PickID,
                                          Row_Number() OVER (partition by a.MoDetailsID ORDER BY  a.MOMaterialsID desc) AS Sequence,
                                       a.cInvCode AS InvCode,isnull(a.inum,0)AS Amount,
                                        CASE WHEN d.bCutMantissa='1' AND d.bKCCutMantissa='1' THEN CEILING(a.iQuantity) ELSE a.iQuantity END  AS Quantity,
                                         a.cWhCode  AS WHCode,
                                         (case when bInvQuality=0 then '4' else a.iWIPtype end) as SupplyType,
                                        ISNULL(c.dVerifyTime,ISNULL(c.dModifyTime, c.dCreateTime)) AS MTIME,
                                          ''  ProjectCode,isnull(a.cBatch,'') cBatch,'' version ,'' brand,
                                  (case WHEN d.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
                                (case WHEN d.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
                                (case WHEN d.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
                                (case WHEN d.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
                                (case WHEN d.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
                                (case WHEN d.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
                                (case WHEN d.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
                                (case WHEN d.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
                                (case WHEN d.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
                                (case WHEN d.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                      ,  '{0}' as WorkPoint       
                                        INTO #TempBOM
                                        FROM {1}.dbo.OM_MOMaterials a 
                                        INNER JOIN {1}.dbo.OM_MODetails b ON a.MoDetailsID = b.MoDetailsID
                                        LEFT JOIN {1}.dbo.OM_MOMain c ON b.MOID = c.MOID
                                        LEFT JOIN {1}.dbo.Inventory d ON a.cInvCode = d.cInvCode
                                        LEFT JOIN {1}.dbo.ComputationUnit g ON d.cComUnitCode = g.cComunitCode
                                        WHERE  ISNULL(c.cverifier, '')<>'' AND ISNULL(c.dVerifyTime,ISNULL(c.dModifyTime, c.dCreateTime))>=@LastTime
 update #TempBOM set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempBOM

                                        IF NOT EXISTS(SELECT * FROM #TempBOM)
                                        RETURN";
                    // The statements appended after this call come after the IF NOT EXISTS …
                    // RETURN. A run with no changed lines therefore also skips the delete of picks
                    // that are gone from the ERP.
                    strSql = LANTAVIAHelper.Time(nameSpace, jobName, workpointcode, strSql, "#TempBOM");

                    #region 赋值语句
                    // 赋值语句
                    Dictionary<string, string> map = new Dictionary<string, string>();



                    // Maps each target column to a SQL expression. The source that follows the
                    // helper's statement is '#TempExtension a', so every a. column here comes from
                    // the distinct extension rows.
                    map.Add("ID", "NEWID()");                   
                    map.Add("BatchCode", "a.cBatch");
                    map.Add("version", "a.version");
                    map.Add("brand", "a.brand");
                    map.Add("ProjectCode", "a.ProjectCode");
                    map.Add("cFree1", "a.cFree1");
                    map.Add("cFree2", "a.cFree2");
                    map.Add("cFree3", "a.cFree3");
                    map.Add("cFree4", "a.cFree4");
                    map.Add("cFree5", "a.cFree5");
                    map.Add("cFree6", "a.cFree6");
                    map.Add("cFree7", "a.cFree7");
                    map.Add("cFree8", "a.cFree8");
                    map.Add("cFree9", "a.cFree9");
                    map.Add("cFree10", "a.cFree10");
                    map.Add("Colspan", "a.Colspan");
                    map.Add("MTIME", "GETDATE()");
                    map.Add("MUSER", "'job'");
                    map.Add("MUSERName", "'job'");
                    // The plant code is quoted and spliced into the SQL text, so it reaches the
                    // insert as a constant.
                    map.Add("WorkPoint", "'" + workpointcode + "'");

                    // Inserts only the Colspan keys this plant does not have yet. The left join
                    // rebuilds the same '~' key from its parts and keeps the rows with no match.
                    // Because #TempExtension is distinct, two picks that share a key add one
                    // extension row.
                    strSql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", map) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";
                    strSql += @"
";
                    // Collects this plant's PickIDs that no longer exist in the ERP material table
                    // into #tableICSOOPick, then deletes those picks in a second statement.
                    strSql +=  @"--删除数据
                                --DELETE ICSOOPick WHERE PickID NOT IN (SELECT MOMaterialsID FROM {1}.dbo.OM_MOMaterials) 

SELECT  a.PickID INTO #tableICSOOPick
FROM ICSOOPick a With(NoLock)
LEFT JOIN {1}.dbo.[OM_MOMaterials] b With(NoLock) ON a.PickID= b.MOMaterialsID
		WHERE a.WorkPoint='{0}' and b.MOMaterialsID IS NULL   

	DELETE ICSOOPick 
	WHERE WorkPoint='{0}' and  PickID IN ( SELECT PickID from #tableICSOOPick)
";



                    // A new map for the pick table. ExtensionID comes from the LANTAVIAExtension row
                    // matched by Colspan, so extensions must be inserted before this step.
                    map = new Dictionary<string, string>();
                    // This map builds the update and, with the columns added further down, the
                    // insert; every a. column comes from #TempBOM.
                    map.Add("OODetailID", "a.OODetailID");
                    map.Add("PickID", "a.PickID");
                    map.Add("Sequence", "a.Sequence");
                    map.Add("InvCode", "a.InvCode");
                    map.Add("Quantity", "a.Quantity");
                    map.Add("Amount", "a.Amount");
                    map.Add("WHCode", "a.WHCode");
                    map.Add("SupplyType", "a.SupplyType");
                    // Because of the inner join on LANTAVIAExtension, a pick whose Colspan has no
                    // extension row is neither updated nor inserted.
                    map.Add("ExtensionID", "c.ID");
                    map.Add("MTIME", "a.MTIME");



                    #endregion
                    // 更新数据
                    strSql += LANTAVIAHelper.UpdateSQL("b", map) + @" #TempBOM a
                            INNER JOIN ICSOOPick b ON a.PickID=b.PickID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + workpointcode + "' ";
                    // 写入数据
                    map.Add("ID", "NEWID()");
                    // ID, IssueQuantity, MUSER, MUSERName and WorkPoint are added after the update
                    // has been built, so they are written only on insert. An existing pick keeps
                    // its ID and its issued quantity.
                    map.Add("IssueQuantity", "0");
                    map.Add("MUSER", "'job'");
                    map.Add("MUSERName", "'job'");
                    map.Add("WorkPoint", "'" + workpointcode + "'");
                    strSql += @"
";
                    // Inserts the lines whose PickID is not yet stored for this plant. Like the
                    // update, it needs an extension row with the same Colspan and plant.
                    strSql += LANTAVIAHelper.InsertSQL("ICSOOPick", map) + @"  #TempBOM a
                            LEFT JOIN ICSOOPick b ON a.PickID=b.PickID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.PickID IS NULL and a.WorkPoint='" + workpointcode + @"' 
                            ";

                    // #tableICSOOPick is created only by the delete step, so the drops come after
                    // every statement that reads the temp tables.
                    strSql += @"DROP TABLE #TempBOM";
                    strSql += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSOOPick";
                    // One pass fills {0} and {1} across the whole batch, including the
                    // helper-built parts; any other brace in the text makes this call throw.
                    strSql = String.Format(strSql, workpointcode, erpDb);

                    // Runs on the sync connection. The ERP tables are reached by the database name
                    // substituted for {1}, so they must be visible from this connection.
                    LANTAVIAHelper.ExecuteDate(connectString, strSql);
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
