/*
 * A Quartz job that copies qualifying purchase receipts from each tenant's ERP database into the
 * LANTAVIAInspectionDoc table, along with any new attribute combinations for the LANTAVIAExtension
 * table. Execute(context) wraps the work in a process-wide lock and logging. Execute() loops over
 * the tenants returned by LANTAVIAHelper.GetERPDB. For each tenant it builds one T-SQL batch: fill
 * #TempINS, register unseen Colspan keys, update existing documents, insert new ones, then drop
 * the temp tables. The batch keeps {0}–{3} placeholders until a single string.Format call fills
 * them just before execution, so each tenant's failure is contained in its own try/catch.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using log4net;
using System.Reflection;
using System.Data;

namespace BrilaTro.FromERP
{
    //检测单
    public class LANTAVIAInspectionDoc : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares it, and overlapping
        /// triggers wait instead of running concurrently.
        /// </summary>
        private static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {

            try
            {
                lock (key)
                {
                    log.Info($"开始……………………………………………………………………");
                    Execute();
                    log.Info($"结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged and not rethrown, so the job returns normally to the
                // scheduler even after a failure.
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                string tenantCode, erpDB, tenantId, extensionColumns;
                DataTable paraTable;
                Dictionary<string, string> dic1;
                string connstr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                // Each tenant row must supply TenantCode, TenantId and ErpID; a missing column
                // throws and is handled by the per-tenant catch below.
                foreach (DataRow erpDr in LANTAVIAHelper.GetERPDB(connstr).Rows)
                {
                  try
                  {
                    // Reset per tenant; without it the configured columns of earlier tenants would
                    // pile up in the SELECT.
                    extensionColumns = "";
                    paraTable = LANTAVIAHelper.GetConfigStr(connstr, "LANTAVIAInspectionDoc", erpDr["TenantCode"].ToString());
                    foreach (DataRow pDr in paraTable.Rows)
                    {
                        // An empty ERPColumn becomes an empty-string literal, e.g. WMSColumn
                        // "Remark" yields ",'' AS Remark", while ERPColumn "b.Memo" yields
                        // ",b.Memo AS Remark"; the result lands at {2}, right after TenantId in
                        // the SELECT.
                        if (pDr["ERPColumn"].ToString() == "")
                        {
                            extensionColumns += "," + "''" + " AS " + pDr["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns += "," + pDr["ERPColumn"].ToString() + " AS " + pDr["WMSColumn"].ToString();
                        }
                  
                    }
                    // The ERPDB setting is itself a format pattern, filled with the tenant id
                    // below, e.g. "ERP_{0}" with tenant "12" gives "ERP_12", which replaces {1} in
                    // the SQL.
                    erpDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    tenantId = erpDr["TenantId"].ToString();
                    tenantCode = erpDr["TenantCode"].ToString();
                    // Combines class name and tenant code, e.g. "LANTAVIAInspectionDocT01", and is
                    // passed to LANTAVIAHelper.Time together with the namespace.
                    string job_name = this.GetType().Name + tenantCode;
                    string erpID = erpDr["ErpID"].ToString();
                    erpDB = string.Format(erpDB, tenantId);
                 

                    // Builds #TempINS with one row per receipt line for organisation {3} changed
                    // since @LastTime. The script then joins fourteen attribute fields with '~'
                    // into Colspan, so ProjectCode 'P1' and cBatch 'B2' with everything else empty
                    // give 'P1~B2' followed by twelve '~'. When no rows qualify, RETURN ends the
                    // whole batch, so the later statements, including the DROP TABLEs, are
                    // skipped.
                    string sql = @"  SELECT 
                                        a.id as RCVID,
                                        a.DocNo AS DocNo,
                                        'New' as Status,
                                        'PO' as SourceType,
                                        'RCV' as CheckType,
                                        'iqcheadattribute_normal' as InspectionType,
                                        a.CreatedBy as InspectionUser,
                                        FORMAT(SYSDATETIME(), 'yyyy-MM-dd HH:mm:ss.fffffff') AS InspectionDate,


                                        --CAST(FORMAT(GETDATE(), 'HHmmss') AS BIGINT) AS InspectionTime,
                                        --a.memo as Memo,
                                        --'' as desc,
                                        ISNULL(a.ModifiedOn, a.CreatedOn) AS MTIME,


										isnull(e.Code,'') ProjectCode,
                                        isnull(b.InvLotCode,'') cBatch,
                                        '' version ,isnull(brand.code,'') brand,
                                        isnull(cfv1.code,'') as cFree1,
                                        isnull(cfv2.code,'') as cFree2,
                                        isnull(cfv3.code,'') as cFree3,
                                        '' as cFree4,
                                        '' as cFree5,
                                        '' as cFree6,
                                        '' as cFree7,
                                        '' as cFree8,
                                        '' as cFree9,
                                        '' as cFree10,
                                        A25.Name AS TransUnit,
                                        CAST('' AS NVARCHAR(500)) as Colspan, 
                                        '{0}' as TenantId 
                                         {2}
                                         INTO #TempINS
                                        FROM {1}.dbo.PM_Receivement a 
                                        INNER JOIN {1}.dbo.PM_RcvLine b ON a.ID = b.Receivement

                                        left join {1}.dbo.CBO_Supplier brand on b.Mfc_Supplier=brand.id
                                        left join {1}.dbo.CBO_FreeValue cfv1 on B.ItemInfo_ItemOpt1=cfv1.id
                                        left join {1}.dbo.CBO_FreeValue cfv2 on B.ItemInfo_ItemOpt2=cfv2.id
                                        left join {1}.dbo.CBO_FreeValue cfv3 on B.ItemInfo_ItemOpt3=cfv3.id

                                        LEFT JOIN {1}.dbo.CBO_ItemMaster c ON c.ID=b.ItemInfo_ItemID
                                        LEFT JOIN {1}.dbo.CBO_Wh d ON d.ID=b.Wh
                                        LEFT JOIN {1}.dbo.CBO_Project e ON e.ID=b.Project
                                        LEFT JOIN {1}.dbo.CBO_Project_Trl ee ON ee.ID=e.ID
					                    INNER JOIN {1}.dbo.Base_Organization f on f.ID=a.Org
                                        LEFT JOIN {1}.DBO.QC_QCDoc g on g.ID=b.QCBill
                                        LEFT JOIN {1}.DBO.CBO_Operators h on h.Code=b.DescFlexSegments_PubDescSeg13 and h.Org=f.ID
                                        LEFT JOIN {1}.DBO.CBO_Operators_Trl hh on hh.ID=h.ID
                                        LEFT JOIN {1}.DBO.CBO_Supplier i on i.ID=a.Supplier_Supplier
                                        LEFT JOIN {1}.DBO.CBO_Supplier_Trl ii on ii.ID=i.ID
                                        LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (b.TradeUOM = A24.[ID]) 
                                        LEFT JOIN {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                                        WHERE 
                                             a.ReceivementType IN (0,1) 
                                            AND a.BizType!='326' 
                                            AND b.Status IN ('2','3')
                                            AND (b.SplitFlag=0 OR b.SplitFlag=2)                                 
                                            AND b.QCQCConclusion IN (-1,0,6,7) 
                                            AND d.Code IS NOT NULL 
                                            AND IsInitEvaluation='false'
                                            AND ISNULL(a.ModifiedOn, a.CreatedOn)>=@LastTime 
                                            AND f.ID='{3}'  
                                            
                                          update #TempINS set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempINS
                                        IF NOT EXISTS(SELECT * FROM #TempINS)
                                        RETURN";

                    // The result replaces sql, so everything appended afterwards follows whatever
                    // the helper produced for #TempINS.
                    sql = LANTAVIAHelper.Time(nameSpace, job_name, tenantId, sql, "#TempINS");
                    // Keys are target columns of LANTAVIAExtension and values are SQL expressions
                    // over #TempExtension (alias a); string constants such as 'job' need their own
                    // quotes.
                    dic1 = new Dictionary<string, string>();
                    dic1.Add("BatchCode", "a.cBatch");
                    dic1.Add("version", "a.version");
                    dic1.Add("brand", "a.brand");
                    dic1.Add("ProjectCode", "a.ProjectCode");
                    dic1.Add("cFree1", "a.cFree1");
                    dic1.Add("cFree2", "a.cFree2");
                    dic1.Add("cFree3", "a.cFree3");
                    dic1.Add("cFree4", "a.cFree4");
                    dic1.Add("cFree5", "a.cFree5");
                    dic1.Add("cFree6", "a.cFree6");
                    dic1.Add("cFree7", "a.cFree7");
                    dic1.Add("cFree8", "a.cFree8");
                    dic1.Add("cFree9", "a.cFree9");
                    dic1.Add("cFree10", "a.cFree10");
                    dic1.Add("Colspan", "a.Colspan");
                    dic1.Add("CreationTime", "GetDate()");
                    dic1.Add("CreatorUserId", "'job'");
                    dic1.Add("CreatorUserName", "'job'");
                    dic1.Add("TenantId", $"'{tenantId}'");
                    // The LEFT JOIN with b.Colspan IS NULL inserts only key combinations not yet
                    // stored for this tenant. The key is rebuilt from a's columns without ISNULL,
                    // which matches Colspan because those columns were already ISNULL-ed when
                    // #TempINS was filled.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic1) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";

                    sql += "\r\n";
                    // This text also passes through string.Format, so the placeholders inside
                    // these SQL comments are substituted too.
                    sql += @"--删除数据

--SELECT  a.DocNo INTO #tableLANTAVIAInspectionDoc
--FROM LANTAVIAInspectionDoc a With(NoLock)
--LEFT JOIN {1}.dbo.PM_Receivement b With(NoLock) ON a.DocNo=b.docno
--WHERE a.TenantId='{0}' and b.ID IS NULL

	--DELETE LANTAVIAInspectionDoc 
	--WHERE TenantId='{0}' and  DocNo IN ( SELECT DocNo from #tableLANTAVIAInspectionDoc)

";
                    // The same dictionary serves the UPDATE and then the INSERT; the creation and
                    // TenantId fields are added only after UpdateSQL has run, so updates never
                    // overwrite them.
                    dic1 = new Dictionary<string, string>();
                    dic1.Add("DocNo", "a.DocNo");
                    dic1.Add("Status", "a.Status");
                    dic1.Add("SourceType", "a.SourceType");
                    dic1.Add("InspectionType", "a.InspectionType");
                    dic1.Add("InspectionUser", "a.InspectionUser");

                    dic1.Add("InspectionDate", "a.InspectionDate");

                    dic1.Add("LastModifierUserId", "'job'");
                    dic1.Add("LastModifierUserName", "'job'");
                    dic1.Add("LastModificationTime", "a.Mtime");
                    // Each configured WMS column is copied from #TempINS. A WMSColumn duplicated
                    // in the configuration, or equal to an existing key, makes Dictionary.Add
                    // throw, which abandons this tenant.
                    foreach (DataRow pDr in paraTable.Rows)
                    {
                        dic1.Add(pDr["WMSColumn"].ToString(), "a." + pDr["WMSColumn"].ToString());
                    }
                    // Updates documents already present for the tenant, matched on DocNo. The
                    // inner join to LANTAVIAExtension limits updates to rows whose Colspan was
                    // registered by the statement above.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic1) + @" #TempINS a
                            INNER JOIN LANTAVIAInspectionDoc b ON a.DocNo=b.DocNo and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId                            
                            --INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            --LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE a.TenantId='" + tenantId + "' ";
                    // Added after the UPDATE text was generated, so only the INSERT receives these
                    // four columns.
                    dic1.Add("CreationTime", "a.MTime");
                    dic1.Add("CreatorUserId", "'job'");
                    dic1.Add("CreatorUserName", "'job'");
                    dic1.Add("TenantId", $"'{tenantId}'");
                    sql += "\r\n";
                    // #TempINS holds one row per receipt line, so a document with three lines gets
                    // HeaderRowNo 1, 2 and 3, and only row 1 is inserted. The LEFT JOIN with
                    // b.DocNo IS NULL skips documents the UPDATE above already covers.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAInspectionDoc", dic1) + @"  (SELECT *, ROW_NUMBER() OVER (PARTITION BY DocNo ORDER BY RCVID) AS HeaderRowNo FROM #TempINS) a
                            LEFT JOIN LANTAVIAInspectionDoc b ON a.DocNo=b.DocNo and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                            --INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            --LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.DocNo IS NULL and a.HeaderRowNo=1 and a.TenantId='" + tenantId + "' ";

                    sql += " DROP TABLE #TempINS";
                   
                    sql += " DROP TABLE #TempExtension ";
                    // Fills {0} tenant id, {1} ERP database, {2} extension columns and {3} ErpID
                    // across the whole batch, including helper output. Any other literal brace in
                    // the SQL text, for example inside a configured column name, makes
                    // string.Format throw.
                    sql = string.Format(sql, tenantId, erpDB, extensionColumns, erpID);
                    LANTAVIAHelper.ExecuteDate(connstr, sql);
                    // The SQL is logged only after it ran without throwing.
                    log.Info(sql);
                  }
                  catch (Exception ex)
                  {
                    // A failure for one tenant is logged, and the loop moves on to the next
                    // tenant.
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
