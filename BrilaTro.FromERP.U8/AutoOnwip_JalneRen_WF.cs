/*
 * Turns network-test results stored in a MySQL table into lot work-in-process records in SQL
 * Server for the first tenant that GetERPDB returns. Since a stored watermark, it reads the latest
 * result per serial on lines starting with hb, maps order codes such as ABC+0002 to an order and
 * sequence, and loads those orders' lots and route operations in one query. Each record then
 * becomes one SQL batch that checks preconditions, binds the serial to its lot, updates or creates
 * simulation and on-wip rows, writes a detail row and, for a failure, a repair record. Rejections
 * are remembered per serial or order so later records can be skipped, and the watermark then moves
 * to the newest record read.
 */
using MySql.Data.MySqlClient;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class AutoOnwip_JalneRen_WF : IJob
    {
        /// <summary>
        /// Static, so overlapping scheduler triggers run one after another.
        /// </summary>
        static object key = new object();
        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; exceptions are logged, not rethrown.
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
            catch (Exception ee)
            {
                log.Error(ee.ToString());
            }
        }

        /// <summary>
        /// Per-record failures are caught inside the loop, so later records still run. A failure
        /// before the loop ends the pass without moving the watermark.
        /// </summary>
        public void Execute()
        {
            try
            {
                #region 自动启动没有定义引擎,在自动任务里面直接定义
                string connectString = LANTAVIAHelper.GetConnectString();//连接字符串
                #endregion
                string domainName = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(connectString);
                // Connection string for the MySQL source, read from configuration under this key.
                var conHB = LANTAVIAHelper.GetConfigString("JalneRenWFMysql");

                string tenantID = dt.Rows[0]["TenantId"].ToString();
                string tenantCode = dt.Rows[0]["TenantCode"].ToString();

                string serviceCode = this.GetType().Name + tenantCode;
                // Last processed test time for this tenant's job key; the query below takes only
                // records strictly later than it.
                var time = LANTAVIAHelper.GetTime(connectString, domainName, serviceCode, tenantID);
                //当前服务器时间
                DateTime serviceTime = LANTAVIAHelper.GetServiceTime(connectString);


                // Raises an earlier watermark to a fixed floor, so history before that point is
                // never read.
                if (time < Convert.ToDateTime("2025-04-01  00:00:00"))

                {
                    time = Convert.ToDateTime("2025-04-01  00:00:00");
                }

                //查询符合要求的记录
                string sql_get_trans = $@"
select   mes_user_id as UserCode,mes_id as Id,UPPER(mes_line) as LineCode,UPPER(mes_qr_sn) as LotNo,mes_timestamp as OnwipDate,UPPER(mes_lot_no) as MoCode,UPPER(mes_instrument_serial) as EqpCode,mes_result as result
from mes
 JOIN 
(select mes_qr_sn as lotno,max(mes_timestamp) as OnwipDate
from mes
where  mes_result in (0,256,512,768)
and mes_timestamp>'{time}' and mes_line like 'hb%' and mes_lot_no like '%+%' 
group by mes_qr_sn
) B ON  mes.mes_qr_sn=B.LOTNO AND mes.mes_timestamp=B.OnwipDate
where  mes.mes_result in (0,256,512,768)
and mes.mes_timestamp>'{time}' and mes.mes_line like 'hb%' and mes.mes_lot_no like '%+%' 
ORDER BY mes_timestamp ";
                // Returns, for each serial, the record(s) at its latest timestamp among results 0,
                // 256, 512 and 768 after the watermark, on lines beginning with hb and with a + in
                // the lot number. Serial, line, order and equipment come back upper-cased. Two
                // records of one serial that share the maximum timestamp both come back, and rows
                // are ordered by time.
                DataTable dtData = LANTAVIAHelper.ExecuteQueryMySql(sql_get_trans, conHB).Tables[0];



                // No new records: the method returns early and the watermark stays unchanged.
                if (dtData.Rows.Count <= 0)
                {
                    log.Info("未获取到数据");

                    return;
                }
                // Distinct order codes, used only to limit the SQL Server lookup below.
                List<string> WFMoCodes = dtData.AsEnumerable().Select(a => a["MoCode"].ToString().ToUpper()).Distinct().ToList();
                List<string> moCodeArray = new List<string>();
                // Converts ABC+0002 to 'ABC-2'. The part after + is parsed as an integer, which
                // drops leading zeros, to match MoCode+'-'+MoSeq in SQL Server. A non-numeric
                // suffix is skipped, and the + filter in the MySQL query guarantees that index 1
                // exists.
                WFMoCodes.ForEach(moCode =>
                {
                    int seq;
                    if (!int.TryParse(moCode.Split('+')[1], out seq)) return;
                    string MoSeq = seq.ToString();
                    string item = "'" + EscapeSqlText(moCode.Split('+')[0]) + "-" + MoSeq + "'";
                    moCodeArray.Add(item);
                });
                // With no parsable codes, IN (NULL) keeps the SQL valid but matches nothing, so
                // every record then fails its order lookup.
                if (moCodeArray.Count == 0) moCodeArray.Add("NULL");
                string moCodeStr = string.Join(",", moCodeArray);
                //存储测试中变量 获取所有关联的批次的工单工艺信息
                string sql_get_moInfo = $@"with MoRoute2op
as(
SELECT ROW_NUMBER() over(partition by mocode, routecode, a.tenantid,a.Moseq order by a.opseq) Rn,Mocode,MoSeq,RouteCode,a.TenantId,a.OpCode,b.OpName,A.OpSeq FROM LantaviaMoRoute2Op a
left join LantaviaOp b on a.OpCode = b.OPCode and a.TenantId = b.TenantId
Where a.MoCode+'-'+CAST(a.MoSeq AS nvarchar) in ({moCodeStr}) and a.TenantId='{tenantID}' and a.OpControl<>'00001000'
)
select a.LotNo,a.LotQty,a.MoCode,a.MoSeq, c.OpCode,c.OPName,c.OpSeq,a.MoId,b.ItemCode,C.RouteCode,b.segCode,inv.ItemMainCategoryCode,c.Rn as OpRn from icsmo2lot a
left join lantaviaMo b on  a.MoCode=b.MoCode and a.MoSeq=b.MoSeq
left join LantaviaInventory inv on inv.Itemcode=b.ItemCode and inv.tenantid=b.tenantid
left join MoRoute2op c on c.MoCode = a.MoCode  and a.MoSeq = c.MoSeq and a.TenantId = c.TenantId 
Where a.MoCode+'-'+CAST(a.MoSeq AS nvarchar) in ({moCodeStr}) and a.TenantId='{tenantID}'";
                // Gives one row per lot of each order, crossed with the route's operations but
                // excluding OpControl 00001000. OpRn numbers those operations from 1 by OpSeq
                // within an order, sequence and route, and decides below whether a record is at
                // the first operation or a later one.
                DataTable dtMoMsg = LANTAVIAHelper.ExecuteTable(connectString, sql_get_moInfo);

                //订单信息异常工单
                List<Tuple<string, string>> snMessages = new List<Tuple<string, string>>();
                // Orders and serials rejected earlier in this pass. Later records of a listed
                // order or serial are skipped without touching the database.
                List<Tuple<string, string>> WFMoCodeMessages = new List<Tuple<string, string>>();
                //遍历工单
                foreach (DataRow dr_Data in dtData.Rows)
                {
                    #region 1.获取数据
                    string WFMoCode = dr_Data["MoCode"].ToString();
                    // Escaped because it is spliced into SQL literals; the skip list stores and
                    // compares this escaped form.
                    string sn = EscapeSqlText(dr_Data["LotNo"].ToString());
                    // Exactly one of GoodQty and NgQty becomes 1 below. IsNG follows NgQty and is
                    // written as NGTimes.
                    Int32 GoodQty = 0;
                    Int32 NgQty = 0;
                    Int32 IsNG = 0;

                    var ErrorOnep = WFMoCodeMessages.FirstOrDefault(a => a.Item1 == WFMoCode);
                    var ErrorWFlot = snMessages.FirstOrDefault(a => a.Item1 == sn);
                    // If either list matches, the record is skipped silently.
                    if (ErrorOnep == null && ErrorWFlot == null)
                    {
                        try
                        {
                            // Codes with more than one + are rejected here, even though the
                            // IN-list step above used their first two parts. The message begins
                            // with 工单, so the whole order is skipped for the rest of the pass.
                            if (WFMoCode.Split('+').Count() != 2)
                            {
                                throw new Exception("工单:" + WFMoCode + "格式不正确,已跳过该工单数据");
                            }
                            string MoCode = WFMoCode.Split('+')[0];
                            // Leading zeros are trimmed so the text matches MoSeq from SQL Server,
                            // e.g. 0002 becomes 2.
                            string MoSeq = WFMoCode.Split('+')[1].TrimStart('0');
                            // This order's lot-operation rows; an empty set means the order was
                            // not found in SQL Server.
                            var moMsg_Rows = dtMoMsg.AsEnumerable().Where(a => a["MoCode"].ToString() == MoCode && a["MoSeq"].ToString() == MoSeq).ToList();
                            if (moMsg_Rows.Count() <= 0)
                            {
                                throw new Exception("工单:" + WFMoCode + "对应的产品跟踪单号获取失败,已跳过该工单数据");
                            }
                            // Picks the first row whose operation name contains 网测 or its
                            // traditional form 網測. That row fixes the lot, operation, item, route
                            // and OpRn used for this record.
                            var moMsg_Row = moMsg_Rows.Where(a => a["OPName"].ToString().Contains("网测") || a["OPName"].ToString().Contains("網測")).FirstOrDefault();
                            if (moMsg_Row == null)
                            {
                                throw new Exception("工单:" + WFMoCode + "的网分工序信息查询失败,已跳过该工单数据");
                            }

                            string OpCollectTime = EscapeSqlText(dr_Data["OnwipDate"].ToString());
                            string eqpCode = EscapeSqlText(dr_Data["EqpCode"].ToString());
                            // Takes the text after the first hyphen, so HB-L01 becomes L01;
                            // without a hyphen the whole code is used.
                            string LineCode = EscapeSqlText(dr_Data["LineCode"].ToString().Contains("-") ? dr_Data["LineCode"].ToString().Split('-')[1].ToUpper() : dr_Data["LineCode"].ToString().ToUpper());
                            // Result 0 counts as one good unit. 256, 512 or 768 count as one NG
                            // unit and set IsNG, which also triggers the repair record below.
                            string IsTs = dr_Data["result"].ToString() == "0" ? "Good" : "NG";
                            if (IsTs == "Good")
                            {
                                GoodQty = 1;
                            }
                            else
                            {
                                NgQty = 1;
                                IsNG = 1;
                            }
                            string BeginUserId = EscapeSqlText(dr_Data["UserCode"].ToString());
                            string Moid = moMsg_Row["MoId"].ToString();
                            string TLotNo = moMsg_Row["LotNo"].ToString();
                            decimal LotQty = Convert.ToDecimal(moMsg_Row["LotQty"]);
                            string OpCode = moMsg_Row["OpCode"].ToString();
                            string OpName = moMsg_Row["OpName"].ToString();
                            string Itemcode = moMsg_Row["ItemCode"].ToString();
                            string RouteCode = moMsg_Row["RouteCode"].ToString();
                            string SegCode = moMsg_Row["segCode"].ToString();
                            string ItemMainCategoryCode = moMsg_Row["ItemMainCategoryCode"].ToString();
                            string OpSeq = moMsg_Row["OpSeq"].ToString();
                            string OpRn = moMsg_Row["OpRn"].ToString();
                            string Frombulingopcode = "";

                            // For a later operation, the previous one is the row with the highest
                            // OpRn below the current one; e.g. OpRn 3 finds the row with OpRn 2.
                            if (OpRn != "1")//查找上工序
                            {
                                var LastOp = moMsg_Rows.Where(a => ConvertExt.ToDecimal(a["OpRn"]) < ConvertExt.ToDecimal(moMsg_Row["OpRn"])).OrderByDescending(a => ConvertExt.ToDecimal(a["OpRn"])).FirstOrDefault();
                                Frombulingopcode = LastOp["OpCode"].ToString();
                                string FromOpSeq = LastOp["OpSeq"].ToString();
                            }
                            var nextOps = moMsg_Rows.Where(a => ConvertExt.ToDecimal(a["OpRn"]) > ConvertExt.ToDecimal(moMsg_Row["OpRn"]));
                            if (nextOps != null)
                            {
                                var count = nextOps.Count();

                            }

                            // Local machine time, used for creation and modification stamps;
                            // OpCollectTime is the test time.
                            string collectTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            // Month and week of the processing time, not the test time, stored on
                            // the repair record.
                            int FrmMonth = DateTime.Now.Month;
                            // Week of year with weeks starting on Monday. Under the FirstDay rule,
                            // week 1 starts on 1 January and ends before the first Monday.
                            int FrmWeek = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);

                            #endregion

                            // Precondition checks that open every batch, ahead of all writes. They
                            // reject a serial already reported at this operation, an ended lot
                            // operation, a serial in unfinished repair, or a lot whose good
                            // quantity has reached LotQty. NOT applies to the LIKE: if the
                            // dispatched line codes are L01,L02 and the line is L03, an error row
                            // is written and the order is rejected, and a lot with no dispatch
                            // rows is rejected the same way. Each message begins with SN or 工单,
                            // which the catch block uses to decide what to skip.
                            var sql_execute_huansuan = $@"if(Exists(select id from LantaviaLotOnWipDetail   Where Lotno='{TLotNo}' and OpCode='{OpCode}' and SLotNo='{sn}' and isnull(IsAbandoned,'')=''))
                                                RAISERROR('SN:{sn} 网分工序已报工!已跳过该数据', 18, 1);

                                              if(Exists(select id from LantaviaLotOnWip   Where Lotno='{TLotNo}' and OpCode='{OpCode}' and CollectStatus='End' ))
                                                RAISERROR('工单:{WFMoCode},批次:{TLotNo},工序:{OpCode}已报工结束!已跳过该工单数据', 18, 1);                  
                            
                                             if(Exists(select id from LantaviaTS Where SLotNo='{sn}' AND LotNo='{TLotNo}' and TsStatus<>'tsstatus_reflow' and  TsStatus<>'tsstatus_scrap'))
                                                 RAISERROR('SN:{sn} 正在不良维修中!已跳过该数据', 18, 1);

                                              if(
                                                 (select Sum(GoodQty) from LantaviaLotOnWipDetail where  LotNo='{TLotNo}'  and OpCode='{OpCode}' and CollectStatus='End'  and isnull(IsAbandoned,'')='' )>=  {LotQty}
                                                 )
                                                 RAISERROR('工单:{WFMoCode},批次:{TLotNo},工序:{OpCode} 的可流转数量已超过该批次数量,已跳过该工单数据!', 18, 1);

                                               if(Not IsNull((Select STRING_AGG(DispatchSSCode,',') AS SsCode From LantaviaMoDispatching
                                                Where LotNo='{TLotNo}'),'')  COLLATE SQL_Latin1_General_CP1_CS_AS  like '%{LineCode}%')
                                                Begin
                                                Insert into LantaviaWFErrorOnwip(LotNo,OpCode,OnwipDate,MoCode,MoSeq,Sn,TenantId,CreationTime,CreatorUserId,CreatorUserName,GoodQty,NgQty,SsCode) Values('{TLotNo}','{OpCode}','{OpCollectTime}','{MoCode}',{MoSeq},'{sn}','{tenantID}','{collectTime}','{"job"}','{"job"}',{GoodQty},{NgQty},'{LineCode}')
                                                RAISERROR('工单:{WFMoCode},批次:{TLotNo},工序:{OpCode} 的产线信息:{LineCode}不正确,已记录该异常数据!', 18, 1);
                                                End
                                             ";

                            // First operation: bind the serial to the lot, then create or advance
                            // the lot's records at this operation.
                            if (OpRn == "1")//首道工序只绑定SN和生成工工艺采集记录
                            {
                                // Binds the serial to the lot once per tenant; later tests of the
                                // same serial leave the binding untouched.
                                var sql_bindLotSn = $@"  
                                            if(not exists(select id from LantaviaMoLot2Sn where Sn='{sn}' and tenantId='{tenantID}'))
                                            Insert  into LantaviaMoLot2Sn (SN,MoId,MoCode,MoSeq,LotNo,IsAbandon,TenantId,CreationTime,CreatorUserId,CreatorUserName)
                                             values('{sn}','{Moid}','{MoCode}',{MoSeq},'{TLotNo}','N','{tenantID}','{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}','job','job')
                                    ";
                                // Runs before the inserts in the same batch. For the first serial
                                // at this operation no rows exist yet, so nothing is incremented
                                // and the inserts below seed the counts from this record, e.g.
                                // GoodQty 1. Each later serial adds its GoodQty or NgQty here.
                                var sql_lotModel = $@"if(exists(select id from LantaviaLotSimulation Where LotNo='{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}')) 
                                               Begin
                                               update LantaviaLotSimulation set GoodQty=GoodQty+{GoodQty},NgQty=NgQty+{NgQty},LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}'
                                               update LantaviaLotSimulationReport set GoodQty=GoodQty+{GoodQty},NgQty=NgQty+{NgQty},LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}'
                                               End
                                             
                                              if (exists(select id from LantaviaLotOnWip Where LotNo = '{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}'))
                                                update LantaviaLotOnWip set GoodQty=GoodQty+{GoodQty},NgQty=NgQty+{NgQty},LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}'   
                                               ";
                                // Creates the lot's simulation and report rows in Begin state only
                                // when the lot has no simulation row at all.
                                var sql_lotModelDetail = $@"if(not exists(select id from LantaviaLotSimulation Where LotNo='{TLotNo}' and tenantId='{tenantID}' ))  
                                        begin
                                      insert into LantaviaLotSimulation(TenantId,LotNo,LotSeq,MoCode,MoSeq,TLotNo,TLotSeq,SLotNo,SLotSeq,ItemCode,
                                                                   LotQty,GoodQty,NGQty,LotStatus,RouteCode,OpCode,IdmergeRule,ProductStatus,[Action],
	                                       ActionList,IsCom,CollectStatus,CollectModel,BeginTime,EndTime,EqpCode,CreationTime,CreatorUserId,CreatorUserName,Seq)
		                                         values('{tenantID}','{TLotNo}','1','{MoCode}','{MoSeq}','{TLotNo}','1','{sn}','1','{Itemcode}',
                                                                    {LotQty},{GoodQty},{NgQty},'lotstatus_use','{RouteCode}','{OpCode}','Y','Good','Good',
                                                                    'Good','N','Begin','SSS','{OpCollectTime}',null,'{eqpCode}','{collectTime}','{"job"}','{"job"}',1)

                                      insert into LantaviaLotSimulationReport(TenantId,LotNo,LotSeq,MoCode,MoSeq,TLotNo,TLotSeq,SLotNo,SLotSeq,ItemCode,
                                                                         LotQty,GoodQty,NGQty,LotStatus,ShiftTypeCode,ShiftCode,TpCode,RouteCode,OpCode,
                                                                         SegCode,SSCode,ShiftDay,IdmergeRule,ProductStatus,[Action],NGTimes,
                                                                         ActionList,IsCom,CollectStatus,CollectModel,BeginTime,EndTime,EqpCode,CreationTime,CreatorUserId,CreatorUserName,Seq)
                                                                  values('{tenantID}','{TLotNo}','1','{MoCode}','{MoSeq}','{TLotNo}','1','{sn}','1','{Itemcode}',
                                                                          {LotQty},{GoodQty},{NgQty},'lotstatus_use','001','001','001','{RouteCode}','{OpCode}',
                                                                          '{SegCode}','{LineCode}','{OpCollectTime}','Y','Good','Good',0,
                                                                          'Good','N','Begin','SSS','{OpCollectTime}',null,'{eqpCode}','{collectTime}','{"job"}','{"job"}',1
                                                                        )
                                           end
 
                                      ";//无记录则插入插入记录 

                                // Creates the lot's on-wip row for this operation in Begin state
                                // if it is absent; its SLotNo holds the lot number, not the
                                // serial.
                                sql_lotModelDetail += $@"if (not exists(select id from LantaviaLotOnWip Where LotNo = '{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}'))
                                        begin
                         insert  into LantaviaLotOnWip(TenantId,LotNo,LotSeq,MoCode,MoSeq,TLotNo,TLotSeq,SLotNo,
                                                 SLotSeq,Seq,ItemCode,LotQty,GoodQty,NGQty,RouteCode,OpCode,SegCode,
						                         SSCode,Action,ActionResult,NGTimes,CollectStatus,Processed,CreationTime,
						                         CreatorUserId,CreatorUserName,CollectForm,IsHistory)
                                             values('{tenantID}','{TLotNo}','1','{MoCode}','{MoSeq}','{TLotNo}','1','{TLotNo}',
                                                    '1',1,'{Itemcode}',{LotQty},{GoodQty},{NgQty},'{RouteCode}','{OpCode}','{SegCode}',
                                                    '{LineCode}','Good','Good',{IsNG},'Begin','Y','{collectTime}',
                                                    '{"job"}','{"job"}','Standard','N'
                                                    )
                                        end
                                      ";//无记录则插入记录

                                // One End-state detail row per serial test, with Action and
                                // ActionResult set to Good or NG. These rows feed the precondition
                                // checks and the completion check.
                                sql_lotModelDetail += $@"insert into LantaviaLotOnWipDetail(TenantId, LotNo, LotSeq, MoCode, MoSeq, TLotNo, TLotSeq, SLotNo,
                                   SLotSeq, Seq, ItemCode, LotQty, GoodQty, NGQty, CollectQty, LotStatus,
                                   ShiftTypeCode, ShiftCode, TpCode, OpCode, SegCode, EqpCode, ShiftDay,
                                   SSCode, Action, ActionResult, NGTimes, CollectStatus, BeginUserId, EndUserId, BeginTime, EndTime,
                                   Processed, CreationTime, CreatorUserId, CreatorUserName, CollectForm, IsHistory,RouteCode)
                            values('{tenantID}','{TLotNo}','1','{MoCode}','{MoSeq}','{TLotNo}','1','{sn}',
                                    '1',1,'{Itemcode}',{LotQty},{GoodQty},{NgQty},1,'lotstatus_use',
                                   '001','001','001','{OpCode}','{SegCode}','{eqpCode}','{OpCollectTime}',
                                   '{LineCode}','{IsTs}','{IsTs}',{IsNG},'End','{BeginUserId}','{BeginUserId}','{OpCollectTime}','{OpCollectTime}',
                                    'Y','{collectTime}','{"job"}','{"job"}','Standard','N','{RouteCode}'
                              )
                            ";

                                // An NG result opens a repair record with status tsstatus_new, and
                                // the repair check then blocks this serial until the record
                                // reaches reflow or scrap.
                                if (IsNG > 0)//插入不良信息
                                {
                                    sql_lotModelDetail += $@"insert  into LantaviaTs(LotNo,LotSeq,MoCode,MoSeq,TLotNo,TLotSeq,SLotNo,SLotSeq,CardType,
                                       RrCard,ModelCode,ItemCode,FrmRouteCode,FrmOpCode,FrmSegCode,FrmSsCode,
			                                       ShiftTypeCode,ShiftCode,TpCode,ShiftDay,FrmUser,FrmMemo,FrmTime,FrmInputType,
			                                       TsTimeS,TsStatus,TransStatus,FrmMonth,FrmWeek,LotQty,LotGoodQty,LotScrapQty,FrmOpSeq,
			                                       CreationTime,CreatorUserId,CreatorUserName,TenantId)
                                       values('{TLotNo}',1,'{MoCode}',{MoSeq},'{TLotNo}',1,'{sn}',1,'itemtype_finishedproduct',
                                          '{TLotNo}','{ItemMainCategoryCode}','{Itemcode}','{RouteCode}','{OpCode}','{SegCode}','{LineCode}',
                                          '001','001','001','{OpCollectTime}','{BeginUserId}','','{OpCollectTime}','TsSource_onwip',
                                           1,'tsstatus_new','None','{FrmMonth}','{FrmWeek}',1,0,0,'{OpSeq}','{collectTime}','{"job"}','{"job"}','{tenantID}')
                                       ";
                                }
                                //表链接无法一起执行会死锁
                                var sql_updateInfo =
                                    $@"if(exists(SELECT SUM(GoodQty) AS TotalQty,LotNo,MAX(LotQty) as LotQty FROM LantaviaLotOnWipDetail  Where IsHistory='N'  
                                                            and Opcode='{OpCode}' and LotNo='{TLotNo}'
			                                                GROUP BY LotNo
			                                               having SUM(GoodQty)=MAX(LotQty)))
                                                 Begin
                                                 update LantaviaLotSimulation set EndTime='{OpCollectTime}',CollectStatus='End',LastModificationTime='{collectTime}',LastModifierUserId='job',LastModifierUserName='job' Where LotNo='{TLotNo}' and tenantId='{tenantID}'   and OpCode='{OpCode}'     
                                                 update LantaviaLotSimulationReport set EndTime='{OpCollectTime}',CollectStatus='End',LastModificationTime='{collectTime}',LastModifierUserId='job',LastModifierUserName='job' Where LotNo='{TLotNo}' and tenantId='{tenantID}'   and OpCode='{OpCode}'    
                                                 update LantaviaLotonwip set CollectStatus='End',LastModificationTime='{collectTime}',LastModifierUserId='job',LastModifierUserName='job' Where LotNo='{TLotNo}' and tenantId='{tenantID}'   and OpCode='{OpCode}'    
                                                 End
    
