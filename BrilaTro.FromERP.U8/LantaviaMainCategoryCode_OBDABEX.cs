/*
 * Copies the stock categories of one ERP organisation into LantaviaMainCategoryCode for every
 * tenant returned by LANTAVIAHelper.GetERPDB. For each tenant it formats the configured database
 * name with the tenant id. It loads the changed categories of the tenant's org whose category type
 * is marked as stock into #TempItemCategory. It then appends statements that delete local codes
 * missing from the ERP, update matching codes and insert new ones, and runs the batch with
 * LANTAVIAHelper.ExecuteDate. A static lock makes runs happen one at a time, and failures are only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{


 

    public class LantaviaMainCategoryCode_OBDABEX : Quartz.IJob
    {
        static object key = new object();
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(Quartz.IJobExecutionContext context)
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
            catch (System.Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        public void Execute() 
        {
            try
            {
                string con = LANTAVIAHelper.GetConnectString();

                string NameSpace = GetType().Namespace;

                DataTable DT1 = LANTAVIAHelper.GetERPDB(con);
                foreach (DataRow row in DT1.Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = row["TenantId"].ToString();
                    string TenantCode = row["TenantCode"].ToString();
                    string org = row["ErpID"].ToString();//org

                    string JobName = GetType().Name + TenantCode;

                    // A {0} in the configured name is replaced by the tenant id, which gives one
                    // database per tenant.
                    ERPDB = string.Format(ERPDB, TenantId);
                    // Parent codes come from value-set entries joined by code that are in effect
                    // today: DisableDate at or after today 00:00 and EffectiveDate before tomorrow
                    // 00:00. A parent outside that window leaves parentCode NULL. @LastTime is not
                    // declared in this text, so its declaration must be present in the batch this
                    // query ends up in.
                    string sql=@" select a.code as ItemMainCategoryCode
                                ,b.Name as ItemMainCategoryName
                                ,b.Description as ItemMainCategoryDesc
                                ,a.ModifiedOn  MTime
                                ,I.id as Org
                                ,p.parentCode
                                  INTO #TempItemCategory
                                from {1}.dbo.[CBO_Category] a
                                left join {1}.dbo.CBO_CategoryType catt on catt.id=a.CategorySystem 
                                left join {1}.dbo.[CBO_Category_Trl] b on a.id=b.id  AND b.SysMLFlag='zh-CN'
                                left join {1}.dbo.[Base_Organization] AS I ON ( A.[Org] = I.[ID] )
                                left join {1}.dbo.[Base_Organization_Trl] AS J ON ( I.[ID] = J.[ID]   AND J.SysMLFlag='zh-CN') 
                                left join 
                                (
	                                SELECT 
	                                a2.code parentCode
	                                ,a3.name parentName 
	                                , A .code
	                                , A1.[Name] 
	                                , a.level+1 层级  
                                FROM  {1}.dbo.Base_DefineValue AS A 
                                LEFT JOIN {1}.dbo.[Base_DefineValue_Trl] AS A1 ON(A1.SysMlFlag = 'zh-CN')  AND(A.[ID] = A1.[ID])
                                left join {1}.dbo.Base_DefineValue a2 on a2.id=a.ParentNode
                                 and a2.Effective_IsEffective=1
                                 and a2.Effective_DisableDate>= CAST ( CAST ( GETDATE( ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
                                 AND a2.Effective_EffectiveDate< CAST ( CAST ( dateadd( DAY, 1, GETDATE( ) ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
                                LEFT JOIN {1}.dbo.[Base_DefineValue_Trl] AS A3 ON(A3.SysMlFlag = 'zh-CN')  AND(A2.[ID] = A3.[ID])
                                WHERE 1=1
                                  and  A.[ValueSetDef] = (SELECT ID FROM {1}.dbo.Base_ValueSetDef_trl DD WHERE name = '库存分类' )
                                 and a.Effective_IsEffective=1
                                 and a.Effective_DisableDate>= CAST ( CAST ( GETDATE( ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
                                 AND a.Effective_EffectiveDate< CAST ( CAST ( dateadd( DAY, 1, GETDATE( ) ) AS DATE ) AS VARCHAR ( 10 ) ) + ' 00:00:00' 
                                 --order by  a.level+1, a2.code,A .code
                                ) p ON a.code=p.code
                                where 1=1
                                 and A.ModifiedOn>=@LastTime AND I.id={0}
                                and catt.IsStock='1'
                                 ORDER BY A.Code

                                   IF NOT EXISTS(SELECT * FROM #TempItemCategory)
                            RETURN";

                    // First pass: {0} org and {1} database. The org is also kept in the Org column
                    // so that later steps can filter by it.
                    sql = string.Format(sql,org,ERPDB);

                    // Passes the job identity and the temp table name to LANTAVIAHelper.Time,
                    // whose result starts the batch; the statements below are appended to it.
                    sql=LANTAVIAHelper.Time(NameSpace, JobName, TenantId, sql,"#TempItemCategory");

                 

                    // The delete compares only with categories of org {2}, so a local code that
                    // exists in the ERP only under another org is still removed.
                    sql+="--删除数据\r\n                               -- DELETE ICSINVENTORY WHERE ItemCode NOT IN (SELECT cInvCode FROM {1}.dbo.[CBO_ItemMaster])\r\n                            SELECT a.ItemMainCategoryCode INTO #tableItemCategory \r\n                                FROM LantaviaMainCategoryCode a With(NoLock)\r\n                                LEFT JOIN {1}.dbo.[CBO_Category] b With(NoLock) ON a.ItemMainCategoryCode=b.Code AND b.Org={2}\r\n\t                            WHERE b.code is null \r\n\t\t\t\t\t\t\t\tand a.TenantId='{0}'\r\n\r\n                                DELETE LantaviaMainCategoryCode \r\n                                WHERE TenantId='{0}' and  ItemMainCategoryCode IN ( SELECT ItemMainCategoryCode from #tableItemCategory) ";
                    Dictionary<string, string> cols = new Dictionary<string, string>();
                    cols.Add("ItemMainCategoryCode", "a.ItemMainCategoryCode");
                    cols.Add("ItemMainCategoryName", "a.ItemMainCategoryNAME");
                    cols.Add("ItemMainCategoryDesc", "a.ItemMainCategoryDesc");
                    cols.Add("LastModifierUserId", "'job'");
                    cols.Add("LastModifierUserName", "'job'");
                    cols.Add("LastModificationTime", "a.Mtime");
                    cols.Add("PCode", "a.parentCode");
           
                    // The update matches by code within the tenant, and only for rows loaded from
                    // org {2}.
                    sql+= LANTAVIAHelper.UpdateSQL("b",cols)+ " #TempItemCategory a\r\n                            INNER JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode  \r\n                            WHERE b.TenantId='"+ TenantId + "' and  a.Org={2}";


                    // The same dictionary is extended for the insert, so the update text must be
                    // built first. Inserted rows therefore also carry the modifier columns, and
                    // Dictionary.Add throws if a key is added twice.
                    cols.Add("CreationTime", "a.MTime");
                    cols.Add("CreatorUserId", "'job'");
                    cols.Add("CreatorUserName", "'job'");
                    cols.Add("TenantId", "'" + TenantId + "'");
                     cols.Add("ItemControlType", "'item_control_lot'") ;

            cols.Add("ItemContype", "'item_control_lot'");
             // Inserts only codes the tenant has no row for, with both control type columns set to
             // the lot value.
             sql+= LANTAVIAHelper.InsertSQL("LantaviaMainCategoryCode", cols) + "  #TempItemCategory a\r\n                            LEFT JOIN LantaviaMainCategoryCode b ON a.ItemMainCategoryCode=b.ItemMainCategoryCode and b.TenantId='{0}'\r\n                            WHERE 1=1\tand b.ItemMainCategoryCode is null \r\n\tand  a.Org={2}\r\n\t ";

                    sql += " DROP TABLE #TempItemCategory  DROP TABLE #tableItemCategory ";

                    // Second pass: {0} tenant id, {1} database, {2} org. The appended text may
                    // hold no other braces.
                    sql = string.Format(sql, TenantId, ERPDB,org);



                    LANTAVIAHelper.ExecuteDate(con, sql);
                }
            }
            catch (System.Exception ex)
            {
                // Logged and swallowed here, so a failure skips the remaining tenants and the
                // entry point still logs its end line.
                log.Error(ex.ToString());
            }
        }
    }
}
