/*
 * Copies operators from each tenant's ERP database into the MES account tables, with one SQL batch
 * per tenant. The Quartz entry point takes a lock held by this class and calls the parameterless
 * Execute. That method reads the tenant rows and builds a batch that fills #TempUser with
 * operators of the tenant's organization whose codes start with JH and that changed at or after
 * @LastTime. The batch then updates names in AbpUsers, inserts missing AbpUsers and SysUserInfo
 * rows, and drops the table. LANTAVIAHelper supplies the connection string, the tenant rows, the time
 * wrapping, the UPDATE and INSERT text, and the execution.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Policy;
using System.Web;
namespace BrilaTro.FromERP.U8
{
    public class LantaviaUser_RenteTec : IJob
    {
        /// <summary>
        /// Static, so all instances of this class share one lock and its runs never overlap within
        /// the process; other job classes lock their own objects and can run alongside it.
        /// </summary>
        private static object key = new object();

        private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);// 获得当前的类属性类型

        /// <summary>
        /// Quartz calls this; the catch logs any exception so it never reaches the scheduler, and
        /// the closing log line is written only when the run finished without throwing.
        /// </summary>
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

        public void Execute()
        {
            try
            {
                string mesConnStr = LANTAVIAHelper.GetConnectString();//获取MES数据库连接字符串
                String NameSpace = this.GetType().Namespace;//获取执行类所在空间名称
                DataTable DT_ERPDB = LANTAVIAHelper.GetERPDB(mesConnStr);
                foreach (DataRow Dr_ERPDB in DT_ERPDB.Rows)
                {
                    // The configured value is a format template whose {0} takes the tenant id: a
                    // template X_{0} with TenantId T1 gives X_T1, the database name that prefixes
                    // every ERP table as {1}.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    String TenantId = Dr_ERPDB["TenantId"].ToString();
                    String TenantCode = Dr_ERPDB["TenantCode"].ToString();
                    String XML_WorkPoint = Dr_ERPDB["ErpID"].ToString();//获取组织
                    // Joining the class name and tenant code gives LANTAVIAHelper.Time a separate key
                    // for each job class and tenant.
                    String Key = GetType().Name + TenantCode;

                    ERPDB = string.Format(ERPDB, TenantId);//重组ERP数据库

                    // The left joins keep operators that have no translation or department row and
                    // leave those columns NULL, but the ee.id filter drops any operator without a
                    // matching organization. Only zh-CN translations are joined, and only codes
                    // beginning with JH are taken.
                    String SQL = @"select aa.code AS UserCode,bb.name AS UserName,cc.Code AS DepCode,dd.Name AS DepName,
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
                                        where aa.ModifiedOn>=@LastTime AND ee.id='{0}'
and aa.code like 'JH%'
                                        ORDER BY aa.code";
                    // This first Format consumes {0} as the ErpID and {1} as the database name. It
                    // has to run before the later text is appended, because that text reuses {0}
                    // for the tenant id: with ErpID O9 and TenantId T1, the select filters
                    // ee.id='O9' while the joins below use TenantId='T1'.
                    SQL = string.Format(SQL, XML_WorkPoint, ERPDB);//重组执行SQL
                    // The formatted select, the namespace, Key, tenant id and temp table name go
                    // to LANTAVIAHelper.Time, and the batch continues from the text it returns.
                    SQL = LANTAVIAHelper.Time(NameSpace, Key, TenantId, SQL, "#TempUser");

                    // Only SQL comment lines are added here; the final Format fills their {1}, but
                    // nothing in them executes.
                    SQL = SQL + @"--删除数据
                                --DELETE Sys_SRM_User  where F_Account NOT IN (SELECT cPsn_Num FROM {1}.dbo.[hr_hi_person])and Sys_SRM_User.F_Account<>'admin'


                                ";

                    // These columns are set on AbpUsers rows whose UserName equals an operator
                    // code in the same tenant and whose Name differs from the ERP name. A NULL ERP
                    // name makes the inequality not true, so that row is left as it is.
                    Dictionary<string, string> Dic = new Dictionary<string, string>();
                    Dic.Add("Name", "a.UserName");
                    Dic.Add("LastModificationTime", "getdate()");
                    Dic.Add("LastModifierUserId", "'8bd2ff8c643f6db941d83a18809870e4'");
                    SQL = SQL + LANTAVIAHelper.UpdateSQL("b", Dic) + @" #TempUser a
                            inner join dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                            WHERE a.UserName!=b.Name ";


                    // The insert extends the same dictionary, so new AbpUsers rows also receive
                    // Name, LastModificationTime and LastModifierUserId from above. Adding a
                    // column that is already present makes Add throw ArgumentException.
                    Dic.Add("Id", "convert(nvarchar(32),replace(newid(),'-',''))");
                    Dic.Add("NeedToChangeThePassword", "'1'");
                    Dic.Add("Surname", "''");
                    Dic.Add("CreationTime", "getdate()");
                    Dic.Add("CreatorUserId", "'8bd2ff8c643f6db941d83a18809870e4'");
                    Dic.Add("IsDeleted", "'0'");
                    Dic.Add("UserName", "a.UserCode");
                    // '{0}' stays in the generated text and becomes the tenant id at the final
                    // Format.
                    Dic.Add("TenantId", "'{0}'");
                    Dic.Add("Password", "'<DEFAULT_PASSWORD_HASH>'");
                    Dic.Add("AccessFailedCount", "0");
                    Dic.Add("IsLockoutEnabled", "'1'");
                    Dic.Add("IsPhoneNumberConfirmed", "'0'");
                    Dic.Add("SecurityStamp", "upper(replace(newid(),'-',''))");
                    Dic.Add("IsTwoFactorEnabled", "'0'");
                    Dic.Add("IsEmailConfirmed", "'0'");
                    Dic.Add("IsActive", "'1'");
                    Dic.Add("NormalizedUserName", "a.UserCode");
                    Dic.Add("ConcurrencyStamp", "'be4dfe36-23b4-4d5f-a355-b1b7275046be'");



                    // Only operator codes with no AbpUsers row of that UserName in this tenant are
                    // inserted; for those codes the left join leaves b.UserName null.
                    SQL = SQL + LANTAVIAHelper.InsertSQL("dbo.AbpUsers", Dic) + @"  #TempUser a
                            LEFT JOIN dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                           WHERE 1=1		 and b.UserName is null ";

                    Dictionary<string, string> Dic_U = new Dictionary<string, string>();

                    Dic_U.Add("UserName", "a.UserName");
                    Dic_U.Add("LastModificationTime", "getdate()");
                    Dic_U.Add("LastModifierUserId", "'8bd2ff8c643f6db941d83a18809870e4'");
                    SQL = SQL + LANTAVIAHelper.UpdateSQL("b", Dic_U) + @" #TempUser a
                            inner join dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                            WHERE a.UserName!=b.UserName ";

                    // SysUserInfo rows are created only for codes with no matching UserCode in the
                    // tenant, each with the fixed department literal and 'N' for both flags.
                    Dictionary<string, string> Dic_U2 = new Dictionary<string, string>();

                    Dic_U2.Add("UserCode", "a.UserCode");
                    Dic_U2.Add("UserName", "a.UserName");
                    Dic_U2.Add("IsDeptManager", "'N'");
                    Dic_U2.Add("CreationTime", "getdate()");
                    Dic_U2.Add("CreatorUserId", "'8bd2ff8c643f6db941d83a18809870e4'");
                    Dic_U2.Add("CreatorUserName", "'sysadmin'");
                    Dic_U2.Add("IsInspector", "'N'");
                    Dic_U2.Add("TenantId", "'{0}'");
                    Dic_U2.Add("DeptCode", "'生产部'");
                    Dic_U2.Add("DeptName", "'生产部'");
                    SQL = SQL + LANTAVIAHelper.InsertSQL("dbo.SysUserInfo", Dic_U2) + @"  #TempUser a
                            LEFT JOIN dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                           WHERE 1=1		 and b.UserCode is null ";

                    SQL = SQL + @" DROP TABLE #TempUser ";
                    // The second Format fills what is left: {0} with the tenant id, {1} with the
                    // database name and {2} with the ErpID. The ErpID and database name were
                    // already placed in the text by the first Format, so a brace inside either
                    // value makes this call throw FormatException.
                    SQL = string.Format(SQL, TenantId, ERPDB, XML_WorkPoint);
                    // The whole batch for one tenant is sent in a single call.
                    LANTAVIAHelper.ExecuteDate(mesConnStr, SQL);

                }

            }
            catch (Exception ex)
            {
                // The try surrounds the whole tenant loop, so an exception in one tenant is logged
                // and the tenants after it are skipped for this run.
                log.Error(ex.ToString());
            }


        }
    }
}
