/*
 * Quartz job that, for each work point returned by LANTAVIAHelper.GetERPDB, copies changed ERP
 * operators into Sys_SRM_User and gives new users a login row. Execute(context) takes a class-wide
 * lock and calls Execute(), which builds one T-SQL batch per work point. Each batch stages changed
 * operators in #TempUser, deletes local users whose account is gone from the ERP, updates matching
 * users, inserts new ones and adds missing Sys_SRM_UserLogOn rows. string.Format fills in the
 * text, LANTAVIAHelper.ExecuteDate runs it, and SRMUser.User() follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using System.Data;
using log4net;
namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAUser_MisaRel : IJob
    {
        /// <summary>
        /// Static, so all instances share it and runs of Execute are serialized within the process.
        /// </summary>
        static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
                string dbstr = LANTAVIAHelper.GetConnectString();

                string namespaceStr = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(dbstr);
                foreach (DataRow dr in dt.Rows)
                {
                    // Per-work-point try: a failure is logged with its WorkPointCode and the loop
                    // continues with the next work point.
                    try
                    {
                    string dbname_erp = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string wp = dr["WorkPointCode"].ToString();

                    // Per-work-point key for LANTAVIAHelper.Time, e.g. the class name followed by
                    // "01" for work point 01.
                    string dtablename = this.GetType().Name + wp;

                    // The ERPDB setting is a format string taking the work point, e.g. "ERP_{0}"
                    // with wp "01" gives "ERP_01", which later replaces {1}.
                    dbname_erp = string.Format(dbname_erp, wp);
                    // Stages only operators of the organization whose code equals the work point
                    // and whose ModifiedOn is at or after @LastTime; @LastTime is not declared in
                    // this text.
                    string strSql = @"select aa.code AS UserCode,bb.name AS UserName,cc.Code AS DepCode,dd.Name AS DepName,
                                        NEWID() AS ID,CASE WHEN aa.Effective_IsEffective='1' THEN '1' ELSE '0' END AS StartFlag,
                                        aa.CreatedOn AS CreateDate,
                                        aa.CreatedBy AS CreateUserCode,
                                        aa.ModifiedBy AS ModifyUserCode,
                                        aa.ModifiedOn AS ModifyDate,
                                        GETDATE() AS MTIME 
                                        ,ee.Code as F_Location
                                        INTO #TempUser
                                        from  {1}.DBO.CBO_Operators aa with (nolock) 
                                        left join {1}.DBO.CBO_Operators_Trl bb with (nolock) on aa.id=bb.id   AND bb.SysMLFlag='zh-CN'
                                        left join {1}.DBO.cbo_department cc with (nolock) on aa.dept=cc.id
                                        left join {1}.DBO.CBO_Department_Trl dd with (nolock) on cc.id=dd.id   AND dd.SysMLFlag='zh-CN'
                                        left join {1}.DBO.Base_Organization ee with (nolock) on aa.org=ee.id
                                        left join {1}.DBO.Base_Organization_trl ff with (nolock) on ee.id=ff.ID   AND ff.SysMLFlag='zh-CN'
                                        where aa.ModifiedOn>=@LastTime AND ee.Code='{0}'
                                        ORDER BY aa.code";
                    // The returned string replaces the whole batch text built so far.
                    strSql =LANTAVIAHelper.Time(namespaceStr, dtablename,wp, strSql,"#TempUser");

                    // Removes users at this location whose account code matches no CBO_Operators
                    // code, joined on Code alone across all organizations; 'admin' is always kept.
                    strSql += @"--删除数据
                                --DELETE Sys_SRM_User  where F_Account NOT IN (SELECT cPsn_Num FROM {1}.dbo.[hr_hi_person])and Sys_SRM_User.F_Account<>'admin'

SELECT  a.F_Account INTO #tableSys_SRM_User
FROM Sys_SRM_User a With(NoLock)
LEFT JOIN {1}.dbo.[CBO_Operators] b With(NoLock) ON a.F_Account=b.Code
		WHERE a.F_Location ='{0}' and b.Code IS NULL  and a.F_Account<>'admin'

	DELETE Sys_SRM_User 
	WHERE F_Location='{0}' and  F_Account IN ( SELECT F_Account from #tableSys_SRM_User)
                                ";
                    
                    Dictionary<string, string> head = new Dictionary<string, string>();
                    head.Add("F_RealName", "a.UserName");
                    head.Add("F_CreatorTime", "a.CreateDate");
                    head.Add("F_CreatorUserId", "a.CreateUserCode");
                    head.Add("F_LastModifyUserId", "a.ModifyUserCode");
                    head.Add("F_LastModifyTime", "a.ModifyDate");
                    head.Add("F_DepartmentId", "a.DepCode");
                    head.Add("F_EnabledMark", "a.StartFlag");
                    // The update runs before the insert, so rows inserted below are not updated
                    // again; rows match on account code and location.
                    strSql += LANTAVIAHelper.UpdateSQL("b", head) + @" #TempUser a
                            INNER JOIN Sys_SRM_User b ON a.UserCode=b.F_Account and a.F_Location=b.F_Location
                            WHERE a.F_Location='" + wp + "' ";
                    // The same dictionary is reused, so the insert writes every updated column
                    // plus these keys; these Adds must stay after the UpdateSQL call.
                    head.Add("F_ID", "a.ID");
                    head.Add("F_Account", "a.UserCode");
                    head.Add("F_Location", "'"+wp+"'");
                    strSql += LANTAVIAHelper.InsertSQL("Sys_SRM_User", head) + @"  #TempUser a
                            LEFT JOIN Sys_SRM_User b ON a.UserCode=b.F_Account and a.F_Location=b.F_Location
                            WHERE b.F_ID IS NULL and a.F_Location='" + wp+@"' 
                            ";
                    Dictionary<string, string> head1 = new Dictionary<string, string>();
                    head1.Add("F_Id", "a.F_Id");
                    head1.Add("F_UserId", "a.F_Id");
                    // Key and hash are computed once per work point, so every login row made by
                    // this batch gets the same pair: md5 of the DES-encrypted, lowercased md5 of
                    // the configured default password.
                    string UserSecretkey = SRMUser.Md5.md5(Common.CreateNo(), 16).ToLower();
                    string UserPassword = SRMUser.Md5.md5(SRMUser.DESEncrypt.Encrypt(SRMUser.Md5.md5(LANTAVIAHelper.GetConfigString()["SRMDefaultPassword"], 32).ToLower(), UserSecretkey).ToLower(), 32).ToLower();
                    head1.Add("F_UserPassword", "'"+ UserPassword + "'");
                    head1.Add("F_UserSecretkey", "'"+ UserSecretkey + "'");
                    // Runs after the user insert, so users created in this batch also get a login
                    // row, with F_Id and F_UserId both set to the user's F_Id.
                    strSql += LANTAVIAHelper.InsertSQL("Sys_SRM_UserLogOn", head1) + @"Sys_SRM_User a
                            LEFT JOIN Sys_SRM_UserLogOn b ON a.F_Id=b.F_Id and a.F_Id=b.F_UserId
                            WHERE b.F_ID IS NULL and a.F_Location='" + wp + "'";

                    strSql += " DROP TABLE #TempUser DROP TABLE #tableSys_SRM_User";
                    // {0} becomes the work point code and {1} the ERP database name, including in
                    // all the text appended above.
                    strSql = string.Format(strSql, wp, dbname_erp);
                    LANTAVIAHelper.ExecuteDate(dbstr, strSql);
                    // Reached only when ExecuteDate did not throw for this work point.
                    SRMUser.User();
                    }
                    catch (Exception ex)
                    {
                        log.Error(dr["WorkPointCode"] + ": " + ex.ToString());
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
