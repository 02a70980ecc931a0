/*
 * Two Quartz jobs that copy data into local tables for each row that LANTAVIAHelper.GetERPDB
 * returns. The first asks a YonBIP web API, page by page, for audited subcontract orders changed
 * since the last recorded time. It bulk-copies each page's id and code into the staging table
 * ICSMESOutsourcingOrderLists and merges them into ICSMESOutsourcingOrderList, and it saves the
 * new sync time only when every page and merge succeeded. The second builds one SQL batch that
 * reads negative-quantity ordinary purchase receipt lines from a U8 database, registers new
 * extension combinations, deletes stale local rows, then updates and inserts receipt rows. Each
 * job runs under its own class-wide lock, and each logs exceptions instead of rethrowing them.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Data;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Data.SqlClient;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Quartz job for subcontract order ids; the public nested classes below are only request and
    /// response shapes for Json.NET.
    /// </summary>
    public class LANTAVIAOutsourcingOrder_LanviTroList:IJob
    {
        /// <summary>
        /// Static, so every instance of this job shares one lock and overlapping triggers run one
        /// after another.
        /// </summary>
        private static object key = new object();  //同步锁对象   
        /// <summary>
        /// Set by BulkInsertUsers when a bulk copy or merge throws, reset for each factory and read
        /// before the sync time is saved; it is static because BulkInsertUsers is static.
        /// </summary>
        private static bool bulkFailed;
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; any exception from the body is logged here so it never reaches the
        /// scheduler.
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
        /// Body for queryOrgFuncList: code carries the single factory code and includeDisabled is
        /// set to true so disabled organizations still resolve.
        /// </summary>
        public class ORG
        {
            public bool includeDisabled { get; set; }

            public string[] code { get; set; }
        }

        /// <summary>
        /// Body for subcontractorder/list; Execute fills one instance and changes only pageIndex
        /// between page requests.
        /// </summary>
        public class DYS
        {
            /// <summary>
            /// 页号
            /// </summary>
            public int pageIndex = 0;
            /// <summary>
            /// 页大小
            /// </summary>
            public int pageSize = 0;
            /// <summary>
            /// 是否计算总记录数和汇总信息
            /// </summary>
            public Boolean isSum = false;
            /// <summary>
            /// 交易类型Id
            /// </summary>
            public string transTypeId = null;
            /// <summary>
            /// 公司Id
            /// </summary>
            public string orgId = null;
            /// <summary>
            /// 单据状态  0，暂存 1，已审核 2，变更 3，关闭 4，新增
            /// </summary>
            public string status = null;
            /// <summary>
            /// 单据创建时间(开始-结束)  只需要修改时间区间
            /// </summary>
            public simple simple;
            /// <summary>
            /// 查询条件 字段 field为字段，op为符号，value1为具体值，
            /// 常用符号：
            /// eq = 等于
            /// like = 包含
            /// gt(大于)
            /// ge(大于等于)
            /// lt(小于)
            /// le(小于等于)
            /// 
            /// </summary>
            public List<DYSs> simpleVOs;
            /// <summary>
            /// 查询排序 键为字段名，order为desc或者asc（倒序,正序）
            /// </summary>
            public List<DYSq> queryOrders;
        }

        /// <summary>
        /// Modification-time window for the query; Execute writes both ends as "yyyy-MM-dd
        /// HH:mm:ss" strings.
        /// </summary>
        public class simple
        {
            public String open_pubts_begin;
            public String open_pubts_end;
        }

        /// <summary>
        /// One filter condition; Execute sends the list empty, so only orgId, status and the time
        /// window filter the query.
        /// </summary>
        public class DYSs
        {
            public String field;
            public String op;
            public String value1;
        }
        /// <summary>
        /// 查询排序 键为字段名，order为desc或者asc（倒序,正序）
        /// </summary>
        public class DYSq
        {
            public string field;//键
            public string order;//正序倒序
        }

        /// <summary>
        /// Only id and code are read from each recordList item; other JSON properties are not
        /// mapped.
        /// </summary>
        public class InvLists
        {
            /// <summary>
            /// 
            /// </summary>
            public string id;
            /// <summary>
            /// 编码
            /// </summary>
            public string code;
        }


        /// <summary>
        /// Runs once per factory row: fetch token, URL and last sync time, resolve the org id, page
        /// through the order list, stage and merge each page, then save the new time. The try wraps
        /// the whole loop, so an exception in one factory skips all remaining factories in this
        /// run.
        /// </summary>
        public void Execute()
        {
            try
            {

                //获取应税外销连接字符串
                string connectString = YSHepler.GetCESCConnectString();
                //获取888连接字符串
                string connectString2 = LANTAVIAHelper.GetConnectString();
                //任务名字
                string TXTCLASS = this.GetType().Namespace;


                //循环工厂
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connectString2).Rows)
                {

                    //获取ERP连接字符串
                    string connectStringERP = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    // ErpCode is used as the organization code in the API query and as the OrgCode
                    // column of merged rows.
                    string ErpCode = dr["ErpCode"].ToString();
                    string TenantId = dr["TenantId"].ToString();
                    // Per-factory key for the stored last-sync time, e.g. the class name followed
                    // by the factory code.
                    string TXTOG = GetType().Name + ErpCode;
                    // The template is read again on each pass, so its {0} placeholder is still
                    // there for this factory's code.
                    connectStringERP = string.Format(connectStringERP, ErpCode);


                    string ActionURL = "";
                    // synced turns false when any page answers with a code other than "200"; with
                    // bulkFailed it decides whether the time is saved.
                    bool synced = true;
                    bulkFailed = false;
                    string token = "";
                    List<string> geturl = new List<string>();


                    token = YSHepler.GetToken();
                    ActionURL = YSHepler.GetSELECTURL();

                    // Only the DateTime column of the first returned row is used; it becomes the
                    // lower bound of the query window.
                    string LastTime = YSHepler.GetlastTime(connectString2, TXTCLASS, TXTOG, ErpCode, TenantId, "", "#TempINV").Rows[0]["DateTime"].ToString();

                    Dictionary<string, string> addressparams = new Dictionary<string, string>();
                    string OrgId = "";
                    ORG ORG = new ORG();
                    ORG.includeDisabled = true;
                    string[] ORGCode = { ErpCode };
                    ORG.code = ORGCode;
                    string Json = JsonConvert.SerializeObject(ORG);

                    // Resolves the factory code to a YonBIP org id. If the reply code is not
                    // "200", OrgId stays "" and the order query is still sent.
                    JObject ja = JObject.Parse(YSHepler.HttpPost(ActionURL + "/yonbip/digitalModel/queryOrgFuncList?access_token=" + token, Json, "", "POST"));
                    if (ja["code"].ToString() == "200")
                    {
                        // Takes the first element of data; an empty array throws here and ends the
                        // run through the outer catch.
                        OrgId = ja["data"][0]["orgId"].ToString();

                    }
                    DYS Re = new DYS();
                    List<DYSs> DYSls = new List<DYSs>();
                    List<DYSq> DYSlss = new List<DYSq>();

                    // Captured once before any request, so it serves as the window's upper bound
                    // and later as the saved sync time; changes after this instant fall into the
                    // next run's window.
                    string CreateDateEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // 500 records per page, with pages counted from 1.
                    Re.pageSize = 500;
                    Re.pageIndex = 1;
                    Re.isSum = true;
                    // "1" means audited, per the status codes listed on DYS.
                    Re.status = "1";
                    Re.orgId = OrgId;
                    simple DYSSs = new simple();
                    //获取修改日期的单据
                    DYSSs.open_pubts_begin = Convert.ToDateTime(LastTime).ToString("yyyy-MM-dd HH:mm:ss");
                    DYSSs.open_pubts_end = CreateDateEnd;
                    Re.simple = DYSSs;

                    DYSq DYSqs = new DYSq();
                    DYSqs.field = "modifyTime";
                    // Newest modifications come first on each page.
                    DYSqs.order = "desc";
                    DYSlss.Add(DYSqs);

                    Re.simpleVOs = DYSls;
                    Re.queryOrders = DYSlss;
                    string Json1 = JsonConvert.SerializeObject(Re);

                    JObject ja1 = JObject.Parse(YSHepler.HttpPost(ActionURL + "/yonbip/mfg/subcontractorder/list?access_token=" + token, Json1, "", "POST"));
                    // A failed first page marks the factory unsynced, so its time is not advanced.
                    if (ja1["code"].ToString() != "200") synced = false;


                    string strsql;
                    if (ja1["code"].ToString() == "200")
                    {
                        List<InvLists> invLists = new List<InvLists>();


                        // Duplicates within a page are dropped by id, keeping the first; a page
                        // holding id "A" twice stages "A" once, so the merge sees one source row
                        // for it.
                        BulkInsertUsers(Newtonsoft.Json.JsonConvert.DeserializeObject<List<InvLists>>(ja1["data"]["recordList"].ToString()).GroupBy(p => p.id).Select((System.Linq.IGrouping<string, InvLists> g) => g.First())
                                    .ToList(), OrgId, ErpCode);
                        // Empties the staging table named with the connectString prefix after the
                        // merge, so the next page merges only its own rows.
                        strsql = " delete " + connectString + ".DBO.ICSMESOutsourcingOrderLists ";

                        LANTAVIAHelper.ExecuteDate(connectString2, strsql);

                        // endPageIndex decides the extra requests: 3 gives requests for pages 2
                        // and 3, while 1 or less gives none.
                        int totalpages = Convert.ToInt32(ja1["data"]["endPageIndex"].ToString());
                        if (totalpages > 1)
                        {
                            for (int tp = 2; tp <= totalpages; tp++)
                            {
                                // Only the page number changes, so every page uses the same
                                // window, status, org and order.
                                Re.pageIndex = tp;
                                Json1 = JsonConvert.SerializeObject(Re);
                                ja1 = JObject.Parse(YSHepler.HttpPost(ActionURL + "/yonbip/mfg/subcontractorder/list?access_token=" + token, Json1, "", "POST"));
                                // A failure on a later page leaves earlier pages merged but blocks
                                // saving the time, so the next run asks for the same window again.
                                if (ja1["code"].ToString() != "200") synced = false;
                                if (ja1["code"].ToString() == "200")
                                {

                                    List<InvLists> invLists1 = new List<InvLists>();
                                    // Same dedupe, staging and merge as the first page.
                                    BulkInsertUsers(Newtonsoft.Json.JsonConvert.DeserializeObject<List<InvLists>>(ja1["data"]["recordList"].ToString()).GroupBy(p => p.id).Select((System.Linq.IGrouping<string, InvLists> g) => g.First())
                                   .ToList(), OrgId, ErpCode);
                                    strsql = " delete " + connectString + ".DBO.ICSMESOutsourcingOrderLists ";
                                    LANTAVIAHelper.ExecuteDate(connectString2, strsql);
                                }

                            }
                        }

                    }
                    // Skipping here leaves the stored time unchanged. Rows merged again on a retry
                    // hit the MERGE's matched branch and only have ISIN reset, so they are not
                    // duplicated.
                    if (!synced || bulkFailed) continue;
                    // A one-row temp table holds the new time as MTIME, and the batch also clears
                    // the staging table once more.
                    strsql = "select '" + CreateDateEnd + "' MTIME into  #TempPOWW   "
                            + " delete " + connectString + ".DBO.ICSMESOutsourcingOrderLists ";
                    // LANTAVIAHelper.Time receives the batch together with the temp table name and
                    // the task keys; its result is the batch that is executed.
                    strsql = LANTAVIAHelper.Time(TXTCLASS, TXTOG, TenantId, strsql, "#TempPOWW");
                    strsql += "  DROP TABLE #TempPOWW ";
                    // Fills {0} with ErpCode and {1} with the factory's ERP connection template
                    // wherever they appear in the assembled batch.
                    strsql = string.Format(strsql, ErpCode, connectStringERP);
                    LANTAVIAHelper.ExecuteDate(connectString2, strsql);



                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }
        /// <summary>
        /// Stages one page of orders and merges it. Any exception is logged and only sets
        /// bulkFailed, so Execute keeps paging but will not save the sync time.
        /// </summary>
        private static void BulkInsertUsers(List<InvLists> users, string ORG,string WorkPoint)
        {
            try
            {
                // Both the bulk copy and the merge use this connection, so the merge reads the
                // same staging table that was just filled.
                string connString = YSHepler.GetYSString();
                // 构建 DataTable
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("YSID", typeof(string));//订单ID
                dataTable.Columns.Add("Org", typeof(string));//组织ID
                dataTable.Columns.Add("OrgCode", typeof(string));//组织编码

                dataTable.Columns.Add("CODE", typeof(string));
                // Every staged row starts with ISIN 0.
                dataTable.Columns.Add("ISIN", typeof(int));

                foreach (var user in users)
                {
                    // Column order matches the Columns.Add calls: id, org id, factory code, order
                    // code, 0.
                    dataTable.Rows.Add(user.id, ORG, WorkPoint, user.code, 0);
                }

                // 使用 SqlBulkCopy 批量插入数据
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    connection.Open();
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                    {
                        // Unqualified name, so the table resolves in the database of the
                        // GetYSString connection.
                        bulkCopy.DestinationTableName = "ICSMESOutsourcingOrderLists";

                        // 映射 DataTable 列到数据库表字段
                        bulkCopy.ColumnMappings.Add("YSID", "YSID");
                        bulkCopy.ColumnMappings.Add("Org", "Org");
                        bulkCopy.ColumnMappings.Add("OrgCode", "OrgCode");
                        bulkCopy.ColumnMappings.Add("CODE", "CODE");
                        bulkCopy.ColumnMappings.Add("ISIN", "ISIN");

                        // Writes all rows in one call; a failure here skips the merge and goes to
                        // the catch.
                        bulkCopy.WriteToServer(dataTable);

                    }

                    // 执行合并操作
                    string mergeCommand = @"
                        MERGE INTO ICSMESOutsourcingOrderList AS Target
                        USING ICSMESOutsourcingOrderLists AS Source
                        ON Target.YSID = Source.YSID and Target.Org = Source.Org
                        WHEN MATCHED THEN
                        UPDATE SET Target.ISIN = 0
                        WHEN NOT MATCHED BY TARGET THEN
                        INSERT (YSID, Org, ISIN,OrgCode,CODE)
                        VALUES (Source.YSID, Source.Org,0, Source.OrgCode,Source.CODE);";

                    using (SqlCommand command = new SqlCommand(mergeCommand, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception ex)
            {
                // Read by Execute before it saves the sync time for this factory.
                bulkFailed = true;
                log.Error(ex.ToString());
            }
        }




    }


    /// <summary>
    /// Quartz job that syncs U8 purchase receipt lines into LANTAVIAPurchaseReceive for each
    /// tenant.
    /// </summary>
    public class LANTAVIAPurchaseReceive_U8 : IJob
    {
        /// <summary>
        /// Separate static lock for this job, shared by all of its instances.
        /// </summary>
        private static object key = new object();  //同步锁对象   
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point; any exception from the body is logged here so it never reaches the
        /// scheduler.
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
        /// For each tenant row it builds and runs one SQL batch on the connectString2 connection.
        /// The try wraps the loop, so an exception stops the remaining tenants.
        /// </summary>
        public void  Execute()
        {
            try
            {
                //获取888连接字符串


                string connectString2 = LANTAVIAHelper.GetConnectString();
                //任务名字
                string TXTCLASS = this.GetType().Namespace;
                //循环工厂
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(connectString2).Rows)
                {
                    // Extra select columns from tenant config. ERPColumn a.cDefine1 with WMSColumn
                    // Define1 adds ",a.cDefine1 AS Define1", and an empty ERPColumn adds ",'' AS
                    // Define1"; the text fills {2} after TenantId.
                    string sqlUSER = "";
                    System.Data.DataTable dtU = LANTAVIAHelper.GetConfigStr(connectString2, "LANTAVIAPurchaseReceive", dr["TenantCode"].ToString());
                    foreach (DataRow d in dtU.Rows)
                    {
                        if (d["ERPColumn"].ToString() == "")
                        {
                            sqlUSER += ",'' AS " + d["WMSColumn"].ToString() + "";
                        }
                        else
                        {
                            sqlUSER += "," + d["ERPColumn"].ToString() + " AS " + d["WMSColumn"].ToString() + "";
                        }
                    }
                    //获取U8连接字符串
                    string connectStringU8 = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    string TXTOG = GetType().Name + TenantCode;
                    string ErpID = dr["ErpID"].ToString();
                    // Here the U8 database template is filled with TenantId.
                    connectStringU8 = string.Format(connectStringU8, TenantId);
                    //根据组织生成创建数据

                    string strsql = ""
                  + @"  SELECT CAST(a.Autoid AS NVARCHAR(50)) AS ERPAutoid,
                                        b.cCode AS RCVCode,
                                        CAST(a.irowno AS NVARCHAR(50)) AS Sequence,
										b.cSource  as SourceCode,
                                        CAST(f.irowno AS NVARCHAR(50)) as SourceSequence,
										a.cInvCode AS InvCode,
										a.iQuantity AS Quantity,
                                        isnull(a.iNum,0) as Amount,
										0 as RCVQuantity,
										 b.cWhCode AS WarehouseCode,
										 b.bredvouch as Type,
										 inv.cComUnitCode AS TransUnit,
										  '1' as Status,
										  b.cMaker  as  CreatePerson,
										  b.dnmaketime as CreateDateTime,
										  a.ID as RCVID,
										  a.AutoID as RCVDetailID,
                                        ISNULL(b.dnmodifytime, b.dnmaketime) AS MTIME,
										  isnull(a.cItemCode,'') ProjectCode,isnull(a.cbatch,'') cBatch,'' version ,'' brand,
                                (case WHEN inv.bFree1=1 THEN isnull(a.cFree1,'') ELSE '' END) as cFree1,
(case WHEN inv.bFree2=1 THEN isnull(a.cFree2,'') ELSE '' END) as cFree2,
(case WHEN inv.bFree3=1 THEN isnull(a.cFree3,'') ELSE '' END) as cFree3,
(case WHEN inv.bFree4=1 THEN isnull(a.cFree4,'') ELSE '' END) as cFree4,
(case WHEN inv.bFree5=1 THEN isnull(a.cFree5,'') ELSE '' END) as cFree5,
(case WHEN inv.bFree6=1 THEN isnull(a.cFree6,'') ELSE '' END) as cFree6,
(case WHEN inv.bFree7=1 THEN isnull(a.cFree7,'') ELSE '' END) as cFree7,
(case WHEN inv.bFree8=1 THEN isnull(a.cFree8,'') ELSE '' END) as cFree8,
(case WHEN inv.bFree9=1 THEN isnull(a.cFree9,'') ELSE '' END) as cFree9,
(case WHEN inv.bFree10=1 THEN isnull(a.cFree10,'') ELSE '' END) as cFree10,CAST('' AS NVARCHAR(500)) as Colspan
 ,  '{0}' as TenantId   
                                         {2}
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
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempPOArrive
                                        IF NOT EXISTS(SELECT * FROM #TempPOArrive)
                                        RETURN";
                    // The batch selects receipt lines changed since @LastTime with business type
                    // 普通采购, negative quantity and no handler into #TempPOArrive. Free fields are
                    // kept only when the item enables them, Colspan joins project, batch, version,
                    // brand and the ten free fields with '~', distinct combinations go to
                    // #TempExtension, and RETURN ends the batch when no rows qualify. It is then
                    // passed to LANTAVIAHelper.Time with the temp table name.
                    strsql = LANTAVIAHelper.Time(TXTCLASS, TXTOG, TenantId, strsql, "#TempPOArrive");

                    // Column-to-expression map for inserting new combinations into
                    // LANTAVIAExtension.
                    Dictionary<string, string> strExtension = new Dictionary<string, string>();

                    // The target column BatchCode is filled from the temp column cBatch.
                    strExtension.Add("BatchCode", "a.cBatch");
                    strExtension.Add("version", "a.version");
                    strExtension.Add("brand", "a.brand");
                    strExtension.Add("ProjectCode", "a.ProjectCode");

                    strExtension.Add("cFree1", "a.cFree1");
                    strExtension.Add("cFree2", "a.cFree2");
                    strExtension.Add("cFree3", "a.cFree3");
                    strExtension.Add("cFree4", "a.cFree4");
                    strExtension.Add("cFree5", "a.cFree5");
                    strExtension.Add("cFree6", "a.cFree6");
                    strExtension.Add("cFree7", "a.cFree7");
                    strExtension.Add("cFree8", "a.cFree8");
                    strExtension.Add("cFree9", "a.cFree9");
                    strExtension.Add("cFree10", "a.cFree10");
                    strExtension.Add("Colspan", "a.Colspan");
                    strExtension.Add("CreationTime", "GetDate()");
                    strExtension.Add("CreatorUserId", "'job'");
                    strExtension.Add("CreatorUserName", "'job'");
                    strExtension.Add("TenantId", "'" + TenantId + "'");

                    // Inserts only combinations whose rebuilt '~' key has no LANTAVIAExtension row
                    // with the same Colspan and tenant, so each combination is stored once per
                    // tenant.
                    strsql += LANTAVIAHelper.InsertSQL("LANTAVIAExtension", strExtension) + @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan   and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    strsql += @"
";
                    // Deletes this tenant's local rows whose RCVDetailID no longer matches any
                    // RdRecords01 autoID in the U8 database, e.g. lines deleted in U8.
                    strsql += "--删除数据\r\n\r\n" +
                        "SELECT  a.RCVDetailID INTO #tableLANTAVIAPurchaseReceive\r\n" +
                        "FROM LANTAVIAPurchaseReceive a With(NoLock)\r\n" +
                        "LEFT JOIN {1}.dbo.RdRecords01 b With(NoLock) ON a.RCVDetailID=b.autoID\r\n" +
                        "		WHERE a.TenantId='{0}' and b.autoID IS NULL\r\n\r\n\t" +
                        "DELETE LANTAVIAPurchaseReceive \r\n\tWHERE TenantId='{0}' and  RCVDetailID IN ( SELECT RCVDetailID from #tableLANTAVIAPurchaseReceive)\r\n\r\n";
                    // Map shared by the update and the insert; keys are LANTAVIAPurchaseReceive
                    // columns and values are select expressions.
                    Dictionary<string, string> str = new Dictionary<string, string>();
                    str.Add("RCVCode", "a.RCVCode");
                    str.Add("Sequence", "a.Sequence");
                    str.Add("SourceCode", "a.SourceCode");
                    str.Add("SourceSequence", "a.SourceSequence");
                    str.Add("InvCode", "a.InvCode");
                    str.Add("InventoryId", "d.Id");
                    // Source lines are filtered to negative quantities, so ABS stores them as
                    // positive: -5 becomes 5.
                    str.Add("Quantity", "ABS(a.Quantity)");
                    str.Add("WarehouseQuantity", "abs(a.Quantity)");
                    str.Add("InitialQuantity", "0");
                    str.Add("Amount", "a.Amount");
                    str.Add("WarehouseCode", "a.WarehouseCode");
                    str.Add("TransUnit", "a.TransUnit");
                    // Comes from a left join, so it is NULL when the warehouse code has no
                    // LantaviaWarehouse row.
                    str.Add("WarehouseId", "e.ID");
                    str.Add("LocationCode", "''");
                    str.Add("RCVDetailID", "a.RCVDetailID");
                    str.Add("RCVID", "a.RCVID");
                    str.Add("CreateDateTime", "a.CreateDateTime");
                    str.Add("CreatePerson", "a.CreatePerson");
                    str.Add("Status", "a.Status");
                    // Links each receipt row to the LANTAVIAExtension row that carries its
                    // Colspan.
                    str.Add("ExtensionID", "c.ID");
                    str.Add("Type", "a.Type");

                    // Config columns are copied by their alias in #TempPOArrive. A WMSColumn equal
                    // to an existing key makes Dictionary.Add throw and aborts the run.
                    foreach (DataRow d in dtU.Rows)
                    {
                        str.Add(d["WMSColumn"].ToString(), "a." + d["WMSColumn"].ToString() + "");
                    }
                    // Updates rows that already exist for the same detail id and tenant. The inner
                    // joins to LANTAVIAExtension and ICSINVENTORY mean lines whose item code is
                    // unknown are neither updated nor inserted.
                    strsql += LANTAVIAHelper.UpdateSQL("b", str) + @" #TempPOArrive a
                            INNER JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.TenantId=b.TenantId
                             inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId                            
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId

                            WHERE a.TenantId='" + TenantId + "' ";
                    // Added after the update is built, so creation fields and RCVQuantity are set
                    // only on insert and never overwrite existing rows.
                    str.Add("CreationTime", "a.MTime");
                    str.Add("CreatorUserId", "'job'");
                    str.Add("CreatorUserName", "'job'");
                    str.Add("TenantId", "'" + TenantId + "'");
                    str.Add("RCVQuantity", "a.RCVQuantity");

                    strsql += @"
";
                    // Inserts lines with no existing row for the detail id and tenant, using the
                    // same joins as the update.
                    strsql += LANTAVIAHelper.InsertSQL("LANTAVIAPurchaseReceive", str) + @"  #TempPOArrive a
                            LEFT JOIN LANTAVIAPurchaseReceive b ON a.RCVDetailID=b.RCVDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            LEFT JOIN LantaviaWarehouse e ON a.WarehouseCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.RCVDetailID IS NULL and a.TenantId='" + TenantId + "' ";
                    // Drops the temp tables at the end of the batch.
                    strsql += "DROP TABLE #TempPOArrive";
                    strsql += @"  DROP TABLE #TempExtension DROP TABLE #tableLANTAVIAPurchaseReceive";
                    // Placeholders across the whole batch: {0} TenantId, {1} the U8 database, {2}
                    // the config select columns, {3} ErpID.
                    strsql = string.Format(strsql, TenantId, connectStringU8, sqlUSER, ErpID);

                    // Runs the batch on the connectString2 connection; U8 tables are reached
                    // through the {1} prefix.
                    LANTAVIAHelper.ExecuteDate(connectString2, strsql);


                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }
    }
}
