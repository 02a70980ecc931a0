/*
 * Copies all operators of each tenant's ERP organization into the MES account tables. Each
 * operator's name is split into surname and given name, and the tenant can configure extra
 * columns. For each tenant the job reads ERPColumn and WMSColumn pairs, adds them as extra columns
 * of the #TempUser select, and copies them into new AbpUsers rows. One batch per tenant fills
 * #TempUser with operators changed at or after @LastTime and stops early if there are none. It
 * then updates names in AbpUsers and SysUserInfo, inserts missing rows into both, and drops the
 * table. The batch is formatted once at the end, executed in one call and then logged.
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
    public class LANTAVIAUser : IJob
    {
        /// <summary>
        /// Shared by all instances of this class, so its runs never overlap within the process.
        /// </summary>
        private static object key = new object();

        private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);// 获得当前的类属性类型

        /// <summary>
        /// Scheduler entry point; any exception is logged here and never passed back to Quartz.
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
                    try
                    {
                    // Col_SQL gathers one ", expression AS column" fragment per configured row, in
                    // row order, and reaches the select through {2}. The rows (aa.X, A) and ('',
                    // B) give ",aa.X AS A,'' AS B"; with no rows it stays empty and the select
                    // keeps only its fixed columns.
                    String Col_SQL = "";
                    DataTable Col_DT = LANTAVIAHelper.GetConfigStr(mesConnStr, "Sys_SRM_User", Dr_ERPDB["TenantId"].ToString());
                    foreach (DataRow Col_DR in Col_DT.Rows)
                    {
                        // An empty ERPColumn still produces the column, filled with an empty
                        // string, so the insert below can always read a.WMSColumn.
                        if (Col_DR["ERPColumn"].ToString() == "")
                        {
                            Col_SQL = Col_SQL + ",''" + " AS " + Col_DR["WMSColumn"].ToString();

                        }
                        else
                        {

                            Col_SQL = Col_SQL + "," + Col_DR["ERPColumn"].ToString() + " AS " + Col_DR["WMSColumn"].ToString();
                        }
                    }

                    // The template's {0} receives the tenant id, giving the database name that
                    // prefixes every ERP table.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    String TenantId = Dr_ERPDB["TenantId"].ToString();
                    String TenantCode = Dr_ERPDB["TenantCode"].ToString();
                    String XML_WorkPoint = Dr_ERPDB["ErpID"].ToString();//获取组织
                    // Class name plus tenant code, so each tenant of this job gets its own key in
                    // LANTAVIAHelper.Time.
                    String Key = GetType().Name + TenantCode;

                    ERPDB = string.Format(ERPDB, TenantId);//重组ERP数据库

                    // LEFT and SUBSTRING split the name after its first character: ABC gives
                    // SurName A and Name BC, a one-character name gives an empty Name, and a NULL
                    // name gives NULL for both. If the select found no rows, RETURN leaves the
                    // batch, so the updates and inserts appended below do nothing on that run.
                    String SQL = @"select aa.code AS UserCode,
                                        bb.name AS UserName,
                                        cc.Code AS DepCode,
                                        dd.Name AS DepName,
                                        NEWID() AS ID,
                                        CASE WHEN aa.Effective_IsEffective='1' THEN '1' ELSE '0' END AS StartFlag,
                                        aa.CreatedOn AS CreateDate,
                                        aa.CreatedBy AS CreateUserCode,
                                        aa.ModifiedBy AS ModifyUserCode,
                                        aa.ModifiedOn AS ModifyDate,
                                        GETDATE() AS MTIME, 
                                        ee.Code as F_Location,
                                        '{0}' as TenantId,
                                        LEFT(bb.name, 1) AS SurName, 
                                        SUBSTRING(bb.name, 2, LEN(bb.name)) AS Name 
                                        {2}
                                        INTO #TempUser
                                        from  {1}.DBO.CBO_Operators aa with (nolock) 
                                        left join {1}.DBO.CBO_Operators_Trl bb with (nolock) on aa.id=bb.id   AND bb.SysMLFlag='zh-CN'
                                        left join {1}.DBO.cbo_department cc with (nolock) on aa.dept=cc.id
                                        left join {1}.DBO.CBO_Department_Trl dd with (nolock) on cc.id=dd.id   AND dd.SysMLFlag='zh-CN'
                                        left join {1}.DBO.Base_Organization ee with (nolock) on aa.org=ee.id
                                        left join {1}.DBO.Base_Organization_trl ff with (nolock) on ee.id=ff.ID   AND ff.SysMLFlag='zh-CN'
                                        where aa.ModifiedOn>=@LastTime AND ee.id='{3}'
                                        ORDER BY aa.code
                                        IF NOT EXISTS(SELECT * FROM #TempUser)
                                        RETURN



";
                    // The select is handed to LANTAVIAHelper.Time with its placeholders still
                    // unformatted; they are filled only at the end.
                    SQL = LANTAVIAHelper.Time(NameSpace, Key, TenantId, SQL, "#TempUser");

                    // Only comment lines are added here; nothing in them executes.
                    SQL = SQL + @"--删除数据
                                --DELETE Sys_SRM_User  where F_Account NOT IN (SELECT cPsn_Num FROM {1}.dbo.[hr_hi_person])and Sys_SRM_User.F_Account<>'admin'

                                ";

                    // Updates SurName and Name of AbpUsers rows whose UserName matches an operator
                    // code in this tenant, when the full ERP name differs from b.Name; a NULL ERP
                    // name never satisfies the inequality.
                    Dictionary<string, string> Dic = new Dictionary<string, string>();
                    Dic.Add("SurName", "a.SurName");
                    Dic.Add("Name", "a.Name");
                    Dic.Add("LastModificationTime", "getdate()");
                    Dic.Add("LastModifierUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    SQL = SQL + LANTAVIAHelper.UpdateSQL("b", Dic) + @" #TempUser a
                           inner join dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                            WHERE a.UserName!=b.Name ";



                    // The dictionary keeps the four update entries, so new AbpUsers rows also get
                    // SurName, Name and the modification columns. A repeated key makes Add throw
                    // ArgumentException.
                    Dic.Add("Id", "convert(nvarchar(32),replace(newid(),'-',''))");
                    Dic.Add("NeedToChangeThePassword", "'1'");
                    Dic.Add("CreationTime", "getdate()");
                    Dic.Add("CreatorUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    Dic.Add("IsDeleted", "'0'");
                    Dic.Add("UserName", "a.UserCode");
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

                    // Each configured WMSColumn becomes an insert column copied from the #TempUser
                    // column of the same name. The name must be an AbpUsers column and must not
                    // repeat a key already in Dic, or Add throws. It must also differ from the
                    // select's fixed aliases, or SELECT INTO fails on the duplicate column.
                    foreach (DataRow Col_DR in Col_DT.Rows)
                    {
                        Dic.Add(Col_DR["WMSColumn"].ToString(), "a." + Col_DR["WMSColumn"].ToString());



                    }


                    // Only codes without an AbpUsers row of that UserName in this tenant are
                    // inserted; the left join leaves b.UserName null for exactly those.
                    SQL = SQL + LANTAVIAHelper.InsertSQL("dbo.AbpUsers", Dic) + @"  #TempUser a
                            LEFT JOIN dbo.AbpUsers b on a.UserCode  =b.UserName   and b.TenantId='{0}'
                           WHERE 1=1		 and b.UserName is null ";

                    Dictionary<string, string> Dic_U = new Dictionary<string, string>();

                    Dic_U.Add("UserName", "a.UserName");
                    Dic_U.Add("LastModificationTime", "getdate()");
                    Dic_U.Add("LastModifierUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    SQL = SQL + LANTAVIAHelper.UpdateSQL("b", Dic_U) + @" #TempUser a
                            inner join dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                            WHERE a.UserName!=b.UserName ";

                    Dictionary<string, string> Dic_U2 = new Dictionary<string, string>();

                    // New SysUserInfo rows are added only for codes missing in the tenant, with
                    // the fixed department literal and 'N' flags.
                    Dic_U2.Add("UserCode", "a.UserCode");
                    Dic_U2.Add("UserName", "a.UserName");
                    Dic_U2.Add("IsDeptManager", "'N'");
                    Dic_U2.Add("CreationTime", "getdate()");
                    Dic_U2.Add("CreatorUserId", "'786c0bbbf3be64e73a8c3a14b44b0900'");
                    Dic_U2.Add("CreatorUserName", "'sysadmin'");
                    Dic_U2.Add("IsInspector", "'N'");
                    Dic_U2.Add("TenantId", "'{0}'");
                    Dic_U2.Add("DeptCode", "'生产部'");
                    Dic_U2.Add("DeptName", "'生产部'");
                    SQL = SQL + LANTAVIAHelper.InsertSQL("dbo.SysUserInfo", Dic_U2) + @"  #TempUser a
                            LEFT JOIN dbo.SysUserInfo b on a.UserCode  =b.UserCode   and b.TenantId='{0}'
                           WHERE 1=1		 and b.UserCode is null ";

                    SQL = SQL + @" DROP TABLE #TempUser ";
                    // The one Format fills {0} with the tenant id, {1} with the database name, {2}
                    // with Col_SQL and {3} with the ErpID. Format does not read placeholders
                    // inside its arguments, so braces in configured expressions are inserted as
                    // they are.
                    SQL = string.Format(SQL, TenantId, ERPDB, Col_SQL,XML_WorkPoint);
                    // The batch is logged only after ExecuteDate returns; an exception jumps
                    // straight to the catch.
                    LANTAVIAHelper.ExecuteDate(mesConnStr, SQL);
                    log.Info(SQL);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                    }

                }

            }
            catch (Exception ex)
            {
                // Each tenant's batch has its own catch inside the loop, so a failing tenant does
                // not stop the tenants after it.
                log.Error(ex.ToString());
            }


        }
    }
}
