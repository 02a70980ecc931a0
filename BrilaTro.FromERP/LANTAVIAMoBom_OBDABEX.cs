/*
 * Copies non-phantom production-order pick-list lines from each tenant's ERP database into
 * ICSMOBOM, one organization per tenant, as a Quartz job. The pick-list line ID, as text, is
 * stored in Default1 and serves as the key. Rows whose ID no longer exists in the ERP pick list
 * are deleted, matching rows are updated and the rest are inserted. All statements for a tenant
 * are assembled into one batch and run in a single call.
 */
using BrilaTro.FromERP.Model;
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class LANTAVIAMoBom_OBDABEX : IJob
    {
        /// <summary>
        /// Static, so overlapping triggers in one process run one after another.
        /// </summary>
        private static object key = new object();
        private static ILog log =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. Any exception is logged here and does not leave this method.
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
        public void Execute()
        {
            try
            {
                string connectstring = LANTAVIAHelper.GetConnectString();
                var ServiceName = GetType().Namespace;
                var ERPtbName = LANTAVIAHelper.GetERPDB(connectstring);
                // There is no try inside the loop. An exception for one tenant, including one from
                // ExecuteDate, ends the run for the tenants after it.
                foreach (DataRow ERPDataRow in ERPtbName.Rows)
                {
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantid = ERPDataRow["TenantId"].ToString();
                    string tenantcode = ERPDataRow["TenantCode"].ToString();
                    // The organization ID that the pick-list query filters on.
                    string orgId = ERPDataRow["ErpID"].ToString();
                    string JobName = this.GetType().Name + tenantcode;
                    ERPDB = string.Format(ERPDB, tenantid);
                    // Issue style '0' maps to '推式' and '1' to '倒冲', and the result is written to
                    // both MOBITEMLOCATION and BackFlushType. The batch stops at RETURN when no
                    // line changed since @LastTime, so the deletion below also runs only on runs
                    // with changes.
                    string strSql = @"
SELECT   A1.DocNo AS MOCODE ,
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
A3.BOMReqQty,
A3.STDReqQty,
A3.ReserveQty,
A3.SubReserveQty,
A3.IssuedQty,
case when A3.IssueStyle='0' then '推式' when A3.IssueStyle='1' then '倒冲' else '' end  AS MOBITEMLOCATION,
c.code  AS MOFAC,
A6.Code AS MOBOMITEMUOM,
CAST(A3.DocLineNO  AS NVARCHAR(50)) AS MOBOMLINE,
A12.Code as WorkPoint,
ISNULL(A3.ModifiedOn,A3.CreatedOn) AS MTIME 
,A3.OperationNum as OpNum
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

                    // This first Format fills {0} with the database name and {1} with the
                    // organization ID. Text appended later uses {1} for the tenant ID and is
                    // filled by the second Format at the end. That second Format also reparses
                    // this already formatted part, so a brace in it would throw.
                    strSql = string.Format(strSql, ERPDB, orgId);
                    strSql = LANTAVIAHelper.Time(ServiceName, JobName, tenantid, strSql, "#TempPick");
                    // The newline keeps the next statement from running onto the text returned by
                    // Time.
                    strSql = strSql + @"
";

                    #region 删除数据
                    // Deletes this tenant's ICSMOBOM rows whose Default1 matches no ID in the
                    // whole ERP pick-list table, not just this organization's.
                    strSql = strSql + @"--删除数据
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempALLU9ID'))
			 drop table #TempALLU9ID 
 
 SELECT ID INTO #TempALLU9ID  FROM {0}.dbo.MO_MOPickList  with(nolock)  order by id desc
 DELETE  bb from  ICSMOBOM bb 
 left join #TempALLU9ID ss on ss.id= bb.Default1 WHERE ss.id  is null
 AND  bb.TenantId='{1}'
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempALLU9ID'))
			 drop table #TempALLU9ID 

                       ";
                    #endregion


                    // Keys are ICSMOBOM columns, and values are the SQL taken from #TempPick,
                    // aliased a. MOBITEMINVTIME reuses the effective time, and Seq and MoSeq are
                    // both 1.
                    Dictionary<string, string> dicMoBom = new Dictionary<string, string>();
                    dicMoBom.Add("MOCODE", "a.MOCODE");
                    dicMoBom.Add("MoSeq", "a.SEQ");
                    dicMoBom.Add("Seq", "1");
                    dicMoBom.Add("ITEMCODE", "a.ITEMCODE");
                    dicMoBom.Add("MOBITEMCODE", "a.MOBITEMCODE");
                    dicMoBom.Add("MOBITEMNAME", "a.MOBITEMNAME");
                    dicMoBom.Add("MoBItemSpec", "a.MOBITEMDESC");
                    dicMoBom.Add("MOBITEMSTATUS", "a.MOBITEMSTATUS");
                    dicMoBom.Add("MOBITEMEFFTIME", "a.MOBITEMEFFTIME");
                    dicMoBom.Add("MOBITEMINVTIME", "a.MOBITEMEFFTIME");
                    dicMoBom.Add("MOBITEMQTY", "a.MOBITEMQTY");
                    dicMoBom.Add("MOBOMITEMUOM", "a.MOBOMITEMUOM");
                    dicMoBom.Add("MOBOMLINE", "a.MOBOMLINE");
                    dicMoBom.Add("MOBITEMLOCATION", "a.MOBITEMLOCATION");
                    dicMoBom.Add("LastModifierUserId", "'job'");
                    dicMoBom.Add("LastModifierUserName", "'job'");
                    dicMoBom.Add("LastModificationTime", "a.Mtime");
                    dicMoBom.Add("MOFAC", "a.MOFAC");

                    dicMoBom.Add("OpNum", "a.OpNum");
                    dicMoBom.Add("BackFlushType", "a.MOBITEMLOCATION");
                    dicMoBom.Add("BOMReqQty", "a.BOMReqQty");
                    dicMoBom.Add("ActualReqQty", "a.MOBITEMQTY");
                    dicMoBom.Add("STDReqQty", "a.STDReqQty");
                    dicMoBom.Add("ReserveQty", "a.ReserveQty");
                    dicMoBom.Add("SubReserveQty", "a.SubReserveQty");
                    // Existing rows are matched on Default1 against the pick-list ID text, within
                    // this tenant.
                    strSql = strSql + LANTAVIAHelper.UpdateSQL("b", dicMoBom) + @" #TempPick a
                            INNER JOIN ICSMOBOM b ON a.MOBITEMECN=b.Default1 AND    B.TenantId='{1}'
                            ";
                    // Added only after the update text is built, so updates never rewrite the key,
                    // creation fields or tenant. Only inserts set them.
                    dicMoBom.Add("Default1", "a.MOBITEMECN");
                    dicMoBom.Add("CreationTime", "a.MTime");
                    dicMoBom.Add("CreatorUserId", "'job'");
                    dicMoBom.Add("CreatorUserName", "'job'");
                    dicMoBom.Add("TenantId", "'" + tenantid + "'");
                    strSql = strSql + @"
";
                    strSql = strSql + LANTAVIAHelper.InsertSQL("ICSMOBOM", dicMoBom) + @"  #TempPick a
                            LEFT JOIN ICSMOBOM b ON a.MOBITEMECN=b.Default1 AND  B.TenantId='{1}'
                            WHERE b.Default1 IS NULL 
                            ";

                    strSql = strSql + @"DROP TABLE #TempPick";
                    // {0} becomes the ERP database and {1} the tenant ID in the text added after
                    // the first Format.
                    strSql = string.Format(strSql, ERPDB, tenantid);

                    LANTAVIAHelper.ExecuteDate(connectstring, strSql);
                }

            }

            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
