/*
 * A Quartz job that, for each tenant row returned by LANTAVIAHelper.GetERPDB, copies manufacturing
 * orders from that tenant's ERP database into the ICSMO table. Execute(context) runs Execute()
 * under a static lock. Execute() builds one T-SQL batch per tenant: it copies changed orders into
 * #TempMO, deletes ICSMO rows whose order is gone from the ERP, updates rows that match and
 * inserts new ones, then drops the temp tables. The placeholders are filled by two string.Format
 * passes in which {0} means different values, so the order of building and formatting matters.
 * Errors are logged and not rethrown.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// LantaviaMo_Zenvotra
    /// </summary>
    public class LantaviaMo_Zenvotra : IJob
    {
        /// <summary>
        /// Static, so one lock object is shared by every instance of this job in the process, and
        /// overlapping triggers run one after another.
        /// </summary>
        static object key = new object();
        /// <summary>
        /// The logger is named after the declaring type, found by reflection.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point. The context is not used; the start and end markers are logged inside
        /// the lock, so they bracket exactly one run.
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
            catch (Exception err)
            {
                log.Error(err.ToString());
            }
        }

        //逻辑处理
        public void Execute()
        {
            // The try wraps the whole foreach, so an exception for one tenant is logged and the
            // remaining tenants are skipped until the next run.
            try
            {
                // ICSMO is used without a database prefix while ERP tables are reached through
                // "{1}.dbo.", so this connection's default database must hold ICSMO.
                string strcon = LANTAVIAHelper.GetConnectString();//读取ERP链接字符串
                string curNameSpace = this.GetType().Namespace;
                // Each row must provide TenantId, TenantCode and ErpID columns.
                foreach (DataRow dr in LANTAVIAHelper.GetERPDB(strcon).Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = dr["TenantId"].ToString(), TenantCode = dr["TenantCode"].ToString(), ErpOrg = dr["ErpID"].ToString();
                    // The class name plus the tenant code makes a per-tenant name, which is passed
                    // to LANTAVIAHelper.Time.
                    string jobName = this.GetType().Name + TenantCode;//获取每个租户名称
                    ERPDB = string.Format(ERPDB, TenantId);

                    // Copies the org's orders in DocState 2 or 3 that changed since @LastTime into
                    // #TempMO. Quantity is the latest start record's TotalStartQty when IsStartMO
                    // is not 1, otherwise its ActualStartQty. DocState 3 maps to close and
                    // anything else to initial. Style 120 cut to varchar(10) gives yyyy-mm-dd. If
                    // no rows match, RETURN ends the batch, so the delete, update and insert added
                    // below do not run for that tenant.
                    string strsql = @"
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
                                     case when A.DocState=2 then  'mostatus_initial'
                                           when A.DocState=3 then  'mostatus_close'
                                            else 'mostatus_initial' end as MOStatus,
	                                       case when A.DocState=2 then '开工'    when A.DocState=3 then  '关闭' else '开工' end as DocState,
										A2.Description as MOMemo,
										'2' as ERPStatus,
										A.StartDate  as StartDate,
										A.CompleteDate as DueDate,
										A.ID  as MOID,
										A.ID as MODetailID,
										ISNULL(A.ModifiedOn,A.BusinessCreatedOn) as MTIME
, isnull(A11.Code,'') ProjectCode
,'' version ,'' brand,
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
                                        ,a.DescFlexField_PrivateDescSeg1 AS EATTRIBUTE1
                                        ,a.DescFlexField_PrivateDescSeg2 AS EATTRIBUTE2
                                        ,a.DescFlexField_PrivateDescSeg3 AS EATTRIBUTE3
  ,(
							  select b1.code from  {1}.dbo.UBF_Sys_ExtEnumType a1  With(NoLock) 
							left join  {1}.dbo.UBF_Sys_ExtEnumValue b1 With(NoLock) on a1.ID=b1.ExtEnumType
							left join  {1}.dbo.UBF_Sys_ExtEnumValue_Trl c1 With(NoLock) on b1.id=c1.ID and c1.SysMLFlag='zh-CN'
							WHERE a1.Code like 'UFIDA.U9.CBO.Enums.DemandCodeEnum'
							and b1.evalue=a.DemandCode
and b1.code not like 'K10%'
							) as NeedType
	,A4.Name as MoDocType
,case when a.ActualCompleteDate is null then ''
else Convert(varchar(10),a.ActualCompleteDate,120 ) end as ActualCompleteDate
,a.IsFIClose 
,e3.Name AlternateTypeName
,e31.Name RoutingAlternateName
,A33.RoutingVersionCode 
,bvv.VersionCode BomVerCode
                                        INTO #TempMO
                                        from  {1}.dbo.MO_MO as A  With(NoLock)
                                        left join {1}.dbo.[MO_MOMemo] as A1 With(NoLock) on (A.[ID] = A1.[MO])  
                                        left join {1}.dbo.[MO_MOMemo_Trl] as A2 With(NoLock) on (A2.SysMlFlag = 'zh-CN') and (A1.[ID] = A2.[ID])  
                                        left join {1}.dbo.[MO_MODocType] as A3 With(NoLock) on (A.[MODocType] = A3.[ID]) 
                                        left join {1}.dbo.[MO_MODocType_Trl] as A4 With(NoLock) on (A4.SysMlFlag = 'zh-CN') and (A3.[ID] = A4.[ID])  
                                        left join {1}.dbo.[Base_User] as A6 With(NoLock) on (A.ModifiedBy = A6.Code)  
                                        left join {1}.dbo.[CBO_ItemMaster] as A7 With(NoLock) on (A.[ItemMaster] = A7.[ID])  
                                        left join {1}.dbo.[CBO_Project] as A11 With(NoLock) on (A.[Project] = A11.[ID])  
                                        left join {1}.dbo.[Base_Organization] as A12 With(NoLock) on (A.[Org] = A12.[ID])  
                                        left join {1}.dbo.[CBO_Department] as A13 With(NoLock) on (A.[Department] = A13.[ID])  
                                        left join {1}.dbo.[CBO_Department_Trl] as A14 With(NoLock) on (A14.SysMlFlag = 'zh-CN') and (A13.[ID] = A14.[ID])
                                        LEFT JOIN {1}.dbo.[CBO_Wh] AS A22 With(NoLock) ON A22.ID=A.CompleteWh
                                        left join {1}.dbo.CBO_Routing as A33  With(NoLock) on A.Routing=A33.id

                                        left join  {1}.dbo.UBF_Sys_ExtEnumType e1   With(NoLock) on e1.Code = 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum' 
                                        left join {1}.dbo.UBF_Sys_ExtEnumValue e2  With(NoLock) on e1.ID=e2.ExtEnumType and e2.evalue=a.BOMAlternate
                                        left join  {1}.dbo.UBF_Sys_ExtEnumValue_Trl e3  With(NoLock) on e2.id=e3.ID and e3.SysMLFlag='zh-CN'

                                        left join  {1}.dbo.UBF_Sys_ExtEnumType e11  With(NoLock)  on e11.Code = 'UFIDA.U9.CBO.MFG.Enums.AlternateTypesEnum' 
                                        left join {1}.dbo.UBF_Sys_ExtEnumValue e21  With(NoLock) on e11.ID=e21.ExtEnumType and e21.evalue=a.RoutingAlternate
                                        left join  {1}.dbo.UBF_Sys_ExtEnumValue_Trl e31  With(NoLock) on e21.id=e31.ID and e31.SysMLFlag='zh-CN'
                                        left join {1}.dbo.CBO_BOMVersion bvv   With(NoLock)  on bvv.id=a.BOMVersion 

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

                    // The first pass uses {0} = ErpOrg and {1} = ERPDB. It must run before more
                    // text is appended, because later fragments use {0} for the tenant and {2} for
                    // the org.
                    strsql = string.Format(strsql, ErpOrg, ERPDB);
                    // The returned string replaces the batch built so far, and the statements
                    // below are appended to it.
                    strsql = LANTAVIAHelper.Time(curNameSpace, jobName, TenantId, strsql, "#TempMO");

                    // Collects this tenant's ICSMO order codes that have no DocNO in MO_MO for the
                    // org, then deletes them. The LEFT JOIN with "b.DocNO IS NULL" picks the rows
                    // that have no match.
                    strsql += @"--删除数据
                              --  DELETE ICSMO WHERE MODetailID NOT IN (SELECT CAST(MoDId AS VARCHAR) FROM {1}.dbo.[mom_orderdetail])
                                SELECT  a.MoCode INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {1}.dbo.[MO_MO] b With(NoLock) ON a.Mocode=b.DocNO AND b.Org={2}
	                                WHERE a.TenantId='{0}' and b.DocNO IS NULL

                                DELETE ICSMO 
                                WHERE TenantId='{0}' and  mocode IN ( SELECT MoCode from #tableICSMO)
                                ";

                    //更新ICS数据库MO表数据
                    Dictionary<string, string> updDic = new Dictionary<string, string>();
                    // Each key is an ICSMO column and each value is an SQL expression over alias a
                    // (#TempMO) or a literal. The same dictionary feeds both the update and the
                    // insert.
                    updDic.Add("MoCode", "a.MOCODE");
                    updDic.Add("MoSeq", "a.Sequence");
                    updDic.Add("ItemCode", "a.InvCode");
                    updDic.Add("MoPlanQty", "a.Quantity");
                    updDic.Add("Amount", "a.Amount");
                    updDic.Add("DepCode", "a.DepCode");
                    // SegCode takes the same department code as DepCode.
                    updDic.Add("SegCode", "a.DepCode");
                    updDic.Add("WHCode", "a.WHCode");
                    updDic.Add("MoPlanStartDate", "a.StartDate");
                    updDic.Add("MoPlanEndDate", "a.DueDate");
                    updDic.Add("MOMemo", "a.MOMemo");
                    updDic.Add("MoUser", "a.CreatePerson");
                    updDic.Add("MODOWNDATE", "a.CreateDateTime");
                    updDic.Add("MOID", "a.MoId");
                    updDic.Add("MODetailID", "a.MODetailID");
                    // These values are SQL text, so the quotes make 'job' a string literal in the
                    // batch.
                    updDic.Add("LastModifierUserId", "'job'");
                    updDic.Add("LastModifierUserName", "'job'");
                    updDic.Add("LastModificationTime", "a.Mtime");
                    updDic.Add("Default1", "a.EATTRIBUTE1");
                    updDic.Add("CusItemCode", "a.EATTRIBUTE2");
                    updDic.Add("CusName", "a.EATTRIBUTE3");
                    updDic.Add("DocType", "a.MoDocType");
                    updDic.Add("Default3", "a.ActualCompleteDate");
                    updDic.Add("Default5", "a.DocState");
                    updDic.Add("Default6", "a.IsFIClose");
                    updDic.Add("Alternate", "a.AlternateTypeName");
                    updDic.Add("Default9", "a.RoutingAlternateName");
                    updDic.Add("MoRouteVer", "a.RoutingVersionCode");
                    updDic.Add("Default10", "a.BomVerCode");
                    // The text added after UpdateSQL's output supplies the source: only ICSMO rows
                    // with the same MoCode, in this tenant and from this org, are updated.
                    strsql += LANTAVIAHelper.UpdateSQL("b", updDic) + @" #TempMO a
                            INNER JOIN ICSMO b ON a.Mocode=b.Mocode  
                   WHERE b.TenantId='{0}' and  a.Org={2}  ";

                    //插入ICSMO数据
                    updDic.Add("MoType", "'normal'");
                    // The keys added from here are written only on insert. Dictionary.Add throws
                    // on a duplicate key, which would stop the whole run through the outer catch.
                    updDic.Add("MOVER", "'1'");
                    updDic.Add("ProjectCode", "a.ProjectCode");
                    updDic.Add("MOINPUTQTY", "0");
                    updDic.Add("MOSCRAPQTY", "0");
                    updDic.Add("MOACTQTY", "0");
                    updDic.Add("CollectModel", "'SS'");
                    updDic.Add("CollectType", "'collecttype_one'");
                    updDic.Add("MoBom", "'1'");
                    updDic.Add("CreationTime", "a.MTime");
                    updDic.Add("CreatorUserId", "'job'");
                    updDic.Add("CreatorUserName", "'job'");
                    // The tenant id is wrapped in quotes here and placed in the SQL as text.
                    updDic.Add("TenantId", "'" + TenantId + "'");
                    updDic.Add("MOSTATUS", "a.MOStatus");

                    // Inserts only the orders with no ICSMO row for this tenant. The update runs
                    // first in the batch, so rows inserted here are not updated again.
                    strsql += LANTAVIAHelper.InsertSQL("ICSMO", updDic) + @"  #TempMO a
                            LEFT JOIN ICSMO b on a.Mocode=b.Mocode and b.TenantId='{0}'
                            WHERE 1=1	and b.MoCode is null and  a.Org={2}  ";


                    // The temp tables are dropped at the end of the batch.
                    strsql += @"DROP TABLE #TempMO";
                    strsql = strsql + @" DROP TABLE #tableICSMO ";
                    // Second pass: {0} = TenantId, {1} = ERPDB, {2} = ErpOrg. For example,
                    // TenantId "T1" and ErpOrg "1001" turn "b.Org={2}" into "b.Org=1001" and
                    // "TenantId='{0}'" into "TenantId='T1'".
                    strsql = string.Format(strsql, TenantId, ERPDB, ErpOrg);
                    // The delete, update and insert for this tenant go to the database as one
                    // batch.
                    LANTAVIAHelper.ExecuteDate(strcon, strsql);
                }

            }
            catch (Exception err)
            {
                log.Error(err.ToString());
            }
        }
    }
}
