/*
 * Imports finished work orders from the ERP database into the local tables, per tenant, as a
 * Quartz job. When WorkOrders_RPA holds rows with ProcessingStatus '100' and a null state, three
 * steps run in order. First, one batch copies orders, items, BOM lines, operations, order routes,
 * FAT and laser marking data that are not yet present. Second, a loop creates one lot per header
 * serial number. Third, an update sets State to 'Y' on the RPA rows whose order now exists in
 * ICSMO. Each insert checks for an existing row first, so a rerun skips what is already there.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using Quartz;
using log4net.Repository.Hierarchy;
using log4net;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaSapMoInfo : IJob
    {

    
        /// <summary>
        /// Static lock shared by every instance of this class, so overlapping triggers within this
        /// process wait for the running pass.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point: logs start and end around the parameterless Execute under the class
        /// lock, and logs any exception instead of passing it to the scheduler.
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

        /// <summary>
        /// Runs the import for every tenant; failures inside the first batch are handled per
        /// tenant, while any other exception ends the pass.
        /// </summary>
        public void Execute()
        {

            try
            {
                // This method writes to its own log file through WriteLogFile rather than the
                // class logger.
                LANTAVIAHelper.WriteLogFile("开始……………………………………………………………………", "工单解析");
                string localConnString = LANTAVIAHelper.GetConnectString();
                string PName = this.GetType().Name;
                string ModulCode = this.GetType().Namespace;

                // Each row of erpdt is one tenant, and its TenantId is written into every imported
                // row.
                DataTable erpdt = LANTAVIAHelper.GetERPDB(localConnString);

                foreach (DataRow dtDetailsRow in erpdt.Rows)
                {

                    // ERPDB names the ERP database; it is placed before .dbo in each query as
                    // format item {0}.
                    string sErpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];


                    // Quotes are doubled because the id is inserted into SQL literals, so a'b
                    // becomes a''b.
                    string checkmotenantid = dtDetailsRow["TenantId"].ToString().Replace("'", "''");
                    string checkmotenantcode = dtDetailsRow["TenantCode"].ToString();

                    string sql = "";

                    // Rows with ProcessingStatus '100' and no state yet are the pending orders;
                    // the three steps below run only if at least one exists.
                    sql = " select * from {0}.dbo.WorkOrders_RPA where  ProcessingStatus='100' and state is null";
                    sql = string.Format(sql, sErpDb);
                    if (LANTAVIAHelper.ExecuteTable(localConnString, sql).Rows.Count > 0)
                    {
                        try
                        {


                            // #TempMoRPA holds the pending order numbers, and #TempMo maps them to
                            // WorkOrderIDs, which every insert below filters on. Each insert uses
                            // a left join with an IS NULL test, so a row is only added when no
                            // matching key exists yet. ICSMO rows start as 'mostatus_initial' with
                            // MoSeq '1' and every approval column set to 'UnApprove'. Their
                            // MoRoute equals the work order number, which matches the RouteCode
                            // written to LantaviaMo2Route further down.
                            sql = @" 
                                    --- RPA表已经同步完成的工单写入临时表
                                     select distinct WorkOrderNumber 
                                into #TempMoRPA from {0}.dbo.WorkOrders_RPA where  ProcessingStatus='100' and state is null
                                

                                    select distinct a.WorkOrderID,a.WorkOrderNumber 
                                into #TempMo from {0}.dbo.WorkOrders a join #TempMoRPA b on a.WorkOrderNumber = b.WorkOrderNumber
                                
                                -- 新增工单表
                                Insert into ICSMO(MoCode,MoSeq,MoType,MoRoute,MoPlanQty,MoInputQty,ValueModel,
                                                    MoScrapQty,MoActQty,MoPlanStartDate,MoPlanEndDate,MoUser,MoDownDate,MoStatus,MoVer,
                                                    ItemCode,CollectModel,CollectType,TenantId,CreationTime,CreatorUserId,CreatorUserName,
                                                    OrderNo,OrderSeq,CusName,ProductLotNo,PromiseDate,PONumber,SP,MoBom,SegCode,
                                                    MoApproveStatus,MoQualityApproveStatus,MoLaserMarkingApproveStatus,MoPmiApproveStatus,MoCompleteApproveStatus)
                                Select distinct a.WorkOrderNumber,'1','normal',a.WorkOrderNumber,a.WorkOrderQuantity,'0',a.ValveModel,
                                '0','0',a.StartDate,a.EndDate,'job',GetDate(),'mostatus_initial','1',
                                a.MaterialNumber,'SSS','collecttype_one','{1}',GetDate(),'job','job',
                                a.SalesOrder,a.SOItem,a.CustomerName,a.BatchNumber,a.PromiseDate,a.PONumber,a.SP,'1','001',
                                'UnApprove','UnApprove','UnApprove','UnApprove','UnApprove'
                                from {0}.dbo.WorkOrderHeader a
                                left join ICSMO b on a.WorkOrderNumber = b.MoCode
                                where b.MoCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增料品表
                                Insert into LantaviaInventory(ItemCode,ItemName,ItemDesc,ItemStd,ItemAttribute,ItemUnit,
                                                            TenantId,CreationTime,CreatorUserId,CreatorUserName,
                                                            ValveSeries,OldMaterialNumber,
                                                            ItemType,ItemControlType,ItemContype)
                                Select distinct a.MaterialNumber,isnull(a.ValveSeries,a.MaterialNumber),isnull(a.ValveSeries,a.MaterialNumber),isnull(a.ValveSeries,a.MaterialNumber),'10',a.Unit,
                                '{1}',GetDate(),'job','job',
                                a.ValveSeries,a.OldMaterialNumber,
                                'itemtype_finishedproduct','item_control_lot','item_control_lot'
                                from {0}.dbo.WorkOrderHeader a
                                left join LantaviaInventory b on a.MaterialNumber = b.ItemCode
                                where b.ItemCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增料品表
                                Insert into LantaviaInventory(ItemCode,ItemName,ItemDesc,ItemStd,ItemAttribute,ItemUnit,
                                                            TenantId,CreationTime,CreatorUserId,CreatorUserName,
                                                            ItemType,ItemControlType,ItemContype)
                                Select distinct a.MaterialNumber,isnull(a.MaterialDescription,a.MaterialNumber),isnull(a.MaterialDescription,a.MaterialNumber),isnull(a.MaterialDescription,a.MaterialNumber),'10',a.Unit,
                                '{1}',GetDate(),'job','job',
                                'itemtype_finishedproduct','item_control_lot','item_control_lot'
                                from {0}.dbo.BOM a
                                 left join LantaviaInventory b on a.MaterialNumber = b.ItemCode
                                where b.ItemCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增工单Bom
                                Insert into LantaviaMoBom(MoCode,ItemCode,MoBItemCode,MoBItemName,MoBItemSpec,MoBItemQty,UsageQuantity,
                                MoBomItemUom,TenantId,CreationTime,CreatorUserId,CreatorUserName)
                                Select distinct a.WorkOrderNumber,c.MaterialNumber,a.MaterialNumber,a.MaterialDescription,a.MaterialDescription,a.BOMQuantity,a.UsageQuantity,
                                a.Unit,'{1}',GetDate(),'job','job'
                                from {0}.dbo.BOM a
                                left join LantaviaMoBom b on a.WorkOrderNumber = b.MoCode
                                join {0}.dbo.WorkOrderHeader c on a.WorkOrderID = c.WorkOrderID
                                where b.MoCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增工序表
                                Insert into LantaviaOP(OPCode,OPName,OPSeq,OPDesc,SegCode,OPCollection,OPControl,ISMaterial,
                                ISMerge,OPLevel,STime,RTime,TenantId,CreationTime,CreatorUserId,CreatorUserName,
                                WorkCenter,AdjustTime,LaborHours,StartTime,EndTime)
                                Select distinct cast(a.RoutingID as varchar)+'_'+a.ProcessNumber,isnull(a.ProcessDescription,cast(a.RoutingID as varchar)+'_'+a.ProcessNumber),
                                row_number() over(partition by a.workordernumber order by a.routingid),
                                isnull(a.ProcessDescription,cast(a.RoutingID as varchar)+'_'+a.ProcessNumber),'001','AUTO','10000000','N',
                                'N','A',case when a.LaborHours ='' then '0' else a.LaborHours end,case when a.LaborHours ='' then '0' else a.LaborHours end,'{1}',GetDate(),'job','job',
                                a.WorkCenter,a.AdjustTime,a.LaborHours,a.StartTime,a.EndTime
                                from {0}.dbo.Routing a
                                left join LantaviaOP b on cast(a.RoutingID as varchar)+'_'+a.ProcessNumber = b.OPCode
                                where b.OPCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增工单Route主表
                                Insert into LantaviaMo2Route(MoId,RouteId,MoCode,MoSeq,RouteCode,IsMRoute,TenantId,
                                CreationTime,CreatorUserId,CreatorUserName)
                                Select distinct '1','1',a.WorkOrderNumber,'1',a.WorkOrderNumber,'Y','{1}',
                                GetDate(),'job','job'
                                from {0}.dbo.WorkOrderHeader a
                                left join LantaviaMo2Route b on a.WorkOrderNumber = b.MoCode
                                where b.MoCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增工单Route子表
                                Insert into LantaviaMoRoute2Op(MoId,RouteId,OpId,MoCode,MoSeq,RouteCode,OpCode,OpSeq,OpControl,
                                OpLevel,OpControlSeq,ParallelOp,TenantId,CreationTime,CreatorUserId,CreatorUserName)
                                Select distinct '1','1','1',a.WorkOrderNumber,'1',a.WorkOrderNumber,cast(c.RoutingID as varchar)+'_'+c.ProcessNumber,
                                row_number() over(partition by a.workordernumber order by c.routingid),'10000010',
                                'A',c.RoutingID,'N','{1}',GetDate(),'job','job'
                                from {0}.dbo.WorkOrders a
                                left join LantaviaMoRoute2Op b on a.WorkOrderNumber = b.MoCode
                                join {0}.dbo.Routing c on a.WorkOrderID = c.WorkOrderID
                                where b.MoCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增FAT测试表
                                Insert into LantaviaFat(MoCode,MoSeq,SalesOrder,SOLitem,ValveModel,VaultDocument,GAUGENO,
                                TestedBy,INSPECTEDBY,TestDate,SerialNo,CustomerPo,SetPressure,CDTP,UOMPressure,ProcessingStatus,
                                TenantId,CreationTime,CreatorUserId,CreatorUserName) 
                                Select distinct a.WorkOrderNumber,'1',a.SalesOrder,a.SOLitem,a.ValveModel,a.VaultDocument,a.GAUGENO,
                                a.TestedBy,a.INSPECTEDBY,a.TestDate,a.SerialNo,a.TagNumber,a.SetPressure,a.CDTP,a.UOMPressure,a.ProcessingStatus,
                                '{1}',GetDate(),'job','job'
                                from {0}.dbo.FAT a
                                left join LantaviaFat b on a.WorkOrderNumber = b.MoCode
                                where b.MoCode is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)

                                -- 新增铭牌LaserMarking表
                                Insert into LantaviaLaserMarking(LaserMarkingID,WorkOrderID,WorkOrderNumber,WorkOrderQuantity,StartDate,EndDate,MaterialNumber,
                                Unit,UsageQuantity,ProcessingStatus,SerialNo,TagNumber,ValveModel,ValveService,SetPressure,UOMPressure,TemperatureUnit,
                                CapacityForPressure,CapacityUnit,CapacityMetricForPressure,CapacityMetricUnit,OverPressure,OverPressureMetric,CDTPPSIG,
                                CDTPMETRIC,ConstantSuperimposedBP,ConstantSuperimposedBPPSIG,TemperatureCorrectionFactor,Lift,MainValveSoftGoods,PilotSoftGoods,
                                MainValveSeat,ValveSize,ValveType,MarkingDate,Country,CreateTime,
                                TenantId,CreationTime,CreatorUserId,CreatorUserName) 
                                Select distinct a.LaserMarkingID,a.WorkOrderID,a.WorkOrderNumber,a.WorkOrderQuantity,a.StartDate,a.EndDate,a.MaterialNumber,
                                a.Unit,a.UsageQuantity,a.ProcessingStatus,a.SerialNo,a.TagNumber,a.ValveModel,a.ValveService,a.SetPressure,a.UOMPressure,a.TemperatureUnit,
                                a.CapacityForPressure,a.CapacityUnit,a.CapacityMetricForPressure,a.CapacityMetricUnit,a.OverPressure,a.OverPressureMetric,a.CDTP_PSIG,
                                a.CDTP_METRIC,a.ConstantSuperimposedBP,a.ConstantSuperimposedBP_psig,a.TemperatureCorrectionFactor,a.Lift,a.MainValveSoftGoods,a.PilotSoftGoods,
                                a.MainValveSeat,a.ValveSize,a.ValveType,a.MarkingDate,a.Country,a.CreateTime,
                                '{1}',GetDate(),'job','job'
                                from {0}.dbo.LaserMarking a
                                left join LantaviaLaserMarking b on a.WorkOrderNumber = b.WorkOrderNumber
                                where b.WorkOrderNumber is null and a.WorkOrderID IN (Select WorkOrderID from #TempMo)
                                
                                Drop Table #TempMo
                                Drop Table #TempMoRPA";
                            // {0} becomes the ERP database name and {1} the tenant id; any literal
                            // brace added to this SQL must be doubled, because string.Format reads
                            // braces as format items. Statement order matters inside the batch.
                            // Items from WorkOrderHeader are inserted first and named from
                            // ValveSeries, so the BOM insert that follows only adds materials not
                            // already present and names them from MaterialDescription.
                            sql = string.Format(sql, sErpDb, checkmotenantid);
                            // Operation codes are built as RoutingID, an underscore and
                            // ProcessNumber, so RoutingID 12 with ProcessNumber '0010' gives
                            // '12_0010'. The same expression fills OpCode in LantaviaMoRoute2Op,
                            // which ties order operations to LantaviaOP. OpSeq is a row number per
                            // work order ordered by RoutingID, and an empty LaborHours is stored
                            // as '0' in STime and RTime. The BOM, order route, FAT and laser
                            // marking inserts skip a whole order once any row exists for its order
                            // number.
                            LANTAVIAHelper.ExecuteDate(localConnString, sql);


                            // Marks in the file log that the import batch finished without an
                            // exception.
                            LANTAVIAHelper.WriteLogFile("开始2……………………………………………………………………", "工单解析");
                        }
                        catch (Exception ex)
                        {
                            // Only the message is logged. continue moves to the next tenant, so
                            // lot creation and the State update are skipped, and the RPA rows,
                            // whose state is still null, are picked up again on the next run.
                            LANTAVIAHelper.WriteLogFile("执行报错：" + ex.Message, "工单解析");
                            continue;
                        }




                        // #TempMoRPA is rebuilt because the batch above dropped its copy; the
                        // select returns the pending WorkOrderID and number pairs that the lot
                        // loop works through.
                        sql = @"
                                    --- RPA表已经同步完成的工单写入临时表
                                     select distinct WorkOrderNumber 
                                into #TempMoRPA from {0}.dbo.WorkOrders_RPA where  ProcessingStatus='100' and state is null
                                

                                    select distinct a.WorkOrderID,a.WorkOrderNumber 
                                 from {0}.dbo.WorkOrders a join #TempMoRPA b on a.WorkOrderNumber = b.WorkOrderNumber

                                
                                Drop Table #TempMoRPA
                            ";
                        sql = string.Format(sql, sErpDb);
                        DataTable erpDt = LANTAVIAHelper.ExecuteTable(localConnString, sql);
                        foreach (DataRow erpDr in erpDt.Rows)
                        {
                            // Both values are quote-doubled because they are concatenated into
                            // later SQL literals.
                            string workOrderID = erpDr["WorkOrderID"].ToString().Replace("'", "''");
                            string workOrderNumber = erpDr["WorkOrderNumber"].ToString().Replace("'", "''");
                            // Each header row for the order supplies one serial number, which
                            // becomes a lot number; an order with no header row gets no lot.
                            string sql_lotno = "Select SerialNo,TagNumber from {0}.dbo.WorkOrderHeader where WorkOrderID ='" + workOrderID + "'";
                            sql_lotno = string.Format(sql_lotno, sErpDb);
                            DataTable lotdt = LANTAVIAHelper.ExecuteTable(localConnString, sql_lotno);
                            if (lotdt.Rows.Count > 0)
                            {
                                // A header with several rows for the same WorkOrderID yields
                                // several lots.
                                foreach (DataRow lotdr in lotdt.Rows)
                                {
                                    string serialno = lotdr["SerialNo"].ToString().Replace("'", "''");
                                    string tagnumber = lotdr["TagNumber"].ToString().Replace("'", "''");


                                    string insertsql = "";

                                    // Looks for a lot with this order, serial number and tenant,
                                    // so a rerun does not add the same lot twice.
                                    string sql_ex = "Select top 1 Lotno from LantaviaMo2Lot where MoCode ='{0}'  and  Lotno ='{1}' and  TenantId ='{2}'";
                                    sql_ex = string.Format(sql_ex, workOrderNumber, serialno, checkmotenantid);
                                    if (LANTAVIAHelper.ExecuteTable(localConnString, sql_ex).Rows.Count == 0)
                                    {
                                        // Lots from this path have quantity 1, sequence 1 and MoId
                                        // '1', and store the tag number in Default1. Format item
                                        // {3} is the tag number and {2} the tenant id, matching
                                        // the argument order below.
                                        insertsql = insertsql + @" Insert into LantaviaMo2Lot(MoId,MoCode,MoSeq,Lotno,LotSeq,LotQty,LotStatus,Default1,
                                                TenantId,CreationTime,CreatorUserId,CreatorUserName)
                                                Values ('1','{0}','1','{1}','1','1','lotstatus_new','{3}',
                                                '{2}',GetDate(),'job','job');";

                                        insertsql = string.Format(insertsql, workOrderNumber, serialno, checkmotenantid, tagnumber);
                                    }

                                    // insertsql stays empty when the lot already exists, so no
                                    // call is made for it.
                                    if (!string.IsNullOrEmpty(insertsql))
                                    {
                                        LANTAVIAHelper.ExecuteDate(localConnString, insertsql);
                                    }
                                }
                            }
                        }

                        // State becomes 'Y' only for pending orders that now have an ICSMO row, so
                        // an order that got no ICSMO row stays pending and is tried again on the
                        // next run.
                        sql = @"
                                    --- RPA表已经同步完成的工单写入临时表
                                     select distinct WorkOrderNumber 
                                into #TempMoRPA from {0}.dbo.WorkOrders_RPA where  ProcessingStatus='100' and state is null
                                

                               
                    Update {0}.dbo.WorkOrders_RPA set State = 'Y' where WorkOrderNumber IN(Select WorkOrderNumber from #TempMoRPA)
                        and WorkOrderNumber IN(Select MoCode from ICSMO)

                                Drop Table #TempMoRPA";
                        sql = string.Format(sql, sErpDb);
                        // This runs after the lot loop, so an exception in that loop leaves the
                        // RPA rows unmarked; the exception reaches the outer catch, which logs it
                        // and ends the run for all remaining tenants.
                        LANTAVIAHelper.ExecuteDate(localConnString, sql);
                    }
                }

                LANTAVIAHelper.WriteLogFile("结束……………………………………………………………………", "工单解析");
            }
            catch (Exception ex)
            {
                // Only ex.Message is written, not the stack trace.
                LANTAVIAHelper.WriteLogFile("异常：" + ex.Message, "工单解析");
            }
        }

    }
}
