/*
 * Copies lend lines from each tenant's ERP database into the local LANTAVIABrrow table on a Quartz
 * schedule. The scheduled entry point runs behind a static lock and calls the parameterless
 * Execute, which reads the tenant list and, for each tenant, builds one SQL batch and passes it to
 * LANTAVIAHelper.ExecuteDate. The batch stages changed ERP lines in #Brrow and adds any new
 * attribute combinations to LANTAVIAExtension. It then removes local rows whose ERP line no longer
 * exists, updates matched rows and inserts the rest. A failure for one tenant is logged, and the
 * loop moves on to the next tenant.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIABrrowOut : IJob
    {
        /// <summary>
        /// Static, so every instance of this job in the process shares one lock.
        /// </summary>
        static Object key = new object();
        static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. Holding the lock makes overlapping firings wait instead of running
        /// the sync twice at once. Any exception is logged rather than passed back to the
        /// scheduler.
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
            catch (Exception ex) { log.Error(ex.ToString()); }
        }
        /// <summary>
        /// Runs one sync pass over all tenants and can be called without a job context, but it
        /// takes no lock itself.
        /// </summary>
        public void Execute()
        {
            try
            {
                string conStr = LANTAVIAHelper.GetConnectString();
                string classNamespace = GetType().Namespace;
                // Each row supplies a TenantId. The same id serves as the ERP organisation code
                // filter, the WorkPoint value written locally and the config lookup key.
                System.Data.DataTable dt = LANTAVIAHelper.GetERPDB(conStr);
                foreach (System.Data.DataRow d in dt.Rows)
                {
                  // Per-tenant try: a bad config row or a failing batch is logged, and the next
                  // tenant still runs.
                  try
                  {
                    string extensionColumns = "";
                    // Config rows map an ERP expression to a local column, for this job name and
                    // this tenant.
                    System.Data.DataTable conConfigList = LANTAVIAHelper.GetConfigStr(conStr, "LANTAVIABrrowOut", d["TenantId"].ToString());
                    foreach (System.Data.DataRow r in conConfigList.Rows)
                    {
                        // Example: ERPColumn "b.Memo" with WMSColumn "Remark" adds ",b.Memo AS
                        // Remark". An empty ERPColumn adds ",'' AS Remark", so the column still
                        // exists in #Brrow. The text fills placeholder {2}, just before INTO
                        // #Brrow.
                        if (r["ERPColumn"].ToString() == "")
                            extensionColumns += ",'' AS " + r["WMSColumn"].ToString();
                        else
                            extensionColumns += "," + r["ERPColumn"].ToString() + " AS " + r["WMSColumn"].ToString();
                    }

                    // A {0} in the configured database name is filled with the tenant id, so each
                    // tenant can use its own ERP database. The result later fills {1}.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = d["TenantId"].ToString();
                    // Combined with the tenant id, so the Time call below gets a distinct name for
                    // each tenant.
                    string classFullName = GetType().Name + TenantId;
                    ERPDB = string.Format(ERPDB, TenantId);
                    // Placeholders {0}, {1} and {2} are filled only by the final string.Format, so
                    // every later append may use them too. Lines are staged only when their header
                    // has Status 1, their organisation code equals the tenant id, and their MTIME
                    // (ModifiedOn, or CreatedOn if that is null) is at or after @LastTime. Colspan
                    // joins the 14 attribute fields with '~'. For example, ProjectCode '' and
                    // cBatch 'L01', with all others empty, give "~L01" followed by twelve tildes.
                    // As built here, IF NOT EXISTS…RETURN ends the batch when #Brrow is empty, so
                    // everything appended below runs only when rows were staged.
                    string SelectERPDataSql = "select a.DocNo as BrrowCode,\r\n                                " +
                                              "d.Code as DepCode,\r\n                                " +
                                              "isnull(e.Code,'') as WHCode ,\r\n                                " +
                                              "c.Code  as InvCode,\r\n                                " +
                                              "b.StoreUOMQty as Quantity,\r\n                                " +
                                              "b.DocLineNo as Sequence,\r\n                                " +
                                              "2 as Status,\r\n                                " +
                                              "a.CreatedBy as CreatePerson ,\r\n                                " +
                                              "a.CreatedOn as CreateDateTime,\r\n                                " +
                                              "a.ID as BrrowID,\r\n                                " +
                                              "b.ID as BrrowDetailID,\r\n                                " +
                                              "ISNULL(b.ModifiedOn,b.CreatedOn) AS MTIME,\r\n                                " +
                                              " '' ProjectCode,isnull(f.LotCode,'') cBatch,'' version ,'' brand,\r\n                                " +
                                              "'' as cFree1,\r\n                                " +
                                              "'' as cFree2,\r\n                                " +
                                              "'' as cFree3,\r\n                                " +
                                              "'' as cFree4,\r\n                                " +
                                              "'' as cFree5,\r\n                                " +
                                              "'' as cFree6,\r\n                                " +
                                              "'' as cFree7,\r\n                                " +
                                              "'' as cFree8,\r\n                                " +
                                              "'' as cFree9,\r\n                                " +
                                              "'' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan\r\n                                      ,  " +
                                              "'{0}' as WorkPoint \r\n                                "+
                                              "{2}\r\n" +
                                              "                                INTO #Brrow\r\n                                " +
                                              "from  {1}.dbo.InvDoc_LendTrans a\r\n                                " +
                                              "inner join {1}.dbo.InvDoc_LendLine  b on b.LendTrans=a.ID\r\n                                " +
                                "LEFT JOIN {1}.dbo.CBO_ItemMaster c ON c.ID=b.ItemInfo_ItemID\r\n\t\t\t\t\t\t\t\t" +
                                "LEFT JOIN {1}.dbo.CBO_Department d ON d.ID=b.HandleDept\r\n\t\t\t\t\t\t\t\t" +
                                "LEFT JOIN {1}.dbo.CBO_Wh e on e.ID=b.Wh\r\n\t\t\t\t\t\t\t\t" +
                                "LEFT JOIN {1}.dbo.Lot_LotMaster f ON f.ID=b.LotInfo_LotMaster\r\n\t\t\t\t\t\t\t\t" +
                                "LEFT JOIN {1}.dbo.Base_Organization g ON g.ID=a.Org\r\n                                " +
                                "WHERE a.Status=1 AND g.Code='{0}' AND \r\n\t\t\t\t\t\t\t\t" +
                                "ISNULL(b.ModifiedOn,b.CreatedOn) >=@LastTime\r\nupdate #Brrow " +
                                "set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+"+
                                "'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+"+
                                "isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')\r\n                                " +
                                "select distinct\r\n                                " +
                                "Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand\r\n" +
                                "                                INTO #TempExtension\r\n                                " +
                                "from  #Brrow\r\n" +
                                "                                        IF NOT EXISTS(SELECT * FROM #Brrow)\r\n                                        RETURN";





                    // The helper receives the namespace, the per-tenant name, the tenant id, the
                    // batch and the staging table name, and its returned text replaces the batch.
                    SelectERPDataSql = LANTAVIAHelper.Time(classNamespace, classFullName, TenantId, SelectERPDataSql, "#Brrow");
                    //取出来处理到临时表
                    //extension
                    Dictionary<string, string> ExtensionInsert = new Dictionary<string, string>();
                    // Maps each target column to a source expression for the LANTAVIAExtension
                    // insert. Values are raw SQL, so literals carry their own quotes, as in 'job'
                    // and the quoted tenant id.
                    ExtensionInsert.Add("ID", "NEWID()");
                    ExtensionInsert.Add("BatchCode", "a.cBatch");
                    ExtensionInsert.Add("version", "a.version");
                    ExtensionInsert.Add("brand", "a.brand");
                    ExtensionInsert.Add("ProjectCode", "a.ProjectCode");
                    ExtensionInsert.Add("cFree1", "a.cFree1");
                    ExtensionInsert.Add("cFree2", "a.cFree2");
                    ExtensionInsert.Add("cFree3", "a.cFree3");
                    ExtensionInsert.Add("cFree4", "a.cFree4");
                    ExtensionInsert.Add("cFree5", "a.cFree5");
                    ExtensionInsert.Add("cFree6", "a.cFree6");
                    ExtensionInsert.Add("cFree7", "a.cFree7");
                    ExtensionInsert.Add("cFree8", "a.cFree8");
                    ExtensionInsert.Add("cFree9", "a.cFree9");
                    ExtensionInsert.Add("cFree10", "a.cFree10");
                    ExtensionInsert.Add("Colspan", "a.Colspan");
                    ExtensionInsert.Add("MTIME", "GETDATE()");
                    ExtensionInsert.Add("MUSER", "'job'");
                    ExtensionInsert.Add("MUSERName", "'job'");
                    ExtensionInsert.Add("WorkPoint", "'" + TenantId + "'");

                    // Inserts only combinations not yet stored for this WorkPoint: the left join
                    // on the rebuilt '~' key keeps rows with no match (b.Colspan IS NULL). This
                    // step must come before the update and insert below. Both inner-join
                    // LANTAVIAExtension to get ExtensionID and would drop any line whose
                    // combination is missing.
                    SelectERPDataSql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", ExtensionInsert) + "#TempExtension a\r\n                        " +
                                        "LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+"+
                                        "a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+"+
                                        "a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint\r\n                        " +
                                        "WHERE b.Colspan IS NULL";

                    // Collects this tenant's local rows whose BrrowDetailID no longer matches any
                    // ERP lend line, then deletes them; rows of other WorkPoints are untouched.
                    // The appended text starts with "--" right after the previous WHERE, so its
                    // first part is only an SQL comment.
                    SelectERPDataSql += "--删除数据\r\n                              " +
                                        "--  DELETE LANTAVIABrrow WHERE BrrowDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.InvDoc_LendLine)\r\n" +
                                        "SELECT  a.BrrowDetailID " +
                                        "INTO #tableLANTAVIABrrow\r\nFROM LANTAVIABrrow a With(NoLock)" +
                                        "\r\nLEFT JOIN {1}.dbo.[InvDoc_LendLine] b With(NoLock)" +
                                        " ON a.BrrowDetailID=b.ID\r\n\t\t" +
                                        "WHERE a.WorkPoint='{0}' and b.ID IS NULL " +
                                        "\r\n\r\n\tDELETE LANTAVIABrrow " +
                                        "\r\n\tWHERE WorkPoint='{0}' and  " +
                                        "BrrowDetailID IN ( SELECT BrrowDetailID from #tableLANTAVIABrrow)\r\n\r\n                                ";
                    //判断重复
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // Column map shared by the update and the insert. Amount is always written as
                    // 0, and ExtensionID comes from the joined LANTAVIAExtension row c.
                    dic.Add("BrrowCode", "a.BrrowCode");
                    dic.Add("DepCode", "a.DepCode");
                    dic.Add("WHCode", "a.WHCode");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("Amount", "0");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("Status", "a.Status ");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("BrrowID", "a.BrrowID");
                    dic.Add("BrrowDetailID", "a.BrrowDetailID");
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");
                    dic.Add("WorkPoint", "'" + TenantId + "'");
                    dic.Add("MTIME", "a.MTIME");
                    // Each configured WMS column is copied from the same-named #Brrow column built
                    // from extensionColumns. Dictionary.Add throws if a WMSColumn repeats a key
                    // already present, such as InvCode, and the catch below then skips this
                    // tenant.
                    foreach (System.Data.DataRow r in conConfigList.Rows)
                    {
                        dic.Add(r["WMSColumn"].ToString(), "a." + r["WMSColumn"].ToString());

                    }
                    // Update path: local rows with the same BrrowDetailID and WorkPoint get every
                    // mapped column overwritten from the staged ERP data.
                    SelectERPDataSql += LANTAVIAHelper.UpdateSQL("LANTAVIABrrow", dic) + " #Brrow a\r\n" +
                                        "                            INNER JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID " +
                                        "" +
                                        " and a.WorkPoint=b.WorkPoint " +
                                        "\r\n                             " +
                                        "inner join LANTAVIAExtension c on a.Colspan=c.Colspan " +
                                        "  and a.WorkPoint=c.WorkPoint " +
                                        "\r\n                            WHERE a.WorkPoint='" + TenantId + "' ";
                    // Added only after the update text is built, so existing rows keep their ID
                    // and BrrowQuantity, while new rows get a fresh ID and BrrowQuantity 0.
                    dic.Add("ID", "NEWID()");
                    dic.Add("BrrowQuantity", "0");
                    // Insert path: the left join with b.BrrowDetailID IS NULL picks staged lines
                    // not yet stored for this tenant.
                    SelectERPDataSql += LANTAVIAHelper.InsertSQL("LANTAVIABrrow", dic) + "  #Brrow a\r\n                            " +
                                        "LEFT JOIN LANTAVIABrrow b ON a.BrrowDetailID=b.BrrowDetailID "+
                                        " and a.WorkPoint=b.WorkPoint \r\n                             " +
                                        "inner join LANTAVIAExtension c on a.Colspan=c.Colspan " +
                                        "  and a.WorkPoint=c.WorkPoint " +
                                        "\r\n                            WHERE b.BrrowDetailID IS NULL and a.WorkPoint='" + TenantId + "' ";
                    SelectERPDataSql += "DROP TABLE #Brrow ";

                    SelectERPDataSql += "  DROP TABLE #TempExtension  DROP TABLE #tableLANTAVIABrrow ";
                    // Fills {0} with the tenant id, {1} with the ERP database and {2} with the
                    // extension columns throughout the batch. Any other brace in the text makes
                    // string.Format throw, which skips this tenant.
                    SelectERPDataSql = string.Format(SelectERPDataSql, TenantId, ERPDB, extensionColumns);
                    // The whole batch goes to the helper as a single execution on the local
                    // connection.
                    LANTAVIAHelper.ExecuteDate(conStr, SelectERPDataSql);
                  }
                  catch (Exception ex)
                  {
                      log.Error(ex.ToString());
                  }
                }
            }
            catch (Exception ex)
            {
                // Reached if reading the connection string or the tenant list fails; nothing is
                // synced in that run.
                log.Error(ex.ToString());
            }

        }
    }
}
