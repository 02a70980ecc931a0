/*
 * Pulls approved outsourced-processing arrival lines changed since the last run from each plant's
 * ERP database and mirrors them into ICSODeliveryNotice. For every plant returned by GetERPDB, one
 * T-SQL script is built as a string. The script fetches rows into #ICSSODelive, registers new
 * attribute combinations in LANTAVIAExtension, deletes local lines whose ERP source row is gone,
 * updates existing lines, inserts new ones and drops the temp tables. Every step reads those temp
 * tables, so the order is fixed and the script is sent in one call. The {0} and {1} placeholders
 * are filled with the plant code and ERP database name at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job that copies approved outsourced-processing receipt lines from each plant's ERP
    /// database into ICSODeliveryNotice, registering any new LANTAVIAExtension combinations first.
    /// </summary>
    public class ICSODeliveryNotice : Quartz.IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares it and overlapping triggers in one
        /// process run the sync one at a time.
        /// </summary>
        static object key = new object();
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; any exception from the sync is logged here and not passed back to
        /// the scheduler.
        /// </summary>
        public void Execute(Quartz.IJobExecutionContext context)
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
        /// All plants are handled inside one try, so an exception for one plant is logged and the
        /// plants after it are skipped in that run.
        /// </summary>
        public void Execute()
        {
            try
            {
                string cnstr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;

                DataTable WorkPoint = LANTAVIAHelper.GetERPDB(cnstr);

                foreach (DataRow drows in WorkPoint.Rows)
                {
                    // The template is read again for each plant because erpDb is overwritten by
                    // the Format below; e.g. a setting ERP_{0} with plant 01 gives ERP_01.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPointCode = drows["WorkPointCode"].ToString();

                    // Per-plant name handed to Time, e.g. ICSODeliveryNotice with plant 01 gives
                    // ICSODeliveryNotice01.
                    string JobName = this.GetType().Name + WorkPointCode;

                    erpDb = string.Format(erpDb, WorkPointCode);

                    // ODNType is '1' for zero or positive quantity and '2' for negative. The sign
                    // is dropped on write, so -5 becomes type '2' with quantity 5. Free attributes
                    // are kept only where the Inventory flag bFreeN is 1, else ''. Colspan joins
                    // the 14 key parts with '~', e.g. project P1 and batch B2 with the rest empty
                    // gives P1~B2 followed by twelve tildes. When nothing was fetched, IF NOT
                    // EXISTS … RETURN ends the batch, so the statements appended below do not run.
                    string sql = @"       
                                select a.cCode as ODNCode,
                                b.ivouchrowno as Sequence,
                                a.cVenCode as VenCode ,
                                cDepCode as DepCode ,
                                CASE WHEN b.iQuantity>=0 THEN '1' ELSE '2' END AS ODNType,
                                b.cInvCode as InvCode,
                                b.iQuantity as Quantity ,
                                isnull(b.iNum,0) as Amount,
                                a.cexch_name as Currency,
                                b.iCost as UnitPrice,
                                a.cMaker as CreatePerson,
                                a.cMakeTime as CreateDateTime,
                                a.iverifystateex as Status,
                                a.cMakeTime as MTIME,
                                a.ID as ODNID,
                                isnull(c.MOID,'') as OOID, 
                                isnull(b.iPOsID,'')  as OODetailID,
                                cast( b.AutoID AS VARCHAR) as ODNDetailID,
                                isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
                               (case WHEN inv.bFree1=1 THEN isnull(b.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(b.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(b.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(b.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(b.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(b.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(b.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(b.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(b.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(b.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,
                                '{0}' as WorkPoint,
                                b.cWhCode as WHCode 
                                INTO #ICSSODelive
                                 from {1}.DBO.PU_ArrivalVouch a
                                inner join {1}.DBO.PU_ArrivalVouchs b on a.ID =b.ID
                                left join {1}.DBO.OM_MODetails c on b.iPOsID=c.MODetailsID  
                                LEFT JOIN {1}.dbo.Inventory inv ON b.cInvCode = inv.cInvCode
                                where   a.cBusType in('委外加工')  and a.iBillType <>2 and
ISNULL (a.cverifier ,'') <> ''and ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime))>=@LastTime
update #ICSSODelive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,WorkPoint,cBatch,version ,brand
                                INTO #TempExtension
                                from  #ICSSODelive
                                        IF NOT EXISTS(SELECT * FROM #ICSSODelive)
                                        RETURN";

                    // Time receives the namespace, the per-plant job name, the plant code, the
                    // fetch script and the name of the temp table holding its rows. The fetch uses
                    // @LastTime as the lower bound on audit time, else modify time, else make
                    // time.
                    sql = LANTAVIAHelper.Time(nameSpace, JobName, WorkPointCode, sql, "#ICSSODelive");

                    // Column map for LANTAVIAExtension: a new row is inserted only for a key
                    // combination not yet recorded for this plant.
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
                    // The plant code is embedded as a quoted literal, so each new extension row is
                    // tagged with this plant.
                    dic.Add("WorkPoint", "'" + WorkPointCode + "'");
                    // The key is rebuilt here without ISNULL, which still equals Colspan because
                    // the fetch already turned every part into a non-null string. #TempExtension
                    // is DISTINCT, so a combination shared by several lines is inserted once.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.WorkPoint=b.WorkPoint
                        WHERE b.Colspan IS NULL";

                    // Removes this plant's notice lines whose ODNDetailID no longer matches any
                    // ERP AutoID, across the whole table rather than only the fetched window.
                    // Lines that carry an OASNCode are kept. The IDs are collected into a temp
                    // table first and then deleted by that list.
                    sql += @"--删除数据
                               -- DELETE ICSODeliveryNotice WHERE ODNDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.PU_ArrivalVouchs) and OASNCode IS NULL


SELECT  a.ODNDetailID INTO #tableICSODeliveryNotice
FROM ICSODeliveryNotice a With(NoLock)
LEFT JOIN {1}.dbo.[PU_ArrivalVouchs] b With(NoLock) ON a.ODNDetailID=b.AutoID
		WHERE a.WorkPoint='{0}' and b.AutoID IS NULL   and a.OASNCode IS NULL

	DELETE ICSODeliveryNotice 
	WHERE WorkPoint='{0}' and  ODNDetailID IN ( SELECT ODNDetailID from #tableICSODeliveryNotice)


                                ";

                    // Shared by the update and the insert. MUSER, WorkPoint, MTIME, ID and
                    // RCVQuantity are added only after the update text is built, so they are set
                    // when a row is created and later updates leave them unchanged.
                    Dictionary<string, string> dicf = new Dictionary<string, string>();
                    dicf.Add("ODNCode", "a.ODNCode"); dicf.Add("Sequence", "a.Sequence"); dicf.Add("VenCode", "a.VenCode");
                    dicf.Add("DepCode", "a.DepCode"); dicf.Add("ODNType", "a.ODNType");
                    // abs pairs with ODNType, which is where the sign is kept.
                    dicf.Add("InvCode", "a.InvCode"); dicf.Add("Quantity", "abs(a.Quantity)");
                    dicf.Add("WHCode", "a.WHCode");
                    dicf.Add("UnitPrice", "a.UnitPrice ");
                    dicf.Add("Currency", "a.Currency");
                    dicf.Add("Status", "a.Status");
                    dicf.Add("CreatePerson", "a.CreatePerson");
                    dicf.Add("CreateDateTime", "a.CreateDateTime");
                    dicf.Add("OOID", "a.OOID");
                    dicf.Add("OODetailID", "a.OODetailID");
                    dicf.Add("ODNDetailID", "a.ODNDetailID");
                    dicf.Add("ODNID", "a.ODNID");
                    dicf.Add("ExtensionID", "c.ID");
                    // EATTRIBUTE1 is reset to '' on every update and insert.
                    dicf.Add("EATTRIBUTE1", "''");
                    // The inner join to LANTAVIAExtension means the ExtensionID set here must exist, so
                    // the extension insert has to run before this update.
                    sql += LANTAVIAHelper.UpdateSQL("ICSODeliveryNotice", dicf) + @" #ICSSODelive a
                            INNER JOIN ICSODeliveryNotice b ON a.ODNDetailID=b.ODNDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE a.WorkPoint='" + WorkPointCode + @"' ";
                    dicf.Add("MUSER", "'job'");
                    dicf.Add("MUSERName", "'job'");
                    dicf.Add("WorkPoint", "'" + WorkPointCode + "'");
                    dicf.Add("MTIME", "a.MTIME");
                    dicf.Add("ID", "NEWID()");
                    dicf.Add("RCVQuantity", "0");
                    // Inserts only lines with no row yet for the same ODNDetailID and plant. The
                    // inner join drops any line whose Colspan has no extension row, and
                    // RCVQuantity starts at 0.
                    sql += LANTAVIAHelper.InsertSQL("ICSODeliveryNotice", dicf) + @"  #ICSSODelive a
                            LEFT JOIN ICSODeliveryNotice b ON a.ODNDetailID=b.ODNDetailID and a.WorkPoint=b.WorkPoint
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.WorkPoint=c.WorkPoint
                            WHERE b.ODNDetailID IS NULL and a.WorkPoint='" + WorkPointCode + @"' 
                            ";
                    // The drops are not reached when the early RETURN ends the batch.
                    sql += "DROP TABLE #ICSSODelive";
                    sql += @"  DROP TABLE #TempExtension  DROP TABLE #tableICSODeliveryNotice";

                    // Fills {0} with the plant code and {1} with the ERP database name across the
                    // whole script, including the generated INSERT and UPDATE text. Because of
                    // this, any other literal brace in the script would make Format throw.
                    sql = string.Format(sql, WorkPointCode, erpDb);


                    // The whole script goes out in one call per plant, which keeps the temp tables
                    // visible to every step.
                    LANTAVIAHelper.ExecuteDate(cnstr, sql);

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }


    }
}
