/*
 * Copies released manufacturing orders changed since the last run from each plant's ERP database
 * into the local ICSMO table, as a Quartz job. Execute(context) serializes runs and calls
 * Execute(), which builds one large SQL batch per plant and sends it with
 * LANTAVIAHelper.ExecuteDate. In that batch, changed order lines go into #TempMO. Their
 * free-attribute combinations are added to LANTAVIAExtension. ICSMO rows whose ERP detail line is
 * gone are deleted, and ICSMO rows are then updated or inserted, each linked to its
 * LANTAVIAExtension row.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;

using log4net;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class LANTAVIAMo :IJob
    {
        /// <summary>
        /// Static lock object, so a run waits while another run of this job in the same process is
        /// still in progress, whichever instance started it.
        /// </summary>
        static object key = new Object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Entry point called by Quartz. Every exception is logged and not rethrown, so a failed
        /// run still lets the scheduler fire the job again later.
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
            catch(Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Can also be called directly, without the lock. Errors in one plant are logged per plant,
        /// and any other error ends the run after it is logged.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectionString = LANTAVIAHelper.GetConnectString();
                string name = GetType().Namespace;

                // Each row of this table is one plant, and its WorkPointCode selects both the ERP
                // database name and the WorkPoint value written locally.
                DataTable dtWorkPoint = LANTAVIAHelper.GetERPDB(connectionString);
                // Each plant has its own try/catch, so an error on one plant does not stop the
                // plants after it in this run.
                foreach (DataRow drWorkPoint in dtWorkPoint.Rows)
                {
                  try
                  {
                    // The configured ERPDB value is a format string that takes the plant code as
                    // {0}, giving the database name used in place of {1} in the SQL.
                    string dbname = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string workPointCode = drWorkPoint["WorkPointCode"].ToString();
                    // Type name plus plant code, passed with the namespace to LANTAVIAHelper.Time
                    // along with the SQL and the temp table name.
                    string ID = GetType().Name + workPointCode;
                    dbname = string.Format(dbname, workPointCode);

                    // Only lines with a non-empty RelsUser are taken. MTIME is the later of
                    // ISNULL(ModifyTime, CreateTime) and CloseTime, with fallback to RelsTime and
                    // then to that same time. Example: ModifyTime null, CreateTime 10:00,
                    // CloseTime null, RelsTime 11:00 gives MTIME 11:00, and the line is taken when
                    // 11:00 >= @LastTime. A cFree value is kept only when the inventory's matching
                    // bFree flag is 1, otherwise it becomes ''. EATTRIBUTE1 is '0' when MoClass is
                    // 1 or null, and '1' otherwise. Colspan joins 14 fields with '~', so all-empty
                    // attributes give 13 tildes. When #TempMO is empty, RETURN skips every
                    // statement appended below, including the stale-row delete.
                    string sqlMO = @"
                                        select  CAST(b.MoDId as VARCHAR(50)) as ID,
                                        a.MoCode as MOCODE, 
										b.SortSeq as Sequence,
										b.InvCode as InvCode,
										b.Qty as Quantity,
                                        a.CreateUser as CreatePerson,
										a.CreateTime as CreateDateTime,
										isnull(b.AuxQty,0) as Amount,
										isnull(b.QualifiedInQty,0) as RCVQuantity,
										b.MDeptCode as DepCode,
										b.WhCode as WHCode,
                                        '1' as MOStatus,
										b.Remark as MOMemo,
										'2' as ERPStatus,
										c.StartDate  as StartDate,
										c.DueDate as DueDate,
										a.MoId  as MOID,
										b.MoDId as MODetailID,
										CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END as MTIME,
                                           isnull(b.CostItemCode,'') ProjectCode,isnull(b.MoLotCode,'') cBatch,'' version ,'' brand,
                               (case WHEN inv.bFree1=1 THEN isnull(b.Free1,'') ELSE '' END) as cFree1,
                                (case WHEN inv.bFree2=1 THEN isnull(b.Free2,'') ELSE '' END) as cFree2,
                                (case WHEN inv.bFree3=1 THEN isnull(b.Free3,'') ELSE '' END) as cFree3,
                                (case WHEN inv.bFree4=1 THEN isnull(b.Free4,'') ELSE '' END) as cFree4,
                                (case WHEN inv.bFree5=1 THEN isnull(b.Free5,'') ELSE '' END) as cFree5,
                                (case WHEN inv.bFree6=1 THEN isnull(b.Free6,'') ELSE '' END) as cFree6,
                                (case WHEN inv.bFree7=1 THEN isnull(b.Free7,'') ELSE '' END) as cFree7,
                                (case WHEN inv.bFree8=1 THEN isnull(b.Free8,'') ELSE '' END) as cFree8,
                                (case WHEN inv.bFree9=1 THEN isnull(b.Free9,'') ELSE '' END) as cFree9,
                                (case WHEN inv.bFree10=1 THEN isnull(b.Free10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as WorkPoint
                                        ,(CASE WHEN b.MoClass<>1 then '1' else '0' end ) EATTRIBUTE1
                                        INTO #TempMO
                                        FROM {1}.dbo.mom_order a 
                                        INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN {1}.dbo.mom_morder c ON b.MoDId = c.MoDId
                                        --LEFT JOIN {1}.dbo.mom_orderdetail_extradefine d ON b.MoDId = d.MoDId
                                         LEFT JOIN {1}.dbo.Inventory inv ON b.InvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.Customer cus ON b.CustCode = cus.cCusCode
                                        LEFT JOIN {1}.dbo.SO_SODetails so ON b.OrderDId = so.iSOsID
                                        --LEFT JOIN {1}.dbo.CusInvContrapose cusInv ON cusinv.cCusCode = b.CustCode AND b.InvCode = cusInv.cInvCode
                                        where ISNULL (b.RelsUser,'') <> ''
                                        and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>=@LastTime
   update #TempMO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtensionMO
                                from  #TempMO

                                        IF NOT EXISTS(SELECT * FROM #TempMO)
                                        RETURN";
                    //更新ICS维度信息表
                    sqlMO = LANTAVIAHelper.Time(name, ID, workPointCode, sqlMO, "#TempMO");

                    // Column-to-expression map for the new LANTAVIAExtension rows. Each
                    // combination gets a NEWID() key, and MTIME and MUSER record the job as the
                    // writer.
                    Dictionary<string, string> upMes = new Dictionary<string, string>();
                    upMes.Add("ID", "NEWID()");
                    upMes.Add("BatchCode", "a.cBatch");
                    upMes.Add("version", "a.version");
                    upMes.Add("brand", "a.brand");
                    upMes.Add("ProjectCode", "a.ProjectCode");
                    upMes.Add("cFree1", "a.cFree1");
                    upMes.Add("cFree2", "a.cFree2");
                    upMes.Add("cFree3", "a.cFree3");
                    upMes.Add("cFree4", "a.cFree4");
                    upMes.Add("cFree5", "a.cFree5");
                    upMes.Add("cFree6", "a.cFree6");
                    upMes.Add("cFree7", "a.cFree7");
                    upMes.Add("cFree8", "a.cFree8");
                    upMes.Add("cFree9", "a.cFree9");
                    upMes.Add("cFree10", "a.cFree10");
                    upMes.Add("Colspan", "a.Colspan");
                    upMes.Add("MTIME", "GETDATE()");
                    upMes.Add("MUSER", "'job'");
                    upMes.Add("MUSERName", "'job'");
                    upMes.Add("WorkPoint", "'" + workPointCode + "'");
                    // Only attribute combinations not yet in LANTAVIAExtension for this plant are
                    // inserted. This must run before the update and insert below, because both
                    // inner join LANTAVIAExtension on Colspan. A changed order whose combination has no
                    // row there would be left out.
                    sqlMO = sqlMO + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", upMes) + @"#TempExtensionMO a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Lists this plant's ICSMO rows whose MODetailID has no matching MoDId in the
                    // ERP detail table, then deletes them. A temp table is used, so the same list
                    // is also dropped at the end.
                    sqlMO += @"--删除数据
                              --  DELETE ICSMO WHERE MODetailID NOT IN (SELECT CAST(MoDId AS VARCHAR) FROM {1}.dbo.[mom_orderdetail])
SELECT  a.MODetailID INTO #tableICSMO
FROM ICSMO a With(NoLock)
LEFT JOIN {1}.dbo.[mom_orderdetail] b With(NoLock) ON a.MODetailID=CAST(b.MoDId AS VARCHAR)
		WHERE a.WorkPoint='{0}' and b.MoDId IS NULL 

	DELETE ICSMO 
	WHERE WorkPoint='{0}' and  MODetailID IN ( SELECT MODetailID from #tableICSMO)
                                ";

                    // The same map serves the update and, after two additions, the insert.
                    // ExtensionID takes c.ID from the LANTAVIAExtension join.
                    Dictionary<string, string> upICSMO = new Dictionary<string, string>();
                    upICSMO.Add("MOCODE", "a.MOCODE");
                    upICSMO.Add("Sequence", "a.Sequence");
                    upICSMO.Add("InvCode", "a.InvCode");
                    upICSMO.Add("Quantity", "a.Quantity");
                    upICSMO.Add("Amount", "a.Amount");
                    upICSMO.Add("DepCode", "a.DepCode");
                    upICSMO.Add("WHCode", "a.WHCode");
                    upICSMO.Add("StartDate", "a.StartDate");
                    upICSMO.Add("DueDate", "a.DueDate");
                    upICSMO.Add("MOSTATUS", "a.MOStatus");
                    upICSMO.Add("MOMemo", "a.MOMemo");
                    upICSMO.Add("CreatePerson", "a.CreatePerson");
                    upICSMO.Add("CreateDateTime", "a.CreateDateTime");
                    upICSMO.Add("ERPStatus", "a.ERPStatus");
                    upICSMO.Add("MOID", "a.MoId");
                    upICSMO.Add("MODetailID", "a.MODetailID");
                    upICSMO.Add("ExtensionID", "c.ID");
                    upICSMO.Add("MUSER", "'job'");
                    upICSMO.Add("MUSERName", "'job'");
                    upICSMO.Add("WorkPoint", "'" + workPointCode + "'");
                    upICSMO.Add("MTIME", "a.MTIME");
					upICSMO.Add("EATTRIBUTE1", "a.EATTRIBUTE1");
					// Updates existing ICSMO rows matched on MODetailID and WorkPoint. Because of
					// the inner join on LANTAVIAExtension, a line whose Colspan has no row there
					// is not updated.
					sqlMO = sqlMO + LANTAVIAHelper.UpdateSQL("b", upICSMO) + @" #TempMO a
                            INNER JOIN ICSMO b ON a.MODetailID=b.MODetailID  and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + workPointCode + @"' ";

                    // These two columns are added only after the update text has been built.
                    // Existing rows therefore keep their ID and RCVQuantity, and only new rows
                    // take the ERP QualifiedInQty.
                    upICSMO.Add("ID", "NEWID()");
                    upICSMO.Add("RCVQuantity", "a.RCVQuantity");
                    // Inserts the #TempMO lines that have no ICSMO row yet for this plant. The
                    // inner join on LANTAVIAExtension also applies here.
                    sqlMO = sqlMO + LANTAVIAHelper.InsertSQL("ICSMO", upICSMO) + @"  #TempMO a
                            LEFT JOIN ICSMO b ON a.MODetailID=b.MODetailID  and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + workPointCode + @"' 
                            ";

                    // Drops all three temp tables at the end of the batch. When the earlier RETURN
                    // fires, these drops do not run.
                    sqlMO += "DROP TABLE #TempMO";
                    sqlMO += "  DROP TABLE #TempExtensionMO  DROP TABLE #tableICSMO ";
                    // Placeholders are filled only here, after all parts are joined: {0} is the
                    // plant code and {1} is the ERP database name. Any other literal brace in the
                    // joined text would make string.Format throw, and the per-plant catch would
                    // then log it.
                    sqlMO = string.Format(sqlMO, workPointCode, dbname);

                    // The whole batch for one plant is sent in a single call. The temp tables
                    // created early in the text are therefore still there for the statements after
                    // them.
                    LANTAVIAHelper.ExecuteDate(connectionString, sqlMO);
                  }
                  catch (Exception ex)
                  {
                      // Logs the failure and moves on to the next plant.
                      log.Error(ex.ToString());
                  }
                }
            }
            catch(Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
