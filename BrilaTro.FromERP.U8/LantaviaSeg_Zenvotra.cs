/*
 * Creates icsseg records from the ERP's workshop departments, tenant by tenant. For each tenant it
 * reads the departments of the tenant's ERP organisation whose zh-CN name contains 车间. It turns
 * them into a SELECT … UNION ALL list staged in #Temp_Segs, then inserts those whose code is not
 * yet an icsseg SegCode for the tenant; existing segments are neither updated nor removed. Errors
 * are rethrown from Execute() and logged by the Quartz entry point, so one tenant's failure stops
 * the remaining tenants.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


using System.Reflection;
using log4net;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 车间工序信息
    /// </summary>
    public class LantaviaSeg_Zenvotra : IJob
    {
        /// <summary>
        /// Static lock shared by all instances, so runs of this job do not overlap within the
        /// process.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
                string nameSpace = this.GetType().Namespace;
                DataTable erpDB_TABLE = LANTAVIAHelper.GetERPDB(conn);
                foreach (DataRow drv in erpDB_TABLE.Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = drv["TenantId"].ToString();
                    string tenantCode = drv["TenantCode"].ToString();
                    string erpid = drv["ErpID"].ToString();
                    string jobName = this.GetType().Name + tenantCode;

                    ERPDB = string.Format(ERPDB, tenantId);


                    //读取所有车间
                    string sql = @" select dep.Code,dept.Name 
                    from {1}.dbo.CBO_Department dep with(nolock) 
                    left join {1}.dbo.CBO_Department_Trl dept  with(nolock)  on dep.id=dept.ID and dept.sysmlflag='zh-CN'
                    WHERE DEPT.NAME LIKE '%车间%' and   dep.org='{0}'
 
                                    ";
                    // In this query {0} is the ERP organisation id, whereas the later insert batch
                    // uses {0} for the tenant id.
                    sql = string.Format(sql, erpid, ERPDB);

                    DataTable opDT = LANTAVIAHelper.ExecuteTable(conn, sql);

                    // A tenant with no matching departments is skipped after logging, and the next
                    // tenant still runs.
                    if (opDT.Rows.Count <= 0)
                    {
                        log.Info("未查询到车间数据,同步结束");
                        continue;
                    }


                    string opsql = "     ";
                    int a = 0;
                    var opObj = opDT.AsEnumerable().Select(dr => new
                    {
                        Code = dr["Code"].ToString(),
                        Name = dr["Name"].ToString()
                    }).ToList();

                    // Counter a marks the last department so that only the earlier ones end with
                    // 'union all'. Departments D01/Press and D02/Paint give SELECT 'D01' as
                    // Code,'Press' as Name union all SELECT 'D02' as Code,'Paint' as Name. Quotes
                    // are doubled for the SQL literal, and braces are doubled because the text
                    // later goes through string.Format.
                    opObj.ForEach(dr =>
                      {
                          a = a + 1;
                          if (a == opObj.Count)
                          {
                              opsql = opsql + @" SELECT '" + dr.Code.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + @"' as Code,'" + dr.Name.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + @"' as Name  ";
                          }
                          else
                          {
                              opsql = opsql + @" SELECT '" + dr.Code.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + @"' as Code,'" + dr.Name.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + @"' as Name   union all ";
                          }

                      });
                    opsql = " select * into #Temp_Segs from (" + opsql + ") a  ";

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // Every inserted segment gets SegSeq, ShiftTypeID and FacID fixed at 1 and a
                    // work window covering the whole day.
                    dic.Add("SegSeq", "1");
                    dic.Add("SegCode", "a.Code");//工序编码
                    dic.Add("SegName", "a.Name");//工序名称
                    dic.Add("SegDesc", "a.Name");//工序描述
                    dic.Add("ShiftTypeID", "1");
                    dic.Add("FacID", "1");
                    dic.Add("WorkStartTime", "'00:00:00'");
                    dic.Add("WorkEndTime", "'23:59:59'");
                    dic.Add("TenantId", "'" + tenantId + "'");
                    dic.Add("CreationTime", "GETDATE()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    //插入
                    opsql = opsql + LANTAVIAHelper.InsertSQL("icsseg", dic) + @"    #Temp_Segs a
                            LEFT JOIN icsseg b on a.code=b.SegCode  and b.TenantId='{0}'
                            WHERE 1=1	and b.SegCode is null    
                        ";
                    opsql += " DROP TABLE #Temp_Segs";
                    opsql = string.Format(opsql, tenantId, ERPDB, erpid);
                    log.Info("开始同步车间");
                    LANTAVIAHelper.ExecuteDateNew(conn, opsql);
                    log.Info("结束同步车间");
                }


            }
            catch (Exception ex)

            {
                // Rethrown so the caller's catch logs it. The foreach is abandoned, so later
                // tenants wait for the next run.
                throw ex;
            }
        }

    }
}
