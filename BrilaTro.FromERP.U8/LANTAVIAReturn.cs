/*
 * Copies approved borrow-return lines from each work point's U8 database into LANTAVIAReturn. For
 * each work point, Execute builds one T-SQL text and passes it to ExecuteDate. The text stages the
 * lines in #Return, registers new attribute combinations in LANTAVIAExtension, and deletes local
 * rows whose ERP line no longer exists. It then updates matching rows and inserts the rest. Runs
 * are serialised by a static lock, and exceptions are logged rather than rethrown.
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
    /// 归还退料单-U8
    /// </summary>
    public class LANTAVIAReturn : IJob
    {
        //可以有构造方法，GetCurrentClassLogger不要放到构造函数中，现场log4net是单例模式，仅初始化一次log日志名称
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; the context is not used. The static key makes overlapping triggers
        /// of this job in one process wait for each other.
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
        /// One try covers the whole loop, so a failure for any work point skips the remaining work
        /// points in this run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connstr = LANTAVIAHelper.GetConnectString();
                string nspace = this.GetType().Namespace;

                DataTable tenStrTable = LANTAVIAHelper.GetERPDB(connstr);
                foreach (DataRow row in tenStrTable.Rows)
                {
                    // The ERPDB setting is a format template filled with the work point code. The
                    // resulting name replaces {1}, so every ERP table is reached as
                    // database.dbo.table.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = row["WorkPointCode"].ToString();
                    string Work = this.GetType().Name + TenantId;
                    ERPDB = string.Format(ERPDB, TenantId);

                    // Stages lines whose header cHandler is set and whose dVeriDate is at or after
                    // @LastTime. Sequence is numbered per document by descending inventory code:
                    // lines for codes A and B become B=1 and A=2, and equal codes get an arbitrary
                    // order. MTIME falls back from dCloseDate to dmDate to dVeriDate. ProjectCode
                    // is always empty, so Colspan begins with '~'. If #Return is empty, RETURN
                    // ends the batch before any delete, update, insert or drop.
                    string SQL = @"       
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
                                (case WHEN inv.bFree1=1 THEN b.cFree1 ELSE '' END) as cFree1,
                                (case WHEN inv.bFree2=1 THEN b.cFree2 ELSE '' END) as cFree2,
                                (case WHEN inv.bFree3=1 THEN b.cFree3 ELSE '' END) as cFree3,
                                (case WHEN inv.bFree4=1 THEN b.cFree4 ELSE '' END) as cFree4,
                                (case WHEN inv.bFree5=1 THEN b.cFree5 ELSE '' END) as cFree5,
                                (case WHEN inv.bFree6=1 THEN b.cFree6 ELSE '' END) as cFree6,
                                (case WHEN inv.bFree7=1 THEN b.cFree7 ELSE '' END) as cFree7,
                                (case WHEN inv.bFree8=1 THEN b.cFree8 ELSE '' END) as cFree8,
                                (case WHEN inv.bFree9=1 THEN b.cFree9 ELSE '' END) as cFree9,
                                (case WHEN inv.bFree10=1 THEN b.cFree10 ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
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


                    // Time's result replaces SQL, and the statements below are appended to it.
                    SQL = LANTAVIAHelper.Time(nspace, Work, TenantId, SQL, "#Return");

                    //Newid 创建 ,ID
                    Dictionary<string, string> wdic = new Dictionary<string, string>();
                    // Maps LANTAVIAExtension columns to expressions over #TempExtension (alias a).
                    // Each new combination gets a NEWID() key and is stamped with 'job' and the
                    // current time.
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
                    // Inserts only combinations with no LANTAVIAExtension row of the same key and
                    // work point. The key is rebuilt in the same part order as the Colspan UPDATE,
                    // so the two must be changed together.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", wdic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";


                    //子表
                    SQL += @"--删除数据
                                --DELETE LANTAVIAReturn WHERE ReturnDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.HY_DZ_BorrowOutBacks)
SELECT  a.ReturnDetailID INTO #tableICSSDN
FROM LANTAVIAReturn a With(NoLock)
LEFT JOIN {1}.dbo.[HY_DZ_BorrowOutBacks] b With(NoLock) ON a.ReturnDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL 

	DELETE LANTAVIAReturn 
	WHERE WorkPoint='{0}' and  ReturnDetailID IN ( SELECT ReturnDetailID from #tableICSSDN)
                                ";
                    //子表
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // These columns are written by both the update and the insert. WorkPoint and
                    // the job user are included here, so existing rows are re-stamped as well.
                    dic.Add("ReturnCode", "a.ReturnCode");
                    dic.Add("DepCode", "a.DepCode");
                    dic.Add("WHCode", "a.WHCode");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    // Amount has no source column and is always written as 0.
                    dic.Add("Amount", "0");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("Status", "a.Status ");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("ReturnID", "a.ReturnID");
                    dic.Add("ReturnDetailID", "a.ReturnDetailID");
                    // ExtensionID is the LANTAVIAExtension row matched on Colspan and work point,
                    // which the insert above has created if it was missing.
                    dic.Add("ExtensionID", "c.ID");
                    dic.Add("MUSER", "'job'");//更新人
                    dic.Add("MUSERName", "'job'");//更新人
                    dic.Add("WorkPoint", "'" + TenantId + "'");
                    dic.Add("MTIME", "a.MTIME");
                    // Targets existing rows matched on ReturnDetailID and work point. The inner
                    // join on LANTAVIAExtension skips any line whose Colspan has no extension row.
                    SQL += LANTAVIAHelper.UpdateSQL("LANTAVIAReturn", dic) + @" #Return a
                            INNER JOIN LANTAVIAReturn b ON a.ReturnDetailID=b.ReturnDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + TenantId + "' ";
                    // Added after UpdateSQL has been built, so the new ID and a zero
                    // ReturnQuantity are set only when a row is inserted.
                    dic.Add("ID", "NEWID()");
                    dic.Add("ReturnQuantity", "0");

                    // Inserts staged lines with no local row for the same ReturnDetailID and work
                    // point.
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIAReturn", dic) + @"  #Return a
                            LEFT JOIN LANTAVIAReturn b ON a.ReturnDetailID=b.ReturnDetailID and a.WorkPoint=b.WorkPoint
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.ReturnDetailID IS NULL and a.WorkPoint='" + TenantId + @"' 
                            ";

                    // The temp tables live only inside this text, so it must be executed as one
                    // batch.
                    SQL += @"DROP TABLE #Return";

                    SQL += @"  DROP TABLE #TempExtension  DROP TABLE #tableICSSDN";





                    // Replaces {0} with the work point and {1} with the ERP database throughout
                    // the text; a stray brace anywhere would make Format throw.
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
        /// Static, so all instances of this job class in the process share the lock.
        /// </summary>
        private static readonly object key = new object();
    }
}
