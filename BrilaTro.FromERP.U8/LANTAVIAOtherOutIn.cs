/*
 * Copies other-in and other-out voucher lines from each tenant's ERP database into the local
 * LANTAVIAOtherOutIn table, as a Quartz job. Execute(context) runs Execute() under a static lock
 * and logs the start and end. Execute() builds one SQL script per work point returned by GetERPDB
 * and runs it with ExecuteDate. Each script gathers changed lines from RdRecord08/rdrecords08
 * (tagged '入') and RdRecord09/rdrecords09 (tagged '出') into #TempPick, deletes local rows whose
 * ERP line is gone, then updates matching rows and inserts new ones. Rows are matched on ErpAutoID
 * plus TransType within one WorkPoint.
 */
using Quartz;
using System;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    /// <summary>其它样品出入库</summary>
    public class LANTAVIAOtherOutIn : IJob
    {
        /// <summary>
        /// Static, so every instance of this job shares it and overlapping triggers run Execute()
        /// one at a time.
        /// </summary>
        static object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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

                // One pass per work point; the inner try logs a failure for one tenant and lets
                // the loop go on to the next.
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connectString).Rows)
                {
                  try
                  {
                    // The template is read again for each tenant so its {0} placeholder is still
                    // there to format; a template such as X_{0} with tenant 01 gives X_01.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    //租户ID
                    string TenantId = dr["WorkPointCode"].ToString();
                    // This local key hides the static lock field inside this method; it is the
                    // per-tenant job key handed to Time.
                    string key = this.GetType().Name + TenantId;

                    ERPDB = string.Format(ERPDB,TenantId);
                    // TransType tells the two sources apart, because AutoID values in rdrecords08
                    // and rdrecords09 can repeat: AutoID 1001 in each becomes 1001入 and 1001出. As
                    // written, the RETURN ends the batch when #TempPick is empty, so the
                    // statements appended below do not run.
                    string sSql = @"SELECT  
                                        CAST(b.AutoID AS NVARCHAR(50)) AS ErpAutoID,
                                        CAST(a.ID AS NVARCHAR(50)) AS ErpID,
                                        a.cCode AS cCode,
                                        a.dDate AS VoucherDate,
                                        a.cWhCode AS cWhCode,
                                        b.cInvCode AS cInvCode,
                                        b.iQuantity AS iQuantity,
                                        ISNULL(b.iFQuantity,0) AS iFQuantity,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '入' AS TransType,
                                        CAST(b.irowno AS NVARCHAR(50)) AS irowno,
                                        '' AS Status,
                                        ISNULL(a.dnverifytime, a.dnmaketime) AS MTIME
                                        ,'{0}' as WorkPoint
                                        INTO #TempPick
                                        FROM {1}.dbo.RdRecord08 a 
                                        LEFT JOIN {1}.dbo.rdrecords08 b ON a.ID=b.ID
                                        WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnverifytime, a.dnmaketime)>=@LastTime
                                        UNION ALL
                                        SELECT
                                        CAST(b.AutoID AS NVARCHAR(50)) AS ErpAutoID,
                                        CAST(a.ID AS NVARCHAR(50)) AS ErpID,
                                        a.cCode AS cCode,
                                        a.dDate AS VoucherDate,
                                        a.cWhCode AS cWhCode,
                                        b.cInvCode AS cInvCode,
                                        b.iQuantity AS iQuantity,
                                        ISNULL(b.iFQuantity,0) AS iFQuantity,
                                        ISNULL(b.cBatch,'')  AS cBatch,
                                        '出' AS TransType,
                                        CAST(b.irowno AS NVARCHAR(50)) AS irowno,
                                        '' AS Status,
                                        ISNULL(a.dnverifytime, a.dnmaketime) AS MTIME
                                        ,'{0}' as WorkPoint
                                        FROM {1}.dbo.RdRecord09 a 
                                        LEFT JOIN {1}.dbo.rdrecords09 b ON b.ID=a.ID
                                        WHERE ISNULL(a.cHandler, '')='' AND ISNULL(a.dnverifytime, a.dnmaketime)>=@LastTime

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // @LastTime is not declared in this text; Time gets the job key, tenant and
                    // temp table name, and its result becomes the script.
                    sSql = LANTAVIAHelper.Time(nameSpace, key, TenantId, sSql, "#TempPick");




                    // Finds local rows for this work point whose AutoID-plus-direction string
                    // matches no line left in rdrecords08 or rdrecords09, then deletes them; the
                    // ERP side builds the same string so the two can be compared.
                    sSql += @"--删除数据
                                --DELETE LANTAVIAOtherOutIn WHERE ErpAutoID+TransType NOT IN (SELECT CAST(AutoID AS VARCHAR)+'入' FROM {1}.dbo.rdrecords08
                                --UNION ALL
                                --SELECT CAST(AutoID AS VARCHAR)+'出' FROM {1}.dbo.rdrecords09)

SELECT  a.ErpAutoID+a.TransType ID INTO #tableLANTAVIAOtherOutIn
FROM LANTAVIAOtherOutIn a With(NoLock)
LEFT JOIN (SELECT CAST(AutoID AS VARCHAR)+'入' str1
						FROM {1}.dbo.[rdrecords08] With(NoLock)
						UNION ALL 
						SELECT CAST(AutoID AS VARCHAR)+'出' str1
						FROM {1}.dbo.[rdrecords09] With(NoLock)
					) b ON a.ErpAutoID+a.TransType=b.str1
		WHERE  a.WorkPoint='{0}' and b.str1 IS NULL 

	DELETE LANTAVIAOtherOutIn 
	WHERE  WorkPoint='{0}' and ErpAutoID+TransType IN ( SELECT ID from #tableLANTAVIAOtherOutIn)

                                ";
                    // Keys are target columns and values are SQL expressions over the #TempPick
                    // alias a.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("cCode", "a.cCode");
                    dic.Add("VoucherDate", "a.VoucherDate");
                    dic.Add("cWhCode", "a.cWhCode");
                    dic.Add("cInvCode", "a.cInvCode");
                    dic.Add("iQuantity", "a.iQuantity");
                    dic.Add("cBatch", "a.cBatch");
                    dic.Add("TransType", "a.TransType");
                    dic.Add("irowno", "a.irowno");
                    dic.Add("Status", "a.Status");
                    dic.Add("MTIME", "a.MTIME");
                    // Only the columns added so far are updated, so ID, ErpAutoID, ErpID,
                    // iFQuantity and the MUSER columns of an existing row keep their inserted
                    // values.
                    sSql +=
                    LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempPick a
                            INNER JOIN LANTAVIAOtherOutIn b ON a.ErpAutoID+a.TransType=b.ErpAutoID+b.TransType and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + TenantId + @"' ";
                    // Added after the update text is built, so these columns are written only on
                    // insert; NEWID() gives each new row its key.
                    dic.Add("ID", "NEWID()");
                    dic.Add("ErpAutoID", "a.ErpAutoID");
                    dic.Add("ErpID", "a.ErpID");
                    dic.Add("iFQuantity", "a.iFQuantity");
                    dic.Add("MUSER", "'job'");
                    dic.Add("MUSERName", "'job'");
                    dic.Add("WorkPoint", "'" + TenantId + "'");
                    // The LEFT JOIN with b.ID IS NULL keeps only lines with no local match, so the
                    // update and the insert cover separate rows.
                    sSql +=
                    LANTAVIAHelper.InsertSQL("LANTAVIAOtherOutIn", dic) + @"  #TempPick a
                            LEFT JOIN LANTAVIAOtherOutIn b ON a.ErpAutoID+a.TransType=b.ErpAutoID+b.TransType and a.WorkPoint=b.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + TenantId + @"' 
                            ";
                    sSql += "DROP TABLE #TempPick  DROP TABLE #tableLANTAVIAOtherOutIn";
                    // Puts the tenant code in {0} and the ERP database name in {1} across the
                    // whole script, so the SQL text can hold no other braces.
                    sSql = string.Format(sSql, TenantId, ERPDB);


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
