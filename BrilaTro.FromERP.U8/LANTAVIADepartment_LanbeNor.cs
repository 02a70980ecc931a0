/*
 * Quartz job that copies each tenant's department records from that tenant's ERP database into the
 * LANTAVIADepartment table. Execute(context) runs the work behind a class-wide lock and calls
 * Execute(). For every tenant row returned by LANTAVIAHelper.GetERPDB, Execute() builds one SQL
 * batch. The batch stages changed departments and configured extra columns in #TempUser, deletes
 * local rows whose code has left the ERP, updates matching rows, inserts new ones and drops the
 * temp tables. It is passed through LANTAVIAHelper.Time before LANTAVIAHelper.ExecuteDate runs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using log4net;
using System.Reflection;
using System.Net.Http;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIADepartment_LanbeNor : IJob
    {
        /// <summary>
        /// Static, so overlapping triggers of this job wait for each other; other job classes have
        /// their own lock object and are not blocked by this one.
        /// </summary>
        private static Object key = new object();

        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 部门数据
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 部门数据
        /// </summary>
        public void Execute()
        {
            try
            {
                string strConn = LANTAVIAHelper.GetConnectString();
                string FileStr = this.GetType().Namespace;

                DataTable dt = LANTAVIAHelper.GetERPDB(strConn);
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                    // Each mapping row adds ", <ERPColumn> AS <WMSColumn>", and a blank ERPColumn
                    // yields an empty-string column. For example, rows (a.Memo, Remark) and ('',
                    // Extra) give ",a.Memo AS Remark,'' AS Extra", which fills the {2} slot after
                    // the fixed select list.
                    string ColumnStr = "";
                    //动态列(取动态列映射)
                    DataTable dtColumn = LANTAVIAHelper.GetConfigStr(strConn, "LANTAVIADepartment", dr["TenantCode"].ToString());
                    foreach (DataRow drColumn in dtColumn.Rows)
                    {
                        if (drColumn["ERPColumn"].ToString() == "")
                        {
                            ColumnStr = ColumnStr + ",'' AS " + drColumn["WMSColumn"].ToString() + "";
                        }
                        else
                        {
                            ColumnStr = ColumnStr + "," + drColumn["ERPColumn"].ToString() + " AS " + drColumn["WMSColumn"].ToString() + "";
                        }
                    }

                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = dr["TenantCode"].ToString();
                    string SetNum = this.GetType().Name + TenantId;

                    // Any {0} in the ERPDB setting is replaced by the tenant code, so each tenant
                    // reads the database name built for it.
                    ERPDB = string.Format(ERPDB, TenantId);

                    // Only departments whose ModifiedOn, or CreatedOn when ModifiedOn is null, is
                    // at or after @LastTime are staged; @LastTime is not declared in this text
                    // itself.
                    string strSQL = @"  select  a.Code as DepCode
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
                    // The removal step compares against the whole CBO_Department table, not only
                    // the staged rows. A department deleted in the ERP is therefore removed for
                    // this tenant on any run, even one that stages nothing.
                    strSQL = strSQL + @"--删除数据
                               -- DELETE LANTAVIADepartment WHERE  DepCode NOT IN (SELECT DepCode FROM {1}.dbo.[Department])
SELECT  a.DepCode INTO #tableLANTAVIADepartment
FROM LANTAVIADepartment a With(NoLock)
LEFT JOIN {1}.dbo.[CBO_Department] b With(NoLock) ON a.DepCode=b.Code
		WHERE a.TenantId='{0}' and b.Code  IS NULL   

	DELETE LANTAVIADepartment 
	WHERE TenantId='{0}' and  DepCode IN ( SELECT DepCode from #tableLANTAVIADepartment)

                                ";

                    //将动态列加入正式表数据  
                    Dictionary<string, string> oUpdateList = new Dictionary<string, string>();
                    // Keys are target columns and values are source expressions over #TempUser
                    // alias a; the same dictionary drives both the UPDATE and the INSERT, so both
                    // write the same columns.
                    oUpdateList.Add("DepCode", "a.DepCode");
                    oUpdateList.Add("DepName", "a.DepName");
                    oUpdateList.Add("DepFullName", "a.UserName");
                    oUpdateList.Add("DepGrade", "a.iDepGrade");
                    oUpdateList.Add("DepEnd", "a.bDepEnd");
                    oUpdateList.Add("CreationTime", "GetDate()");
                    oUpdateList.Add("CreatorUserId", "'job'");
                    oUpdateList.Add("CreatorUserName", "'job'");
                    oUpdateList.Add("TenantId", "'" + TenantId + "'");

                    //动态列赋值
                    foreach (DataRow drColumn in dtColumn.Rows)
                    {
                        // Dictionary.Add throws on a key already present. A mapping whose
                        // WMSColumn repeats a fixed key such as DepCode, or another mapping, fails
                        // this tenant; the catch below logs it and the loop moves on.
                        oUpdateList.Add(drColumn["WMSColumn"].ToString(), "a." + drColumn["WMSColumn"].ToString() + "");
                    }

                    // Rows matched on DepCode and TenantId are updated. The insert that follows
                    // takes only #TempUser rows with no match (b.ID IS NULL), so each staged
                    // department is written once.
                    strSQL = strSQL + LANTAVIAHelper.UpdateSQL("b", oUpdateList) + @" #TempUser a
                            INNER JOIN LANTAVIADepartment b With(NoLock) ON a.DepCode=b.DepCode  and a.TenantId=b.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";

                    strSQL = strSQL + LANTAVIAHelper.InsertSQL("LANTAVIADepartment", oUpdateList) + @"  #TempUser a
                            LEFT JOIN LANTAVIADepartment b With(NoLock) ON a.DepCode=b.DepCode  and a.TenantId=b.TenantId
                            WHERE b.ID IS NULL and a.TenantId='" + TenantId + "' ";


                    //生成对应支点的语句
                    strSQL = string.Format(strSQL, TenantId, ERPDB, ColumnStr);
                    // By now string.Format has put the tenant code in {0}, the database name in
                    // {1} and the mapped columns in {2}. SetNum, the class name plus tenant code,
                    // identifies this job and tenant to Time along with the #TempUser name.
                    strSQL = LANTAVIAHelper.Time(FileStr, SetNum, TenantId, strSQL, "#TempUser");
                    // Appended after Time so the drops are the last statements in the batch.
                    strSQL = strSQL + " DROP TABLE #TempUser  DROP TABLE #tableLANTAVIADepartment";

                    LANTAVIAHelper.ExecuteDate(strConn, strSQL);
                    }
                    catch (Exception ex)
                    {
                        // Per-tenant catch: a failure is logged with its TenantCode and the
                        // remaining tenants still run.
                        log.Error("TenantCode=" + dr["TenantCode"].ToString() + " " + ex.ToString());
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
