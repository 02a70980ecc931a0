/*
 * Refreshes LANTAVIADepartment from each tenant's ERP department tables, including extra columns
 * that configuration names per tenant. For each tenant row, the configured column pairs become
 * select-list text and entries in the column map. One batch then stages changed departments in
 * #TempUser, deletes local departments missing from the ERP, updates matching ones and inserts new
 * ones. Each tenant runs in its own try block, so a failure is logged and the loop moves on to the
 * next tenant.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 部门档案
    /// </summary>
    public class LANTAVIADepartment : IJob
    {
        private static object key = new object();
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
                string conn = LANTAVIAHelper.GetConnectString();
                string name = this.GetType().Namespace;
                DataTable FatoryDT = LANTAVIAHelper.GetERPDB(conn);
                foreach (DataRow WorkPointItem in FatoryDT.Rows)
                {
                    try
                    {
                    // Each config row adds one select item: ERPColumn AS WMSColumn, or '' AS
                    // WMSColumn when ERPColumn is empty. Rows (a.Memo, Remark) and ('', Flag) give
                    // ,a.Memo AS Remark,'' AS Flag, which lands after bDepEnd through {2}.
                    string extensionColumns = "";
                    DataTable configColumns = LANTAVIAHelper.GetConfigStr(conn, "LANTAVIADepartment", WorkPointItem["TenantCode"].ToString());
                    foreach (DataRow dr in configColumns.Rows)
                    {
                        if (dr["ERPColumn"].ToString() == "")
                        {
                            extensionColumns = extensionColumns + ",'' AS " + dr["WMSColumn"].ToString();
                        }
                        else
                        {
                            extensionColumns = extensionColumns + "," + dr["ERPColumn"].ToString() + " AS " + dr["WMSColumn"].ToString();
                        }
                    }
                    string TenantDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantCode = WorkPointItem["TenantCode"].ToString();
                    string jobtime = this.GetType().Name + TenantCode;
                    TenantDB = string.Format(TenantDB, TenantCode);
                    // A department is staged when its ModifiedOn, or its CreatedOn if it was never
                    // modified, is at or after @LastTime. The LEFT JOIN on the zh-CN row keeps
                    // departments that lack that translation. TenantId here is the organisation
                    // code, so the later a.TenantId filters write only departments whose
                    // organisation code equals the tenant code.
                    string SQL = @"  select  a.Code as DepCode
                                     ,Name as DepName
                                     ,TreeDisplayName as UserName
                                     , Level as iDepGrade
                                     , NEWID() AS ID,        
                                     'job' AS CreateUserCode,
                                     '' AS ModifyDate,
                                     GETDATE() AS MTIME 
                                     ,c.Code as TenantId  
									 ,'' AS bDepEnd  
                                     {2}
                                     INTO #TempUser
                                     from   
                                     {1}.DBO.CBO_Department a With(NoLock)
								     LEFT JOIN {1}.DBO.CBO_Department_trl b With(NoLock) ON a.ID=b.ID  AND SysMLFlag='zh-CN'
                                     left Join {1}.DBO.Base_Organization c With(NoLock) ON a.Org=c.Id
                                     where  ISNULL(a.ModifiedOn ,a.CreatedOn)>=@LastTime
                                     ORDER BY a.Code";
                    SQL += @"--删除数据
                               -- DELETE LANTAVIADepartment WHERE  DepCode NOT IN (SELECT DepCode FROM {1}.dbo.[Department])
SELECT  a.DepCode INTO #tableLANTAVIADepartment
FROM LANTAVIADepartment a With(NoLock)
LEFT JOIN {1}.dbo.[CBO_Department] b With(NoLock) ON a.DepCode=b.Code
		WHERE a.TenantId='{0}' and b.Code  IS NULL   

	DELETE LANTAVIADepartment 
	WHERE TenantId='{0}' and  DepCode IN ( SELECT DepCode from #tableLANTAVIADepartment)

                                ";
                    Dictionary<string, string> Valus = new Dictionary<string, string>();
                    Valus.Add("DepCode", "a.DepCode");
                    Valus.Add("DepName", "a.DepName");
                    Valus.Add("DepFullName", "a.UserName");
                    Valus.Add("DepGrade", "a.iDepGrade");
                    Valus.Add("DepEnd", "a.bDepEnd");
                    Valus.Add("CreationTime", "GetDate()");
                    Valus.Add("CreatorUserId", "'job'");
                    Valus.Add("CreatorUserName", "'job'");
                    Valus.Add("TenantId", "'" + TenantCode + @"'");
                    // Each configured WMSColumn is copied from the staged column of the same name
                    // on both update and insert. A WMSColumn listed twice, or one equal to a key
                    // already added, makes Dictionary.Add throw; the per-tenant catch logs it and
                    // the loop moves to the next tenant.
                    foreach (DataRow dr in configColumns.Rows)
                    {
                        Valus.Add(dr["WMSColumn"].ToString(), "a." + dr["WMSColumn"].ToString());
                    }
                    SQL += LANTAVIAHelper.UpdateSQL("b", Valus) + @" #TempUser a
                            INNER JOIN LANTAVIADepartment b With(NoLock) ON a.DepCode=b.DepCode  and a.TenantId=b.TenantId
                            WHERE a.TenantId='" + TenantCode + @"' ";
                    SQL += LANTAVIAHelper.InsertSQL("LANTAVIADepartment", Valus) + @"  #TempUser a
                            LEFT JOIN LANTAVIADepartment b With(NoLock) ON a.DepCode=b.DepCode  and a.TenantId=b.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + TenantCode + @"' ";
                    // Formatting happens before Time here, so the text Time receives already holds
                    // the tenant code, the database name and the config columns.
                    SQL = string.Format(SQL, TenantCode, TenantDB, extensionColumns);
                    SQL = LANTAVIAHelper.Time(name, jobtime, TenantCode, SQL, "#TempUser"); //判断 时间 
                    SQL += " DROP TABLE #TempUser  DROP TABLE #tableLANTAVIADepartment";
                    LANTAVIAHelper.ExecuteDate(conn, SQL);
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
