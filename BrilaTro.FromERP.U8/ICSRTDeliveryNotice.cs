/*
 * Quartz job that copies purchase-order lines from each tenant's ERP database into the
 * LANTAVIADeliveryNotice table. It handles every tenant row returned by LANTAVIAHelper.GetERPDB by
 * building one T-SQL batch. The batch stages changed lines in #LANTAVIADelive, registers new
 * attribute combinations in LANTAVIAExtension, deletes notices whose PO line is gone, updates
 * existing notices and inserts the rest. Placeholders {0} to {3} stay in the text until the whole
 * batch is formatted just before ExecuteDate runs it. A static lock keeps runs of this class from
 * overlapping within the process.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using log4net;

namespace BrilaTro.FromERP.U8
{
    public class ICSRTDeliveryNotice : IJob
    {
        /// <summary>
        /// Static, so it is shared by every instance of this job class: a trigger that fires while
        /// a run is still going waits in Execute(context) instead of writing the same tables at the
        /// same time.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// Logger named after the declaring type, resolved once through reflection when the class
        /// is first used.
        /// </summary>
        private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point: runs the work under the class-wide lock between start and end log
        /// markers, and logs and swallows any exception so the job never reports failure to Quartz.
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
        /// Does the actual synchronisation and can be called without Quartz. Each tenant is handled
        /// in its own try block, so an error in one tenant's batch is logged and the loop goes on
        /// to the next tenant.
        /// </summary>
        public void Execute()
        {
            try
            {
                var ConnectString = LANTAVIAHelper.GetConnectString();
                var ns = this.GetType().Namespace;

                DataTable dt = LANTAVIAHelper.GetERPDB(ConnectString);

                foreach (DataRow erpdbinfo in dt.Rows)
                {
                    try
                    {
                    string strColumn = "";
                    // Extra columns come from the LANTAVIADeliveryNotice config keyed by TenantId.
                    // Each row appends ",expr AS WMSColumn", or ",'' AS WMSColumn" when ERPColumn
                    // is empty. For rows (A1.Memo, EATTRIBUTE2) and ('', EATTRIBUTE3), strColumn
                    // becomes ",A1.Memo AS EATTRIBUTE2,'' AS EATTRIBUTE3". It fills {2} right
                    // after the TenantId column, which is why each piece starts with a comma. With
                    // no config rows it stays empty.
                    DataTable Configdt = LANTAVIAHelper.GetConfigStr(ConnectString, "LANTAVIADeliveryNotice", erpdbinfo["TenantId"].ToString());
                    foreach (DataRow dr in Configdt.Rows)
                    {
                        if (dr["ERPColumn"].ToString() == "")
                        {
                            strColumn = strColumn + ",'' AS " + dr["WMSColumn"];
                        }
                        else
                        {
                            strColumn = strColumn + "," + dr["ERPColumn"] + " AS " + dr["WMSColumn"];
                        }
                    }

                    var ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    var TenantId = erpdbinfo["TenantId"].ToString();
                    var TenantCode = erpdbinfo["TenantCode"].ToString();
                    // Class name plus tenant code; handed to LANTAVIAHelper.Time together with the
                    // namespace and tenant.
                    var LogType = this.GetType().Name + TenantCode;
                    var ErpID = erpdbinfo["ErpID"].ToString();
                    // The ERPDB setting is a database-name template. Formatting it with TenantId
                    // gives the per-tenant database used as {1} in every table reference, such as
                    // {1}.dbo.PM_PurchaseOrder.
                    ERPDB = string.Format(ERPDB, TenantId);

                    // Stages PO lines of organisation {3} (ErpID) with line Status '2', SubType
                    // other than '0', and ISNULL(ModifiedOn, CreatedOn) at or after @LastTime.
                    // Colspan joins the project, batch, version, brand and cFree1 to cFree10
                    // values with '~'. For example, P01 with brand B1, cFree1 Red and the rest
                    // empty gives 'P01~~~B1~Red~~~~~~~~~'. #TempExtension keeps one row per
                    // distinct combination. As written, RETURN ends the batch when nothing was
                    // staged. Aliases joined but not selected can still be used by ERPColumn
                    // expressions through {2}.
                    string sql = @"       
                                select distinct A1.DocNO as DNCode,
                                CAST(A2.DocLineNo AS NVARCHAR(50)) as Sequence,
                                A1.Supplier_Code as VenCode ,
                                A3.Code as DepCode ,
                                '1' AS DNType,
                                D.Name AS TradeUnit,
                                A2.ItemInfo_ItemCode as InvCode,
								A2.ReqQtyTU  as Quantity ,
                                0 as Amount,
                                --ISNull(A10.CreatedBy,'') as EATTRIBUTE9,
                                Act.Name as Currency,
                                ApprovedPriceTC as UnitPrice,
                                A1.CreatedBy as CreatePerson,
                                A1.CreatedOn as CreateDateTime,
                                2 as Status,
                                ISNULL(A2.ModifiedOn ,A2.CreatedOn) as MTIME,
                                A1.ID as DNID,
                                CAST(A1.ID AS NVARCHAR(50)) as POID, 
                                CAST(A2.ID AS NVARCHAR(50))  as PODetailID,
                                cast(A2.ID as varchar(100)) as DNDetailID,
                                isnull(A7.Code,'') ProjectCode,'' as  cBatch,'' version ,isnull(brand.code,'') brand,
                                isnull(cfv1.code,'') as cFree1,
                                isnull(cfv2.code,'') as cFree2,
                                isnull(cfv3.code,'') as cFree3,
                                '' as cFree4,
                                '' as cFree5,
                                '' as cFree6,
                                '' as cFree7,
                                '' as cFree8,
                                '' as cFree9,
                                '' as cFree10,CAST('' AS NVARCHAR(500)) as Colspan,  
                                '{0}' as TenantId 
                               {2}
                                INTO #LANTAVIADelive
                                FROM {1}.dbo.PM_PurchaseOrder A1
                                  left join {1}.dbo.Base_Currency  Ac on (A1.TC = Ac.[ID]) 
                                left join {1}.dbo.[Base_Currency_Trl]  Act on (Act.SysMlFlag = 'zh-CN') and (Ac.[ID] = Act.[ID])                                

                                LEFT JOIN {1}.dbo.PM_POLine A2 ON A2.PurchaseOrder=A1.ID

                                left join  {1}.dbo.CBO_FreeValue cfv1 on A2.iteminfo_itemopt1=cfv1.id
                                left join  {1}.dbo.CBO_FreeValue cfv2 on A2.iteminfo_itemopt2=cfv2.id
                                left join  {1}.dbo.CBO_FreeValue cfv3 on A2.iteminfo_itemopt3=cfv3.id
                                left join {1}.dbo.CBO_Supplier brand on A2.mfc=brand.ID

                                LEFT JOIN {1}.dbo.[Base_UOM] AS C ON ( A2.[TradeUOM] = C.[ID] )
                                LEFT JOIN {1}.dbo.[Base_UOM_Trl] AS D ON ( C.[ID] = D.[ID]   AND D.SysMLFlag='zh-CN')
                                LEFT JOIN {1}.dbo.CBO_Department A3 ON A1.PurDept=A3.ID
                                LEFT JOIN {1}.dbo.CBO_Department_Trl A4 ON A4.ID = A3.ID AND A4.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A6 ON A1.Org=A6.ID
                                LEFT JOIN {1}.dbo.CBO_Project A7 ON A7.ID=A2.Project
                                LEFT JOIN {1}.dbo.PM_PODocType A8 ON A1.DocumentType=A8.ID
                                LEFT JOIN {1}.dbo.CBO_ItemMaster A9  ON A9.Code=A2.ItemInfo_ItemCode AND A9.org=A1.Org
								LEFT JOIN (SELECT POLine,MAX(isnull(Wh,0)) AS Wh FROM {1}.dbo.PM_POShipLine GROUP BY POLine) A31 ON A31.POLine=A2.ID
                                LEFT JOIN {1}.dbo.CBO_Wh A32 ON A32.ID=A31.Wh
                                LEFT JOIN {1}.dbo.PR_PR A10 ON A2.SrcDocInfo_SrcDocNo= A10.DocNo AND A1.Org=A10.Org
                                WHERE  A2.Status='2' and A1.SubType<>'0' 
                               -- and ISNULL(LEFT(A2.ItemInfo_ItemCode, 1),'')<>'9'
                                and ISNULL(A2.ModifiedOn ,A2.CreatedOn)>=@LastTime AND A6.ID='{3}'
                                --下面条件为示例客户独有，U9存储地点表私有段1维护了02后，杂收发，采购订单同步时不同步对应存储地点的行，
                                --不维护或者维护其他内容则正常同步，其他项目如果也用到了相同的私有段，尽量不要使用02作为维护值
             
                                --AND A9.ItemFormAttribute!=17 AND A9.ItemFormAttribute!=22 AND A9.ItemFormAttribute!=18

                                update #LANTAVIADelive set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #LANTAVIADelive
                                        IF NOT EXISTS(SELECT * FROM #LANTAVIADelive)
                                        RETURN";

                    // @LastTime is not declared in this text. The batch passes through
                    // LANTAVIAHelper.Time with the log type, tenant and staging table name, and
                    // every later statement is appended to whatever Time returns.
                    sql = LANTAVIAHelper.Time(ns, LogType, TenantId, sql,"#LANTAVIADelive");

                    // Column map for new LANTAVIAExtension rows. The insert reads #TempExtension
                    // and anti-joins existing rows on the rebuilt '~' key and tenant, so only
                    // combinations not yet stored are added. This lets the later INNER JOINs on
                    // Colspan find a row for each staged line.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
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
                    dic.Add("CreationTime", "GetDate()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");                    
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dic) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";



                    // Deletes this tenant's notices of DNType '1' with no ASNCode whose DNDetailID
                    // matches no PM_POLine ID any more; notices that have an ASNCode are kept.
                    // Because it follows the RETURN, it runs only when at least one line changed.
                    sql += @"--删除数据
                                --DELETE LANTAVIADeliveryNotice WHERE DNDetailID NOT IN ( SELECT ID  FROM {1}.dbo.PM_POLine) and LANTAVIADeliveryNotice.EATTRIBUTE1='1' and DNCode is NULL

                                    SELECT  a.DNDetailID INTO #tableLANTAVIADeliveryNotice
                                    FROM LANTAVIADeliveryNotice a With(NoLock)
                                    LEFT JOIN {1}.dbo.[PM_POLine] b With(NoLock) ON a.DNDetailID=b.ID
	                                    WHERE a.TenantId='{0}' and b.ID IS NULL   and a.ASNCode is NULL and  a.DNType='1'

                                    DELETE LANTAVIADeliveryNotice 
                                    WHERE TenantId='{0}' and  DNDetailID IN ( SELECT DNDetailID from #tableLANTAVIADeliveryNotice) 


                                ";

                    // Column map shared by the update and the insert. Quantity and
                    // WarehouseQuantity both take the absolute value of ReqQtyTU. InventoryId
                    // comes from ICSINVENTORY by item code, and ExtensionID from the matching
                    // LANTAVIAExtension row.
                    Dictionary<string, string> dic1 = new Dictionary<string, string>();
                    dic1.Add("DNCode", "a.DNCode");
                    dic1.Add("Sequence", "a.Sequence");
                    dic1.Add("VenCode", "a.VenCode");
                    dic1.Add("DepCode", "a.DepCode");
                    dic1.Add("DNType", "a.DNType");
                    dic1.Add("InvCode", "a.InvCode");
                    dic1.Add("InventoryId", "d.Id");
                    dic1.Add("Quantity", "abs(a.Quantity)");
                    dic1.Add("Amount", "a.Amount");
                    dic1.Add("TransUnit", "a.TradeUnit");
                    dic1.Add("UnitPrice", "a.UnitPrice ");
                    dic1.Add("Currency", "a.Currency");
                    dic1.Add("Status", "a.Status");
                    dic1.Add("CreatePerson", "a.CreatePerson");
                    dic1.Add("CreateDateTime", "a.CreateDateTime");
                    dic1.Add("POID", "a.POID");
                    dic1.Add("PODetailID", "a.PODetailID");
                    dic1.Add("DNDetailID", "a.DNDetailID");
                    dic1.Add("DNID", "a.DNID");
                    dic1.Add("ExtensionID", "c.ID");
                    dic1.Add("WarehouseQuantity", "abs(a.Quantity)");

                    // Config columns are mapped under their WMS names and read back from the
                    // staging table, where {2} placed them. A WMSColumn equal to a key already in
                    // dic1, or to a key added later for the insert, makes Dictionary.Add throw,
                    // and the tenant's whole batch is skipped by the catch.
                    foreach (DataRow dr in Configdt.Rows)
                    {
                        dic1.Add(dr["WMSColumn"].ToString(), "a." + dr["WMSColumn"].ToString());
                    }

                    // Updates notices already present for the same DNDetailID and tenant. The
                    // INNER JOIN on LANTAVIAExtension drops lines without an extension row. The
                    // LEFT JOIN on ICSINVENTORY leaves InventoryId NULL for unknown item codes.
                    // The appended text begins at the source table, so the helper output has to
                    // end where that table belongs.
                    sql = sql + LANTAVIAHelper.UpdateSQL("LANTAVIADeliveryNotice", dic1) + @" #LANTAVIADelive a
                            INNER JOIN LANTAVIADeliveryNotice b ON a.DNDetailID=b.DNDetailID  and a.TenantId=b.TenantId
	                        left join ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + TenantId + @"' ";

                    // These keys are added only after the UPDATE text has been built. Creation
                    // time, creator, tenant and a zero RCVQuantity are therefore set on insert and
                    // never overwritten by updates. CreationTime takes the line's MTIME, not the
                    // current time.
                    dic1.Add("CreationTime", "a.MTime");
                    dic1.Add("CreatorUserId", "'job'");
                    dic1.Add("CreatorUserName", "'job'");
                    dic1.Add("TenantId", "'"+TenantId+ "'");
                    dic1.Add("RCVQuantity", "0");  

                    // Inserts staged lines that have no notice yet for their DNDetailID and
                    // tenant. Because it comes after the update, rows inserted here are not
                    // updated again in the same batch.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIADeliveryNotice", dic1) + @"  #LANTAVIADelive a
                            LEFT JOIN LANTAVIADeliveryNotice b ON a.DNDetailID=b.DNDetailID  and a.TenantId=b.TenantId
	                        left join ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan   and a.TenantId=c.TenantId
                            WHERE b.DNDetailID IS NULL  and a.TenantId='" + TenantId + @"' ";



                    // Drops the staging tables at the end of the batch; when RETURN fires earlier,
                    // these statements do not run.
                    sql += "DROP TABLE #LANTAVIADelive ";
                   
                    sql += @"  DROP TABLE #TempExtension    DROP TABLE #tableLANTAVIADeliveryNotice";

                    // Every appended part shares the placeholders: {0} TenantId, {1} ERP database,
                    // {2} config columns, {3} ErpID. Since string.Format parses the whole batch, a
                    // literal brace anywhere in the appended text would throw FormatException,
                    // which the tenant catch logs.
                    sql = string.Format(sql, TenantId, ERPDB, strColumn, ErpID);

                    // Runs the batch on the main connection; the full SQL is logged only after
                    // ExecuteDate returns without throwing.
                    LANTAVIAHelper.ExecuteDate(ConnectString, sql);
                    log.Info(sql);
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