";





                                // The order of the pieces matters: checks before writes, counter
                                // updates before inserts, and the completion check last so it sees
                                // this record's detail row. Completion needs the good quantity to
                                // equal LotQty, e.g. LotQty 5 ends after five good serials; NG
                                // rows do not count toward it.
                                LANTAVIAHelper.ExecuteDate(connectString, sql_execute_huansuan + sql_bindLotSn + sql_lotModel + sql_lotModelDetail + sql_updateInfo);

                            }
                            else //非首道工序只需要采集工艺和生成工艺采集记录
                            {
                                // Later operations add two checks: the serial must already be
                                // bound to the lot, and it must have a good, completed,
                                // non-abandoned detail at the previous operation.
                                sql_execute_huansuan = sql_execute_huansuan + $@" if(not exists(select id from LantaviaMoLot2Sn where Sn='{sn}' and tenantId='{tenantID}'))
                                              RAISERROR('SN:{sn} 还未绑定批次:{TLotNo}!已跳过该数据', 18, 1);;
                            if (Not Exists(Select id from LantaviaLotOnwipDetail Where SLotNo='{sn}' and OpCode='{Frombulingopcode}' and LotNo='{TLotNo}' and GoodQty>0 and CollectStatus='End' and IsHistory='N'  and isnull(IsAbandoned,'')=''))
                                              RAISERROR('SN:{sn} 上到工序:{Frombulingopcode}未完工!已跳过该数据', 18, 1);";

                                // The first update applies only once the lot already sits at this
                                // operation. Otherwise, if the lot's simulation is still at the
                                // previous operation, it is moved here, with counts reset to this
                                // record's values and SLotNo set to the serial. Because the
                                // increment runs first, the first serial is not counted twice.
                                var sql_lotModel = $@"if(exists(select id from LantaviaLotSimulation Where LotNo='{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}')) 
                                               Begin
                                               update LantaviaLotSimulation set GoodQty=GoodQty+{GoodQty},NgQty=NgQty+{NgQty},LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}'  and OpCode='{OpCode}'
                                               update LantaviaLotSimulationReport set GoodQty=GoodQty+{GoodQty},NgQty=NgQty+{NgQty},LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}'  and OpCode='{OpCode}'
                                               End

                                                  if(exists(select id from LantaviaLotSimulation Where LotNo='{TLotNo}' and tenantId='{tenantID}' and OpCode='{Frombulingopcode}'))
                                                  Begin
                                               update LantaviaLotSimulation set OpCode='{OpCode}', GoodQty={GoodQty},NgQty={NgQty},SLotNo='{sn}',LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}'
                                               update LantaviaLotSimulationReport set OpCode='{OpCode}', GoodQty={GoodQty},NgQty={NgQty},SLotNo='{sn}',LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}'
                                                  END
                                                                                              

                                              if (exists(select id from LantaviaLotOnWip Where LotNo = '{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}'))
                                                update LantaviaLotOnWip set GoodQty=GoodQty+{GoodQty},NgQty=NgQty+{NgQty},LastModificationTime='{collectTime}',LastModifierUserId='{"job"}',LastModifierUserName='{"job"}' Where LotNo='{TLotNo}' and tenantId='{tenantID}' and  OpCode='{OpCode}'  ";

                                // Unlike the first-operation branch, no simulation rows are
                                // created here; they exist only if the move above found them.
                                var sql_lotModelDetail = $@"if (not exists(select id from LantaviaLotOnWip Where LotNo = '{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}'))
                                        begin
                         insert  into LantaviaLotOnWip(TenantId,LotNo,LotSeq,MoCode,MoSeq,TLotNo,TLotSeq,SLotNo,
                                                 SLotSeq,Seq,ItemCode,LotQty,GoodQty,NGQty,RouteCode,OpCode,SegCode,
						                         SSCode,Action,ActionResult,NGTimes,CollectStatus,Processed,CreationTime,
						                         CreatorUserId,CreatorUserName,CollectForm,IsHistory)
                                             values('{tenantID}','{TLotNo}','1','{MoCode}','{MoSeq}','{TLotNo}','1','{TLotNo}',
                                                    '1',1,'{Itemcode}',{LotQty},{GoodQty},{NgQty},'{RouteCode}','{OpCode}','{SegCode}',
                                                    '{LineCode}','Good','Good',{IsNG},'Begin','Y','{collectTime}',
                                                    '{"job"}','{"job"}','Standard','N'
                                                    )
                                        end
                                      ";//无记录则插入记录


                                sql_lotModelDetail += $@"insert into LantaviaLotOnWipDetail(TenantId, LotNo, LotSeq, MoCode, MoSeq, TLotNo, TLotSeq, SLotNo,
                                   SLotSeq, Seq, ItemCode, LotQty, GoodQty, NGQty, CollectQty, LotStatus,
                                   ShiftTypeCode, ShiftCode, TpCode, OpCode, SegCode, EqpCode, ShiftDay,
                                   SSCode, Action, ActionResult, NGTimes, CollectStatus, BeginUserId, EndUserId, BeginTime, EndTime,
                                   Processed, CreationTime, CreatorUserId, CreatorUserName, CollectForm, IsHistory,RouteCode)
                            values('{tenantID}','{TLotNo}','1','{MoCode}','{MoSeq}','{TLotNo}','1','{sn}',
                                    '1',1,'{Itemcode}',{LotQty},{GoodQty},{NgQty},1,'lotstatus_use',
                                   '001','001','001','{OpCode}','{SegCode}','{eqpCode}','{OpCollectTime}',
                                   '{LineCode}','{IsTs}','{IsTs}',{IsNG},'End','{BeginUserId}','{BeginUserId}','{OpCollectTime}','{OpCollectTime}',
                                    'Y','{collectTime}','{"job"}','{"job"}','Standard','N','{RouteCode}'
                              )
                            ";


                                if (IsNG > 0)//插入不良信息
                                {
                                    sql_lotModelDetail += $@"insert  into LantaviaTs(LotNo,LotSeq,MoCode,MoSeq,TLotNo,TLotSeq,SLotNo,SLotSeq,CardType,
                                       RrCard,ModelCode,ItemCode,FrmRouteCode,FrmOpCode,FrmSegCode,FrmSsCode,
			                                       ShiftTypeCode,ShiftCode,TpCode,ShiftDay,FrmUser,FrmMemo,FrmTime,FrmInputType,
			                                       TsTimeS,TsStatus,TransStatus,FrmMonth,FrmWeek,LotQty,LotGoodQty,LotScrapQty,FrmOpSeq,
			                                       CreationTime,CreatorUserId,CreatorUserName,TenantId)
                                       values('{TLotNo}',1,'{MoCode}',{MoSeq},'{TLotNo}',1,'{sn}',1,'itemtype_finishedproduct',
                                          '{TLotNo}','{ItemMainCategoryCode}','{Itemcode}','{RouteCode}','{OpCode}','{SegCode}','{LineCode}',
                                          '001','001','001','{OpCollectTime}','{BeginUserId}','','{OpCollectTime}','TsSource_onwip',
                                           1,'tsstatus_new','None','{FrmMonth}','{FrmWeek}','1',0,0,'{OpSeq}','{collectTime}','{"job"}','{"job"}','{tenantID}')
                                       ";
                                }

                                // Same completion rule as the first-operation branch, evaluated
                                // after this record's detail row is inserted.
                                string sql_updateInfo = $@"
                                                           if(exists(SELECT SUM(GoodQty) AS TotalQty,LotNo,MAX(LotQty) as LotQty FROM LantaviaLotOnWipDetail  Where IsHistory='N'  
                                                            and Opcode='{OpCode}' and LotNo='{TLotNo}'
			                                                GROUP BY LotNo
			                                               having SUM(GoodQty)=MAX(LotQty)))
                                                 Begin
                                                 update LantaviaLotSimulation set EndTime='{OpCollectTime}',CollectStatus='End',LastModificationTime='{collectTime}',LastModifierUserId='job',LastModifierUserName='job' Where LotNo='{TLotNo}' and tenantId='{tenantID}' and OpCode='{OpCode}'    
                                                 update LantaviaLotSimulationReport set EndTime='{OpCollectTime}',CollectStatus='End',LastModificationTime='{collectTime}',LastModifierUserId='job',LastModifierUserName='job' Where LotNo='{TLotNo}' and tenantId='{tenantID}'  and OpCode='{OpCode}'     
                                                 update LantaviaLotonwip set CollectStatus='End',LastModificationTime='{collectTime}',LastModifierUserId='job',LastModifierUserName='job' Where LotNo='{TLotNo}' and tenantId='{tenantID}'   and OpCode='{OpCode}'  
                                                 End
    
