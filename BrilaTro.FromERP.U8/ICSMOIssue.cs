/*
 * Brings production issue lines from each tenant's ERP database into ICSMOIssue, together with the
 * option combinations they use in LANTAVIAExtension. For each tenant it builds extra select
 * columns from the tenant's field configuration. It stages the changed lines in #TempRd and their
 * distinct option keys in #TempExtension. It then appends SQL that inserts missing extension rows,
 * deletes stale issue rows, updates existing rows and inserts new ones. The extension insert has
 * to come first because the update and the insert inner join LANTAVIAExtension on Colspan. Each
 * tenant has its own try block, so a failing tenant is logged and the others still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using log4net;
using System.Reflection;
using System.Net.Http;

namespace BrilaTro.FromERP.U8
{
    public class ICSMOIssue : IJob
    {
        /// <summary>
        /// Static, so all instances of this job share it and runs in the same process never
        /// overlap.
        /// </summary>
        private static object key = new object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
        /// 生产领料单下传接口
        /// </summary>
        public void Execute()
        {

            try
            {

                string ConnectionStr = LANTAVIAHelper.GetConnectString();
                string ModelNameSpace = this.GetType().Namespace;
                DataTable tbErp = LANTAVIAHelper.GetERPDB(ConnectionStr);
                foreach (DataRow itemErp in tbErp.Rows)
                {
                    try
                    {

                    //获取自定义字段
                    string ExtendFields = "";
                    // Each config row maps an ERP expression to a WMS column, and an empty
                    // ERPColumn produces a blank string instead. For example, ERPColumn B.Memo
                    // with WMSColumn Remark appends ",B.Memo AS Remark", which later fills {2} in
                    // the select list.
                    DataTable tbConfig = LANTAVIAHelper.GetConfigStr(ConnectionStr, "ICSMOIssue", itemErp["TenantCode"].ToString());
                    foreach (DataRow item in tbConfig.Rows)
                    {
                        if (item["ERPColumn"].ToString() == "")
                        {
                            ExtendFields += ",'' AS " + item["WMSColumn"].ToString() + "";
                        }
                        else
                        {
                            ExtendFields += "," + item["ERPColumn"].ToString() + " AS " + item["WMSColumn"].ToString() + "";
                        }
                    }
                    // Formatted with TenantId, not TenantCode, to give the database name that
                    // fills {1}.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = itemErp["TenantId"].ToString();
                    string TenantCode = itemErp["TenantCode"].ToString();
                    // Per-tenant key for LANTAVIAHelper.Time: the class name followed by
                    // TenantCode.
                    string JobName = this.GetType().Name + TenantCode;

                    // Fills {3}, which restricts documents to the organization with this ID.
                    string erpId = itemErp["ErpID"].ToString();
                    ERPDB = string.Format(ERPDB, TenantId);


                    // Keeps lines of documents with IssueType 0, 1 or 3 and DocState 3 in that
                    // organization whose line modify time, or creation time, is at or after
                    // @LastTime. Since the filter fixes DocState at 3, every selected row gets
                    // HasQuantity 0 and Status '1'. Type is '2' for IssueType 1 and '1' otherwise.
                    // Colspan joins the fourteen option fields with '~': ProjectCode P1 and batch
                    // L7 with the rest empty give P1~L7 followed by twelve '~'. An empty #TempRd
                    // ends the batch at RETURN.
                    string ERPScriptStr = @"select distinct
                               A.DocNo as IssueCode,
                               B.LineNum as Sequence,
                               C.DocNo as SourceCode,
                               D.DocLineNO as SourceSequence,
                               F.Code as InvCode,
                               B.IssueQty as Quantity,
                               Case When A.DocState=3 Then 0 ELSE B.IssuedQty END AS HasQuantity,
                               0 as Amount,
                               G.Code as WHCode,
                               Case When A.IssueType=1 Then '2' ELSE '1' END as Type,
                               Case When A.DocState=3 Then '1' ELSE '3' END as Status,
                               A.CreatedBy as CreatePerson,
                               A.CreatedOn as  CreateDateTime,
                               CONVERT(varchar,A.ID) as IssueID,
                               CONVERT(varchar,B.ID) as IssueDetailID,
                               ISNULL(B.ModifiedOn,B.CreatedOn) AS MTIME,
                               isnull(I.Code,'') ProjectCode,isnull(B.LotNo,'') cBatch,'' version ,isnull(brand.code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
                                ,'{0}' as TenantId
                                ,B.MOPick PickID ,B.ID AS AppLyDetailID
                                ,A25.Name as TransUnit
                               {2}
                               INTO  #TempRd
                               from {1}.dbo.MO_IssueDoc A
                               LEFT JOIN {1}.dbo.MO_IssueDocLine B ON IssueDoc=A.ID
                               left join {1}.dbo.CBO_Supplier brand on b.PickSupplier=brand.id
                               left join {1}.dbo.CBO_FreeValue cfv1 on B.ItemFreeInfo_ItemOpt1=cfv1.id
                               left join {1}.dbo.CBO_FreeValue cfv2 on B.ItemFreeInfo_ItemOpt2=cfv2.id
                               left join {1}.dbo.CBO_FreeValue cfv3 on B.ItemFreeInfo_ItemOpt3=cfv3.id
                               LEFT JOIN {1}.dbo.MO_MO C ON C.ID=B.MO
							   LEFT JOIN {1}.dbo.MO_MOPickList D ON D.ID=B.MOPick
                               LEFT JOIN {1}.dbo.CBO_ItemMaster F ON F.ID=B.Item
                               LEFT JOIN {1}.dbo.CBO_Wh G ON G.ID=B.Wh
                               LEFT JOIN {1}.dbo.Base_Organization H ON H.ID=A.Org
                               LEFT JOIN {1}.dbo.CBO_Project I ON I.ID=B.Project
                               LEFT JOIN {1}.dbo.[Base_UOM] as A24 on (B.IssueUOM = A24.[ID]) 
                               LEFT JOIN {1}.dbo.[Base_UOM_Trl] as A25 on (A25.SysMlFlag = 'zh-CN') and (A24.[ID] = A25.[ID])
                               where (A.IssueType=0 OR A.IssueType=3 OR A.IssueType=1) AND A.DocState=3 
                               AND H.ID='{3}' AND ISNULL(B.ModifiedOn,B.CreatedOn)>=@LastTime
                                 
                                update #TempRd set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempRd       
                                     
                                        IF NOT EXISTS(SELECT * FROM #TempRd)
                                        RETURN";

                    //插入时间
                    ERPScriptStr = LANTAVIAHelper.Time(ModelNameSpace, JobName, TenantId, ERPScriptStr, "#TempRd");




                    //字段映射
                    Dictionary<string, string> dicCmdExtension = new Dictionary<string, string>();
                    // Columns of a new LANTAVIAExtension row; BatchCode takes the ERP lot number.
                    dicCmdExtension.Add("BatchCode", "a.cBatch");
                    dicCmdExtension.Add("version", "a.version");
                    dicCmdExtension.Add("brand", "a.brand");
                    dicCmdExtension.Add("ProjectCode", "a.ProjectCode");
                    dicCmdExtension.Add("cFree1", "a.cFree1");
                    dicCmdExtension.Add("cFree2", "a.cFree2");
                    dicCmdExtension.Add("cFree3", "a.cFree3");
                    dicCmdExtension.Add("cFree4", "a.cFree4");
                    dicCmdExtension.Add("cFree5", "a.cFree5");
                    dicCmdExtension.Add("cFree6", "a.cFree6");
                    dicCmdExtension.Add("cFree7", "a.cFree7");
                    dicCmdExtension.Add("cFree8", "a.cFree8");
                    dicCmdExtension.Add("cFree9", "a.cFree9");
                    dicCmdExtension.Add("cFree10", "a.cFree10");
                    dicCmdExtension.Add("Colspan", "a.Colspan");
                    dicCmdExtension.Add("CreationTime", "GetDate()");
                    dicCmdExtension.Add("CreatorUserId", "'job'");
                    dicCmdExtension.Add("CreatorUserName", "'job'");
                    dicCmdExtension.Add("TenantId", "'" + TenantId + "'");

                    // Inserts only combinations not yet stored for this tenant. The join rebuilds
                    // the key from the same fields in the same order as the Colspan update, and it
                    // matches because every field was made non-null in the select.
                    ERPScriptStr += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dicCmdExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";


                 


                    //先删除
                    ERPScriptStr += @"--删除数据
                               -- DELETE ICSMOIssue where ISNULL(IssueDetailID,'') NOT IN ( SELECT autoID FROM {1}.dbo.rdrecords11 ) 

                                SELECT  ISNULL(a.IssueDetailID,'') IssueDetailID INTO #tableICSMOIssue
                                FROM ICSMOIssue a With(NoLock)
                                LEFT JOIN {1}.dbo.[MO_IssueDocLine] b With(NoLock) ON ISNULL(a.IssueDetailID,'')=b.ID
	                                WHERE a.TenantId='{0}' and b.ID IS NULL and a.Status='3'

                                DELETE ICSMOIssue 
                                WHERE TenantId='{0}' and  IssueDetailID IN ( SELECT IssueDetailID from #tableICSMOIssue)

                                ";

                    // The delete step above removes only this tenant's rows with Status '3' whose
                    // IssueDetailID matches no line ID in MO_IssueDocLine; rows in other states
                    // stay.
                    ERPScriptStr += @"
";

                    //更新
                    Dictionary<string, string> dicCmdLANTAVIAFormula = new Dictionary<string, string>();








                    // Maps each target column to an expression over #TempRd a, ICSINVENTORY d,
                    // LantaviaWarehouse e and LANTAVIAExtension c as joined below.
                    dicCmdLANTAVIAFormula.Add("IssueCode", "a.IssueCode");

                    dicCmdLANTAVIAFormula.Add("Sequence", "a.Sequence");

                    dicCmdLANTAVIAFormula.Add("SourceCode", "a.SourceCode");
                    dicCmdLANTAVIAFormula.Add("SourceSequence", "a.SourceSequence");
                    dicCmdLANTAVIAFormula.Add("InvCode", "a.InvCode");
                    dicCmdLANTAVIAFormula.Add("InventoryId", "d.Id");

                    // WarehouseQuantity and Quantity both take the ERP issue quantity.
                    dicCmdLANTAVIAFormula.Add("WarehouseQuantity", "a.Quantity");
                    dicCmdLANTAVIAFormula.Add("Quantity", "a.Quantity");
                    dicCmdLANTAVIAFormula.Add("Amount", "a.Amount");
                    dicCmdLANTAVIAFormula.Add("WarehouseId", "e.ID");
                    dicCmdLANTAVIAFormula.Add("WarehouseCode", "a.WHCode");

                    dicCmdLANTAVIAFormula.Add("Type", "a.Type");

                    dicCmdLANTAVIAFormula.Add("Status", "a.Status");
                    dicCmdLANTAVIAFormula.Add("TransUnit", "a.TransUnit");

                    dicCmdLANTAVIAFormula.Add("CreatePerson", "a.CreatePerson");
                    dicCmdLANTAVIAFormula.Add("CreateDateTime", "a.CreateDateTime");
                    dicCmdLANTAVIAFormula.Add("IssueID", "a.IssueID");
                    dicCmdLANTAVIAFormula.Add("IssueDetailID", "a.IssueDetailID");
                    dicCmdLANTAVIAFormula.Add("PickID", "a.PickID");
                    dicCmdLANTAVIAFormula.Add("AppLyDetailID", "a.AppLyDetailID");

                    // Links the issue row to its option combination through the extension row
                    // found by Colspan.
                    dicCmdLANTAVIAFormula.Add("ExtensionID", "c.ID");
                    // Taken from HasQuantity, so it is refreshed on each update as well as on
                    // insert.
                    dicCmdLANTAVIAFormula.Add("InitialQuantity", "a.HasQuantity");
                    dicCmdLANTAVIAFormula.Add("CreationTime", "GetDate()");
                    dicCmdLANTAVIAFormula.Add("CreatorUserId", "'job'");
                    dicCmdLANTAVIAFormula.Add("CreatorUserName", "'job'");
                    dicCmdLANTAVIAFormula.Add("TenantId", "'" + TenantId + "'");

                    // Adds the configured extra columns, reading the aliases that ExtendFields
                    // created. If a WMSColumn repeats, or equals a key already added,
                    // Dictionary.Add throws and the catch below skips this tenant.
                    foreach (DataRow item in tbConfig.Rows)
                    {
                        dicCmdLANTAVIAFormula.Add(item["WMSColumn"].ToString(), "a." + item["WMSColumn"].ToString() + "");
                    }

                    ERPScriptStr += "\r\n";
                    // Because of the inner joins, lines whose InvCode is not in ICSINVENTORY or
                    // whose Colspan has no extension row are neither updated nor inserted. An
                    // unknown warehouse code only leaves WarehouseId null.
                    ERPScriptStr += LANTAVIAHelper.UpdateSQL("b", dicCmdLANTAVIAFormula) + @" #TempRd a
                            INNER JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID   and a.TenantId=b.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";


                    //添加

                    dicCmdLANTAVIAFormula.Add("IssueQuantity", "0");
                    // IssueQuantity goes into the map only after the update is built, so updates
                    // keep the stored value and only new rows start at 0.
                    ERPScriptStr += "\r\n";
                    // Inserts the lines that have no row for the same IssueDetailID and tenant.
                    ERPScriptStr += LANTAVIAHelper.InsertSQL("ICSMOIssue", dicCmdLANTAVIAFormula) + @"  #TempRd a
                            LEFT JOIN ICSMOIssue b ON a.IssueDetailID=b.IssueDetailID   and a.TenantId=b.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                            WHERE b.IssueDetailID IS NULL and a.TenantId='" + TenantId + @"' 
                            ";


                    ERPScriptStr += @" DROP TABLE #TempRd ";
                    ERPScriptStr += @"  DROP TABLE #TempExtension   DROP TABLE #tableICSMOIssue";

                    // One pass fills {0} with TenantId, {1} with the ERP database, {2} with the
                    // extra select columns and {3} with the organization ID throughout the script,
                    // including inside SQL comments.
                    ERPScriptStr = string.Format(ERPScriptStr, TenantId, ERPDB, ExtendFields, erpId);

                    LANTAVIAHelper.ExecuteDate(ConnectionStr, ERPScriptStr);
                    }
                    catch (Exception ex)
                    {
                        // Logs the error for this tenant only; the loop goes on to the next
                        // tenant.
                        log.Error(ex.ToString());
                    }


                }


            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
