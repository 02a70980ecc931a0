/*
 * Copies issue-apply documents of ApplyType 1 in state 2 or 3 from each tenant's ERP database into
 * the shop-floor tables ICSMOApplyNeg (headers) and ICSMOApplyNegDetail (lines), as a Quartz job.
 * For each tenant it builds one T-SQL batch. The batch first puts changed headers and lines into
 * temp tables and adds new batch-attribute combinations to LANTAVIAExtension. It then deletes
 * shop-floor rows whose ERP record is gone, updates existing rows and inserts missing ones. The
 * batch is formatted with the tenant's values and run in a single call, so its temp tables exist
 * only for that call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Web;
using BrilaTro.FromERP;
using log4net;
using Quartz;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// 生产退料申请
    /// </summary>
    public class LANTAVIAMaterialReturnApply : IJob
    {
        /// <summary>
        /// Static, so overlapping triggers of this job in one process run one after another.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. Any exception from the work is logged here and does not leave this
        /// method.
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
        /// Runs one sync pass for every tenant row from GetERPDB. Only the execute call has its own
        /// catch. An exception while building a tenant's script reaches the outer catch and ends
        /// the pass for all later tenants, for example from a duplicate dictionary key or from
        /// string.Format.
        /// </summary>
        public void Execute()
        {
            try
            {
                string DBWMS = LANTAVIAHelper.GetConnectString();
                string nameSpace = GetType().Namespace;

                // Each row supplies TenantCode, TenantId and ErpID for one tenant.
                foreach (DataRow item in LANTAVIAHelper.GetERPDB(DBWMS).Rows)
                {
                    #region 变量在循环里赋值，只有方便

                    // Extra header columns come from the tenant's configuration for ICSMOApplyNeg.
                    // A row with ERPColumn 'A.X' and WMSColumn 'Y' adds ",A.X AS Y". An empty
                    // ERPColumn adds ",'' AS Y", so the column exists in #TempHeadPick either way.
                    // The text fills {2} in the header select, where the ERP document table is
                    // aliased A.
                    string extensionColumns = "";
                    DataTable dtSql = LANTAVIAHelper.GetConfigStr(DBWMS, "ICSMOApplyNeg", item["TenantCode"].ToString());
                    foreach (DataRow row in dtSql.Rows)
                    {
                        if (row["ERPColumn"].ToString() == "")
                        {
                            extensionColumns += ",'' AS " + row["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns += "," + row["ERPColumn"].ToString() + " AS " + row["WMSColumn"].ToString();
                        }
                    }
                    // The ERPDB setting is a template. Formatting it with the tenant ID gives the
                    // database name that fills every {1} in the script.
                    string DB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = item["TenantId"].ToString();
                    string TenantCode = item["TenantCode"].ToString();
                    // Class name plus tenant code, so each tenant is handed to LANTAVIAHelper.Time
                    // under its own job name.
                    string jobName = GetType().Name + TenantCode;
                    // Fills {3}, the organization ID that both temp-table queries filter on.
                    string erpId = item["ErpID"].ToString();
                    DB = string.Format(DB, TenantId);

                    // Headers and lines are each filtered on their own modify-or-create time
                    // against @LastTime, so a changed line can arrive without its header and the
                    // reverse. Colspan joins fourteen attribute values with '~'. With only
                    // ProjectCode 'P1' and cBatch 'L7' set, it is 'P1~L7' followed by twelve '~'.
                    // The batch stops at RETURN when #TempPick is empty, so on such runs neither
                    // header changes nor the deletions below are applied.
                    string body = @"select 
                               A.ID as ID,
							   A.DocNo as ApplyNegCode,
							   '2' AS Status,
							   '2' AS Type,
							   A.Memo AS Memo,
							   A.CreatedBy AS CreatePerson,
							   A.CreatedOn AS CreateDateTime,
                               ISNULL(A.ModifiedOn,A.CreatedOn) AS MTIME,
							   '{0}' AS TenantId
                                {2}
                               INTO  #TempHeadPick
                               from {1}.dbo.Issue_IssueApplyDoc A
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               where A.ApplyType=1 AND (A.DocState=3 OR A.DocState=2) AND H.ID='{3}' 
							   AND ISNULL(A.ModifiedOn,A.CreatedOn)>=@LastTime

                                select 
                               B.ID as ID,
                               A.DocNo as ApplyNegCode,
                               B.DocLineNo as Sequence,
                               C.ID as SourceDetailID,
                               F.Code as InvCode,
                               B.IssuedApplyQty as Quantity,
                               0 as Amount,
                               ISNULL(G.Code,'') as WHCode,
                               ISNULL(B.ModifiedOn,B.CreatedOn) AS MTIME,
                               isnull(I.Code,'') ProjectCode,isnull(B.LotNo,'') cBatch,'' version ,'' brand,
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
                                ,'{0}' as TenantId
                               INTO  #TempPick
                               from {1}.dbo.Issue_IssueApplyDoc A
                               LEFT JOIN {1}.dbo.Issue_IssueApplyDocLine B ON B.IssueApplyDoc=A.ID
                               LEFT JOIN {1}.dbo.MO_MO C ON C.ID=B.MO
                               LEFT JOIN {1}.dbo.CBO_ItemMaster F ON F.ID=B.ItemInfo
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.SupplyWh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {1}.dbo.CBO_Project I ON I.ID=B.Project
                               where A.ApplyType=1 AND (A.DocState=3 OR A.DocState=2) AND H.ID='{3}' 
							   AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempPick set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPick     

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                    // Called before the later appends and the final string.Format, so any text it
                    // returns also passes through that Format call.
                    body = LANTAVIAHelper.Time(nameSpace, jobName, TenantId, body, "#TempPick");
                    #region 批次扩展属性插入语句
                    // Keys are LANTAVIAExtension columns. Values are the SQL selected for each one
                    // from #TempExtension, aliased a.
                    Dictionary<string, string> dicEXT = new Dictionary<string, string>();
                    dicEXT.Add("BatchCode", "a.cBatch");
                    dicEXT.Add("version", "a.version");
                    dicEXT.Add("brand", "a.brand");
                    dicEXT.Add("ProjectCode", "a.ProjectCode");
                    dicEXT.Add("cFree1", "a.cFree1");
                    dicEXT.Add("cFree2", "a.cFree2");
                    dicEXT.Add("cFree3", "a.cFree3");
                    dicEXT.Add("cFree4", "a.cFree4");
                    dicEXT.Add("cFree5", "a.cFree5");
                    dicEXT.Add("cFree6", "a.cFree6");
                    dicEXT.Add("cFree7", "a.cFree7");
                    dicEXT.Add("cFree8", "a.cFree8");
                    dicEXT.Add("cFree9", "a.cFree9");
                    dicEXT.Add("cFree10", "a.cFree10");
                    dicEXT.Add("Colspan", "a.Colspan");
                    dicEXT.Add("CreationTime", "GetDate()");
                    dicEXT.Add("CreatorUserId", "'job'");
                    dicEXT.Add("CreatorUserName", "'job'");
                    dicEXT.Add("TenantId", "'" + TenantId + "'");
                    #endregion

                    // Adds only attribute combinations this tenant does not have yet. It must come
                    // before the line statements, because they inner join LANTAVIAExtension on
                    // Colspan to get ExtensionID. A line whose combination is missing there is
                    // skipped.
                    body += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dicEXT) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE (b.Colspan IS NULL OR ISNULL(b.Colspan, '') = '')";

                    // Collects this tenant's header and line IDs that match no ERP ID, with the
                    // ERP ID converted to nvarchar for the comparison. The ERP side is not
                    // filtered by apply type, state or organization, so only rows whose ERP record
                    // no longer exists are removed.
                    body += @"--删除数据

                                SELECT  a.ID INTO #tableICSMOApplyNeg
                                FROM ICSMOApplyNeg a With(NoLock)
                                LEFT JOIN {1}.dbo.[Issue_IssueApplyDoc] b With(NoLock) ON a.ID=CONVERT(nvarchar,b.ID)
                                WHERE a.TenantId='{0}' and b.ID IS NULL

                                SELECT  a.ID INTO #tableICSMOApplyNegDetial
                                FROM ICSMOApplyNegDetail a With(NoLock)
                                LEFT JOIN {1}.dbo.[Issue_IssueApplyDocLine] b With(NoLock) ON a.ID=CONVERT(nvarchar,b.ID)
                                WHERE a.TenantId='{0}' and b.ID IS NULL

	                            DELETE ICSMOApplyNeg 
	                            WHERE TenantId='{0}' and  ID IN ( SELECT ID from #tableICSMOApplyNeg)

                                DELETE ICSMOApplyNegDetail 
	                            WHERE TenantId='{0}' and  ID IN ( SELECT ID from #tableICSMOApplyNegDetial)

                                ";
                    #region 更新和插入字段

                    // One dictionary drives both the header update and the header insert.
                    // WarehouseCode is written as an empty string.
                    Dictionary<string, string> dicHeadEQ = new Dictionary<string, string>();
                    dicHeadEQ.Add("ApplyNegCode", "a.ApplyNegCode");
                    dicHeadEQ.Add("WarehouseCode", "''");
                    dicHeadEQ.Add("Type", "a.Type");
                    dicHeadEQ.Add("Status", "a.Status");
                    dicHeadEQ.Add("CreatePerson", "a.CreatePerson");
                    dicHeadEQ.Add("CreateDateTime", "a.CreateDateTime");
                    dicHeadEQ.Add("CreationTime", "a.MTime");
                    dicHeadEQ.Add("CreatorUserId", "'job'");
                    dicHeadEQ.Add("CreatorUserName", "'job'");
                    dicHeadEQ.Add("TenantId", "a.TenantId");
                    // Each configured WMSColumn is copied from the alias of the same name created
                    // through extensionColumns, so both uses of dtSql must stay in step. A
                    // WMSColumn equal to a key already added makes Add throw, which skips this
                    // tenant and all later ones.
                    foreach (DataRow row in dtSql.Rows)
                    {
                        dicHeadEQ.Add(row["WMSColumn"].ToString(), "a." + row["WMSColumn"].ToString());
                    }

                    // Updates headers already stored for this tenant, matched on ID and TenantId.
                    body += LANTAVIAHelper.UpdateSQL("b", dicHeadEQ) + @" #TempHeadPick a
                            INNER JOIN ICSMOApplyNeg b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";

                    // Inserts headers that have no row yet for this ID and tenant.
                    body += LANTAVIAHelper.InsertSQL("ICSMOApplyNeg", dicHeadEQ) + @"  #TempHeadPick a
                            LEFT JOIN ICSMOApplyNeg b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + TenantId + @"' ";


                    // InventoryId and ExtensionID come from inner joins on ICSINVENTORY and
                    // LANTAVIAExtension. A line whose item code or attribute combination is not
                    // found there is neither updated nor inserted. WarehouseId uses a left join
                    // and is NULL for an unknown warehouse code.
                    Dictionary<string, string> dicLineEQ = new Dictionary<string, string>();
                    dicLineEQ.Add("ApplyNegCode", "a.ApplyNegCode");
                    dicLineEQ.Add("Sequence", "a.Sequence");
                    dicLineEQ.Add("SourceDetailID", "a.SourceDetailID");
                    dicLineEQ.Add("InvCode", "a.InvCode");
                    dicLineEQ.Add("Quantity", "a.Quantity");
                    dicLineEQ.Add("WarehouseQuantity", "a.Quantity");
                    dicLineEQ.Add("InitialQuantity", "0");
                    dicLineEQ.Add("InventoryId", "d.Id");
                    dicLineEQ.Add("Amount", "a.Amount");
                    dicLineEQ.Add("ExtensionID", "c.ID");
                    dicLineEQ.Add("CreationTime", "a.MTime");
                    dicLineEQ.Add("CreatorUserId", "'job'");
                    dicLineEQ.Add("CreatorUserName", "'job'");
                    dicLineEQ.Add("TenantId", "a.TenantId");
                    dicLineEQ.Add("WarehouseCode", "a.WHCode");
                    dicLineEQ.Add("WarehouseId", "e.ID");
                    body += LANTAVIAHelper.UpdateSQL("b", dicLineEQ) + @" #TempPick a
                            INNER JOIN ICSMOApplyNegDetail b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            LEFT JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";
                    // Added after the update text is built, so updates keep the stored
                    // IssueNegQuantity and only new lines start at '0'.
                    dicLineEQ.Add("IssueNegQuantity", "'0'");
                    body += LANTAVIAHelper.InsertSQL("ICSMOApplyNegDetail", dicLineEQ) + @"  #TempPick a
                            LEFT JOIN ICSMOApplyNegDetail b ON a.ID=b.ID  and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            LEFT JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + TenantId + @"' ";
                    #endregion

                    #region 最后删除临时表
                    // These drops run only when the batch did not return early.
                    body += @" DROP TABLE #TempPick ";

                    body += @" DROP TABLE #TempHeadPick ";

                    body += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOApplyNeg DROP TABLE #tableICSMOApplyNegDetial";
                    #endregion
                    #endregion
                    // {0} is the tenant ID, {1} the ERP database, {2} the extension columns and
                    // {3} the organization ID. Argument values are inserted as they are. The
                    // tenant ID concatenated into the text above is parsed by Format, and any
                    // literal brace in the assembled SQL makes Format throw.
                    body = string.Format(body, TenantId, DB, extensionColumns, erpId);
                    try
                    {
                        // A failure in one tenant's batch is logged, and the loop moves on to the
                        // next tenant.
                        LANTAVIAHelper.ExecuteDate(DBWMS, body);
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
