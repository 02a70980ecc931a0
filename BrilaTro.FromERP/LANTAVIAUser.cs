/*
 * Copies employee records from each site's ERP database into Sys_SRM_User and gives new users a
 * login row in Sys_SRM_UserLogOn. For each site from LANTAVIAHelper.GetERPDB it stages people in
 * #TempUser, deletes job-created users whose account no longer exists in the ERP, updates matching
 * users, inserts new ones, then adds login rows, all in one script. The user upsert must run
 * before the login insert, because the login insert reads Sys_SRM_User itself. SRMUser.User runs
 * after each site's script.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BrilaTro.FromERP
{
    public class LANTAVIAUser : IJob
    {

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by all instances, so overlapping triggers of this job in one process run one
        /// after another.
        /// </summary>
        static object key = new object();
        /// <summary>
        /// Quartz entry point; exceptions are only logged, so the scheduler never sees a failed
        /// run.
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
        /// The site loop has no try of its own, so an exception on one site skips every site after
        /// it and lands in the single catch below.
        /// </summary>
        public void Execute()
        {
            try
            {
                string connectString = LANTAVIAHelper.GetConnectString();
                string Namespaces = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connectString);
                foreach (DataRow dr in dt.Rows)
                {
                    // The pattern is read again on each iteration because ERPDB is overwritten
                    // with the formatted name.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string Location = dr["WorkPointCode"].ToString();
                    // Key for LANTAVIAHelper.Time made from the type name and site, e.g.
                    // "LANTAVIAUser01".
                    string procedureName = this.GetType().Name + Location;
                    ERPDB = string.Format(ERPDB, Location);
                    string guid = SRMUser.GuId();
                    // The select has no filter, so every ERP person is staged. StartFlag is '1'
                    // only when rEmployState is '10', and DepName is null for a person whose
                    // department has no row.
                    string selectSQL = @"select b.cPsn_Num AS UserCode,b.cPsn_Name AS UserName,b.cDept_num AS DepCode,c.cDepName AS DepName,
                                        NEWID() AS ID,CASE WHEN b.rEmployState='10' THEN '1' ELSE '0' END AS StartFlag,
                                        b.dEnterUnitDate AS CreateDate,
                                        'job' AS CreateUserCode,
                                        'job' AS ModifyUserCode,
                                        b.dLastDate AS ModifyDate,
                                        GETDATE() AS MTIME 
                                        ,'{0}' as F_Location
                                        INTO #TempUser
                                        from  {1}.DBO.hr_hi_person b with (nolock) 
                                        left join {1}.DBO.Department c with (nolock) on b.cDept_num=c.cDepCode
                                        --where ISNULL(b.dLastDate, b.dEnterUnitDate)>=DATEADD(DAY, -1, @LastTime)
                                        ORDER BY b.cPsn_Num";

                    selectSQL = LANTAVIAHelper.Time(Namespaces, procedureName, Location, selectSQL, "#TempUser");
                    // Candidates are this site's accounts with no ERP person, except 'admin'. The
                    // delete removes only those whose creator is 'job'.
                    selectSQL = selectSQL + @"--删除数据
                                --DELETE Sys_SRM_User where CreateUserCode='job' AND F_Account NOT IN (SELECT cPsn_Num FROM {1}.dbo.[hr_hi_person])and Sys_SRM_User.F_Account<>'admin'

SELECT  a.F_Account INTO #tableSys_SRM_User
FROM Sys_SRM_User a With(NoLock)
LEFT JOIN {1}.dbo.[hr_hi_person] b With(NoLock) ON a.F_Account=b.cPsn_Num
		WHERE a.F_Location ='{0}' and b.cPsn_Num IS NULL  and a.F_Account<>'admin'

	DELETE Sys_SRM_User 
	WHERE F_Location='{0}' and  F_CreatorUserId='job' and F_Account IN ( SELECT F_Account from #tableSys_SRM_User)
                                ";
                    // Columns for the update. The insert reuses this map after F_ID, F_Account and
                    // F_Location are added, so those are written only on new users.
                    Dictionary<string, string> execUpdateSQL = new Dictionary<string, string>();
                    execUpdateSQL.Add("F_RealName", "a.UserName");
                    execUpdateSQL.Add("F_CreatorTime", "a.CreateDate");
                    execUpdateSQL.Add("F_CreatorUserId", "a.CreateUserCode");
                    execUpdateSQL.Add("F_LastModifyUserId", "a.ModifyUserCode");
                    execUpdateSQL.Add("F_LastModifyTime", "a.ModifyDate");
                    execUpdateSQL.Add("F_DepartmentId", "a.DepCode");
                    execUpdateSQL.Add("F_EnabledMark", "a.StartFlag");
                    selectSQL = selectSQL + LANTAVIAHelper.UpdateSQL("b", execUpdateSQL) + @" #TempUser a
                            INNER JOIN Sys_SRM_User b ON a.UserCode=b.F_Account and a.F_Location=b.F_Location
                            WHERE a.F_Location='" + Location + "' ";
                    execUpdateSQL.Add("F_ID", "a.ID");
                    execUpdateSQL.Add("F_Account", "a.UserCode");
                    execUpdateSQL.Add("F_Location", "'" + Location + "'");
                    // Inserts staged people with no user of the same account and site, so a person
                    // updated above is not inserted again.
                    selectSQL = selectSQL + LANTAVIAHelper.InsertSQL("Sys_SRM_User", execUpdateSQL) + @"  #TempUser a
                            LEFT JOIN Sys_SRM_User b ON a.UserCode=b.F_Account and a.F_Location=b.F_Location
                            WHERE b.F_ID IS NULL and a.F_Location='" + Location + @"' 
                            ";

                    //insert的时候需要sys_user_logon的id和user的id相等
                    //先insert数据到sys_user_logon
                    Dictionary<string, string> execInsertSQL2 = new Dictionary<string, string>();
                    execInsertSQL2.Add("F_Id", "a.F_Id");
                    execInsertSQL2.Add("F_UserId", "a.F_Id");
                    // Both values are computed once per site, so every login row inserted in this
                    // run for the site shares one secret key and one stored password. The password
                    // hashes the configured default password, encrypts it with the key through
                    // SRMUser.DESEncrypt, and hashes that again.
                    string Secretkey = SRMUser.Md5.md5(SRMUser.CreateNo(), 16).ToLower();
                    string Passwordstr = SRMUser.Md5.md5(SRMUser.DESEncrypt.Encrypt(SRMUser.Md5.md5(LANTAVIAHelper.GetConfigString()["SRMDefaultPassword"], 32).ToLower(), Secretkey).ToLower(), 32).ToLower();
                    execInsertSQL2.Add("F_UserPassword", "'" + Passwordstr + "'");
                    execInsertSQL2.Add("F_UserSecretkey", "'" + Secretkey + "'");
                    // Covers every user of this site that has no login row, whether inserted above
                    // or already present.
                    selectSQL = selectSQL + LANTAVIAHelper.InsertSQL("Sys_SRM_UserLogOn", execInsertSQL2) + @"Sys_SRM_User a
                            LEFT JOIN Sys_SRM_UserLogOn b ON a.F_Id=b.F_Id and a.F_Id=b.F_UserId
                            WHERE b.F_ID IS NULL and a.F_Location='" + Location + "'";

                    // Replaces {0} with the site code and {1} with the ERP database name
                    // everywhere, including the delete fragment.
                    selectSQL += @" DROP TABLE #TempUser DROP TABLE #tableSys_SRM_User"; selectSQL = string.Format(selectSQL, Location, ERPDB);
                    // Sends the whole script in one call, so the temp tables remain visible to
                    // each statement until they are dropped.
                    LANTAVIAHelper.ExecuteDate(connectString, selectSQL);
                    SRMUser.User();

                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
