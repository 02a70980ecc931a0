/*
 * Copies production orders from a tenant-specific ERP database into the ICSMO table, once for each
 * tenant row returned by LANTAVIAHelper.GetERPDB. For each tenant it builds one SQL batch. The
 * batch collects orders changed since @LastTime into #TempMO, deletes ICSMO rows whose order
 * number no longer exists in the ERP organisation, updates matching rows and inserts new order
 * numbers. The Quartz entry point holds a static lock around the run and logs any exception, and
 * each tenant has its own try, so a failure skips only that tenant.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 生产订单
    /// </summary>
    public class LANTAVIAMo_RenteTec : Quartz.IJob
    {
        /// <summary>
        /// This field is static, so every instance of this job class in the process shares it. The
        /// lock in Execute(context) lets only one run of this class proceed at a time, and an
        /// overlapping trigger waits instead of running alongside.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point. Exceptions from the run are logged here and not passed back to the
        /// scheduler, so a failed run leaves only a log entry.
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
        /// This can also be called directly, without the lock. If reading the tenant list fails,
        /// the error is logged and the run ends; failures inside one tenant are caught per row
        /// below.
        /// </summary>
        public void Execute()
        {
            try
            {
                string sqlconnectstring = LANTAVIAHelper.GetConnectString();
                string class_name = this.GetType().Namespace;
                // Each row stands for one tenant and must have TenantId, TenantCode and ErpID
                // columns. An empty table means nothing is synchronised.
                DataTable tables = LANTAVIAHelper.GetERPDB(sqlconnectstring);
                foreach (DataRow row in tables.Rows)
                {
                    try
                    {
                    // The configured ERPDB value is a format string. Its {0} is filled with the
                    // tenant id, and the result is the database name that replaces {1} in the SQL
                    // below.
                    string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantid = row["TenantId"].ToString();
                    string tenantcode = row["TenantCode"].ToString();
                    string erpId = row["ErpID"].ToString();
                    // Adding the tenant code to the class name gives each tenant its own job name
                    // for the LANTAVIAHelper.Time call.
                    string jobName = this.GetType().Name + tenantcode;
                    erpDb = string.Format(erpDb, tenantid);
                    // Collects the changed orders of the ERP organisation whose id is {0} into
                    // #TempMO, one row per order with Sequence fixed at 1. Only document states 2
                    // and 3 qualify, and the listed business types, multi-routing orders and
                    // orders without an item are left out. Quantity comes from the latest
                    // MO_MOStartInfo row by StartDatetime: TotalStartQty when IsStartMO is not 1,
                    // ActualStartQty when it is. If no order qualifies, the batch drops the temp
                    // table and RETURN ends it, so the delete, update and insert appended below do
                    // not run.
                    string sql = @"
                                        select  A.ID as ID,
                                        A.DocNO as MOCODE, 
										1 as Sequence,
										A7.Code as InvCode,
										CASE WHEN A.IsStartMO != 1 THEN
                                        (SELECT TOP 1 TotalStartQty FROM {1}.dbo.MO_MOStartInfo WHERE MO=A.ID ORDER BY StartDatetime DESC) 
                                        ELSE (SELECT TOP 1 ActualStartQty FROM {1}.dbo.MO_MOStartInfo WHERE MO=A.ID ORDER BY StartDatetime DESC) END as Quantity,
                                        A.CreatedBy as CreatePerson,
										A.CreatedOn as CreateDateTime,
										0 as Amount,
										0 as RCVQuantity,
										A13.Code as DepCode,
										A22.Code as WHCode,
                                        'mostatus_initial' as MOStatus,
										A2.Description as MOMemo,
										'2' as ERPStatus,
										A.StartDate  as StartDate,
										A.CompleteDate as DueDate,
										A.ID  as MOID,
										A.ID as MODetailID,
										ISNULL(A.ModifiedOn,A.BusinessCreatedOn) as MTIME,
                                        isnull(A11.Code,'') ProjectCode,
                                        --isnull(A19.LotCode,'') cBatch,
                                        '' version ,'' brand,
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
                                        ,A12.Code as TenantId
                                         ,A12.id as Org
                                        ,a.DescFlexField_PrivateDescSeg1 AS Default1
                                        ,a.DescFlexField_PrivateDescSeg2 AS Default2
                                        ,a.DescFlexField_PrivateDescSeg3 AS Default3
                                        ,a.DescFlexField_PrivateDescSeg4 AS Default4
                                        ,a.DescFlexField_PrivateDescSeg5 AS Default5
                                        ,a.DescFlexField_PrivateDescSeg6 AS Default6
                                        ,a.DescFlexField_PrivateDescSeg7 AS Default7
                                        ,a.DescFlexField_PrivateDescSeg8 AS Default8
                                        ,a.DescFlexField_PrivateDescSeg9 AS Default9
	,A4.Name as MoDocType
,case when a.ActualCompleteDate is null then ''
else Convert(varchar(10),a.ActualCompleteDate,120 ) end as ActualCompleteDate
                                        INTO #TempMO
                                        from  {1}.dbo.MO_MO as A  With(NoLock)
                                        left join {1}.dbo.[MO_MOMemo] as A1 With(NoLock) on (A.[ID] = A1.[MO])  
                                        left join {1}.dbo.[MO_MOMemo_Trl] as A2 With(NoLock) on (A2.SysMlFlag = 'zh-CN') and (A1.[ID] = A2.[ID])  
                                        left join {1}.dbo.[MO_MODocType] as A3 With(NoLock) on (A.[MODocType] = A3.[ID]) 
                                        left join {1}.dbo.[MO_MODocType_Trl] as A4 With(NoLock) on (A4.SysMlFlag = 'zh-CN') and (A3.[ID] = A4.[ID])  
                                        left join {1}.dbo.[Base_User] as A6 With(NoLock) on (A.ModifiedBy = A6.Code)  
                                        left join {1}.dbo.[CBO_ItemMaster] as A7 With(NoLock) on (A.[ItemMaster] = A7.[ID])  
                                        left join {1}.dbo.[MO_MO_Trl] as A8 With(NoLock) on (A8.SysMlFlag = 'zh-CN') and (A.[ID] = A8.[ID])  
                                        left join {1}.dbo.[CBO_BOMVersion] as A9 With(NoLock) on (A.[BOMVersion] = A9.[ID])  
                                        left join {1}.dbo.[CBO_ItemMaster_Trl] as A10 With(NoLock) on (A10.SysMlFlag = 'zh-CN') and (A7.[ID] = A10.[ID])  
                                        left join {1}.dbo.[CBO_Project] as A11 With(NoLock) on (A.[Project] = A11.[ID])  
                                        left join {1}.dbo.[Base_Organization] as A12 With(NoLock) on (A.[Org] = A12.[ID])  
                                        left join {1}.dbo.[CBO_Department] as A13 With(NoLock) on (A.[Department] = A13.[ID])  
                                        left join {1}.dbo.[CBO_Department_Trl] as A14 With(NoLock) on (A14.SysMlFlag = 'zh-CN') and (A13.[ID] = A14.[ID])
  
                                        LEFT JOIN {1}.dbo.[CBO_Wh] AS A22 With(NoLock) ON A22.ID=A.CompleteWh
                                        where  (A.DocState=2 OR A.DocState=3) and  A.[BusinessType] != 50 and (A.[BusinessType] != 52) 
                                        and (A.[BusinessType] != 2417)  and (A.[IsMultiRouting] != 1) and A.[ItemMaster] is not null --and (A.[IsStartMO] != 1) 
                                        and  ISNULL(A.ModifiedOn,A.BusinessCreatedOn)>=@LastTime AND A12.id='{0}'

                                --update #TempMO set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                               -- select distinct
                               -- Colspan,ProjectCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,TenantId,cBatch,version ,brand
                             --   INTO #TempExtensionMO
                             --   from  #TempMO

                                          IF NOT EXISTS(SELECT * FROM #TempMO)
										begin
										 DROP TABLE #TempMO
                                        RETURN

										end";
                    // Fills {0} with the ERP organisation id and {1} with the tenant database
                    // name. This has to happen before more text is appended, because the later
                    // fragments use {0} for the tenant id and the whole string is formatted again.
                    sql = string.Format(sql, erpId, erpDb);
                    // The text still refers to @LastTime. It goes to LANTAVIAHelper.Time together
                    // with the job identity and the name of the temp table it fills, and
                    // everything below is appended to the string that call returns.
                    sql = LANTAVIAHelper.Time(class_name, jobName, tenantid, sql, "#TempMO");
                    // Removes this tenant's ICSMO rows whose MoCode matches no MO_MO DocNO in
                    // organisation {2}. The check covers every stored order of the tenant, not
                    // just the changed ones, but it runs only when #TempMO has rows.
                    sql += @"--删除数据
                              --  DELETE ICSMO WHERE MODetailID NOT IN (SELECT CAST(MoDId AS VARCHAR) FROM {1}.dbo.[mom_orderdetail])
                                SELECT  a.MoCode INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {1}.dbo.[MO_MO] b With(NoLock) ON a.Mocode=b.DocNO AND b.Org={2}
	                                WHERE a.TenantId='{0}' and b.DocNO IS NULL

                                DELETE ICSMO 
                                WHERE TenantId='{0}' and  mocode IN ( SELECT MoCode from #tableICSMO)
                                ";
                    // Maps ICSMO column names to SQL expressions over the #TempMO alias a; quoted
                    // values such as 'job' are literals. The update and the insert both use the
                    // entries added up to this point.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("MoCode", "a.MOCODE");
                    dic.Add("MoSeq", "a.Sequence");
                    dic.Add("ItemCode", "a.InvCode");
                    dic.Add("MoPlanQty", "a.Quantity");
                    dic.Add("Amount", "a.Amount");
                    dic.Add("DepCode", "a.DepCode");
                    dic.Add("SegCode", "'100050102'");
                    dic.Add("WHCode", "a.WHCode");
                    dic.Add("MoPlanStartDate", "a.StartDate");
                    dic.Add("MoPlanEndDate", "a.DueDate");
                    dic.Add("MOMemo", "a.MOMemo");
                    dic.Add("MoUser", "a.CreatePerson");
                    dic.Add("MODOWNDATE", "a.CreateDateTime");
                    dic.Add("MOID", "a.MoId");
                    dic.Add("MODetailID", "a.MODetailID");
                    dic.Add("LastModifierUserId", "'job'");
                    dic.Add("LastModifierUserName", "'job'");
                    dic.Add("LastModificationTime", "a.Mtime");
                    dic.Add("Default1", "a.Default1");
                    dic.Add("Default2", "a.Default2");
                    dic.Add("Default3", "a.Default3");
                    dic.Add("Default4", "a.Default4");
                    dic.Add("Default5", "a.Default5");
                    dic.Add("Default6", "a.Default6");
                    dic.Add("Default7", "a.Default7");
                    dic.Add("Default8", "a.Default8");
                    dic.Add("Default9", "a.Default9");
                    dic.Add("DocType", "a.MoDocType");
                    dic.Add("Default10", "a.ActualCompleteDate");
                    // Updates this tenant's existing ICSMO rows that share an order number with a
                    // changed order. Sequence is fixed at 1, so MoCode alone identifies the row.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempMO a
                            INNER JOIN ICSMO b ON a.Mocode=b.Mocode  
                   WHERE b.TenantId='{0}' and  a.Org={2}  ";
                    // These keys are added after the update text is built, so they are written
                    // only on insert and an update never resets creation data, status, counts or
                    // tenant. Dictionary.Add throws on a repeated key, so each column can appear
                    // only once.
                    dic.Add("MoType", "'normal'");
                    dic.Add("MOVER", "'1'");
                    dic.Add("ProjectCode", "a.ProjectCode");
                    dic.Add("MOINPUTQTY", "0");
                    dic.Add("MOSCRAPQTY", "0");
                    dic.Add("MOACTQTY", "0");
                    dic.Add("CollectModel", "'SS'");
                    dic.Add("CollectType", "'collecttype_one'");
                    dic.Add("MoBom", "'1'");
                    dic.Add("CreationTime", "a.MTime");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + tenantid + "'");
                    dic.Add("MOSTATUS", "a.MOStatus");
                    // Inserts changed orders whose MoCode has no ICSMO row for this tenant yet.
                    // The update runs first, so each order is either updated or inserted, never
                    // both.
                    sql += LANTAVIAHelper.InsertSQL("ICSMO", dic) + @"  #TempMO a
                            LEFT JOIN ICSMO b on a.Mocode=b.Mocode and b.TenantId='{0}'
                           WHERE 1=1	and b.MoCode is null and  a.Org={2}  ";
                    // The early RETURN path drops #TempMO itself, before #tableICSMO has been
                    // created.
                    sql += @"DROP TABLE #TempMO";
                    sql +=" DROP TABLE #tableICSMO ";
                    // Second formatting pass over the whole batch: {0} is the tenant id, {1} the
                    // tenant database and {2} the ERP organisation id. The first block had its own
                    // placeholders filled earlier.
                    sql = string.Format(sql, tenantid, erpDb, erpId);
                    LANTAVIAHelper.ExecuteDate(sqlconnectstring, sql);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged for this tenant only, and the loop goes on to the
                        // next tenant.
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
