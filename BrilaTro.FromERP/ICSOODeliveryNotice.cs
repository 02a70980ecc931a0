/*
 * Copies receiving lines from a tenant's ERP database into the ICSOODeliveryNotice table, one
 * tenant at a time. The Quartz entry point takes a process-wide lock and calls the parameterless
 * Execute. That method builds one T-SQL script per tenant and runs it in a single call. The script
 * stages ERP rows in temp tables, adds any missing LANTAVIAExtension rows, deletes stale lines,
 * updates lines that already exist and inserts new ones. Column lists come from fixed mappings
 * plus per-tenant config rows, and `{0}`..`{3}` placeholders are filled only at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using Quartz;
using System.Reflection;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// Quartz job whose whole run happens inside Execute(); it keeps no state between runs apart
    /// from the static lock object and logger.
    /// </summary>
    public class ICSOODeliveryNotice : IJob
    {
        /// <summary>
        /// Static, so every instance of this job in the process shares it; overlapping triggers run
        /// one after another instead of side by side.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. Any exception is logged instead of rethrown, so the job never
        /// reports a failure back to the scheduler.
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

        /// <summary>
        /// Builds and runs the sync script for each tenant row returned by GetERPDB. The per-tenant
        /// try/catch means one tenant's failure is logged and the loop goes on to the next tenant.
        /// </summary>
        public void Execute()
        {
            try
            {
                string SqlConn = LANTAVIAHelper.GetConnectString();
                string Namespace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(SqlConn);
                foreach (DataRow r in dt.Rows)
                {
                    try
                    {
                    string ColspanPath = "";
                    // Config rows for this job and tenant; each supplies WMSColumn, an optional
                    // ERPColumn and an optional updateflag, all of which are used below.
                    DataTable dtconfig = LANTAVIAHelper.GetConfigStr(SqlConn, "ICSOODeliveryNotice", r["TenantId"].ToString());
                    // Builds the extra select-list text for placeholder {2}. Each entry starts
                    // with a comma, so it follows the fixed WHCode column directly. Example: rows
                    // (A2.Memo, Remark) and ('', Extra) give ",A2.Memo AS Remark,'' AS Extra";
                    // with no rows the text is empty.
                    foreach (DataRow Path in dtconfig.Rows)
                    {
                        if (Path["ERPColumn"].ToString() == "")
                        {
                            ColspanPath = ColspanPath + ",'' AS " + Path["WMSColumn"].ToString();
                        } else {
                            ColspanPath = ColspanPath + "," + Path["ERPColumn"].ToString() + " AS " + Path["WMSColumn"].ToString();
                        }
                    }
                    // The ERPDB setting is itself a format string; the tenant id is put into it,
                    // and the result becomes {1}, the database prefix for every ERP table in the
                    // script.
                    string db = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    // Single quotes are doubled because TenantId and ErpID are pasted inside '...'
                    // literals in the SQL; TenantCode goes only into JobCode and is not escaped.
                    string TenantId = r["TenantId"].ToString().Replace("'", "''");
                    string TenantCode = r["TenantCode"].ToString();
                    string ErpID = r["ErpID"].ToString().Replace("'", "''");
                    // Example: tenant code T01 gives "ICSOODeliveryNoticeT01".
                    string JobCode = this.GetType().Name + TenantCode;

                    db = string.Format(db, TenantId);
                    // Stage ERP receiving lines into #LANTAVIADelive. ReceivementType 0 gives
                    // ODNType '1' with the arrived quantity, or, for SplitFlag 2, the arrived
                    // quantity of the SplitFlag 1 line with the same DocLineNo. Any other type
                    // gives '2' with RejectQtyTU. Colspan is then the 14 extension fields joined
                    // by '~'; for example ProjectCode P1 and cBatch B7 with the rest empty give
                    // "P1~B7" followed by twelve '~'. If nothing was staged, RETURN ends the
                    // batch, so none of the later delete, update, insert or DROP statements run.
                    string Sql = @"       
                                select A1.DocNO as ODNCode,
                                CAST(A2.DocLineNo AS NVARCHAR(50)) as Sequence,
                                A1.Supplier_Code as VenCode ,
                                A3.Code as DepCode ,
                                CASE WHEN A1.ReceivementType=0 THEN '1' ELSE '2' END AS ODNType,
                                A2.ItemInfo_ItemCode as InvCode,
								CASE WHEN A1.ReceivementType=0 THEN (
                                Case When A2.SplitFlag=2 Then (SELECT ArriveQtyCU FROM {1}.dbo.PM_RcvLine
                                WHERE Receivement=A1.ID AND DocLineNo=A2.DocLineNo AND SplitFlag=1) 
                                ELSE A2.ArriveQtyCU END) ELSE A2.RejectQtyTU END as Quantity ,
                                0 as Amount,
                                Act.Name as Currency,
                                0 as UnitPrice,
                                A1.CreatedBy as CreatePerson,
                                A1.CreatedOn as CreateDateTime,
                                2 as Status,
                                ISNULL(A2.ModifiedOn ,A2.CreatedOn) as MTIME,
                                A1.ID as ODNID,
                                isnull(A9.SrcDoc_SrcDoc_EntityID,'') as OOID, 
                                isnull(A9.SrcDoc_SrcDocLine_EntityID,'')  as OODetailID,
                                cast(A2.ID as varchar(100)) as ODNDetailID,
                                isnull(A7.Code,'') ProjectCode,isnull(A2.InvLotCode,'') cBatch,'' version ,'' brand,
                                '' as cFree1,
                                '' as cFree2,
                                '' as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,  
                                '{0}' as TenantId,
                                A25.Name as TransUnit,
                                A5.Code as WHCode     

                                {2}
                                INTO #LANTAVIADelive
                                FROM {1}.dbo.PM_Receivement A1

                                 left join {1}.dbo.Base_Currency  Ac on (A1.TC = Ac.[ID]) 
                                left join {1}.dbo.[Base_Currency_Trl]  Act on (Act.SysMlFlag = 'zh-CN') and (Ac.[ID] = Act.[ID])

                                LEFT JOIN {1}.dbo.PM_RcvLine A2 ON A2.Receivement=A1.ID
                                LEFT JOIN {1}.dbo.PM_RcvLine A9 ON A2.SrcDoc_SrcDocLine_EntityID=A9.ID
                                LEFT JOIN {1}.dbo.CBO_Department A3 ON A2.RcvDept=A3.ID
                                LEFT JOIN {1}.dbo.CBO_Department_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Wh A5 ON A2.Wh=A5.ID
                                LEFT JOIN {1}.dbo.Base_Organization A6 ON A1.Org=A6.ID
                                LEFT JOIN {1}.dbo.CBO_Project A7 ON A7.ID=A2.Project
                                LEFT JOIN {1}.dbo.PM_RcvDocType A8 ON A1.RcvDocType=A8.ID
                               LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (A2.TradeUOM = A24.[ID]) 
                               LEFT JOIN {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                                WHERE (A1.ReceivementType=0 OR A1.ReceivementType=1) AND A2.Status='3' 
                                AND (A2.QCQCConclusion=-1 OR A2.QCQCConclusion=0 OR A2.QCQCConclusion=1 OR A2.QCQCConclusion=5 
                                OR A2.QCQCConclusion=6 OR A2.QCQCConclusion=7 OR A2.QCQCConclusion=12)
                                and ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime AND A6.ID='{3}'
                                and A8.Code='RCV25'

                                update #LANTAVIADelive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #LANTAVIADelive
                                        IF NOT EXISTS(SELECT * FROM #LANTAVIADelive)
                                        RETURN";
                    // Passes the staged script to LANTAVIAHelper.Time together with the namespace,
                    // job code, tenant and staging-table name, and keeps its returned text as the
                    // script; @LastTime in the filter is not bound anywhere else in this method.
                    Sql = LANTAVIAHelper.Time(Namespace, JobCode, TenantId, Sql, "#LANTAVIADelive");
                    // Column-to-expression map for LANTAVIAExtension; the keys become target
                    // columns and the values become select expressions over #TempExtension a.
                    Dictionary<string, string> LANTAVIAExtension = new Dictionary<string, string>();
                    LANTAVIAExtension.Add("BatchCode", "a.cBatch");
                    LANTAVIAExtension.Add("version", "a.version");
                    LANTAVIAExtension.Add("brand", "a.brand");
                    LANTAVIAExtension.Add("ProjectCode", "a.ProjectCode");
                    LANTAVIAExtension.Add("cFree1", "a.cFree1");
                    LANTAVIAExtension.Add("cFree2", "a.cFree2");
                    LANTAVIAExtension.Add("cFree3", "a.cFree3");
                    LANTAVIAExtension.Add("cFree4", "a.cFree4");
                    LANTAVIAExtension.Add("cFree5", "a.cFree5");
                    LANTAVIAExtension.Add("cFree6", "a.cFree6");
                    LANTAVIAExtension.Add("cFree7", "a.cFree7");
                    LANTAVIAExtension.Add("cFree8", "a.cFree8");
                    LANTAVIAExtension.Add("cFree9", "a.cFree9");
                    LANTAVIAExtension.Add("cFree10", "a.cFree10");
                    LANTAVIAExtension.Add("Colspan", "a.Colspan");
                    LANTAVIAExtension.Add("CreationTime", "GetDate()");
                    LANTAVIAExtension.Add("CreatorUserId", "'job'");
                    LANTAVIAExtension.Add("CreatorUserName", "'job'");
                    LANTAVIAExtension.Add("TenantId", "'" + TenantId + "'");
                    // Inserts only extension combinations that this tenant does not have yet,
                    // matched on the rebuilt '~' key. This must come before the update and insert
                    // below, because both inner join LANTAVIAExtension on Colspan; a staged line
                    // without a matching extension row is skipped.
                    Sql = Sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", LANTAVIAExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    // Removes this tenant's ODNType '1' lines with a null ODNCode whose
                    // ODNDetailID no longer matches any ERP PM_RcvLine ID.
                    Sql = Sql + @"--删除数据
                                --DELETE ICSOODeliveryNotice WHERE ODNDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.PU_ArrivalVouchs)and ICSOODeliveryNotice.ODNType='1' and OASNCode is NULL

                                    SELECT  a.ODNDetailID INTO #tableICSOODeliveryNotice
                                    FROM ICSOODeliveryNotice a With(NoLock)
                                    LEFT JOIN {1}.dbo.[PM_RcvLine] b With(NoLock) ON a.ODNDetailID=b.ID
	                                    WHERE a.TenantId='{0}' and b.ID IS NULL  and a.ODNType='1' and a.ODNCode is NULL

                                    DELETE ICSOODeliveryNotice 
                                    WHERE TenantId='{0}' and  ODNDetailID IN ( SELECT ODNDetailID from #tableICSOODeliveryNotice)


                                ";
                    // Columns written by both the update and the insert. The same dictionary is
                    // reused for the insert, so keys added here carry over to it.
                    Dictionary<string, string> ICSOODeliveryNotice = new Dictionary<string, string>();
                    ICSOODeliveryNotice.Add("ODNCode", "a.ODNCode");
                    ICSOODeliveryNotice.Add("Sequence", "a.Sequence");
                    ICSOODeliveryNotice.Add("VenCode", "a.VenCode");
                    ICSOODeliveryNotice.Add("DepCode", "a.DepCode");
                    ICSOODeliveryNotice.Add("ODNType", "a.ODNType");
                    ICSOODeliveryNotice.Add("InvCode", "a.InvCode");
                    // The stored Quantity is always non-negative, but WarehouseQuantity keeps the
                    // sign: a RejectQtyTU of -5 gives Quantity 5 and WarehouseQuantity -5.
                    ICSOODeliveryNotice.Add("Quantity", "abs(a.Quantity)");
                    ICSOODeliveryNotice.Add("Amount", "a.Amount");
                    ICSOODeliveryNotice.Add("UnitPrice", "a.UnitPrice ");
                    ICSOODeliveryNotice.Add("TransUnit", "a.TransUnit");
                    ICSOODeliveryNotice.Add("Currency", "a.Currency");
                    ICSOODeliveryNotice.Add("InventoryId", "d.Id");
                    ICSOODeliveryNotice.Add("Status", "a.Status");
                    ICSOODeliveryNotice.Add("InitialQuantity", "0");
                    ICSOODeliveryNotice.Add("WarehouseQuantity", "a.Quantity");
                    ICSOODeliveryNotice.Add("WarehouseId", "e.ID");
                    ICSOODeliveryNotice.Add("WarehouseCode", "a.WHCode");
                    ICSOODeliveryNotice.Add("CreatePerson", "a.CreatePerson");
                    ICSOODeliveryNotice.Add("CreateDateTime", "a.CreateDateTime");
                    ICSOODeliveryNotice.Add("OOID", "a.OOID");
                    ICSOODeliveryNotice.Add("OODetailID", "a.OODetailID");
                    ICSOODeliveryNotice.Add("ODNDetailID", "a.ODNDetailID");
                    ICSOODeliveryNotice.Add("ODNID", "a.ODNID");
                    ICSOODeliveryNotice.Add("ExtensionID", "c.ID");
                    //额外字段    
                    foreach (DataRow ns in dtconfig.Rows)
                    {
                        // Config columns flagged updateflag go into the update as well.
                        // Dictionary.Add throws if a WMSColumn repeats or matches a fixed key, and
                        // the per-tenant catch then skips this tenant.
                        if (ns["updateflag"] != DBNull.Value && (bool)ns["updateflag"])
                        {
                            ICSOODeliveryNotice.Add(ns["WMSColumn"].ToString(), "a." + ns["WMSColumn"].ToString());
                        }
                    }
                    // Updates lines that already exist for this tenant. The inner joins mean a
                    // line whose item code has no ICSINVENTORY row, or whose Colspan has no
                    // extension row, is left unchanged. The warehouse join is a left join, so an
                    // unknown WHCode sets WarehouseId to NULL.
                    Sql = Sql + LANTAVIAHelper.UpdateSQL("ICSOODeliveryNotice", ICSOODeliveryNotice) + @" #LANTAVIADelive a
                            INNER JOIN ICSOODeliveryNotice b ON a.ODNDetailID=b.ODNDetailID  and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";
                    // Added after the update has been built, so these columns are set only when a
                    // line is first inserted; CreationTime takes the ERP modified-or-created time
                    // rather than the current time.
                    ICSOODeliveryNotice.Add("TenantId", "'" + TenantId + "'");
                    ICSOODeliveryNotice.Add("CreationTime", "a.MTime");
                    ICSOODeliveryNotice.Add("CreatorUserId", "'job'");
                    ICSOODeliveryNotice.Add("CreatorUserName", "'job'");
                    ICSOODeliveryNotice.Add("RCVQuantity", "0");
                    //额外字段
                    foreach (DataRow ns in dtconfig.Rows)
                    {
                        // Unflagged or NULL-flag config columns are added here. Together with the
                        // flagged ones added earlier, this means the insert writes every config
                        // column.
                        if (ns["updateflag"] == DBNull.Value || (bool)ns["updateflag"] == false)
                        {
                            ICSOODeliveryNotice.Add(ns["WMSColumn"].ToString(), "a." + ns["WMSColumn"].ToString());
                        }
                    }
                    // Inserts staged lines with no existing row for the same ODNDetailID and
                    // tenant. It uses the same joins as the update, so the same lines are skipped
                    // for missing inventory or extension rows.
                    Sql = Sql + LANTAVIAHelper.InsertSQL("ICSOODeliveryNotice", ICSOODeliveryNotice) + @"  #LANTAVIADelive a
                            LEFT JOIN ICSOODeliveryNotice b ON a.ODNDetailID=b.ODNDetailID  and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ODNDetailID IS NULL  and a.TenantId='" + TenantId + "' ";
                    // Drops all three temp tables; these statements are reached only when the
                    // early RETURN did not fire.
                    Sql = Sql + @"DROP TABLE #LANTAVIADelive ";
                    Sql = Sql + "  DROP TABLE #TempExtension    DROP TABLE #tableICSOODeliveryNotice";

                    // Fills the placeholders across the whole script: {0} tenant id, {1} ERP
                    // database prefix, {2} config column list, {3} ERP organization id that the
                    // staging query filters on.
                    Sql = string.Format(Sql, TenantId, db, ColspanPath, ErpID);
                    // The whole script runs as a single batch, so the temp tables created at the
                    // start are still visible to the later statements.
                    LANTAVIAHelper.ExecuteDate(SqlConn, Sql);
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure for this tenant and continues with the next tenant row.
                        log.Error(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when the connection string or the tenant list cannot be obtained;
                // no tenant is processed in that run.
                log.Error(ex.ToString());
            }
        }
    }
}
