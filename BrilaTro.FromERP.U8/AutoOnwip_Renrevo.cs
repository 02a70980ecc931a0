/*
 * For each tenant, this Quartz job copies per-lot production counts from several machine-data
 * tables into LantaviaAutoLotOnWip. It then turns each pending row into a completion report on
 * that lot's operation. Execute builds one UNION ALL query per source database from the table list
 * configured in SysEnumValue. Each table is filtered by its own time watermark, and a group is
 * inserted only if its highest source ID is newer than what is already stored. Pending rows are
 * checked against lot, order, route and start records, passing ones are posted in one transaction
 * through ExecuteBatch, and finally each table's watermark moves to the newest stored date.
 */
using log4net;
using Quartz;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// Implements Quartz IJob so the scheduler calls Execute(IJobExecutionContext). The
    /// parameterless Execute holds all of the work and can also be called directly.
    /// </summary>
    public class AutoOnwip_Renrevo : IJob
  {

        /// <summary>
        /// Static, so it is shared by every instance in the process. Overlapping triggers therefore
        /// run the sync one at a time rather than side by side.
        /// </summary>
        private static object key = new object();
    /// <summary>
    /// One logger for the class. It records start and end markers, the generated insert SQL, the
    /// check messages and any exception.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 自动触发
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IJobExecutionContext context)
        {
            // Any exception escaping the work is logged here, so it never propagates to the
            // scheduler. The inner Execute also has its own catch.
            try {
                // The whole pass, including both log markers, runs while holding the static key.
                lock (key) {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex) {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Performs one full pass over every tenant row. Its single try wraps the tenant loop, so
        /// an exception for one tenant is logged and skips every tenant after it in this run. The
        /// missing job user below is one such exception.
        /// </summary>
        public void Execute()
        {
            try
            {
                #region 定义参数
                //连接字符串
                string connectionString = LANTAVIAHelper.GetConnectString();
                //作业名
                string nameSpace = this.GetType().Namespace;
                //获取数据库连接字符串
                DataTable ERPJobTable = LANTAVIAHelper.GetERPDB(connectionString);
                // This configured enum key selects which SysEnumValue rows list the source tables.
                // If the setting is missing, Settings returns null, and reading Value throws
                // before any tenant is processed.
                string sEnumKey = LANTAVIAHelper.GetConfig().AppSettings.Settings["autoLotOnwipEnumKey"].Value;
                #endregion
                #region 现场库信息
                // Each tenant row gets its own pass: its own source list, job user, inserts,
                // reporting loop and watermark update.
                foreach (DataRow dr in ERPJobTable.Rows)
                {
                    string tenantId = dr["TenantId"].ToString();
                    string tenantCode = dr["TenantCode"].ToString();

                    // The class name is the prefix of every watermark key, and it is combined with
                    // a table name at both the read and the write.
                    string jobName = this.GetType().Name;
                    #region 查询机台数据
                    // EnumValue holds the fully qualified source table name that the switch below
                    // matches on. EnumText comes back as OpCode but is not read afterwards.
                    string sOpsql = @"
 select EnumValue as dataTableName,EnumText as OpCode from SysEnumValue where EnumKey = '{0}'
 and TenantId = '{1}'";
                    var opParam = string.Format(sOpsql, sEnumKey, tenantId);
                    System.Data.DataTable enumDt = LANTAVIAHelper.ExecuteTable(connectionString, opParam);
                    // There is one accumulator per source database. Each family needs its own
                    // timestamp format, and each is inserted by its own statement.
                    string erpSql = "";
                    string Org_sContent = "";

                    string zhusu_sContent = "";
                    #region 获取Job信息
                                 // Posted reports are attributed to the tenant's non-deleted
                                 // account named 'job'.
                                 string userSql = @" select UserId,UserName,* from AbpUserAccounts
                                 where UserName = 'job' and IsDeleted = 0 and TenantId = '" + tenantId+"'";
                    DataTable userTable = LANTAVIAHelper.ExecuteTable(connectionString, userSql);
                    // Without that account the tenant cannot be processed. The exception ends the
                    // whole run through the catch at the end of the method.
                    if (userTable.Rows.Count <= 0)
                    {
                        throw new Exception("获取job用户信息失败!");
                    }
                    // If several accounts match, the first returned row supplies the ID and name.
                    string userId = userTable.Rows[0]["UserId"].ToString();
                    string userName = userTable.Rows[0]["UserName"].ToString();
                    #endregion
                    // For each configured table, a fragment is appended to its family's
                    // accumulator and then formatted at once with the table name and the
                    // watermark.
                    foreach (DataRow dr_enumKeyValue in enumDt.Rows)
                    {
                        // The watermark key is job name plus table name, the same key that
                        // UpdateTime writes at the end. Each table therefore resumes from the
                        // newest OnwipDate already stored for it.
                        DateTime offset = LANTAVIAHelper.GetTime(connectionString, nameSpace, jobName + "-" + dr_enumKeyValue["dataTableName"].ToString(), tenantId);
                        switch (dr_enumKeyValue["dataTableName"].ToString())
                        {
                            // This family stores FINI_DT as a digit string laid out as
                            // yyyyMMddHHmmssfff. The nested STUFF calls insert separators at
                            // positions 5, 8, 11, 14, 17 and 20, giving yyyy-MM-dd HH:mm:ss.fff
                            // for CONVERT to read. A record adds 1 to OkQty only when no CCD
                            // channel equals 2; for example, CCD1_CH=1 and CCD2_CH=2 gives
                            // (-1)*0=0, which adds 0.
                            case "[velvaria-IOT].dbo.MESS_ENGR":
                                erpSql +=
                                    @"SELECT ORDE_ID as LotNo,CONVERT( DATETIME,STUFF(STUFF(STUFF(STUFF(STUFF(STUFF(MAX(FINI_DT ), 5, 0, '-'), 8, 0, '-'), 11, 0, ' '), 14, 0,':'), 17, 0, ':'),20,0,'.')) AS Mtime,
                                                     min(ENGR_ID) as StartOnwipId,max(ENGR_ID) as EndOnwipId,'EngravingCode'  as OpCode,
                                                    '{0}' AS TableName,
                                                    Sum(case when (CCD1_CH-2)*(CCD2_CH-2)=0
                                                    then 0
                                                    ELSE 1 end) OkQty
                                                    --,
                                                    --Sum(case when (CCD1_CH-2)*(CCD2_CH-2)=0
                                                    --then 1
                                                    --ELSE 0 end) NgQty
                                                    FROM {0}
                                                    WHERE ISNULL(ORDE_ID,'')<>''
                                                    and  FINI_DT>'{1}'
                                                    GROUP BY ORDE_ID
                                                    UNION ALL ";
                                break;
                            // Same shape as the engraving query, but all four CCD channels must
                            // differ from 2 for a record to count as good.
                            case "[velvaria-IOT].dbo.MESS_FLAM":
                                erpSql +=
                                    @"SELECT ORDE_ID as LotNo,CONVERT( DATETIME,STUFF(STUFF(STUFF(STUFF(STUFF(STUFF(MAX(FINI_DT ), 5, 0, '-'), 8, 0, '-'), 11, 0, ' '), 14, 0,':'), 17, 0, ':'),20,0,'.')) AS Mtime,min(FLAM_ID) as StartOnwipId,max(FLAM_ID) as EndOnwipId,'Welding'  as OpCode,
                                               '{0}' AS TableName,
                                                Sum(case when (CCD1_CH-2)*(CCD2_CH-2)*(CCD3_CH-2)*(CCD4_CH-2)=0
                                                then 0
                                                ELSE 1 end) OkQty
                                                --,
                                               -- Sum(case when (CCD1_CH-2)*(CCD2_CH-2)*(CCD3_CH-2)*(CCD4_CH-2)=0
                                               -- then 1
                                               -- ELSE 0 end) NgQty
                                                FROM {0}
                                                WHERE ISNULL(ORDE_ID,'')<>''
                                                and  FINI_DT>'{1}'
                                                GROUP BY ORDE_ID
                                                 UNION ALL ";
                                break;
                            // Uses a single channel: HELI_CH=2 adds 0, and any other value,
                            // including 1, adds 1.
                            case "[velvaria-IOT].dbo.MESS_HELI":
                                erpSql +=
                                    @"SELECT ORDE_ID as LotNo,CONVERT( DATETIME,STUFF(STUFF(STUFF(STUFF(STUFF(STUFF(MAX(FINI_DT ), 5, 0, '-'), 8, 0, '-'), 11, 0, ' '), 14, 0,':'), 17, 0, ':'),20,0,'.')) AS Mtime,min(HELI_ID) as StartOnwipId,max(HELI_ID) as EndOnwipId,'HeliumDetections'  as OpCode,
                                                    '{0}' AS TableName,
                                                    Sum(case when HELI_CH=2
                                                    then 0
                                                    ELSE 1 end) OkQty
                                                    --,
                                                    --Sum(case when  HELI_CH=2
                                                    --then 1
                                                   -- ELSE 0 end) NgQty
                                                    FROM {0}
                                                    WHERE ISNULL(ORDE_ID,'')<>''
                                                    and  FINI_DT>'{1}'
                                                    GROUP BY ORDE_ID
                                                    UNION ALL ";
                                break;
                            // A record counts as good only if none of the 21 listed result columns
                            // equals 2. Any single zero factor makes the whole product zero.
                            case "[velvaria-IOT].dbo.MESS_ELEC":
                                erpSql +=
                                    @"SELECT ORDE_ID as LotNo,CONVERT( DATETIME,STUFF(STUFF(STUFF(STUFF(STUFF(STUFF(MAX(FINI_DT ), 5, 0, '-'), 8, 0, '-'), 11, 0, ' '), 14, 0,':'), 17, 0, ':'),20,0,'.')) AS Mtime,min(ELEC_ID) as StartOnwipId,max(ELEC_ID) as EndOnwipId,'ElectricalMeasurement'  as OpCode,
                                                        '{0}' AS TableName,
                                                        Sum(case when (POIV_C1-2)*(NEIV_C1-2)*(POVV_C1-2)*(NEVV_T1-2)*(NEVV_C1-2)*(PORE_C1-2)*(NERE_C1-2)*(EPRE_C1-2)*(ENRE_C1-2)*(UNDE_CH-2)*(POSI_CH-2)*(POSI_C1-2)*(POSI_C2-2)*(NEGA_CH-2)*(NEGA_C1-2)*(NEGA_C2-2)*(INJE_CH-2)*(PROT_CH-2)*(POLE_CH-2)*(FLAM_CH-2)*(PLAS_CH-2)=0
                                                        then 0
                                                        ELSE 1 end) OkQty
                                                        FROM {0}
                                                        WHERE ISNULL(ORDE_ID,'')<>''
                                                        and  FINI_DT>'{1}'
                                                        GROUP BY ORDE_ID
                                                        UNION ALL ";
                                break;
                            // This family groups by MoCcode, takes MAX of a real datetime Mtime,
                            // and counts Result=1 as good. The cases down to RepeatDetections
                            // differ only in table and OpCode label.
                            case "[taldetro-IOT].dbo.EngravingCode":
                                Org_sContent +=
                                    @"select MoCcode as LotNo,Min(ID) as StartOnwipId,max(ID) as EndOnwipId,'EngravingCode' AS OpCode,
                                                '{0}' AS TableName,
                                                MAX(Mtime) AS Mtime,
                                                sum(case Result when 1 then 1 else 0 end) as OkQty
                                                from {0}
                                                where isnull(MoCcode,'')<>'' AND MTIME>'{1}'
                                                group by MoCcode
                                                 UNION ALL ";
                                break;
                            case "[taldetro-IOT].dbo.Welding":
                                Org_sContent +=
                                    @"select MoCcode as LotNo,Min(ID) as StartOnwipId,max(ID) as EndOnwipId,'Welding' AS OpCode,
                                                '{0}' AS TableName,
                                                MAX(Mtime) AS Mtime,
                                                sum(case Result when 1 then 1 else 0 end) as OkQty
                                                from {0}
                                                where isnull(MoCcode,'')<>''  AND MTIME>'{1}'
                                                group by MoCcode
                                                 UNION ALL ";
                                break;
                            case "[taldetro-IOT].dbo.HeliumDetections":
                                Org_sContent +=
                                    @"select MoCcode as LotNo,Min(ID) as StartOnwipId,max(ID) as EndOnwipId,'HeliumDetections' AS OpCode,
                                                '{0}' AS TableName,
                                                MAX(Mtime) AS Mtime,
                                                sum(case Result when 1 then 1 else 0 end) as OkQty
                                                from {0}
                                                where isnull(MoCcode,'')<>''  AND MTIME>'{1}'
                                                group by MoCcode
                                                 UNION ALL ";
                                break;
                            case "[taldetro-IOT].dbo.ElectricalTest":
                                Org_sContent +=
                                    @"select MoCcode as LotNo,Min(ID) as StartOnwipId,max(ID) as EndOnwipId,'ElectricalMeasurement' AS OpCode,
                                                '{0}' AS TableName,
                                                MAX(Mtime) AS Mtime,
                                                sum(case Result when 1 then 1 else 0 end) as OkQty
                                                from {0}
                                                where isnull(MoCcode,'')<>''  AND MTIME>'{1}'
                                                group by MoCcode
                                                 UNION ALL ";
                                break;
                            // This operation appears only in this family; the first family has no
                            // matching case.
                            case "[taldetro-IOT].dbo.RepeatDetections":

                                Org_sContent +=
                                    @"select MoCcode as LotNo,Min(ID) as StartOnwipId,max(ID) as EndOnwipId,'RepeatDetections' AS OpCode,
                                                '{0}' AS TableName,
                                                MAX(Mtime) AS Mtime,
                                                sum(case Result when 1 then 1 else 0 end) as OkQty
                                                from {0}
                                                where isnull(MoCcode,'')<>''  AND MTIME>'{1}'
                                                group by MoCcode
                                                 UNION ALL ";
                                break;
                            // This family counts every record as good. Its fragment ends without
                            // UNION ALL, and this accumulator is not trimmed below.
                            case "[zhusu-IOT].dbo.zhusu":
                                 zhusu_sContent +=
                                    @"select MoCcode as LotNo,Min(ID) as StartOnwipId,max(ID) as EndOnwipId,'InjectionMolding' AS OpCode,
                                                     '{0}' AS TableName,
                                                    MAX(Mtime) as Mtime,
                                                    count(id) as OkQty
                                                    from {0}
                                                    where isnull(MoCcode,'')<>'' AND Mtime>'{1}'
                                                    group by MoCcode
                                                    ";
                                break;
                        }
                        // Formatting right after each append fills only the fragment just added.
                        // Earlier fragments already had their {0} and {1} replaced, and a table
                        // name or timestamp leaves no braces for the next Format to act on.
                        if (dr_enumKeyValue["dataTableName"].ToString().Contains("[velvaria-IOT]"))
                        {
                            // The watermark is written in the same 17-digit layout as FINI_DT.
                            // That lets the text comparison FINI_DT>'{1}' order values the same
                            // way as the times they encode.
                            erpSql = String.Format(erpSql, dr_enumKeyValue["dataTableName"].ToString(), offset.ToString("yyyyMMddHHmmssfff"));
                        }
                        else if (dr_enumKeyValue["dataTableName"].ToString().Contains("[taldetro-IOT]"))
                        {
                            // These tables compare against datetime Mtime, so the watermark
                            // becomes a standard date-time literal truncated to whole seconds.
                            Org_sContent = String.Format(Org_sContent, dr_enumKeyValue["dataTableName"].ToString(), offset.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else if (dr_enumKeyValue["dataTableName"].ToString().Contains("[zhusu-IOT]"))
                        {
                            zhusu_sContent = String.Format(zhusu_sContent, dr_enumKeyValue["dataTableName"].ToString(),
                                offset.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                    }
                    // Trim with a character array removes any of U, N, I, O, L, A and space from
                    // both ends, which strips the final UNION ALL connector. An accumulator with
                    // no matched tables stays empty and its insert is skipped.
                    erpSql = erpSql.Trim("UNION ALL ".ToCharArray());
                    Org_sContent = Org_sContent.Trim("UNION ALL ".ToCharArray());

                    // Each insert left-joins the highest EndOnwipId already stored for the same
                    // lot, operation and table, and keeps only groups whose EndOnwipId is larger.
                    // With 500 stored, a new group spanning IDs 480 to 520 is inserted, but a
                    // group ending at 500 again is skipped. Rerunning over the same window
                    // therefore adds no copy. New rows get HasOnwip 0, NgQty 0, and CreationTime
                    // equal to the source time.
                    string insertSql = "";
                    if (!string.IsNullOrEmpty(erpSql))
                    insertSql += $@"
                        Insert into LantaviaAutoLotOnWip(TenantId,LotNo,OpCode,OkQty,OnwipDate,HasOnwip,CreationTime,StartOnwipId,EndOnwipId,FromTable,NgQty)
                                              select '{tenantId}',A.LotNo,A.OpCode,A.OkQty,A.MTIME,0,A.MTIME,A.StartOnwipId,A.EndOnwipId,A.TableName,0
                                              from ({erpSql}) A
                                              Left Join (Select Max(EndOnwipId) as EndOnwipId,LotNo,OpCode,FromTable as TableName,TenantId From  LantaviaAutoLotOnWip Where TenantId='{tenantId}' Group by LotNo,OpCode,FromTable,TenantId)B
                                              On A.LotNo=B.LotNo and A.OpCode=B.OpCode and a.TableName=b.TableName 
                                              Where A.EndOnwipId>IsNull(B.EndOnwipId,'0')
                                              ";
                    if (!string.IsNullOrEmpty(Org_sContent))
                    insertSql += $@"
                        Insert into LantaviaAutoLotOnWip(TenantId,LotNo,OpCode,OkQty,OnwipDate,HasOnwip,CreationTime,StartOnwipId,EndOnwipId,FromTable,NgQty)
                                              select '{tenantId}',A.LotNo,A.OpCode,A.OkQty,A.MTIME,0,A.MTIME,A.StartOnwipId,A.EndOnwipId,A.TableName,0
                                              from ({Org_sContent}) A
                                              Left Join (Select Max(EndOnwipId) as EndOnwipId,LotNo,OpCode,FromTable as TableName,TenantId From  LantaviaAutoLotOnWip Where TenantId='{tenantId}' Group by LotNo,OpCode,FromTable,TenantId)B
                                              On A.LotNo=B.LotNo and A.OpCode=B.OpCode and a.TableName=b.TableName 
                                              Where A.EndOnwipId>IsNull(B.EndOnwipId,'0')
                                              ";
                    if (!string.IsNullOrEmpty(zhusu_sContent))
                    insertSql += $@"
                        Insert into LantaviaAutoLotOnWip(TenantId,LotNo,OpCode,OkQty,OnwipDate,HasOnwip,CreationTime,StartOnwipId,EndOnwipId,FromTable,NgQty)
                                              select '{tenantId}',A.LotNo,A.OpCode,A.OkQty,A.MTIME,0,A.MTIME,A.StartOnwipId,A.EndOnwipId,A.TableName,0
                                              from ({zhusu_sContent}) A
                                               Left Join (Select Max(EndOnwipId) as EndOnwipId,LotNo,OpCode,FromTable as TableName,TenantId From  LantaviaAutoLotOnWip Where TenantId='{tenantId}' Group by LotNo,OpCode,FromTable,TenantId)B
                                              On A.LotNo=B.LotNo and A.OpCode=B.OpCode and a.TableName=b.TableName 
                                              Where A.EndOnwipId>IsNull(B.EndOnwipId,'0')";
                    log.Info(insertSql);
                    // When no configured table matched a case, insertSql stays empty and nothing
                    // is sent.
                    if (!string.IsNullOrEmpty(insertSql))
                        LANTAVIAHelper.ExecuteDate(connectionString, insertSql);
                    #endregion
                    #region 报工
                    // Selects every pending row of the tenant with its lot, order, route step and
                    // start record. It also fetches the previous route step, meaning the highest
                    // OpSeq below the current one. Missing matches come back NULL and are caught
                    // by the checks below. Rows are ordered by lot and then step, so earlier
                    // operations of a lot are handled first.
                    string sql = $@"
                            
                           Select A.LotNo,A.OpCode,A.OkQty,A.NgQty,OnwipDate,isnull(OP.OpSeq,0) as OpSeq,ParallelOp,OpControlSeq,A.ID,LOT.LotNo as MesLotNo,MO.ID  AS MOID,MO.SegCode,MO.ItemCode,Mo.MoCode,
                           --Dis.ID AS DisId,DIS.DispatchUserId,DIS.DispatchUserName,DIS.DispatchEqpCode as EqpCode,Eqp.SsCode,STYPE.ShiftTypeCode,
                           Lot.LotQty,MaxOpSeq,op.RouteCode,
                          (select OPCODE FROM ICSMOROUTE2OP WHERE MOCODE=mo.MOCODE AND TENANTID=A.TENANTID AND ROUTECODE=OP.ROUTECODE AND OPSEQ=(select max(opseq) from ICSMOROUTE2OP beforeOp where beforeOp.MOCODE=MO.MOCODE AND beforeOp.OPSEQ<OP.OpSeq AND beforeOp.ROUTECODE=OP.ROUTECODE AND beforeOp.TENANTID=A.TENANTID)) AS BeforeOP,
                          (select ParallelOp FROM ICSMOROUTE2OP WHERE MOCODE=MO.MOCODE AND TENANTID=A.TENANTID AND ROUTECODE=OP.ROUTECODE AND OPSEQ=(select max(opseq) from ICSMOROUTE2OP beforeOp where beforeOp.MOCODE=MO.MOCODE AND beforeOp.OPSEQ<OP.OpSeq AND beforeOp.ROUTECODE=OP.ROUTECODE AND beforeOp.TENANTID=A.TENANTID)) AS BeforeParallelOp,
                           onwip.Id as onwipId
                           from LantaviaAutoLotOnWip  A
                           LEFT JOIN ICSMO2LOT LOT ON LOT.LotNo=A.LotNo AND LOT.TENANTID=A.TenantId
                           LEFT JOIN ICSMO mo  on MO.MoCode=Lot.MoCode and mo.TenantId=a.TenantId AND MO.MoSeq=LOT.MoSeq AND MO.MoSeq=LOT.MoSeq
                           LEFT JOIN ICSMOROUTE2OP OP ON OP.MOCODE=mo.MOCODE and OP.TenantId=a.TenantId AND OP.OPCODE=A.OPCODE  AND OP.MOSEQ=LOT.MOSEQ
                           --LEFT JOIN LantaviaMoDispatching Dis on Dis.Mocode=MO.Mocode and Lot.Lotno=dis.Lotno and Dis.TenantId=a.TenantId
                           LEFT JOIN (SELECT MAX(opseq) MaxOpSeq,MoCode,RouteCode,TenantId from ICSMOROUTE2OP GROUP BY MOCODE,ROUTECODE,TENANTID) MaxOP ON MaxOP.MOCODE=MO.MOCODE AND MaxOP.ROUTECODE=OP.ROUTECODE AND MaxOP.TENANTID=A.TENANTID
                           --LEFT JOIN ICSEQUIPMENT EQP ON EQP.EQPCODE=DIS.DispatchEqpCode
                           --LEFT JOIN ICSSS SS ON SS.SSCODE=EQP.SSCODE AND EQP.TENANTID=SS.TENANTID
                           --LEFT JOIN ICSSHIFTTYPE STYPE ON STYPE.ID=SS.SHIFTTYPEID and STYPE.TENANTID=SS.TENANTID
                           --LEFT JOIN ICSSHIFT SHIFT ON SHIFT.SHIFTTYPEID=STYPE.ID 
                           LEFT JOIN LantaviaLotOnWip  onwip on onwip.LotNo=a.LotNo and onwip.TenantId=a.TenantId and Onwip.OpCode=a.OpCode
                           Where HasOnwip='0' and a.tenantid='{tenantId}'
                           Order by a.LotNo,isnull(OP.OpSeq,0)";

                    DataTable dt = LANTAVIAHelper.ExecuteTable(connectionString, sql);
                    string content = "";
                    #region 报工
                    // A row that fails a check only adds a line to content and keeps HasOnwip 0.
                    // It is re-examined on every later run until it passes.
                    foreach (DataRow row in dt.Rows)
                    {
                        string lotNo = row["LotNo"].ToString();
                        string tlotNo = row["MesLotNo"].ToString();

                        string moCode = row["MoCode"].ToString();
                        string opCode = row["OpCode"].ToString();
                        string routeCode = row["RouteCode"].ToString();
                        string itemCode = row["ItemCode"].ToString();
                        // Source good count for this group, posted as @OkQty and added to the
                        // running totals.
                        decimal okQty = Convert.ToDecimal(row["OkQty"]);

                        // lotStatus is passed as @LotStatus and written to Action, ActionResult
                        // and the simulation ACTIONList. collectStatus and bool_lastOp reach the
                        // SQL only inside comment lines.
                        string lotStatus = "Good";
                        string collectStatus = "Begin";
                        string bool_lastOp = "N";
                        // The source time is reformatted as text and used as both BeginTime and
                        // EndTime of the new detail row.
                        string onwipDate = Convert.ToDateTime(row["OnwipDate"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                        string beforeOp = row["BeforeOP"].ToString();
                        // An empty BeforeOP means no step with a lower OpSeq exists on the route.
                        // Such a step is limited by the lot quantity instead of a previous step's
                        // good count.
                        bool isFirstOp = string.IsNullOrEmpty(beforeOp);
                        string beforeParallelOp = row["BeforeParallelOp"].ToString();
                        string parallelOp = row["ParallelOp"].ToString();
                        string onwipId = row["onwipId"].ToString();
                        string autoOnwipId = row["Id"].ToString();
                        // Checks run in order and the first failure decides the message: the lot
                        // is unknown, the work order is missing, the operation is not on the route
                        // (OpSeq defaulted to 0), or the operation has not started.
                        if (string.IsNullOrEmpty(tlotNo))
                        {
                            content += "流转单;" + lotNo + "在Mes系统中不存在!" + (char)13 + (char)10;
                        }
                        else if (string.IsNullOrEmpty(row["MoCode"].ToString()))
                        {
                            content += "流转单;" + lotNo + "对应的工单信息获取失败!" + (char)13 + (char)10;
                        }
                        else if (row["OpSeq"].ToString() == "0")
                        {
                            content += "工单;" + moCode + " 工艺路线没有关联工序:" + row["OpCode"].ToString() + "!" + (char)13 + (char)10;
                        }
                        else if (string.IsNullOrEmpty(onwipId))
                        {
                            content += "流转单;" + lotNo + ",工序:" + opCode + "还未开工!" + (char)13 + (char)10;
                        }
                        else
                        {
                            #region 判断完工数是否超上道工序总良品数

                            // Sums the current, non-history detail rows for this lot and operation
                            // together with their NG totals from LantaviaLotEcData. It also reads
                            // the start record's collect status and the previous operation's
                            // current good quantity.
                            sql = @"select A.LotNo,A.OpCode,Max(A.LotQty) as LotQty,sum(isnull(B.NgQty,0)) as NGQty,sum(a.GoodQty) as GoodQty,
								Max(onwip.CollectStatus) as CollectStatus,
								IsNull((select sum(GoodQty) as GoodQty From  LantaviaLotOnWipDetail WHERE  IsHistory='N' AND LOTNO=@LotNo AND OPCODE=@BeforeOp AND TenantId=@TenantId ),0) AS BeforeGoodQty
								from LantaviaLotOnWipDetail A
								Left  Join  (select DetailId,sum(NgQty) as NgQty from LantaviaLotEcData group by DetailId) B ON A.Id=B.DetailId
								Left  Join LantaviaLotOnWip onwip on onwip.LotNo=a.LotNo and onwip.OpCode=a.OpCode and onwip.TenantId=a.TenantId
								Where a.IsHistory='N'  AND A.LOTNO=@LotNo AND A.OPCODE=@OpCode AND A.TenantId=@TenantId
								Group by a.LotNo,a.OpCode";
                            // Rows[0] expects the grouped query to return a row. With no current
                            // detail rows it throws, and the outer catch then ends this tenant's
                            // remaining rows and every later tenant.
                            DataRow onwipTable = QueryTable(connectionString, sql,
                                new SqlParameter("@LotNo", lotNo),
                                new SqlParameter("@BeforeOp", beforeOp),
                                new SqlParameter("@OpCode", opCode),
                                new SqlParameter("@TenantId", tenantId)).Rows[0];
                            decimal lotQty = Convert.ToDecimal(onwipTable["LotQty"]);
                            decimal goodQty = Convert.ToDecimal(onwipTable["GoodQty"]);
                            decimal ngQty = Convert.ToDecimal(onwipTable["NGQty"]);
                            // For the first operation the limit is the lot quantity; otherwise it
                            // is the previous operation's summed good quantity.
                            decimal beforeOpGoodQty = isFirstOp ? lotQty : Convert.ToDecimal(onwipTable["BeforeGoodQty"]);
                            string onwipCollectStatus = onwipTable["CollectStatus"].ToString();
                            // This is the quantity still available after this report. For example,
                            // previous good 100, already good 60, NG 5 and a new OkQty of 30 gives
                            // 5, so the report is posted. A new OkQty of 40 gives -5, and the
                            // report is refused.
                            decimal completeableQty = beforeOpGoodQty - goodQty - ngQty - okQty;
                            // A start record already marked End takes priority over the quantity
                            // check.
                            if (onwipCollectStatus == "End")
                            {
                                content += "流转单;" + lotNo + ",工序:" + opCode + "已完工!" + (char)13 + (char)10;
                            }
                            else if (completeableQty < 0)
                            {
                                content += "流转单;" + lotNo + ",工序:" + opCode + "剩余可采集数量不足!" + (char)13 + (char)10;
                            }
                            else
                            {
                                #endregion
                                #region 插入IcsLotOnWipDetail
                                // Creates a new detail row by copying the one with the highest Seq
                                // for this lot and operation. The copy gets Seq+1, GoodQty and
                                // CollectQty equal to OkQty, NGQty 0 and status End. If no such
                                // row exists, this statement inserts nothing.
                                sql = @"      
                                        Insert into icslotonwipdetail(TenantId, LotNo, LotSeq, MoCode, MoSeq, TLotNo, TLotSeq, SLotNo, SLotSeq, Seq, ModelCode, ItemCode, LotQty, GoodQty, NGQty, CollectQty, LotStatus, ShiftTypeCode, ShiftCode, TpCode, OpCode, RouteCode, 
SegCode, SSCode, McCode, ResCode, EqpCode, CrewCode, ShiftDay, Action, ActionResult, NGTimes, CollectStatus, BeginUserId, EndUserId, BeginTime, EndTime, Processed,CreationTime, CreatorUserId, CreatorUserName, CollectForm, IsHistory)
                                        SELECT A.TENANTID,A.LOTNO,A.LotSeq,A.MOCODE,A.MoSeq,A.LOTNO,A.LotSeq,A.LOTNO,a.LotSeq,A.SEQ+1,NULL,A.ITEMCODE,A.LOTQTY,@OkQty,'0',@OkQty,'lotstatus_use',A.ShiftTypeCode,A.SHIFTCODE,A.TPCODE,A.OPCODE,A.ROUTECODE,
                                        A.SEGCODE,A.SSCODE,A.MCCODE,A.RESCODE,A.EQPCODE,A.CREWCODE,A.SHIFTDAY,@LotStatus,@LotStatus,A.NGTIMES,'End',@UserName,@UserName,@OnwipDate,@OnwipDate,'Y',getdate(),@UserId,@UserName,A.CollectForm,'N'
                                        FROM ICSLOTONWIPDETAIL A WHERE A.LOTNO=@LotNo AND A.OPCODE=@OpCode AND A.TENANTID=@TenantId AND A.SEQ=(SELECT MAX(SEQ) FROM ICSLOTONWIPDETAIL WHERE ICSLOTONWIPDETAIL.LOTNO=A.LOTNO AND ICSLOTONWIPDETAIL.OPCODE=A.OPCODE AND ICSLOTONWIPDETAIL.TENANTID=A.TENANTID)
                                      
                                        ";
                                #endregion
                                #region 更新数量
                                // Adds this report's quantity to the running good count on the
                                // operation's start record.
                                sql += $@"update ICSLOTONWIP   
                                              SET 
                                              --CollectStatus='{collectStatus}',
                                              GoodQty=GoodQty+@OkQty,LASTMODIFICATIONTIME=GETDATE(),LASTMODIFIERUSERID=@UserId
                                              WHERE LOTNO=@LotNo AND OPCODE=@OpCode AND TENANTID=@TenantId
                                              ";

                                //仿真工单表
                                sql += $@" UPDATE A
                                                SET A.GoodQty=B.GOODQTY,A.NGQTY=B.NGQTY,A.ACTIONList=ISNULL(A.ACTIONList+',','')+@LotStatus,A.OPCODE=@OpCode,
                                                 --A.ENDDATE=CASE WHEN '{bool_lastOp}'='Y' THEN GETDATE ELSE NULL END,A.isCom='{bool_lastOp}',A.COLLECTSTATUS=B.COLLECTSTATUS,
                                                 A.EQPCODE=C.EQPCODE,A.SEQ=C.SEQ,A.LASTMODIFICATIONTIME=B.LASTMODIFICATIONTIME,A.LASTMODIFIERUSERID=B.LASTMODIFIERUSERID,A.LASTMODIFIERUSERNAME=B.LASTMODIFIERUSERNAME
                                                 FROM ICSLOTSIMULATION A
                                                 LEFT JOIN ICSLOTONWIP B ON A.LOTNO=B.LOTNO AND B.OPCODE=@OpCode AND A.TENANTID=B.TENANTID
                                                 LEFT JOIN ICSLOTONWIPDETAIL C  ON C.LOTNO=A.LOTNO AND C.OPCODE=B.OPCODE  AND C.TENANTID=@TenantId AND C.SEQ=(SELECT MAX(SEQ) FROM ICSLOTONWIPDETAIL WHERE ICSLOTONWIPDETAIL.LOTNO=C.LOTNO AND ICSLOTONWIPDETAIL.OPCODE=C.OPCODE AND ICSLOTONWIPDETAIL.TENANTID=C.TENANTID)
                                                 WHERE A.TENANTID=@TenantId AND A.LOTNO=@LotNo
                                                ";
                                //仿真报工表
                                sql += $@" UPDATE A
                                                SET A.GoodQty=B.GOODQTY,A.NGQTY=B.NGQTY,A.ACTIONList=ISNULL(A.ACTIONList+',','')+@LotStatus,A.OPCODE=@OpCode,
                                                 -- A.ENDDATE=CASE WHEN '{bool_lastOp}'='Y' THEN GETDATE() ELSE NULL END,A.COLLECTSTATUS=B.COLLECTSTATUS,A.isCom='{bool_lastOp}',
                                                 A.EQPCODE=C.EQPCODE,A.SEQ=C.SEQ,A.LASTMODIFICATIONTIME=B.LASTMODIFICATIONTIME,A.LASTMODIFIERUSERID=B.LASTMODIFIERUSERID,A.LASTMODIFIERUSERNAME=B.LASTMODIFIERUSERNAME
                                                 FROM ICSLOTSIMULATIONReport A
                                                 LEFT JOIN ICSLOTONWIP B ON A.LOTNO=B.LOTNO AND B.OPCODE=@OpCode AND A.TENANTID=B.TENANTID
                                                 LEFT JOIN ICSLOTONWIPDETAIL C  ON C.LOTNO=A.LOTNO AND C.OPCODE=B.OPCODE  AND C.TENANTID=@TenantId AND C.SEQ=(SELECT MAX(SEQ) FROM ICSLOTONWIPDETAIL WHERE ICSLOTONWIPDETAIL.LOTNO=C.LOTNO AND ICSLOTONWIPDETAIL.OPCODE=C.OPCODE AND ICSLOTONWIPDETAIL.TENANTID=C.TENANTID)
                                                 WHERE A.TENANTID=@TenantId AND A.LOTNO=@LotNo
                                                ";
                                #endregion
                                // Marks the source row done inside the same transaction. If any
                                // earlier statement fails, the row stays pending for the next run.
                                sql += @" Update LantaviaAutoLotOnWip Set HasOnwip='1' Where Id=@AutoOnwipId";
                                ExecuteBatch(connectionString, sql,
                                    new SqlParameter("@OkQty", okQty),
                                    new SqlParameter("@LotStatus", lotStatus),
                                    new SqlParameter("@UserName", userName),
                                    new SqlParameter("@OnwipDate", onwipDate),
                                    new SqlParameter("@UserId", userId),
                                    new SqlParameter("@LotNo", lotNo),
                                    new SqlParameter("@OpCode", opCode),
                                    new SqlParameter("@TenantId", tenantId),
                                    new SqlParameter("@AutoOnwipId", autoOnwipId));
                            }
                        }
                    }
                    // Messages from every row that failed a check are logged together once per
                    // tenant.
                    if (!string.IsNullOrEmpty(content))
                    {
                        log.Info(content);
                    }
                    #endregion
                    #endregion
                    #region 记录工单报工数据进集市的时间
                    //记录数据进集市的时间，报工数据可以被集市查询到的最近一次的时间
                    string newesTimesql = "Select Max(OnwipDate) as NewestDate,FromTable from LantaviaAutoLotOnWip Where TenantId=@TenantId Group by FromTable";
                    // The maximum OnwipDate per source table, over all stored rows of the tenant,
                    // becomes that table's next watermark. Later records of a lot already captured
                    // are still kept apart by the EndOnwipId join.
                    DataTable newestTable = LANTAVIAHelper.ExecuteTable(connectionString, newesTimesql, new SqlParameter("@TenantId", tenantId));
                    foreach (DataRow dd in newestTable.Rows)
                    {
                        string fromTable = dd["FromTable"].ToString();
                        // Only tables that have stored rows appear in this result, so a table with
                        // none keeps its previous watermark.
                        DateTime newestDate = DateTime.Parse(dd["NewestDate"].ToString());
                        LANTAVIAHelper.UpdateTime(connectionString, nameSpace, jobName + "-" + fromTable, tenantId, newestDate);
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Fill opens and closes the connection itself, so no explicit Open is needed. Parameters
        /// are attached before filling.
        /// </summary>
        private static DataTable QueryTable(string connectionString, string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                cmd.Parameters.AddRange(parameters);
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        /// <summary>
        /// Runs the whole statement batch as one command in one transaction. If ExecuteNonQuery
        /// throws, Commit is skipped, and disposing the uncommitted transaction rolls back every
        /// statement in the batch.
        /// </summary>
        private static void ExecuteBatch(string connectionString, string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                using (SqlCommand cmd = new SqlCommand(sql, conn, tran))
                {
                    cmd.Parameters.AddRange(parameters);
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                }
            }
        }
    }
}
