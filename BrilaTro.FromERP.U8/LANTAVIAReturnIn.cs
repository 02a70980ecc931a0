/*
 * Copies lend-back (return) document lines from each tenant's ERP database into the LANTAVIAReturn
 * table. Execute(context) holds a lock and calls Execute(). Execute() loops over the tenant rows
 * from GetERPDB, builds one SQL batch per tenant and runs it through ExecuteDate on the LANTAVIA
 * connection. Each batch stages changed ERP lines in #Return and adds new extension-attribute
 * combinations to LANTAVIAExtension. It then deletes local lines whose ERP line is gone, updates
 * lines already present and inserts the rest. Per-tenant column mappings from GetConfigStr add
 * extra columns to the staging select and to the update and insert lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Quartz;



namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAReturnIn : IJob
    {
        /// <summary>
        /// 步骤
        /// 先删除数据 SQL已经写
        /// 如果是新增直接插入  如果是修改 先UPDATE 在插入  
        /// 这样判断是为了防止单据行变更 例如想换成B料 但是A料已经生成退料单 如果直接修改旧退料单 那WMS那边RF 自动退料执行就有问题 因此这么做
        /// </summary>

        #region 私有变量
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static lock shared by every instance of this class, so two runs of this job in one
        /// process never overlap. LantaviaRoute_OBDABEX has its own lock, so the two jobs can still
        /// run at the same time.
        /// </summary>
        static  Object key = new Object();
        #endregion

        /// <summary>
        /// Quartz entry point. The lock covers the whole multi-tenant run, and any exception that
        /// escapes Execute() is logged here rather than passed back to the scheduler.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始" + "……………………………………………………………………");
                    this.Execute();  
                    log.Info("结束" + "……………………………………………………………………");
                }
                
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
           
        }




        /// <summary>
        /// 接口开始
        /// </summary>
        #region 接口开始
        public void Execute()
        {
            try
            {
                //获取ICS 数据库连接字符串
                string lantaviaConnectString = LANTAVIAHelper.GetConnectString();

                //获取命名空间
                string libName = this.GetType().Namespace;

               

                // Each row from GetERPDB is one tenant, with TenantId, TenantCode and ErpID
                // columns. Tenants are handled one after another, each with its own batch.
                foreach (DataRow orgdr in LANTAVIAHelper.GetERPDB(lantaviaConnectString).Rows)
                {
                  // Per-tenant try: a failure is logged with the tenant's TenantId and the loop
                  // moves on to the next tenant.
                  try
                  {

                    // Extra select columns built from configuration. For example, a row with
                    // ERPColumn b.Memo and WMSColumn Memo appends ",b.Memo AS Memo", and a row
                    // with an empty ERPColumn and WMSColumn X appends ",'' AS X". ERPColumn
                    // expressions are evaluated against the aliases of the staging select (a to g,
                    // A9, A10).
                    string conlumn = "";
                    DataTable dt = LANTAVIAHelper.GetConfigStr(lantaviaConnectString, "LANTAVIAReturnIn",  orgdr["TenantId"].ToString());

                    foreach (DataRow dr in dt.Rows)
                    {
                        // An empty ERPColumn still produces the WMS column, filled with an empty
                        // string. The update and insert below add every WMSColumn, so it must
                        // exist in #Return.
                        if (dr["ERPColumn"].ToString() == "")
                        {
                            conlumn += ",'' AS " + dr["WMSColumn"].ToString();
                        }
                        else
                        {
                            conlumn += "," + dr["ERPColumn"].ToString() + " AS " + dr["WMSColumn"].ToString();
                        }
                    }



                    //获取ERPDB
                    string erpConnectString = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = orgdr["TenantId"].ToString(); //公司信息
                    string TenantCode = orgdr["TenantCode"].ToString(); //公司信息
                    string ErpId = orgdr["ErpID"].ToString();

                    // Tenant-specific key made of the class name plus TenantCode, so each tenant
                    // is keyed separately when passed to LANTAVIAHelper.Time.
                    string ClassName = this.GetType().Name + TenantCode;

                    // The ERPDB setting is a format string whose {0} receives TenantId. The result
                    // later fills {1} in the batch as a database prefix, as in
                    // {1}.dbo.InvDoc_LendBackTrans.
                    erpConnectString = string.Format(erpConnectString, TenantId);

                    // Stages lines of documents with Status 1 for organisation {3} whose line
                    // ModifiedOn (or, failing that, CreatedOn) is at or after @LastTime. Colspan
                    // joins the 14 extension fields with '~'; a line with only cBatch 'L01' gives
                    // '~L01' followed by twelve tildes. If nothing is staged, RETURN ends the
                    // batch, so the delete, update, insert and DROP statements after it do not
                    // run.
                    string sql = @"       
                                select a.DocNo as ReturnCode,
                                d.Code as DepCode,
                                isnull(e.Code,'') as WarehouseCode ,
                                c.Code  as InvCode,
                                b.StoreUOMQty as Quantity,
                                b.DocLineNo as Sequence,
                                ISNULL(b.ModifiedOn ,a.CreatedOn) AS MTIME,
                                '1' as Status,
                                a.CreatedBy as CreatePerson ,
                                a.CreatedOn CreateDateTime,
                                a.ID as ReturnID,
                                b.ID as ReturnDetailID,
                                A10.Name as TransUnit,
                                '' ProjectCode,isnull(f.LotCode,'') cBatch,'' version ,'' brand,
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
                                {2}
                                INTO #Return
                                from  {1}.dbo.InvDoc_LendBackTrans a
                                INNER join {1}.dbo.InvDoc_LendBackLine  b on b.LendBackTrans=a.ID
                                LEFT JOIN {1}.dbo.CBO_ItemMaster c ON c.ID=b.ItemInfo_ItemID
								LEFT JOIN {1}.dbo.CBO_Department d ON d.ID=b.HandleDept
								LEFT JOIN {1}.dbo.CBO_Wh e on e.ID=b.Wh
								LEFT JOIN {1}.dbo.Lot_LotMaster f ON f.ID=b.LotInfo_LotMaster
								LEFT JOIN {1}.dbo.Base_Organization g ON g.ID=a.Org
                                LEFT JOIN {1}.dbo.Base_UOM A9 ON b.TradeUOM=A9.ID
                                LEFT JOIN {1}.dbo.Base_UOM_Trl A10 ON A10.ID = A9.ID AND A10.SysMLFlag='zh-CN'
                                WHERE a.Status=1 AND g.ID='{3}' AND 
								ISNULL(b.ModifiedOn,b.CreatedOn) >=@LastTime
update #Return set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #Return
                                        IF NOT EXISTS(SELECT * FROM #Return)
                                        RETURN";

                    // @LastTime is used but not declared in this text. The text is handed to
                    // LANTAVIAHelper.Time with the namespace, the tenant-specific ClassName,
                    // TenantId and the staging table name before anything else is appended.
                    sql = LANTAVIAHelper.Time(libName, ClassName, TenantId, sql, "#Return");

                    // Columns for new LANTAVIAExtension rows. Keys are target columns and values
                    // are expressions over #TempExtension aliased a; note that BatchCode takes
                    // cBatch.
                    Dictionary<string, string> dicExtension = new Dictionary<string, string>();
                    dicExtension.Add("BatchCode", "a.cBatch");
                    dicExtension.Add("version", "a.version");
                    dicExtension.Add("brand", "a.brand");
                    dicExtension.Add("ProjectCode", "a.ProjectCode");
                    dicExtension.Add("cFree1", "a.cFree1");
                    dicExtension.Add("cFree2", "a.cFree2");
                    dicExtension.Add("cFree3", "a.cFree3");
                    dicExtension.Add("cFree4", "a.cFree4");
                    dicExtension.Add("cFree5", "a.cFree5");
                    dicExtension.Add("cFree6", "a.cFree6");
                    dicExtension.Add("cFree7", "a.cFree7");
                    dicExtension.Add("cFree8", "a.cFree8");
                    dicExtension.Add("cFree9", "a.cFree9");
                    dicExtension.Add("cFree10", "a.cFree10");
                    dicExtension.Add("Colspan", "a.Colspan");
                    dicExtension.Add("CreationTime", "GetDate()");
                    dicExtension.Add("CreatorUserId", "'job'");
                    dicExtension.Add("CreatorUserName", "'job'");
                    dicExtension.Add("TenantId", "'"+TenantId+"'");
                    // The anti-join adds only combinations whose '~'-joined key is not yet stored
                    // for this tenant. It must run before the update and insert below, which
                    // inner-join LANTAVIAExtension on Colspan and would skip any line whose
                    // combination is absent.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dicExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";


                    // Removes this tenant's LANTAVIAReturn rows whose ReturnDetailID no longer
                    // matches any InvDoc_LendBackLine ID in the ERP database. The IDs are
                    // collected into #tableICSSDN first and then deleted in one statement.
                    sql += @"--删除数据
                                --DELETE LANTAVIAReturn WHERE ReturnDetailID NOT IN ( SELECT AutoID  FROM {1}.dbo.HY_DZ_BorrowOutBacks)
SELECT  a.ReturnDetailID INTO #tableICSSDN
FROM LANTAVIAReturn a With(NoLock)
LEFT JOIN {1}.dbo.[InvDoc_LendBackLine] b With(NoLock) ON a.ReturnDetailID=b.ID
		WHERE a.TenantId='{0}' and b.ID IS NULL 

	DELETE LANTAVIAReturn 
	WHERE TenantId='{0}' and  ReturnDetailID IN ( SELECT ReturnDetailID from #tableICSSDN)
                                ";
                   
                    // Column map shared by the update and the insert. WarehouseId and InventoryId
                    // come from LantaviaWarehouse (e) and ICSINVENTORY (d), WarehouseQuantity is
                    // the absolute quantity, and ExtensionID is the matched LANTAVIAExtension row.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("ReturnCode", "a.ReturnCode");
                    dic.Add("DepCode", "a.DepCode");
                    dic.Add("InvCode", "a.InvCode");
                    dic.Add("Quantity", "a.Quantity");
                    dic.Add("WarehouseCode", "a.WarehouseCode");
                    dic.Add("WarehouseId", "e.ID");
                    dic.Add("WarehouseQuantity", "abs(a.Quantity)");
                    dic.Add("InitialQuantity", "0");
                    dic.Add("InventoryId", "d.Id");
                    dic.Add("TransUnit", "a.TransUnit");
                    dic.Add("Amount", "0");
                    dic.Add("Sequence", "a.Sequence");
                    dic.Add("Status", "a.Status ");
                    dic.Add("CreatePerson", "a.CreatePerson");
                    dic.Add("CreateDateTime", "a.CreateDateTime");
                    dic.Add("ReturnID", "a.ReturnID");
                    dic.Add("ReturnDetailID", "a.ReturnDetailID");
                    dic.Add("ExtensionID", "c.ID");
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Configured WMS columns are copied straight from #Return. Dictionary.Add
                        // throws if a WMSColumn repeats a key already in the map, which aborts
                        // this tenant through the per-tenant catch.
                        dic.Add(dr["WMSColumn"].ToString(), "a." + dr["WMSColumn"].ToString());
                    }
                    // Updates lines already stored for this tenant, matched on ReturnDetailID.
                    // Because of the inner joins, a line whose item code, warehouse code or
                    // Colspan has no local match is neither updated here nor inserted below.
                    sql += LANTAVIAHelper.UpdateSQL("LANTAVIAReturn",dic) + @" #Return a
                            INNER JOIN LANTAVIAReturn b ON a.ReturnDetailID=b.ReturnDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            INNER JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE a.TenantId='"+TenantId+"' ";

                     // These keys are added only after the update text is generated, so updates
                     // leave ReturnQuantity and the creator fields alone. CreationTime takes
                     // MTIME, the line's ModifiedOn or else the document's CreatedOn.
                     dic.Add("ReturnQuantity", "0");
                    dic.Add("CreationTime", "a.MTIME");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'"+TenantId+"'");
                    // The LEFT JOIN with b.ReturnDetailID IS NULL inserts only lines that have no
                    // row yet for this tenant. Running the update first means freshly inserted
                    // rows are not updated again in the same batch.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAReturn",dic) + @"  #Return a
                            LEFT JOIN LANTAVIAReturn b ON a.ReturnDetailID=b.ReturnDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            INNER JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.ReturnDetailID IS NULL and a.TenantId='"+TenantId+"' "+@"
                            ";
                    sql += @"DROP TABLE #Return";
                    sql += @"  DROP TABLE #TempExtension  DROP TABLE #tableICSSDN";
                    // Format runs once over the whole batch, including the helper-generated parts:
                    // {0} is TenantId, {1} the ERP database prefix, {2} the configured columns and
                    // {3} ErpId as the organisation ID. Any other brace in that text would be
                    // taken as a format item.
                    sql = string.Format(sql, TenantId, erpConnectString, conlumn, ErpId);
                    //插入
                    LANTAVIAHelper.ExecuteDate(lantaviaConnectString, sql);

                  }
                  catch (Exception ex)
                  {
                      log.Error("TenantId:" + orgdr["TenantId"].ToString() + " " + ex.ToString());
                  }
                }


            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        #endregion

    }
}
