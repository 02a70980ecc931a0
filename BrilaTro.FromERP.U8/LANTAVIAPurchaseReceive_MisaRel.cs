/*
 * Copies negative-quantity purchase receipt lines from each work point's U8 database into
 * LANTAVIAPurchaseReceive as Type 2 rows. For each work point returned by GetERPDB, Execute builds
 * one long T-SQL text and passes it to ExecuteDate. The text stages the changed ERP lines in
 * #TempPOArrive, adds any new attribute combinations to LANTAVIAExtension, and deletes local rows
 * whose ERP line has gone. It then updates the rows that already exist and inserts the rest. The
 * Quartz entry point runs through a static lock and logs any exception instead of rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Quartz;
using log4net;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 收货单(收货)-U8
    /// </summary>
    public class LANTAVIAPurchaseReceive_MisaRel : IJob
    {
        //可以有构造方法，GetCurrentClassLogger不要放到构造函数中，现场log4net是单例模式，仅初始化一次log日志名称
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; the context is not used. Because key is static, triggers of this job
        /// type that overlap in one process run one after the other.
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
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        /// <summary>
        /// The try wraps the whole loop, so an exception for one work point ends the run and later
        /// work points wait for the next call.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connstr = LANTAVIAHelper.GetConnectString();
                string nspace = this.GetType().Namespace;

                // Each row must carry WorkPointCode; that value fills every {0} placeholder and
                // tags the target rows, and through the ERPDB setting it selects the ERP database.
                DataTable tenStrTable = LANTAVIAHelper.GetERPDB(connstr);
                foreach (DataRow row in tenStrTable.Rows)
                {
                    // The setting is a format string. With a template such as U8_{0} and work
                    // point 001, the database becomes U8_001, which later replaces {1}.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = row["WorkPointCode"].ToString();
                    string Work = this.GetType().Name + TenantId;
                    ERPDB = string.Format(ERPDB, TenantId);

                    // Stages ordinary-purchase lines changed since @LastTime (modify time, else
                    // make time) that have a negative quantity and a blank cHandler. A free item
                    // is copied only when the inventory flags it in use. Colspan joins the
                    // fourteen attribute parts with '~': with batch B1 and every other part empty,
                    // it is ~B1 followed by twelve tildes. If nothing is staged, RETURN ends the
                    // batch, so the deletes, updates, inserts and drops below do not run.
                    string SQL = @"  SELECT CAST(a.Autoid AS NVARCHAR(50)) AS ERPAutoid,
                                        b.cCode AS RCVCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
										b.cSource  as SourceCode,
                                        CAST(f.irowno AS NVARCHAR(50)) as SourceSequence,
										a.cInvCode AS InvCode,
										a.iQuantity AS Quantity,
                                        isnull(a.iNum,0) as Amount,
										0 as RCVQuantity,
										 b.cWhCode AS WhCode,
										 --b.bredvouch as Type,
										  '1' as Status,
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
 ,  '{0}' as WorkPoint   
                                         INTO #TempPOArrive
                                        FROM {1}.dbo.RdRecords01 a 
                                        INNER JOIN {1}.dbo.RdRecord01 b ON a.ID = b.ID
                                        LEFT JOIN {1}.dbo.Department c ON b.cDepCode = c.cDepCode
                                        LEFT JOIN {1}.dbo.Vendor d ON b.cVenCode = d.cVenCode
                                        LEFT JOIN {1}.dbo.PO_Podetails e ON a.iPOsID = e.ID
                                        LEFT JOIN {1}.dbo.Inventory inv ON a.cInvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.PU_ArrivalVouchs f on a.iArrsId=f.Autoid
                                        WHERE ISNULL(b.dnmodifytime, b.dnmaketime)>=@LastTime AND b.cBusType IN ('普通采购') AND a.iQuantity<0 AND ISNULL(b.cHandler, '')=''

                                          update #TempPOArrive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPOArrive
                                        IF NOT EXISTS(SELECT * FROM #TempPOArrive)
                                        RETURN";


                    // The result of Time replaces SQL, and every later statement is appended to
                    // what it returns.
                    SQL = LANTAVIAHelper.Time(nspace, Work, TenantId, SQL, "#TempPOArrive");

                    //Newid 创建 ,ID
                    Dictionary<string, string> wdic = new Dictionary<string, string>();
                    // Maps LANTAVIAExtension columns to expressions over #TempExtension, aliased
                    // a. ID gets a fresh NEWID(), and the audit columns get 'job' and the current
                    // time.
                    wdic.Add("ID", "NEWID()");//主键
                    wdic.Add("BatchCode", "a.cBatch");//批号
                    wdic.Add("version", "a.version");
                    wdic.Add("brand", "a.brand");
                    wdic.Add("ProjectCode", "a.ProjectCode");
                    wdic.Add("cFree1", "a.cFree1");//自由项1
                    wdic.Add("cFree2", "a.cFree2");//自由项2
                    wdic.Add("cFree3", "a.cFree3");//自由项3
                    wdic.Add("cFree4", "a.cFree4");//自由项4
                    wdic.Add("cFree5", "a.cFree5");//自由项5
                    wdic.Add("cFree6", "a.cFree6");//自由项6
                    wdic.Add("cFree7", "a.cFree7");//自由项7
                    wdic.Add("cFree8", "a.cFree8");//自由项8
                    wdic.Add("cFree9", "a.cFree9");//自由项9
                    wdic.Add("cFree10", "a.cFree10");//自由项10
                    wdic.Add("Colspan", "a.Colspan");
                    wdic.Add("MTIME", "GETDATE()");//更新时间
                    wdic.Add("MUSER", "'job'");//更新人
                    wdic.Add("MUSERName", "'job'");//更新人
                    wdic.Add("WorkPoint", "'" + TenantId + "'");
                    // InsertSQL's text is completed by the source appended after it. The join
                    // rebuilds the key in the same part order as the Colspan UPDATE above, so the
                    // two must change together; only combinations missing for this work point are
                    // inserted.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", wdic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    SQL += "\r\n";
                    // Deletes local rows of this work point whose non-empty RCVDetailID no longer
                    // matches any RdRecords01 Autoid. Rows with an empty RCVDetailID are kept.
                    SQL += @"--删除数据
                              --  DELETE LANTAVIAPurchaseReceive WHERE RCVDetailID NOT IN  (SELECT Autoid FROM {1}.dbo.RdRecords01)  AND LEN(RCVDetailID)>0

SELECT  a.RCVDetailID INTO #tableLANTAVIAPurchaseReceive
FROM LANTAVIAPurchaseReceive a With(NoLock)
LEFT JOIN {1}.dbo.[RdRecords01] b With(NoLock) ON a.RCVDetailID=b.Autoid
		WHERE a.WorkPoint='{0}' and b.Autoid IS NULL   AND LEN(a.RCVDetailID)>0

	DELETE LANTAVIAPurchaseReceive 
	WHERE WorkPoint='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAPurchaseReceive)

";
                    //子表
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("RCVCode", "a.RCVCode");//收料单号
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("SourceCode", "a.SourceCode");
                    dic.Add("SourceSequence", "a.SourceSequence");
                    dic.Add("InvCode", "a.InvCode");
                    // Stored as a positive value, so an ERP quantity of -5 is kept as 5.
                    dic.Add("Quantity", "ABS(a.Quantity)");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("WHCode", "a.WHCode");
                    dic.Add("RCVDetailID", "a.RCVDetailID");
                    dic.Add("RCVID", "a.RCVID");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("Status", "a.Status");
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("MTIME", "a.MTIME");//更新时间
                    dic.Add("Type", "2");
                    // Updates rows matched on RCVDetailID and work point. The inner join on
                    // LANTAVIAExtension means a line whose Colspan has no extension row is neither
                    // updated nor inserted.
                    SQL += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempPOArrive a
                            INNER JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + TenantId + "' ";
                    // These keys are added after UpdateSQL has been built, so ID, WorkPoint,
                    // RCVQuantity and the job user are set only on insert.
                    dic.Add("MUSER", "'job'");//更新人
                    dic.Add("MUSERName", "'job'");//更新人
                    dic.Add("WorkPoint", "'" + TenantId + "'");
                    dic.Add("ID", "NewID()");
                    dic.Add("RCVQuantity", "a.RCVQuantity");
                    SQL += "\r\n";

                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAPurchaseReceive", dic) + @"  #TempPOArrive a
                            LEFT JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.WorkPoint=c.WorkPoint
                            WHERE b.RCVDetailID IS NULL and a.WorkPoint='" + TenantId + "' ";

                    // The temp tables are created and dropped inside this one text, so it has to
                    // run as a single batch.
                    SQL += @"DROP TABLE #TempPOArrive";

                    SQL += @"  DROP TABLE #TempExtension DROP TABLE #tableLANTAVIAPurchaseReceive";



                    // Fills {0} with the work point and {1} with the ERP database across the whole
                    // text, including the parts appended after Time; any other brace would make
                    // Format throw.
                    SQL = string.Format(SQL, TenantId, ERPDB);
                    //判断时间
                    LANTAVIAHelper.ExecuteDate(connstr, SQL);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Static, so every instance of this job class in the process shares one lock.
        /// </summary>
        private static readonly object key = new object();
    }
}