";

                                // Runs as one batch; a raised precondition error reaches the catch
                                // below as this record's failure.
                                LANTAVIAHelper.ExecuteDate(connectString, sql_execute_huansuan + sql_lotModel + sql_lotModelDetail + sql_updateInfo);
                            }

                        }
                        catch (Exception ee)
                        {
                            // A failure skips only this record, and the loop continues.
                            log.Error($"SN:{sn}采集失败,异常原因:" + ee.Message);
                            // A message beginning with SN blocks later records of this serial. A
                            // message beginning with 工单, including the format and lookup errors
                            // thrown above, blocks the whole order for the rest of the pass. Other
                            // failures block nothing.
                            if (ee.Message.StartsWith("SN"))
                            {
                                snMessages.Add(Tuple.Create(sn, ee.Message));
                            }
                            if (ee.Message.StartsWith("工单"))
                            {
                                WFMoCodeMessages.Add(Tuple.Create(WFMoCode, ee.Message));
                            }
                            //不处理
                        }
                    }
                }

                //插入到时间戳
                DateTime max_trantime = dtData.AsEnumerable().Max(a => Convert.ToDateTime(a["OnwipDate"]));

                // The watermark moves to the newest record read, whether or not that record was
                // processed. Since the next query uses a strict greater-than, records that failed
                // or were skipped in this pass are not read again.
                LANTAVIAHelper.UpdateTime(connectString, domainName, serviceCode, tenantID, max_trantime);

            }
            catch (Exception ae)
            {
                log.Error(ae.ToString());
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal, e.g. A'B becomes
        /// A''B; null stays null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
