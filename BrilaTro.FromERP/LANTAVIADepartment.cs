/*
 * Quartz job that mirrors the department list of each ERP work point into the local
 * LANTAVIADepartment table. The scheduler entry takes a static lock and calls the parameterless
 * Execute, which loops over the rows returned by LANTAVIAHelper.GetERPDB. For each work point it
 * builds one SQL batch: copy the source departments into #TempUser, delete local rows for that
 * work point whose code is gone from the source, update matching rows, insert missing ones, then
 * drop the temp tables. The batch runs on the local connection, with the source database reached
 * through the {1} prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Quartz;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace BrilaTro.FromERP
{
    //从ERP取部门档案
    //说明：部门 以EPR为准
    public class LANTAVIADepartment : IJob
    {
        /// <summary>
        /// Static, so every instance of this job shares one lock and overlapping triggers in the
        /// same process run one after another.
        /// </summary>
        private static object key = new object();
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
                // Exceptions are logged and swallowed so the scheduler does not see the job as
                // failed.
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                // The local connection string; every batch built below executes here.
                string conStr = LANTAVIAHelper.GetConnectString();
                string Namespace = this.GetType().Namespace;

                // Each row must carry a WorkPointCode column; one full sync batch is built and
                // executed per row.
                DataTable dt = LANTAVIAHelper.GetERPDB(conStr);
                foreach (DataRow row in dt.Rows)
                {
                    // A format template read from config on every pass; {0} is filled with the raw
                    // work point code to give the source database reference used as {1} below.
                    string connection = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string WorkPoint = row["WorkPointCode"].ToString();
                    string Class = this.GetType().Name + WorkPoint;
                    connection = string.Format(connection, WorkPoint);
                    // Doubles single quotes so the code can sit inside '...' literals, e.g. O'K
                    // becomes O''K.
                    string sqlWorkPoint = WorkPoint.Replace("'", "''");

                    string sql = @"select  cDepCode as DepCode,cDepName as DepName,cDepFullName as UserName,iDepGrade,
                                            NEWID() AS ID,bDepEnd,
                                            dDepBeginDate AS CreateDate,
                                            'job' AS CreateUserCode,
                                           dModifyDate AS ModifyUserCode,
                                            '' AS ModifyDate,
                                            GETDATE() AS MTIME 
                                          ,  '{0}' as WorkPoint                                               
                                            INTO #TempUser
                                            from  
                                            --{1}.DBO.hr_hi_person b with (nolock) 
                                            --left join 
                                            {1}.DBO.Department 
                                            --c with (nolock) on b.cDept_num=c.cDepCode
                                            --where ISNULL(b.dLastDate, b.dEnterUnitDate)>=DATEADD(DAY, -1, @LastTime)
                                            ORDER BY cDepCode";

                    // The helper gets the job identity, the work point and the temp table name,
                    // and its returned SQL replaces the batch built so far.
                    sql = LANTAVIAHelper.Time(Namespace, Class, WorkPoint, sql, "#TempUser");

                    // Finds local rows for this work point with no matching cDepCode in the source
                    // and deletes them.
                    sql += @"--删除数据
                               -- DELETE LANTAVIADepartment WHERE  DepCode NOT IN (SELECT DepCode FROM {1}.dbo.[Department])
SELECT  a.DepCode INTO #tableLANTAVIADepartment
FROM LANTAVIADepartment a With(NoLock)
LEFT JOIN {1}.dbo.[Department] b With(NoLock) ON a.DepCode=b.cDepCode
		WHERE a.WorkPoint='{0}' and b.cDepCode  IS NULL   

	DELETE LANTAVIADepartment 
	WHERE WorkPoint='{0}' and  DepCode IN ( SELECT DepCode from #tableLANTAVIADepartment)

                                ";


                    // Keys are local LANTAVIADepartment columns, values are SQL expressions over
                    // #TempUser alias a; the same map drives both the update and the insert.
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    values.Add("DepCode", "a.DepCode");
                    values.Add("DepName", "a.DepName");
                    values.Add("DepFullName", "a.UserName");
                    values.Add("DepGrade", "a.iDepGrade");
                    values.Add("DepEnd", "a.bDepEnd");
                    // A quoted literal rather than a.WorkPoint, so the written value is exactly
                    // this loop's escaped code.
                    values.Add("WorkPoint", "'" + sqlWorkPoint + "'");
                    values.Add("MUSER", "'job'");
                    values.Add("MUSERName", "'job'");
                    values.Add("MTIME", "a.MTIME");
                    // The update runs before the insert, so rows inserted next are not updated a
                    // second time; both join on DepCode plus WorkPoint.
                    sql += LANTAVIAHelper.UpdateSQL("b", values) + @" #TempUser a
                            INNER JOIN LANTAVIADepartment b ON a.DepCode=b.DepCode  and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + sqlWorkPoint + @"' ";

                    // Only rows with no local match (b.ID IS NULL) are inserted.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIADepartment", values) + @"  #TempUser a
                            LEFT JOIN LANTAVIADepartment b ON a.DepCode=b.DepCode  and a.WorkPoint=b.WorkPoint
                            WHERE b.ID IS NULL and a.WorkPoint='" + sqlWorkPoint + @"' ";
                    sql += " DROP TABLE #TempUser  DROP TABLE #tableLANTAVIADepartment";
                    // Fills {0} and {1} throughout the whole batch, including helper output, so
                    // any other brace in the SQL text would make string.Format throw.
                    sql = string.Format(sql, sqlWorkPoint, connection);

                    LANTAVIAHelper.ExecuteDate(conStr, sql);
                }
            }
            catch (Exception ex)
            {
                // One failing work point aborts the loop, so later work points are skipped for
                // this run.
                log.Error(ex.ToString());
            }
        }
    }
}
