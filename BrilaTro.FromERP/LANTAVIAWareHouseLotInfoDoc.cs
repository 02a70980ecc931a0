/*
 * Turns finished manufacture receipts at work point 1701 into stock as a Quartz job. Under a
 * static lock, one LINQ to SQL transaction loads each receipt with status 3 and zero received
 * quantity. For each one it picks a warehouse location and takes a lot number from the receipt's
 * extension batch code or from the Addins_GetSerialCode procedure. It then queues four new rows
 * per receipt: lot, lot detail, warehouse lot stock and stock log. Each receipt is marked
 * received, all changes are submitted once and committed, so a failure on any receipt rolls back
 * the whole batch; errors are logged, not passed to the scheduler.
 */
using BrilaTro.Base.Config.AppConfig;
using BrilaTro.Frame.Data.Entity;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Transactions;
using System.Data.Linq;
namespace BrilaTro.FromERP
{
    public  class LANTAVIAWareHouseLotInfoDoc : IJob
    {
        /// <summary>
        /// Shared by every instance of this class, so runs of this job are serialized;
        /// ICSWHSendMail has its own lock, so the two jobs do not block each other.
        /// </summary>
        private static Object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info($"开始……………………………………………………………………");
                    Execute();
                    log.Info($"结束……………………………………………………………………");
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
                using (FramDataContext db = new FramDataContext(conn))
                {
                    db.Connection.Open();
                    // The transaction is assigned to the context so that SubmitChanges writes
                    // inside it. The Commit or Rollback below then decides the outcome for the
                    // whole batch.
                    db.Transaction = db.Connection.BeginTransaction();
                    try
                    {
                        Table<BrilaTro.Frame.Data.Entity.LANTAVIAManufactureReceive> data = db.LANTAVIAManufactureReceive;
                        // Receipts are filtered by RCVQuantity == 0, and each converted receipt
                        // gets RCVQuantity set to its Quantity. A receipt with Quantity 0
                        // therefore stays at 0 and is picked up again on every run.
                        List<BrilaTro.Frame.Data.Entity.LANTAVIAManufactureReceive> receipts = data.Where(e => e.Status == "3" && e.RCVQuantity == 0 && e.WorkPoint== "1701").ToList();
                        // One timestamp and the fixed JOB user are stamped on every row created in
                        // this run.
                        DateTime now = DateTime.Now;
                        string UserId = "JOB";
                        string UserName = "JOB";
                        if (receipts.Any())
                        {
                            foreach (var item in receipts)
                            {
                                log.Info(JsonConvert.SerializeObject(item));
                                string InvCode = item.InvCode;
                                string workPoint = item.WorkPoint;
                                decimal Qty = item.Quantity;
                                string TransCode = item.RCVCode;
                                string Sequence = item.Sequence;
                                
                                // SingleOrDefault throws when two warehouses share the code and
                                // work point, and the whole batch rolls back. When none does, WHID
                                // is null and no location is found.
                                var WHID = db.LANTAVIAWarehouse.SingleOrDefault(e=>e.WarehouseCode==item.WHCode && e.WorkPoint==item.WorkPoint)?.ID;
                              // There is no OrderBy, so when the warehouse has several locations
                              // this query does not fix which one comes first. If none is found,
                              // LocationCode is null unless the 108 override below applies.
                              string  LocationCode = db.LANTAVIALocation.Where(e => e.WHID == WHID && e.WorkPoint == workPoint)?.FirstOrDefault()?.LocationCode;
                                // Warehouse 108 always gets this fixed location, whatever the
                                // lookup returned.
                                if (item.WHCode == "108")
                                {
                                     LocationCode = "108-108-GJ";
                                }
                                log.Info(LocationCode);
                                // Builds the procedure call with a prefix of KCP plus the receipt
                                // code and sequence, quotes doubled; for example, receipt R01 with
                                // sequence 2 gives the prefix KCPR012. The statement runs only
                                // when the lot number does not come from an extension.
                                var sql = "EXEC Addins_GetSerialCode '" + workPoint?.Replace("'", "''") + "','LANTAVIAInventoryLot','LotNO','KCP" + TransCode?.Replace("'", "''") + Sequence?.Replace("'", "''") + "',5;";
                                log.Info(sql);
                                log.Info(item.IsSerialNumber);
                                string LotNo;
                                // ZS01 receipts reuse their extension's batch code as the lot
                                // number when the extension exists. If two extensions share the
                                // ID, SingleOrDefault throws and the batch rolls back.
                                if (item.IsSerialNumber == "ZS01")
                                {
                                    var extension = db.LANTAVIAExtension.Where(e => e.ID == item.ExtensionID)?.SingleOrDefault();
                                    if (extension != null )
                                    {
                                        LotNo = extension.BatchCode;
                                    }
                                    else
                                    {
                                        // A null scalar result makes ToString throw here, which
                                        // rolls back every receipt in the batch.
                                        LotNo = LANTAVIAHelper.ExecuteScalar(CommandType.Text, sql).ToString();
                                    }
                                }
                                else
                                {
                                    log.Info("111");
                                    LotNo = LANTAVIAHelper.ExecuteScalar(CommandType.Text, sql).ToString();
                                }
                                log.Info(LotNo);
                                // All four new rows share LotNo, which ties together the lot, its
                                // stock record, its source receipt line and the log entry. The lot
                                // expires 100 years after now.
                                LANTAVIAInventoryLot lantaviaInventoryLot = new LANTAVIAInventoryLot
                                {
                                    ID = BrilaTro.Base.Config.AppConfig.AppConfig.GetGuid(),
                                    LotNo = LotNo,
                                    InvCode = InvCode,
                                    ProductDate = now,
                                    ExpirationDate = now.AddYears(100),
                                    Quantity = Qty,
                                    Amount = item.Amount,
                                    ExtensionID = item.ExtensionID,
                                    Type = "9",
                                    MUSER = UserId,
                                    MUSERName = UserName,
                                    MTIME = now,
                                    WorkPoint= workPoint
                                };
                                // Stock starts unlocked, holding the full receipt quantity in the
                                // receipt's warehouse and the chosen location.
                                LANTAVIAWareHouseLotInfo wareHouseLotInfo = new LANTAVIAWareHouseLotInfo
                                {
                                    ID = BrilaTro.Base.Config.AppConfig.AppConfig.GetGuid(),
                                    LotNo = LotNo,
                                    WarehouseCode = item.WHCode,
                                    LocationCode = LocationCode,
                                    InvCode = InvCode,
                                    Quantity = Qty,
                                    InDate = now,
                                    LockQuantity = 0,
                                    MUSER = UserId,
                                    MUSERName = UserName,
                                    MTIME = now,
                                    WorkPoint= workPoint,
                                    EATTRIBUTE1 = "",
                                };
                                LANTAVIAInventoryLotDetail lantaviaInventoryLotDetail = new LANTAVIAInventoryLotDetail
                                {
                                    LotNo = LotNo,
                                    TransCode = TransCode,
                                    TransSequence = Sequence,
                                    MUSER = UserId,
                                    MUSERName = UserName,
                                    MTIME = now,
                                    WorkPoint= workPoint,
                                    EATTRIBUTE1 = ""
                                };
                                // Identification points at the new stock row's ID. The From fields
                                // are empty, and the To fields name the receipt's warehouse and
                                // location.
                                LANTAVIAWareHouseLotInfoLog lotInfoLog = new LANTAVIAWareHouseLotInfoLog
                                {
                                    ID = BrilaTro.Base.Config.AppConfig.AppConfig.GetGuid(),
                                    Identification = wareHouseLotInfo.ID,
                                    TransCode = TransCode,
                                    TransSequence = Sequence,
                                    LotNo = LotNo,
                                    InvCode = InvCode,
                                    FromWarehouseCode = "",
                                    FromLocationCode = "",
                                    ToWarehouseCode = item.WHCode,
                                    ToLocationCode = LocationCode,
                                    Quantity = Qty,
                                    Memo = "",
                                    Lock = false,
                                    TransType = "2",
                                    BusinessCode = "18",
                                    ERPUpload = false,
                                    ERPID = "",
                                    ERPDetailID = "",
                                    ERPCode = "",
                                    ERPSequence = "",
                                    LogID = "",
                                    MergeID = "",
                                    MUSER = UserId,
                                    MUSERName = UserName,
                                    MTIME = now,
                                    WorkPoint= workPoint
                                };
                                // Once committed, the new RCVQuantity takes the receipt out of the
                                // status-and-zero filter on later runs.
                                item.RCVQuantity = Qty;
                                db.LANTAVIAInventoryLot.InsertOnSubmit(lantaviaInventoryLot);
                                db.LANTAVIAInventoryLotDetail.InsertOnSubmit(lantaviaInventoryLotDetail);
                                db.LANTAVIAWareHouseLotInfo.InsertOnSubmit(wareHouseLotInfo);
                                db.LANTAVIAWareHouseLotInfoLog.InsertOnSubmit(lotInfoLog);
                            }
                            // A single SubmitChanges sends all inserts and receipt updates inside
                            // the open transaction before the commit. With no receipts, nothing is
                            // submitted.
                            db.SubmitChanges();
                            db.Transaction.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception anywhere in the loop, the lot-number lookup or the submit
                        // undoes every insert and receipt update from this run, so those receipts
                        // stay eligible for the next run.
                        db.Transaction.Rollback();
                        log.Error(e.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

        }
    }
}
