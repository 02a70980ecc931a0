/*
 * Copies shipment-plan lines from each tenant's ERP database into the local ICSSDN table as Type
 * '1' rows. For each tenant row from GetERPDB, it reads that tenant's extra column mapping and
 * builds one T-SQL script, then runs it with ExecuteDate. The script stages changed lines in
 * #TempSO and adds new attribute combinations to LANTAVIAExtension. It then deletes Type '1' rows
 * whose ERP line has vanished, updates matching rows and inserts new ones. Placeholders {0} to {3}
 * stay open until one string.Format at the end. Each tenant has its own try, so one tenant's
 * failure is logged and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Quartz;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class ICSSDN : IJob
    {
        /// <summary>
        /// Static lock shared by every instance in the process, so overlapping triggers of this job
        /// run one after another.
        /// </summary>
        private static object key = new object();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Logs start and end around the work. Exceptions are logged and not rethrown, so Quartz
        /// records the run as completed.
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
        public void Execute()
        {
            try
            {
                string conn = BrilaTro.FromERP.LANTAVIAHelper.GetConnectString();

                // Holds the declaring type's namespace, not a class name, and is passed to Time as
                // its first argument.
                string classname = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Namespace;

                DataTable dt = LANTAVIAHelper.GetERPDB(conn);
                foreach (DataRow dr in dt.Rows)
                {
                  // Per-tenant try: a failure while building or running one tenant's script is
                  // logged below, and the next tenant still runs.
                  try
                  {
                    // Built from the tenant's ICSSDN column mapping. A row with ERPColumn X and
                    // WMSColumn Y adds ",X AS Y", and an empty ERPColumn adds ",'' AS Y". The
                    // result replaces {2} at the end of the inner select list, so X is written
                    // against the aliases A1 to A14 there.
                    string ExtensionColunm = "";
                    DataTable dta = BrilaTro.FromERP.LANTAVIAHelper.GetConfigStr(conn, "ICSSDN", dr["TenantId"].ToString());
                    foreach (DataRow oo in dta.Rows)
                    {
                        if (oo["ERPColumn"].ToString() == "")
                        {
                            ExtensionColunm = ExtensionColunm + ",'' AS " + oo["WMSColumn"].ToString();
                        }
                        else
                        {
                            ExtensionColunm = ExtensionColunm + "," + oo["ERPColumn"].ToString() + " AS " + oo["WMSColumn"].ToString();
                        }

                    }

                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];//用友Ｕ8数据库

                    // TenantId drives the ERP database name, the {0} placeholder and every
                    // TenantId filter. TenantCode only forms the Time key. ErpID fills {3}, the
                    // organisation ID that source lines must belong to.
                    string BAccountID = dr["TenantId"].ToString();
                    string AccountCode = dr["TenantCode"].ToString();
                    string ERPID = dr["ErpID"].ToString();

                    string LastTimeKey = GetType().Name + AccountCode;

                    // The configured pattern's {0} takes the tenant ID, giving one ERP database
                    // per tenant.
                    ERPDB = string.Format(ERPDB, BAccountID);
                    //取U8销售出库单的临时表
                    string sql = @" SELECT distinct * into #TempSO FROM (
                                       SELECT A1.DocNo AS SDNCode,
                                        CAST(A2.DocLineNo AS NVARCHAR(10)) AS Sequence,
                                        A2.SrcDocNo AS SOCode,
                                        CAST(A2.SrcDocLineNo AS NVARCHAR(50)) AS SOSequence,
                                        A2.OrderBy_Code AS CusCode,
                                        A14.Name AS CusName,
                                        '1' AS Type,
                                        A2.ItemInfo_ItemCode AS InvCode,
                                        Isnull(A6.Code,'') AS WHCode,
                                        A2.PlanQtyTU  AS Quantity,
                                        a2.PriceTC UnitPrice,a2.TotalMoneyTC Sum,
                                        0 as Amount,
                                        A1.CreatedBy  AS CreatePerson,
                                        A1.CreatedOn  as CreateDateTime,
                                        (CASE a2.Status
                                         WHEN '3'   THEN '2'
                                         WHEN '4'   THEN '3'
                                         WHEN '5'   THEN '3'
                                         WHEN '6'   THEN '3'
                                         WHEN '9'   THEN '3'
                                         ELSE a2.Status
                                         END) AS Status,
                                        a9.name TransUnit,
                                         '销售出库' as EATTRIBUTE10,
                                        Isnull(A1.IntendArriveDate,GETDATE()) AS ArriveDate,
                                        CAST(A1.ID AS NVARCHAR(50)) AS SDNID,
                                        CAST(A2.ID AS NVARCHAR(50)) AS SDNDetailID,
                                        ISNULL(A2.ModifiedOn ,A2.CreatedOn) AS MTIME,
                                isnull(A12.Code,'') ProjectCode,'' cBatch, ''  version ,isnull(brand.code,'') brand,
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
                                '' as EATTRIBUTE1
                                ,'' AS Memo  
                                ,'{0}' as TenantId  
                                {2}
                                FROM {1}.dbo.SM_ShipPlan A1 With(NoLock)
                                LEFT JOIN {1}.dbo.SM_ShipPlanLine A2 With(NoLock) ON A2.ShipPlan=A1.ID
                                left join {1}.dbo.CBO_Supplier brand With(NoLock) on a2.Mfc=brand.id
                                left join  {1}.dbo.CBO_FreeValue cfv1 With(NoLock) on A2.iteminfo_itemopt1=cfv1.id
                                left join  {1}.dbo.CBO_FreeValue cfv2 With(NoLock) on A2.iteminfo_itemopt2=cfv2.id
                                left join  {1}.dbo.CBO_FreeValue cfv3 With(NoLock) on A2.iteminfo_itemopt3=cfv3.id
                                LEFT JOIN {1}.dbo.SM_ShipPlanLine_Trl A3 With(NoLock) ON A2.ID=A3.ID AND A3.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.SM_ShipPlanDocType A4 With(NoLock) ON A1.DocumentType=A4.ID
                                LEFT JOIN {1}.dbo.SM_ShipPlanDocType_Trl A5 With(NoLock) ON A5.ID = A4.ID AND A5.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Wh A6 With(NoLock) ON A2.Wh=A6.ID
                                LEFT JOIN {1}.dbo.CBO_Wh_Trl A7 With(NoLock) ON A7.ID = A6.ID AND A7.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_UOM A8 With(NoLock) ON A2.PriceUOM=A8.ID
                                LEFT JOIN {1}.dbo.Base_UOM_Trl A9 With(NoLock) ON A9.ID = A8.ID AND A9.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.Base_Organization A10 With(NoLock) ON A2.Org=A10.ID
                                LEFT JOIN {1}.dbo.Base_Organization_Trl A11 With(NoLock) ON A11.ID = A10.ID AND A11.SysMLFlag='zh-CN'
                                LEFT JOIN {1}.dbo.CBO_Project A12 With(NoLock) ON A2.Project=A12.ID 
                                LEFT JOIN {1}.dbo.CBO_Customer A13 With(NoLock) ON A2.Org=A13.org and A2.OrderBy_Customer=A13.Id
                                LEFT JOIN {1}.dbo.CBO_Customer_trl A14 With(NoLock) ON A13.ID = A14.ID AND A14.SysMLFlag='zh-CN'
                                where (A2.Status=9 or A2.Status=4 or A2.Status=6 or A2.Status=5 or A2.Status=3) AND A10.ID='{3}'
                                ) t
                                where t.MTIME>=@LastTime

                                  update #TempSO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                select distinct
                                Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                                INTO #TempExtension
                                from  #TempSO

                                        IF NOT EXISTS(SELECT * FROM #TempSO)
                                        RETURN";
                    // The query above stages only lines with status 3, 4, 5, 6 or 9 in
                    // organisation ErpID. The CASE therefore maps 3 to '2' and the other four to
                    // '3', and its ELSE never applies. MTIME is the line's modified time, or its
                    // created time when unmodified, and only rows at or after @LastTime are kept.
                    // Time gets #TempSO and this tenant's key, and its text opens the script,
                    // where @LastTime has to be declared because nothing here declares it.
                    sql = LANTAVIAHelper.Time(classname, LastTimeKey, BAccountID, sql, "#TempSO");

                    //把扩展维度带入扩展维度表中
                    Dictionary<string, string> ExtensionFilDic = new Dictionary<string, string>();
                    // Keys are LANTAVIAExtension columns and values are expressions over
                    // #TempExtension alias a. The creator fields are the fixed text 'job'.
                    ExtensionFilDic.Add("BatchCode", "a.cBatch");
                    ExtensionFilDic.Add("version", "a.version");
                    ExtensionFilDic.Add("brand", "a.brand");
                    ExtensionFilDic.Add("ProjectCode", "a.ProjectCode");
                    ExtensionFilDic.Add("cFree1", "a.cFree1");
                    ExtensionFilDic.Add("cFree2", "a.cFree2");
                    ExtensionFilDic.Add("cFree3", "a.cFree3");
                    ExtensionFilDic.Add("cFree4", "a.cFree4");
                    ExtensionFilDic.Add("cFree5", "a.cFree5");
                    ExtensionFilDic.Add("cFree6", "a.cFree6");
                    ExtensionFilDic.Add("cFree7", "a.cFree7");
                    ExtensionFilDic.Add("cFree8", "a.cFree8");
                    ExtensionFilDic.Add("cFree9", "a.cFree9");
                    ExtensionFilDic.Add("cFree10", "a.cFree10");
                    ExtensionFilDic.Add("Colspan", "a.Colspan");
                    ExtensionFilDic.Add("CreationTime", "GetDate()");
                    ExtensionFilDic.Add("CreatorUserId", "'job'");
                    ExtensionFilDic.Add("CreatorUserName", "'job'");
                    ExtensionFilDic.Add("TenantId", "'" + BAccountID + "'");

                    // The join rebuilds the key from a's columns instead of reading a.Colspan.
                    // Every part is ISNULL-wrapped or a literal '' in the staging query, so the
                    // rebuilt string equals Colspan, and only combinations this tenant lacks are
                    // inserted.
                    sql = sql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", ExtensionFilDic) +
                        @"#TempExtension a
                        LEFT JOIN LANTAVIAExtension b ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";


                    // Collects this tenant's Type '1' rows whose SDNDetailID matches no
                    // SM_ShipPlanLine ID (compared as text), then deletes them. Type '2' rows,
                    // which ICSSDNT maintains, fall outside this filter.
                    sql = sql + @"--删除数据
                               -- DELETE ICSSDN WHERE SDNDetailID NOT IN  (SELECT CAST(AutoID as VARCHAR) FROM {1}.dbo.DispatchLists)
                                
                                SELECT * INTO #tableICSSDN FROM(
                                SELECT  a.SDNDetailID FROM ICSSDN a With(NoLock)
                                LEFT JOIN {1}.dbo.[SM_ShipPlanLine] b With(NoLock) ON a.SDNDetailID=CAST(b.ID as VARCHAR)
	                            WHERE a.TenantId='{0}' AND a.Type='1' and b.ID IS NULL 
                                ) SDN

                                DELETE ICSSDN 
                                WHERE TenantId='{0}' and  SDNDetailID IN ( SELECT SDNDetailID from #tableICSSDN)

";




                    //把U8的销售出库单插入到对应的出货表
                    Dictionary<string, string> ICSSDNfilDic = new Dictionary<string, string>();
                    // Shared by the update and the insert below. WarehouseQuantity and Quantity
                    // both take the staged planned quantity, and ExtensionID comes from the
                    // LANTAVIAExtension row whose Colspan matches.
                    ICSSDNfilDic.Add("SDNCode", "a.SDNCode");
                    ICSSDNfilDic.Add("Sequence", "a.Sequence");
                    ICSSDNfilDic.Add("SOCode", "a.SOCode");
                    ICSSDNfilDic.Add("SOSequence", "a.SOSequence");
                    ICSSDNfilDic.Add("CusCode", "a.CusCode");
                    ICSSDNfilDic.Add("CusName", "a.CusName");
                    ICSSDNfilDic.Add("Type", "a.Type");
                    ICSSDNfilDic.Add("ArriveDate", "a.ArriveDate");
                    ICSSDNfilDic.Add("WarehouseId", "e.id");
                    ICSSDNfilDic.Add("WarehouseCode", "a.WHCode");
                    ICSSDNfilDic.Add("InventoryId", "d.id");
                    ICSSDNfilDic.Add("InvCode", "a.InvCode");
                    ICSSDNfilDic.Add("TransUnit", "a.TransUnit");
                    ICSSDNfilDic.Add("UnitPrice", "a.UnitPrice");
                    ICSSDNfilDic.Add("Sum", "a.Sum");
                    ICSSDNfilDic.Add("WarehouseQuantity", "a.Quantity");
                    ICSSDNfilDic.Add("Quantity", "a.Quantity");
                    ICSSDNfilDic.Add("Amount", "a.Amount");
                    ICSSDNfilDic.Add("CreatePerson", "a.CreatePerson");
                    ICSSDNfilDic.Add("CreateDateTime", "a.CreateDateTime");
                    ICSSDNfilDic.Add("Status", "a.Status");
                    ICSSDNfilDic.Add("SDNID", "a.SDNID");
                    ICSSDNfilDic.Add("ExtensionID", "c.ID");
                    ICSSDNfilDic.Add("SDNDetailID", "a.SDNDetailID");
                    // Each mapped WMSColumn is copied from the staged column of the same name.
                    // Dictionary.Add throws if a WMSColumn repeats in the mapping or equals a
                    // fixed key, here or in the later Adds. The per-tenant catch then logs the
                    // error and skips that tenant.
                    foreach (DataRow oo in dta.Rows)
                    {
                        ICSSDNfilDic.Add(oo["WMSColumn"].ToString(), "a." + oo["WMSColumn"].ToString());
                    }

                    // Updates rows matched on SDNDetailID and tenant. The inner join to
                    // ICSINVENTORY skips lines whose item code is not in this tenant's local
                    // inventory. The left join to LantaviaWarehouse leaves WarehouseId NULL for an
                    // unknown warehouse code instead of dropping the line.
                    sql = sql + LANTAVIAHelper.UpdateSQL("ICSSDN", ICSSDNfilDic) + @" #TempSO a
                            INNER JOIN ICSSDN b ON a.SDNDetailID=b.SDNDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE a.TenantId='" + BAccountID + "' ";


                    // Added after the update text is built, so both quantities start at 0, and
                    // CreationTime and TenantId are set only when a row is first inserted. Later
                    // runs never reset an existing row's SDNQuantity or InitialQuantity.
                    ICSSDNfilDic.Add("SDNQuantity", "0");
                    ICSSDNfilDic.Add("InitialQuantity", "0");
                    ICSSDNfilDic.Add("CreationTime", "a.MTIME");
                    ICSSDNfilDic.Add("CreatorUserId", "'job'");
                    ICSSDNfilDic.Add("CreatorUserName", "'job'");
                    ICSSDNfilDic.Add("TenantId", "'" + BAccountID + "'");

                    // Same joins as the update, but keeps staged lines with no existing row for
                    // the tenant. A line whose item is missing from ICSINVENTORY is not inserted
                    // now and is picked up only when a later run stages it again.
                    sql = sql + LANTAVIAHelper.InsertSQL("ICSSDN", ICSSDNfilDic) +
                        @"  #TempSO a
                            LEFT JOIN ICSSDN b With(NoLock) ON a.SDNDetailID=b.SDNDetailID and a.TenantId=b.TenantId
                            inner join LANTAVIAExtension c With(NoLock) ON a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId                         
                            left JOIN LantaviaWarehouse e With(NoLock) ON a.WHCode=e.WarehouseCode   and a.TenantId=e.TenantId
                            WHERE b.SDNDetailID IS NULL and a.TenantId='" + BAccountID + @"' 
                            ";



                    // The three drops run only if the script passed the RETURN in the staging
                    // part.
                    sql = sql + " DROP TABLE #TempSO";
                    sql = sql + " DROP TABLE #TempExtension";
                    sql = sql + " DROP TABLE #tableICSSDN";
                    // {0} is the tenant ID, {1} the ERP database name, {2} the extra select
                    // columns and {3} ErpID. A brace inside a mapped ERPColumn would make this
                    // Format throw, and the per-tenant catch would log it.
                    sql = string.Format(sql, BAccountID, ERPDB, ExtensionColunm, ERPID);

                    LANTAVIAHelper.ExecuteDate(conn, sql);
                  }
                  catch (Exception ex)
                  {
                      log.Error(ex.ToString());
                  }
                }

            }
            catch (Exception ex)
            {
                // Reached only by failures outside the per-tenant try, such as reading the
                // connection string or GetERPDB.
                log.Error(ex.ToString());
            }
        }

    }
}
