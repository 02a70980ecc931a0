/*
 * Copies material allocations of released manufacturing-order lines from each tenant's ERP
 * database into the WMS table ICSMOBOM. Execute(context) runs Execute() under a static lock.
 * Execute() builds one SQL batch per tenant. The batch stages changed allocations in #TempBOM,
 * deletes WMS rows whose allocation no longer exists, then updates matched rows and inserts the
 * rest. The allocation ID, stored in ICSMOBOM.Default1, is the key linking both sides.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;


namespace BrilaTro.FromERP.U8

{
    public class LANTAVIAMoBom_U8 : IJob
    {
        /// <summary>
        /// Shared by all instances, so runs of this job inside the process never overlap.
        /// </summary>
        static object key = new object();

        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; exceptions are logged and not rethrown to the scheduler.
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
            catch (Exception e)
            {
                log.Error(e.ToString());


            }

        }
        public void Execute()
        {
            try
            {
                string connectstring = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connectstring);
                foreach (DataRow item in dt.Rows)
                {
                    // The ERPDB setting formatted with the tenant id gives the ERP database name
                    // used as {0}.
                    string strsql = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantId = item["TenantId"].ToString();
                    string tenantCode = item["TenantCode"].ToString();
                    string org = item["ErpID"].ToString();
                    string jodName = this.GetType().Name + tenantCode;
                    strsql = string.Format(strsql, tenantId);


                    // MTIME is the later of the order's modify-or-create time and the line's close
                    // time, falling back to release time and then to the order time. E.g. order
                    // changed 10:00 and line closed 11:00 give 11:00; with no close time and
                    // release at 09:00 it gives 10:00. Only lines with a release user and MTIME at
                    // or after @LastTime are taken. Quantity rounds up when both cut-mantissa
                    // flags are '1' (2.3 becomes 3). If none qualify, RETURN ends the batch before
                    // any delete or write.
                    var SQL = @"
SELECT  a.MoCode AS MOCODE ,
                                        b.InvCode AS ITEMCODE,
                                        b.SortSeq AS SEQ,
                                        c.InvCode AS MOBITEMCODE,
                                        CAST(c.AllocateId AS NVARCHAR(50)) AS MOBITEMECN,
                                        d.cInvName AS MOBITEMNAME,
                                        d.cInvStd AS MOBITEMDESC,
                                        '1' AS MOBITEMSTATUS,
                                        GETDATE()  AS MOBITEMEFFTIME,
                                        GETDATE()  AS MOBITEMINVTIME,
                                        CASE WHEN d.bCutMantissa='1' AND d.bKCCutMantissa='1' THEN CEILING(c.Qty) ELSE c.Qty END AS MOBITEMQTY,
                                        c.WhCode  AS MOBITEMLOCATION,
                                        CASE WHEN c.WIPType='1' THEN '1' ELSE '0' END AS MOBOMITEMUOM,
                                        '' AS MOFAC,
                                        c.SortSeq AS MOBOMLINE,
                                        CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END as MTIME
                                        into  #TempBOM
                                        FROM {0}.dbo.mom_order a 
                                        INNER JOIN {0}.dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN {0}.dbo.mom_moallocate c ON b.MoDId = c.MoDId
                                        INNER JOIN {0}.dbo.Inventory d ON c.InvCode = d.cInvCode
                                        LEFT JOIN {0}.dbo.bom_parent e ON b.BomId = e.BomId
                                        LEFT JOIN {0}.dbo.bom_bom f ON e.BomId = f.BomId
                                        LEFT JOIN {0}.dbo.ComputationUnit unit ON d.cComUnitCode = unit.cComunitCode
                                        WHERE  ISNULL (b.RelsUser,'') <> ''
                                        and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>=@LastTime

                                        IF NOT EXISTS(SELECT * FROM #TempBOM)
                                        RETURN";
                    // This first Format fills {0} with the database name; the text appended later
                    // uses {0} and {1} again and is formatted at the end.
                    SQL = string.Format(SQL, strsql, org);
                    // Only the staging part passes through LANTAVIAHelper.Time; the delete, update
                    // and insert are appended after it.
                    SQL = LANTAVIAHelper.Time(NameSpace, jodName, tenantId, SQL, "#TempBOM");

                    // Next comes the delete: every allocation ID in the ERP allocation table goes
                    // into #TempALLU9ID. This tenant's ICSMOBOM rows whose Default1 is not among
                    // them are removed. The temp table is dropped before and after if it exists.
                    SQL += @"
";

                    //删除数据
                    SQL += @"--删除数据
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempALLU9ID'))
			 drop table #TempALLU9ID 
 
 SELECT AllocateId ID INTO #TempALLU9ID  FROM {0}.dbo.mom_moallocate  with(nolock)  order by AllocateId desc
 DELETE  bb from  ICSMOBOM bb 
 left join #TempALLU9ID ss on ss.id= bb.Default1 WHERE ss.id  is null
 AND  bb.TenantId='{1}'
 if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempALLU9ID'))
			 drop table #TempALLU9ID 

                       ";

                    // Update map: Seq is always 1, and BackFlushType repeats MOBOMITEMUOM, which
                    // is '1' when the ERP WIPType is '1' and '0' otherwise.
                    var MoBomDic = new Dictionary<string, string>();
                    MoBomDic.Add("MOCODE", "a.MOCODE");
                    MoBomDic.Add("MoSeq", "a.SEQ");
                    MoBomDic.Add("Seq", "1");
                    MoBomDic.Add("ITEMCODE", "a.ITEMCODE");
                    MoBomDic.Add("MOBITEMCODE", "a.MOBITEMCODE");
                    MoBomDic.Add("MOBITEMNAME", "a.MOBITEMNAME");
                    MoBomDic.Add("MoBItemSpec", "a.MOBITEMDESC");
                    MoBomDic.Add("MOBITEMSTATUS", "a.MOBITEMSTATUS");
                    MoBomDic.Add("MOBITEMEFFTIME", "a.MOBITEMEFFTIME");
                    MoBomDic.Add("MOBITEMINVTIME", "a.MOBITEMEFFTIME");
                    MoBomDic.Add("MOBITEMQTY", "a.MOBITEMQTY");
                    MoBomDic.Add("MOBOMITEMUOM", "a.MOBOMITEMUOM");
                    MoBomDic.Add("MOBOMLINE", "a.MOBOMLINE");
                    MoBomDic.Add("MOBITEMLOCATION", "a.MOBITEMLOCATION");
                    MoBomDic.Add("LastModifierUserId", "'job'");
                    MoBomDic.Add("LastModifierUserName", "'job'");
                    MoBomDic.Add("LastModificationTime", "a.Mtime");
                    MoBomDic.Add("MOFAC", "a.MOFAC");
                    MoBomDic.Add("BackFlushType", "a.MOBOMITEMUOM");
                    //更新
                    SQL = SQL + LANTAVIAHelper.UpdateSQL("b", MoBomDic) + @" #TempBOM a
                            INNER JOIN ICSMOBOM b ON a.MOBITEMECN=b.Default1 AND    B.TenantId='{1}'
                            ";
                    // Default1, the creation fields and TenantId are added after the update text
                    // is built, so only the insert writes them; updates leave them as they are.
                    MoBomDic.Add("Default1", "a.MOBITEMECN");
                    MoBomDic.Add("CreationTime", "a.MTime");
                    MoBomDic.Add("CreatorUserId", "'job'");
                    MoBomDic.Add("CreatorUserName", "'job'");
                    MoBomDic.Add("TenantId", "'" + tenantId + "'");
                    //添加
                    SQL += @"
";
                    // Inserts only allocations whose ID has no ICSMOBOM row for this tenant.
                    SQL = SQL + LANTAVIAHelper.InsertSQL("ICSMOBOM", MoBomDic) + @"  #TempBOM a
                            LEFT JOIN ICSMOBOM b ON a.MOBITEMECN=b.Default1 AND  B.TenantId='{1}'
                            WHERE b.Default1 IS NULL 
                            ";
                    SQL += "DROP TABLE #TempBOM";

                    // Second Format: {0} is the database name and {1} the tenant id in the delete,
                    // update and insert text.
                    SQL = string.Format(SQL, strsql, tenantId);



                    LANTAVIAHelper.ExecuteDate(connectstring, SQL);
                }

            }
            catch (Exception e)
            {
                log.Error(e.ToString());


            }
        }
    }
}
