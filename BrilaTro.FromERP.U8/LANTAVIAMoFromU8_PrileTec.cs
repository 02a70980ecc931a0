/*
 * Copies released U8 production order lines into the ICSMO table for each tenant row that
 * LANTAVIAHelper.GetERPDB returns, provided the tenant has an entry in the Workpoint_ERPDB
 * setting. The Quartz entry point takes a static lock and calls the parameterless Execute. That
 * method builds one T-SQL batch per tenant: it gathers changed order lines into #TempMO, deletes
 * ICSMO rows whose order code and sequence no longer exist in U8, updates matched rows, inserts
 * the rest and drops its temp tables. The batch text goes through LANTAVIAHelper.Time and two
 * string.Format calls before LANTAVIAHelper.ExecuteDate runs it on the LANTAVIA connection.
 */
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// One entry of the Workpoint_ERPDB setting. It pairs a tenant code with the U8 database name
    /// that fills {1} in the SQL, where it is placed before .dbo. in each U8 table reference.
    /// </summary>
    public class WorkpointERPDBLink
    {
        public string Workpoint { get; set; }
        public string ERPDB { get; set; }

    }

    public class LANTAVIAMoFromU8_PrileTec : IJob
    {
        /// <summary>
        /// The lock object is static, so every instance of this job class in the process shares it
        /// and runs take turns.
        /// </summary>
        private static object key = new object();

        /// <summary>
        /// Exceptions are logged and not rethrown, so the scheduler sees every run as finished
        /// normally.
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
        /// <summary>
        /// Logger named after this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Calling this directly takes no lock. One try wraps the whole tenant loop, so an
        /// exception in one tenant's batch is logged and the remaining tenants are not run.
        /// </summary>
        public void Execute() 
        {
            try
            {
                string LANTAVIAConnectStr = LANTAVIAHelper.GetConnectString();
                string nameSpace = this.GetType().Namespace;
                DataTable dTable = LANTAVIAHelper.GetERPDB(LANTAVIAConnectStr);
                // U8实例与正式工厂的对应
                string strWorkpoint_ERPDB = LANTAVIAHelper.GetConfigString()["Workpoint_ERPDB"];
                // The setting is a comma list of Workpoint|ERPDB pairs. For example, 'A|DB1,B|DB2'
                // gives two links.
                List<string> Workpoint_ERPDBs = strWorkpoint_ERPDB.Split(',').ToList();//得到的工厂与U8实例对应关系表
                List<WorkpointERPDBLink> workpoint_ERPDBLinks = new List<WorkpointERPDBLink>();//装载工厂与U8实例的名
                foreach (string myERPDBlink in Workpoint_ERPDBs)
                {
                    // An entry with no '|' is skipped. Text after a second '|' is ignored.
                    if (myERPDBlink.Split('|') != null && myERPDBlink.Split('|').Count() > 1)
                    {
                        WorkpointERPDBLink workpointERPDBLink = new WorkpointERPDBLink();
                        workpointERPDBLink.Workpoint = myERPDBlink.Split('|')[0];
                        workpointERPDBLink.ERPDB = myERPDBlink.Split('|')[1];
                        workpoint_ERPDBLinks.Add(workpointERPDBLink);
                    }
                }

                #region 多工厂模式
                foreach (DataRow workpoint in dTable.Rows)
                {
                    string TenantId = workpoint["TenantId"].ToString();
                    string TenantCode = workpoint["TenantCode"].ToString();
                    string ErpID = workpoint["ErpID"].ToString();
                    // The job name plus the tenant code is handed to LANTAVIAHelper.Time, so each
                    // tenant is passed under its own name.
                    string icsjobname = this.GetType().Name + TenantCode;
                    // FindLast means the later pair wins when a tenant code is listed twice. A
                    // tenant with no pair is skipped and gets no batch.
                    WorkpointERPDBLink workpointERPDBLink = workpoint_ERPDBLinks.FindLast(a => a.Workpoint == TenantCode);
                    if (workpointERPDBLink == null) continue;
                    string LANTAVIAFromERPConnectStr = workpointERPDBLink.ERPDB;
                    #region 工单表头+表体
                    // Takes only released lines (RelsUser not empty) whose MTIME is at or after
                    // @LastTime. MTIME is the later of two values: the header time (ModifyTime,
                    // else CreateTime) and the line time (CloseTime, else RelsTime, else the
                    // header time). For example, a header modified at 10:00 with the line closed
                    // at 12:00 gives 12:00; with no close and a release at 09:00 it gives 10:00.
                    // When nothing qualifies, RETURN ends the whole batch, so no delete, update or
                    // insert runs.
                    string sql = @"


     select  CAST(b.MoDId as VARCHAR(50)) as ID,
                                        a.MoCode as MOCODE, 
						b.SortSeq as Sequence,
						b.InvCode as InvCode,
						b.Qty as Quantity,
                        a.CreateUser as CreatePerson,
						a.CreateTime as CreateDateTime,
						isnull(b.AuxQty,0) as Amount,
						isnull(b.QualifiedInQty,0) as RCVQuantity,
						b.MDeptCode as DepCode,
						b.WhCode as WHCode,
                        case when b.CloseUser is   null then   'mostatus_initial' else 'mostatus_close' end as MOStatus,
						b.Remark as MOMemo, 
						c.StartDate  as StartDate,
						c.DueDate as DueDate,
						a.MoId  as MOID,
						b.MoDId as MODetailID,
        
						CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>
ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) 
THEN ISNULL(a.ModifyTime, a.CreateTime) 
ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END as MTIME,
                                           isnull(b.CostItemCode,'') ProjectCode,isnull(b.MoLotCode,'') cBatch,'' version ,'' brand,
                               (case WHEN inv.bFree1=1 THEN isnull(b.Free1,'') ELSE '' END) as cFree1,
                                (case WHEN inv.bFree2=1 THEN isnull(b.Free2,'') ELSE '' END) as cFree2,
                                (case WHEN inv.bFree3=1 THEN isnull(b.Free3,'') ELSE '' END) as cFree3,
                                (case WHEN inv.bFree4=1 THEN isnull(b.Free4,'') ELSE '' END) as cFree4,
                                (case WHEN inv.bFree5=1 THEN isnull(b.Free5,'') ELSE '' END) as cFree5,
                                (case WHEN inv.bFree6=1 THEN isnull(b.Free6,'') ELSE '' END) as cFree6,
                                (case WHEN inv.bFree7=1 THEN isnull(b.Free7,'') ELSE '' END) as cFree7,
                                (case WHEN inv.bFree8=1 THEN isnull(b.Free8,'') ELSE '' END) as cFree8,
                                (case WHEN inv.bFree9=1 THEN isnull(b.Free9,'') ELSE '' END) as cFree9,
                                (case WHEN inv.bFree10=1 THEN isnull(b.Free10,'') ELSE '' END) as cFree10,
                            CAST('' AS NVARCHAR(500)) as Colspan,
                                b.MoLotCode 生产批号,b.Free1 零件版本,b.Free2 图纸版本 
                                ,b.Define23 as CusName,   b.Define27 as 订单数量

                                        
                                        INTO #TempMO
                                        FROM {1}.dbo.mom_order a 
                                        INNER JOIN {1}.dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN {1}.dbo.mom_morder c ON b.MoDId = c.MoDId 
                                         LEFT JOIN {1}.dbo.Inventory inv ON b.InvCode = inv.cInvCode
                                        LEFT JOIN {1}.dbo.Customer cus ON b.CustCode = cus.cCusCode
                                        LEFT JOIN {1}.dbo.SO_SODetails so ON b.OrderDId = so.iSOsID
                                       
                                        where ISNULL (b.RelsUser,'') <> ''
                                        and  CASE WHEN ISNULL(a.ModifyTime, a.CreateTime)>ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) THEN ISNULL(a.ModifyTime, a.CreateTime) ELSE ISNULL(b.CloseTime,ISNULL(b.RelsTime,ISNULL(a.ModifyTime, a.CreateTime))) END>=@LastTime
                         
                                          IF NOT EXISTS(SELECT * FROM #TempMO)
										begin
										 DROP TABLE #TempMO
                                        RETURN

										end";

                    //添加时间点
                    sql = string.Format(sql, ErpID, LANTAVIAFromERPConnectStr);
                    // The U8 database name is already filled in by the Format call just above. The
                    // text Time returns replaces sql, and the later steps are appended to it.
                    sql = LANTAVIAHelper.Time(nameSpace, icsjobname, TenantId, sql, "#TempMO");
                    #endregion
                    #region "订单数据"
                    // This dictionary is not used in the batch.
                    Dictionary<string, string> value = new Dictionary<string, string>();
                    // Deletes this tenant's ICSMO rows whose MoCode and MoSeq pair no longer
                    // matches a U8 order line. Both a missing order and a removed sequence leave
                    // B2.SortSeq null. {0} and {1} here are filled by the Format call at the end.
                    sql += @"--删除数据
                              
                                SELECT  a.ID INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {1}.dbo.[mom_order] b With(NoLock) ON a.Mocode=b.MoCode 
                                left JOIN {1}.dbo.mom_orderdetail b2 ON b.MoId = b2.MoId  AND A.MoSeq=B2.SortSeq
	                           WHERE a.TenantId='{0}' and B2.SortSeq IS NULL   

                                DELETE FROM ICSMO  
                                WHERE TenantId='{0}' and ID IN (    SELECT ID  from #tableICSMO )
                                ";
                    // These are the columns written on update. The same dictionary later gains
                    // insert-only columns after UpdateSQL has used it, so those columns are set
                    // only when a row is first created. Add throws on a repeated key.
                    Dictionary<string, string> valuemm = new Dictionary<string, string>();
                    valuemm.Add("MoCode", "a.MOCODE");
                    valuemm.Add("MoSeq", "a.Sequence");
                    valuemm.Add("ItemCode", "a.InvCode");
                    valuemm.Add("MoPlanQty", "a.Quantity");
                    valuemm.Add("Amount", "a.Amount");
                    valuemm.Add("DepCode", "a.DepCode");
                    valuemm.Add("WHCode", "a.WHCode");
                    valuemm.Add("MoPlanStartDate", "a.StartDate");
                    valuemm.Add("MoPlanEndDate", "a.DueDate");
                    valuemm.Add("MOMemo", "a.MOMemo");
                    valuemm.Add("MoUser", "a.CreatePerson");
                    valuemm.Add("MODOWNDATE", "a.CreateDateTime");
                    valuemm.Add("MOID", "a.MoId");
                    valuemm.Add("MODetailID", "a.MODetailID");
                    valuemm.Add("LastModifierUserId", "'job'");
                    valuemm.Add("LastModifierUserName", "'job'");
                    valuemm.Add("LastModificationTime", "a.Mtime");
                    valuemm.Add("Default1", "a.生产批号");
                    valuemm.Add("Default2", "a.零件版本");
                    valuemm.Add("Default3", "a.图纸版本");


                    valuemm.Add("CUSNAME", "a.CusName");
                    valuemm.Add("Default6", "a.订单数量");
                    // The UpdateSQL output is followed directly by the source table and joins.
                    // Rows are matched on order code and sequence within the tenant.
                    sql += LANTAVIAHelper.UpdateSQL("b", valuemm) + @" #TempMO a
                            INNER JOIN ICSMO b ON a.Mocode=b.Mocode  AND A.Sequence=B.MoSeq 
                   WHERE b.TenantId='{0}'    ";

                    // Insert-only columns start here. MOSTATUS is one of them, so this job never
                    // changes the status of a row that already exists when the line is later
                    // closed in U8.
                    valuemm.Add("MoType", "'normal'");
                    valuemm.Add("MOVER", "'1'");
                    valuemm.Add("ProjectCode", "a.ProjectCode");
                    valuemm.Add("segcode", "'001'");
                    valuemm.Add("FacCode", "'001'");
                    valuemm.Add("MOINPUTQTY", "0");
                    valuemm.Add("MOSCRAPQTY", "0");
                    valuemm.Add("MOACTQTY", "0");
                    valuemm.Add("CollectModel", "'MMM'");
                    valuemm.Add("CollectType", "'collecttype_two'");
                    valuemm.Add("MoBom", "'1'");
                    valuemm.Add("CreationTime", "a.MTime");
                    valuemm.Add("CreatorUserId", "'job'");
                    valuemm.Add("CreatorUserName", "'job'");
                    valuemm.Add("TenantId", "'" + TenantId + "'");
                    valuemm.Add("MOSTATUS", "a.MOStatus");

                    // Inserts only lines that have no ICSMO row with the same code and sequence
                    // for this tenant. The update step runs first, so rows created here are not
                    // updated in the same run.
                    sql += LANTAVIAHelper.InsertSQL("ICSMO", valuemm) + @"  #TempMO a
                            LEFT JOIN ICSMO b on a.Mocode=b.Mocode AND A.Sequence=B.MoSeq and b.TenantId='{0}'
                           WHERE 1=1	and b.MoCode is null    ";
                    #endregion

                    sql += "DROP TABLE #TempMO";
                    sql += " DROP TABLE #tableICSMO ";
                    // This Format fills {0} with the tenant id and {1} with the U8 database across
                    // the whole batch. That includes the part formatted earlier and the Time
                    // output, so that text must hold no literal braces or Format throws.
                    sql = string.Format(sql, TenantId, LANTAVIAFromERPConnectStr, ErpID);
                    // The whole batch runs as one call on the LANTAVIA connection. Its temp tables
                    // are created and dropped inside that call.
                    LANTAVIAHelper.ExecuteDate(LANTAVIAConnectStr, sql);
                }
             #endregion
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
