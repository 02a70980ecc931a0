/*
 * Quartz job that copies manufacturing-order pick-list lines from each tenant's ERP database into
 * the ICSMOBOM table. For every tenant row it builds a single SQL batch with three steps. First it
 * selects changed pick-list lines into #TempPick. Then it deletes ICSMOBOM rows whose source line
 * is gone, updates matching rows and inserts new ones. Finally it runs the whole batch on the main
 * connection. Runs are serialized by a static lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAMoBom : IJob

{
        /// <summary>
        /// Static, so every instance of the job shares it and overlapping triggers in one process
        /// run one after another.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// Scheduler entry point; exceptions are only logged, never rethrown to Quartz.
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
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Exceptions are caught around the whole tenant loop, so a failure for one tenant skips
        /// all tenants after it in that run.
        /// </summary>
        public void  Execute()
        {
            try
            {
                string LANTAVIAConnectStr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                // Each row must supply TenantId, TenantCode and ErpID columns.
                foreach (DataRow org in LANTAVIAHelper.GetERPDB(LANTAVIAConnectStr).Rows)
                {
                    // The template is reread on every pass, so each tenant's format starts from
                    // the unformatted string. For example, "X{0}" with TenantId 5 gives "X5".
                    string LANTAVIAFromERPConnectStr = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string TenantId = org["TenantId"].ToString();
                    string TenantCode = org["TenantCode"].ToString();
                    string ErpID = org["ErpID"].ToString();
                    // The per-tenant job name (class name plus TenantCode) is handed to
                    // LANTAVIAHelper.Time with the tenant id.
                    string icsjobname = this.GetType().Name + TenantCode;
                    LANTAVIAFromERPConnectStr = string.Format(LANTAVIAFromERPConnectStr, TenantId);

                    // The query skips phantom parts and keeps only the organization whose id
                    // equals ErpID, ordered by change time. @LastTime is not declared in this
                    // text. The closing IF NOT EXISTS ... RETURN ends the whole batch when nothing
                    // changed, so the delete, update and insert appended below do not run then.
                    string sql = @"SELECT   A1.DocNo AS MOCODE ,
                                        A5.Code AS ITEMCODE,
                                        1 AS SEQ,
                                        A4.Code AS MOBITEMCODE,
                                        CAST(A3.ID AS NVARCHAR(50)) AS MOBITEMECN,
                                        A4.Name AS MOBITEMNAME,
                                        A4.SPECS AS MOBITEMDESC,
                                        A1.DocState AS MOBITEMSTATUS,
                                        GETDATE()  AS MOBITEMEFFTIME,
                                        GETDATE()  AS MOBITEMINVTIME,
                                        A3.ActualReqQty  AS MOBITEMQTY,
                                        A3.IssueStyle  AS MOBITEMLOCATION,
                                        c.code  AS MOFAC,
                                        A6.Code AS MOBOMITEMUOM,
                                        CAST(A3.DocLineNO  AS NVARCHAR(50)) AS MOBOMLINE,
                                        A12.Code as WorkPoint,
                                        ISNULL(A3.ModifiedOn,A3.CreatedOn) AS MTIME 
                                        into  #TempPick
                                        FROM {0}.dbo.MO_MO A1  with(nolock) 
                                        INNER JOIN {0}.dbo.MO_MOPickList A3  with(nolock) ON A3.MO=A1.ID
                                        LEFT JOIN {0}.dbo.CBO_ItemMaster A4  with(nolock) ON A3.ItemMaster=A4.ID
                                        LEFT JOIN {0}.dbo.CBO_ItemMaster A5  with(nolock) ON A1.ItemMaster=A5.ID
                                        LEFT JOIN {0}.dbo.Base_UOM A6  with(nolock) ON A3.IssueUOM=A6.ID
                                        LEFT JOIN {0}.dbo.[Base_Organization] as A12  with(nolock) on (A1.[Org] = A12.[ID])  
                                        LEFT JOIN {0}.dbo.CBO_Wh c  with(nolock) on A3.SupplyWh=c.id and A1.org=c.org
                                        WHERE   A3.IsPhantomPart!=1
                                        and ISNULL(A3.ModifiedOn,A3.CreatedOn)>=@LastTime
                                        and a12.id='{1}'  order  by ISNULL(A3.ModifiedOn,A3.CreatedOn) 

                                        IF NOT EXISTS(SELECT * FROM #TempPick)
                                        RETURN";
                //3、替换U8库来源的参数
                sql = string.Format(sql, LANTAVIAFromERPConnectStr ,ErpID);
                //添加时间点
                sql = LANTAVIAHelper.Time(nameSpace, icsjobname, TenantId, sql, "#TempPick");

                #region "转入单数据"
                Dictionary<string, string> value = new Dictionary<string, string>();
                sql += "\r\n";
                // Removes this tenant's ICSMOBOM rows whose Default1 no longer matches any
                // pick-list ID in the ERP database. Default1 holds the pick-list ID, fed from
                // MOBITEMECN.
                sql += @"--删除数据
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempALLU9ID'))
			 drop table #TempALLU9ID 
 
 SELECT ID INTO #TempALLU9ID  FROM {0}.dbo.MO_MOPickList  with(nolock)  order by id desc
 DELETE  bb from  ICSMOBOM bb 
 left join #TempALLU9ID ss on ss.id= bb.Default1 WHERE ss.id  is null
 AND  bb.TenantId='{1}'
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempALLU9ID'))
			 drop table #TempALLU9ID 

                       ";
                // Maps ICSMOBOM columns to #TempPick expressions. It drives the update first and
                // is then extended for the insert.
                Dictionary<string, string> valuemm = new Dictionary<string, string>();
                valuemm.Add("MOCODE", "a.MOCODE");
                valuemm.Add("MoSeq", "a.SEQ");
                valuemm.Add("ITEMCODE", "a.ITEMCODE");
                valuemm.Add("MOBITEMCODE", "a.MOBITEMCODE");
                valuemm.Add("MOBITEMNAME", "a.MOBITEMNAME");
                valuemm.Add("MoBItemSpec", "a.MOBITEMDESC");
                valuemm.Add("MOBITEMSTATUS", "a.MOBITEMSTATUS");
                valuemm.Add("MOBITEMEFFTIME", "a.MOBITEMEFFTIME");
                valuemm.Add("MOBITEMINVTIME", "a.MOBITEMEFFTIME");
                valuemm.Add("MOBITEMQTY", "a.MOBITEMQTY");
                valuemm.Add("MOBOMITEMUOM", "a.MOBOMITEMUOM");
                valuemm.Add("MOBOMLINE", "a.MOBOMLINE");
                valuemm.Add("MOBITEMLOCATION", "a.MOBITEMLOCATION");
                valuemm.Add("LastModifierUserId", "'job'");
                valuemm.Add("LastModifierUserName", "'job'");
                valuemm.Add("LastModificationTime", "a.Mtime");
                valuemm.Add("MOFAC", "a.MOFAC");
                // Updates only rows of this tenant whose Default1 matches a pick-list ID in
                // #TempPick.
                sql += LANTAVIAHelper.UpdateSQL("b", valuemm) + @" #TempPick a
                            INNER JOIN ICSMOBOM b ON a.MOBITEMECN=b.Default1 AND    B.TenantId='{1}'
                            ";

                // These columns are added after the update is built, so the key, creation fields
                // and tenant id are written on insert but never overwritten on update.
                valuemm.Add("Default1", "a.MOBITEMECN");
                valuemm.Add("CreationTime", "a.MTime");
                valuemm.Add("CreatorUserId", "'job'");
                valuemm.Add("CreatorUserName", "'job'");
                valuemm.Add("TenantId", "'" + TenantId + "'");
                sql += "\r\n";
                // The left join with an IS NULL filter inserts only pick-list lines not already
                // present for this tenant.
                sql += LANTAVIAHelper.InsertSQL("ICSMOBOM", valuemm) + @"  #TempPick a
                            LEFT JOIN ICSMOBOM b ON a.MOBITEMECN=b.Default1 AND  B.TenantId='{1}'
                            WHERE b.Default1 IS NULL 
                            ";
                #endregion

                sql += "DROP TABLE #TempPick";
                // The second format fills the appended steps: {0} is the ERP database prefix and
                // {1} is now TenantId. The {1} in the query was already replaced by ErpID.
                sql = string.Format(sql, LANTAVIAFromERPConnectStr, TenantId);
                // The batch runs on the main connection, not on the ERP connection string.
                LANTAVIAHelper.ExecuteDate(LANTAVIAConnectStr, sql);
                }
            }catch(Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
