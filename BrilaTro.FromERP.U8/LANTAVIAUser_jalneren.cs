/*
 * Copies every user in the MES_UserAccess table of the configured ERPDB database into AbpUsers and
 * SysUserInfo for each tenant row returned by LANTAVIAHelper.GetERPDB. The Quartz entry point
 * takes a class-wide lock and calls the parameterless Execute. For each row, that method builds
 * one SQL batch in fixed order: fill #TempUser, apply LANTAVIAHelper.Time, rename existing
 * AbpUsers, insert missing AbpUsers, then do the same two steps for SysUserInfo and drop the temp
 * table. LANTAVIAHelper.ExecuteDate sends the finished batch.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAUser_jalneren : IJob
    {
        /// <summary>
        /// Static, so all instances of this job class share the lock and overlapping triggers in
        /// one process are serialised.
        /// </summary>
        private static Object key = new Object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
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
                // Failures are only logged; nothing is rethrown to the scheduler.
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// One try block covers the whole loop, so an exception for one tenant stops processing of
        /// the tenants after it in this run.
        /// </summary>
        public void Execute()
        {
            string sql = "";
            try
            {
                string connectstring = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;
                DataTable dtdb = LANTAVIAHelper.GetERPDB(connectstring);
                foreach (DataRow dr in dtdb.Rows)
                {
                    // Supplies the database name substituted for {1}, which prefixes the
                    // MES_UserAccess source table.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    string ERPID = dr["ErpID"].ToString();
                    string JobName = this.GetType().Name + TenantCode;
                    // The select has no active filter, so every tenant row reads the whole
                    // MES_UserAccess table. The collate clauses give the copied text a fixed
                    // collation, so later comparisons with AbpUsers and SysUserInfo columns do not
                    // meet a collation conflict.
                    sql = @"
                    select  
                    aa.UserID collate Chinese_PRC_CI_AS UserCode,
                    aa.UserName collate Chinese_PRC_CI_AS UserName ,
                    getdate() MTIME
                      INTO #TempUser
                      from  {1}.dbo.MES_UserAccess aa with (nolock) 
                       -- where   aa.UserID='E60'
                                   IF  (SELECT COUNT(1) FROM #TempUser)>0
                                          BEGIN      ";

                    // Only the text Time inserts sits between the open BEGIN above and the End
                    // appended next; the statements after End run regardless and match nothing
                    // when #TempUser is empty.
                    sql = LANTAVIAHelper.Time(NameSpace, JobName, TenantId, sql, "#TempUser");
                    sql += @" End ";

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("Name", "a.UserName");
                    dic.Add("LastModificationTime", "getdate()");
                    dic.Add("LastModifierUserId", "'5a3b68a96fc1080d7ad53a16dfc6c07c'");

                    // The appended text gives the FROM source and join for the statement the
                    // helper begins. Names are rewritten only where UserCode matches UserName in
                    // tenant {0} and the names differ.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempUser a
                            inner join dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                            WHERE a.UserName!=b.Name ";



                    // Unlike the CESC-based user job, Surname is filled with the user code instead
                    // of an empty string.
                    Dictionary<string, string> AbpUsers = new Dictionary<string, string>();
                    // 32-character id: newid text without its four hyphens.
                    AbpUsers.Add("Id", "convert(nvarchar(32),replace(newid(),'-',''))");
                    AbpUsers.Add("NeedToChangeThePassword", "'1'");
                    AbpUsers.Add("Name", "a.UserName");
                    AbpUsers.Add("Surname", "a.UserCode");
                    AbpUsers.Add("CreationTime", "getdate()");
                    AbpUsers.Add("CreatorUserId", "'5a3b68a96fc1080d7ad53a16dfc6c07c'");
                    AbpUsers.Add("IsDeleted", "'0'");
                    AbpUsers.Add("UserName", "a.UserCode");
                    AbpUsers.Add("TenantId", "'{0}'");
                    AbpUsers.Add("Password", "'<PASSWORD_HASH>'");
                    AbpUsers.Add("AccessFailedCount", "0");
                    AbpUsers.Add("IsLockoutEnabled", "'1'");
                    AbpUsers.Add("IsPhoneNumberConfirmed", "'0'");
                    AbpUsers.Add("SecurityStamp", "upper(replace(newid(),'-',''))");
                    AbpUsers.Add("IsTwoFactorEnabled", "'0'");
                    AbpUsers.Add("IsEmailConfirmed", "'0'");
                    AbpUsers.Add("IsActive", "'1'");
                    AbpUsers.Add("NormalizedUserName", "a.UserCode");
                    AbpUsers.Add("ConcurrencyStamp", "'be4dfe36-23b4-4d5f-a355-b1b7275046be'");

                    // Anti-join on UserName within the tenant, so only codes absent from AbpUsers
                    // are inserted and a rerun adds nothing twice.
                    sql += LANTAVIAHelper.InsertSQL("dbo.AbpUsers", AbpUsers) + @"  #TempUser a
                            LEFT JOIN dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                           WHERE 1=1	 and b.UserName is null ";

                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("UserName", "a.UserName");
                    dictionary.Add("LastModificationTime", "getdate()");
                    dictionary.Add("LastModifierUserId", "'5a3b68a96fc1080d7ad53a16dfc6c07c'");

                    // Same rename-if-different step for SysUserInfo, keyed on UserCode and tenant.
                    sql += LANTAVIAHelper.UpdateSQL("b", dictionary) + @" #TempUser a
                            inner join dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                            WHERE a.UserName!=b.UserName ";

                    Dictionary<string, string> SysUserInfo = new Dictionary<string, string>();
                    SysUserInfo.Add("UserCode", "a.UserCode");
                    SysUserInfo.Add("UserName", "a.UserName");
                    SysUserInfo.Add("IsDeptManager", "'N'");
                    SysUserInfo.Add("CreationTime", "getdate()");
                    SysUserInfo.Add("CreatorUserId", "'5a3b68a96fc1080d7ad53a16dfc6c07c'");
                    SysUserInfo.Add("CreatorUserName", "'admin'");
                    SysUserInfo.Add("IsInspector", "'N'");
                    SysUserInfo.Add("TenantId", "'{0}'");


                    // Runs independently of the AbpUsers insert, so a code that exists in only one
                    // of the two tables is added to the other.
                    sql += LANTAVIAHelper.InsertSQL("dbo.SysUserInfo", SysUserInfo) + @"  #TempUser a
                            LEFT JOIN dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                           WHERE 1=1	 and b.UserCode is null ";
                    sql += @" DROP TABLE #TempUser ";
                    // {0} becomes the tenant id and {1} the ERPDB name across the whole batch,
                    // including helper-generated text.
                    sql = string.Format(sql, TenantId, ERPDB);

                    LANTAVIAHelper.ExecuteDate(connectstring, sql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
