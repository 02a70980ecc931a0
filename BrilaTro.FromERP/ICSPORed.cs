/*
 * Quartz calls Execute(context), which holds a static lock and hands off to Execute(). Execute()
 * reads the work point list with LANTAVIAHelper.GetERPDB and builds one SQL batch for each work
 * point. Each batch stages changed ERP lines in #TempPO and adds missing attribute keys to
 * LANTAVIAExtension. It then deletes target rows whose ERP line is gone, updates matching rows and
 * inserts new ones. LANTAVIAHelper.Time adds the @LastTime filter, and LANTAVIAHelper.ExecuteDate
 * sends the finished text in a single call.
 */
using Quartz;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies verified outsourced order lines from the ERP database into
    /// LANTAVIAPurchaseOrder, one work point at a time, and records their extension attributes in
    /// LANTAVIAExtension.
    /// </summary>
    public class ICSPORed : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares one lock object, and overlapping
        /// triggers in the same process run one after another.
        /// </summary>
        private static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Any exception is logged and not rethrown, so the run ends normally from Quartz's side
        /// whether or not the sync worked.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The lock is held for the whole loop over all work points, so a slow ERP query
                // delays the next trigger for as long as it runs.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The catch wraps the whole loop. An exception for one work point ends the run, and the
        /// work points after it are not processed until the next trigger.
        /// </summary>
        public void Execute()
        {
            try
            {
                // Target tables in the batch are unqualified while ERP tables are reached as
                // {1}.dbo, so both must be reachable through this one connection.
                string ConnectString = @LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                // Each row is one work point, and its WorkPointCode drives both the ERP database
                // name and every WorkPoint filter below. With no rows, nothing runs.
                System.Data.DataTable dt = LANTAVIAHelper.GetERPDB(ConnectString);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    // The ERPDB setting is a template whose {0} takes the work point code. A
                    // template X_{0} with code 001 gives X_001.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = dr["WorkPointCode"].ToString();
                    // The class name plus the work point, for example ICSPORed001 for code 001, is
                    // what Time receives as its class name.
                    string ClassName = this.GetType().Name + WorkPoint;
                    erpDb = string.Format(erpDb, WorkPoint);

                    // The {0} and {1} placeholders are filled only at the end, after every part is
                    // appended. Braces added to this text in any other form would break
                    // string.Format. @LastTime is expected to be declared by LANTAVIAHelper.Time, which
                    // receives this text next.
                    string sql = @"        SELECT
                                        CAST (b.MODetailsID AS VARCHAR(50)) AS Free2,
                                        b.MOID AS Free1,
                                        CAST (b.MODetailsID AS VARCHAR(50)) AS PODetailID,
                                        b.MOID AS POID,
                                        isnull(ss.AutoID ,'')as PRDetailID,
                                        isnull(ss.ID,'') as PRID,
                                        c.cCode AS POCode,
                                        CAST (b.iVouchRowNo AS VARCHAR(50))  AS PORow, 

                                        c.dDate AS PODate,
                                        c.cVenCode AS VenCode,
                                        v.cVenName AS VenName,
                                        c.cPersonCode AS PersonCode,
                                        p.cPersonName AS PersonName,
                                        c.cDepCode AS GroupCode,
                                        q.cDepName AS GroupName,
                                        c.cexch_name AS CurrencyName,
                                        c.cPTCode AS SubjectCode,
                                        pt.cPTName AS ProjectType,
                                        b.cInvCode AS InvCode,
                                        b.iQuantity AS Quantity,
                                        c.cMaker AS CreatePerson,
                                        b.dArriveDate AS PreArriveDate,
                                        c.cState AS Status,
                                       
                                        '委外' AS POType,
                                        'CS' AS ServerModel,
                                        b.iTaxPrice AS Price,
                                        '' AS ORDERNO,
                                        ISNULL(b.dbCloseTime,ISNULL(c.dChangeVerifyTime,ISNULL(c.dVerifyTime, ISNULL(c.dModifyTime, c.dCreateTime)))) AS MTIME,
                                        '' AS MEMO,
                                        '' AS WHCode,
                                        c.cdefine13 AS ReMark,
                                        c.cMaker AS DateTime1User,
                                        c.dDate AS DateTime1,
                                        c.cVerifier  AS DateTime2User,
                                        c.dVerifyDate AS DateTime2,
                                        CASE WHEN b.dbCloseTime IS NULL THEN '' ELSE '关闭' END AS ISUrgent,
                                  --(CASE WHEN inv.bCheckBatch=1 THEN isnull(b.cBatch,'') ELSE '' END) as cBatch,
                                isnull(b.cItemCode,'') ProjectCode,'' cBatch,'' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(b.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(b.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(b.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(b.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(b.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(b.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(b.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(b.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(b.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(b.cFree10,'') ELSE '' END) as cFree10
                                      ,  '{0}' as WorkPoint       
                                        INTO #TempPO
                                        FROM {1}.dbo.OM_MODetails b
                                        LEFT JOIN {1}.dbo.OM_MOMain c ON b.MOID = c.MOID
                                        
                                        LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.PurchaseType pt ON c.cPTCode = pt.cPTCode
                                        LEFT JOIN {1}.dbo.ComputationUnit g ON inv.cComUnitCode = g.cComunitCode
                                        LEFT JOIN {1}.dbo.Vendor v ON c.cVenCode = v.cVenCode
                                        LEFT JOIN {1}.dbo.Department q ON c.cDepCode = q.cDepCode
                                        LEFT JOIN {1}.dbo.Person p ON c.cPersonCode = p.cPersonCode
                                        LEFT JOIN {1}.dbo.PU_AppVouchs ss on b.iAppIds=ss.AutoID
                                        WHERE c.cverifier IS NOT NULL AND ISNULL(b.dbCloseTime,ISNULL(c.dChangeVerifyTime,ISNULL(c.dVerifyTime, ISNULL(c.dModifyTime, c.dCreateTime))))>=@LastTime

                              select distinct
                                ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPO

                                IF NOT EXISTS(SELECT * FROM #TempPO)
                                RETURN";
                                              // LANTAVIAHelper.Time gets the namespace, the class name
                                              // plus the work point, and the temp table name. This
                                              // looks like per-job, per-work-point state for the
                                              // incremental @LastTime filter.
                                              sql =LANTAVIAHelper.Time(nameSpace,ClassName,WorkPoint,sql,"#TempPO");
                                // Maps LANTAVIAExtension columns to SQL expressions. Keys are target
                                // columns and values are emitted as written, so literals need
                                // their own quotes.
                                System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
                                // NEWID() is evaluated in SQL, so each inserted extension row gets
                                // its own ID.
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
                                // The key joins fourteen parts with '~', in the same order as the
                                // join expressions further down. Changing one side alone would
                                // leave new extension rows unmatched. With ProjectCode P1 and
                                // every other part blank, the key is P1 followed by 13 tildes.
                                dictionary.Add("Colspan", "a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10");
                                dictionary.Add("MTIME", "GETDATE()");
                                // The literal 'job' is stored as the modifying user on rows
                                // inserted here.
                                dictionary.Add("MUSER", "'job'");
                                dictionary.Add("MUSERName", "'job'");
                                // The work point is wrapped in quotes to make a SQL string
                                // literal. The same value also reaches {0} later through
                                // string.Format.
                                dictionary.Add("WorkPoint", "'" + WorkPoint + "'");
                                // Inserts rows only for #TempPO lines whose key has no
                                // LANTAVIAExtension row at this work point. The update and insert
                                // below depend on that row through an inner join.
                                sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dictionary) + @"#TempPO a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                                            // Collects rows at this work point whose
                                            // PODetailID+POType matches no ERP line, and then
                                            // deletes them. PO_Podetails ids are tagged '采购' and
                                            // OM_MODetails ids '委外'. The early RETURN comes before
                                            // this step, so the cleanup only happens when #TempPO
                                            // has at least one changed line.
                                            sql +=@"--删除数据
                               -- DELETE LANTAVIAPurchaseOrder WHERE PODetailID+POType NOT IN (SELECT CAST(ID AS VARCHAR)+'采购' FROM {1}.dbo.[PO_Podetails] UNION ALL SELECT CAST(MODetailsID AS VARCHAR)+'委外' FROM {1}.dbo.[OM_MODetails])


SELECT  a.PODetailID+a.POType ID INTO #tableLANTAVIAPurchaseOrder
FROM LANTAVIAPurchaseOrder a With(NoLock)
LEFT JOIN (SELECT CAST(ID AS VARCHAR)+'采购' str1
						FROM {1}.dbo.[PO_Podetails] With(NoLock)
						UNION ALL 
						SELECT CAST(MODetailsID AS VARCHAR)+'委外' str1
						FROM {1}.dbo.[OM_MODetails] With(NoLock)
					) b ON a.PODetailID+a.POType=b.str1
		WHERE  a.WorkPoint='{0}' and  b.str1 IS NULL 

	DELETE LANTAVIAPurchaseOrder 
	WHERE  WorkPoint='{0}' and  PODetailID+POType IN ( SELECT ID from #tableLANTAVIAPurchaseOrder)


                                ";

                                // Maps LANTAVIAPurchaseOrder columns to #TempPO expressions. The update
                                // keys on PODetailID plus POType, so both must come through for a
                                // row to match.
                                System.Collections.Generic.Dictionary<string, string> dictionary2 = new System.Collections.Generic.Dictionary<string, string>();
                                dictionary2.Add("POID", "a.POID");
                                dictionary2.Add("POCode", "a.POCode");
                                // Sequence takes PORow, the row number already cast to text in
                                // #TempPO.
                                dictionary2.Add("Sequence", "a.PORow");
                                dictionary2.Add("VenCode", "a.VenCode");
                                dictionary2.Add("DepCode", "a.GroupCode");
                                dictionary2.Add("PersonCode", "a.PersonCode");
                                // POType carries the '委外' literal. Together with PODetailID it
                                // forms the key used by the delete, the update and the insert.
                                dictionary2.Add("POType", "a.POType");
                                dictionary2.Add("InvCode", "a.InvCode");
                                dictionary2.Add("Quantity", "a.Quantity");
                                dictionary2.Add("UnitPrice", "a.Price");
                                dictionary2.Add("Currency", "a.CurrencyName");
                                dictionary2.Add("Status", "a.Status");
                                dictionary2.Add("CreatePerson", "a.CreatePerson");
                                // This entry is added before UpdateSQL is called, so the update
                                // map holds it as well as the insert map.
                                dictionary2.Add("ReleaseState", "'未发布'");
                                dictionary2.Add("PlanArriveDate", "a.PreArriveDate");
                                dictionary2.Add("PRDetailID", "a.PRDetailID");
                                dictionary2.Add("PRID", "a.PRID");
                                dictionary2.Add("PODetailID", "a.PODetailID");
                                // MTIME copies the ERP change time chosen in #TempPO: the first
                                // non-null of close, change-verify, verify, modify and create
                                // time. It is not the time of the run.
                                dictionary2.Add("MTIME", "a.MTIME");
                                // Updates existing rows only. The inner join to LANTAVIAExtension skips
                                // any row whose attribute key has no extension row.
                                sql = sql + LANTAVIAHelper.UpdateSQL("b", dictionary2) + @" #TempPO a
                          INNER JOIN LANTAVIAPurchaseOrder b ON  a.PODetailID+a.POType=b.PODetailID+b.POType and a.WorkPoint=b.WorkPoint
                          inner join LANTAVIAExtension c on a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPoint + @"' ";

                                    // These keys are added after UpdateSQL has used the map, so
                                    // they reach the insert only, and existing rows keep their ID,
                                    // MUSER fields and WorkPoint. Dictionary.Add throws on a key
                                    // already present, so none of these may also appear in the
                                    // earlier list.
                                    dictionary2.Add("ID", "NEWID()");
                                    dictionary2.Add("MUSER", "'job'");
                                    dictionary2.Add("MUSERName", "'job'");
                                    dictionary2.Add("WorkPoint", "'" + WorkPoint + "'");
                                    // Inserts #TempPO lines that have no target row with the same
                                    // key at this work point. The inner join to LANTAVIAExtension
                                    // again drops lines that lack an extension row.
                                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAPurchaseOrder", dictionary2) + @"  #TempPO a
                            LEFT JOIN LANTAVIAPurchaseOrder b  ON a.PODetailID+a.POType=b.PODetailID+b.POType and a.WorkPoint=b.WorkPoint
                        inner join LANTAVIAExtension c on a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.PODetailID IS NULL  and a.WorkPoint='" + WorkPoint + @"'  ";

                                    // The trailing spaces of the previous literal keep DROP apart
                                    // from the WHERE clause.
                                    sql += "DROP TABLE #TempPO";
                      // Drops the temp tables when the batch runs to the end. When the early
                      // RETURN fires, #tableLANTAVIAPurchaseOrder is never created.
                      sql += "  DROP TABLE #TempExtension   DROP TABLE #tableLANTAVIAPurchaseOrder";
                    // Fills {0} with the work point and {1} with the ERP database name across the
                    // whole batch, including the text added by Time, InsertSQL and UpdateSQL. Any
                    // other brace in that helper text must therefore be doubled.
                    sql = string.Format(
                          sql, WorkPoint, erpDb);
                    // The whole batch goes in one call, so the temp tables created at its start
                    // are visible to every later statement in it.
                    LANTAVIAHelper.ExecuteDate(ConnectString, sql);

                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
