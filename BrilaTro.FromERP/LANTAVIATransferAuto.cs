/*
 * A Quartz job that finds transfer orders that are fully reserved but not yet transferred, for
 * warehouse 195 at work point 1701, and completes them with one database transaction per order.
 * For each order it applies every reservation log row: it raises the line's transferred quantity
 * and splits the reserved lot, so the moved quantity becomes a new child lot in the destination
 * warehouse. Log rows record the source lot before the split, the child lot and the remainder.
 * Once an order's transferred total equals its required total, its lines are reported to the ERP
 * web service, and a rejection rolls the order back. All SQL runs through one shared SqlCommand
 * that carries the connection and transaction, with positional @p0, @p1… parameters.
 */
using log4net;
using Quartz;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;

using System.Collections.Generic;
namespace BrilaTro.FromERP
{

    /// <summary>
    /// Quartz's default job factory creates a new instance for each firing, so the lock object and
    /// the logger are static and shared by every instance in the process.
    /// </summary>
    public class LANTAVIATransferAuto : IJob
    {
        /// <summary>
        /// All instances in this process serialize on this one monitor, so overlapping firings wait
        /// rather than select and process the same eligible orders at the same time.
        /// </summary>
        private static object key = new object();
        /// <summary>
        /// The logger is named after this class, found by reflection on the declaring type of the
        /// running method.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is the scheduler entry point. It runs the whole pass under the lock and logs any
        /// exception as text instead of rethrowing it, so a failed pass shows up only in the log.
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
        /// Eligible orders are read first on the helper's own connection. Each order is then
        /// processed on a fresh connection and transaction. An exception in one order rolls back
        /// that order and is rethrown, which ends the loop, so later orders wait for the next
        /// firing while earlier ones stay committed.
        /// </summary>
        public void Execute()
        {
            string connectString = LANTAVIAHelper.GetConnectString();
            // The first query keeps orders whose lines sum to zero transferred quantity and whose
            // lines all target one destination warehouse, namely 195, at work point 1701. The
            // second query keeps only those whose summed line Quantity equals the summed TransType
            // 15 log quantity for the same code and work point. Example: lines of 4 and 6 with log
            // rows of 4 and 6 qualify; log rows totalling 8 do not.
            string sql = @"--获取195仓库未调拨单
select  distinct TransferNO,WorkPoint into #TransferNO
from [LANTAVIATransfer] 
where TransferNO  in( select TransferNO 
					 from( SELECT  TransferNO,count(distinct ToWarehouseCode )ToWarehouseCode
							 FROM  [dbo].[LANTAVIATransfer]
							 where TransferNO in (  select TransferNO 
													from(  select TransferNO, sum(TransferQuantity  )TransferQuantity 
															from LANTAVIATransfer group by  TransferNO ) a
													where TransferQuantity=0)  
							group by TransferNO
						) a where ToWarehouseCode=1) 
and ToWarehouseCode='195' and TransferQuantity=0  and WorkPoint='1701'

--获取195仓库已占料完成但是未调拨的调拨单数据
select  a.TransferNO  ,a.WorkPoint
from (select  TransferNO,sum(Quantity) Quantity,WorkPoint
        from [LANTAVIATransfer] where TransferNO in( select  TransferNO from #TransferNO)
        group by TransferNO,WorkPoint ) a
inner join (select TransCode,sum(Quantity) Quantity,WorkPoint from LANTAVIAWareHouseLotInfoLog  
            where TransType='15'  
            group by TransCode,WorkPoint ) b on a.TransferNO=b.TransCode and a.Quantity=b.Quantity and a.WorkPoint=b.WorkPoint

DROP TABLE #TransferNO ";

            DataTable dt = LANTAVIAHelper.ExecuteTable(connectString, sql);

            log.Info(dt.Rows.Count);
            foreach (DataRow dr in dt.Rows)
            {
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    conn.Open();
                    // The transaction is attached to the shared command, so every helper call
                    // below that receives cmd runs inside it.
                    SqlTransaction tran = conn.BeginTransaction();
                    SqlCommand cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;
                    string msg = string.Empty;
                    string LotList = string.Empty;
                    // One GUID is made per order. It is stamped as Identification on every log row
                    // written for the order and sent as NEWID in the ERP request, which links the
                    // two.
                    string Identification = Guid.NewGuid().ToString();
                    StringBuilder dtsMsg = new StringBuilder();
                    try
                    {
                        string TransferNO = dr["TransferNO"].ToString();
                        string WorkPoint = dr["WorkPoint"].ToString();
                        // Reads every log row for the order, joined to its transfer line by
                        // sequence, item and work point to get the destination warehouse. Rows are
                        // ordered by the line's modification time, then order number and sequence.
                        string strSql1 = @" --获取调拨数据
 select a.* ,b.ToWarehouseCode 
 from LANTAVIAWareHouseLotInfoLog  a
 inner join [LANTAVIATransfer] b on a.TransCode=b.TransferNO and a.TransSequence=b.Sequence and a.InvCode=b.InvCode  and a.WorkPoint=b.WorkPoint
   where a.TransCode =@p0 and  a.WorkPoint=@p1
   order by b.MTIME ,b.TransferNO,b.Sequence";
                        DataTable dt1 = QueryTable(cmd, strSql1, TransferNO, WorkPoint);
                        foreach (DataRow dr1 in dt1.Rows)
                        {
                            // The line's transferred quantity is raised first. The running totals
                            // are what the full-transfer checks in the split and in the ERP call
                            // compare against.
                            OneStepTransferDocIn(TransferNO, dr1["TransSequence"].ToString(), WorkPoint, dr1["Quantity"].ToString(), cmd);
                            // Splits the logged lot. "1" filters the transfer line's Type and is
                            // logged as TransType, "21" is the business code of the child lot's
                            // log row, and "195-195-DC" becomes the child's location.
                            WareHouseLotInfoTransfer(Identification, TransferNO, dr1["TransSequence"].ToString(), dr1["ToWarehouseCode"].ToString(), "195-195-DC", dr1["LotNo"].ToString(), dr1["Quantity"].ToString(), dr1["Muser"].ToString(), WorkPoint, "1", "21", cmd);
                        }


                        // Runs after all rows so the totals include every increment for this
                        // order. The service is called only when the order is complete, and a
                        // rejection throws, which sends control to the rollback below.
                        OneStepTransferDocInERP(Identification, TransferNO, WorkPoint, cmd);
                        cmd.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Undoes every statement of this order, including the quantity increments,
                        // the lock releases and the lot splits.
                        if (cmd.Transaction != null) cmd.Transaction.Rollback();
                        log.Error(ex.Message);
                        // Rethrown so that no further orders run in this pass; the outer Execute
                        // logs it.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }

                }
            }
        }


        public static void OneStepTransferDocIn(string TransCode, string TransSequence, string WorkPoint, string Quantity, SqlCommand cmd)
        {
            try
            {
                string strSql = @"UPDATE LANTAVIATransfer SET TransferQuantity=ISNULL(TransferQuantity,0)+@p2
                                WHERE TransferNO=@p0 AND Sequence=@p3 AND WorkPoint=@p1 AND  Type='1'

                                IF EXISTS(SELECT a.ID FROM LANTAVIATransfer a
	                                WHERE a.TransferNO=@p0 AND a.Sequence=@p3 and a.WorkPoint=@p1 AND  a.Type='1'
                                    AND a.Quantity<a.TransferQuantity)
                                BEGIN
	                                RAISERROR('单据号：%s，行号：%s 对应的源头单据已调拨数量不能大于应调拨数量！',16,1,@p0,@p3);
                                    RETURN
                                END";
                // Zero affected rows means no matching Type '1' line was found, and that is turned
                // into an exception.
                if (!(ExecuteCommand(cmd, strSql, TransCode, WorkPoint, Quantity, TransSequence) > 0))
                {
                    throw new Exception("调拨单信息更新失败！");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 调拨出入库
        /// </summary>
        /// <param name="TransCode">调拨单号</param>
        /// <param name="TransSequence">调拨单行号</param>
        /// <param name="WarehouseCode">仓库代码</param>
        /// <param name="LocationCode">库位代码</param>
        /// <param name="LotNo">备料条码</param>
        /// <param name="Quantity">条码数量</param>
        /// <param name="User">操作人</param>
        /// <param name="WorkPoint">工厂</param>
        /// <param name="TransType">1出库，2入库</param>
        public static void WareHouseLotInfoTransfer(string Identification, string TransCode, string TransSequence, string WarehouseCode, string LocationCode, string LotNo, string Quantity, string User, string WorkPoint, string TransType, string BusinessCode, SqlCommand cmd)
        {
            // isSplit is declared here and read further down.
            bool? isSplit = null;//是否已经分批
            string LotList = "";//传ERP的分批条码
            string newLotNo = "";
            int ret = 0;
            DataTable dtlotInfo = new DataTable();
            DateTime IndtTIme = DateTime.Now;
            string dtsMsg = "";
            List<string> lotList = new List<string>();
            try
            {
                // The steps below run in a fixed order. The source lot is released from its lock,
                // logged, reduced and rebound to the resolved work point before the child lot is
                // created, because the child inserts copy the source rows by that new work point.
                string locationCode = string.Empty;//分批后LocationCode会被清空，将原本的Location先取出再重新赋值
                string sqllocationCode = @"SELECT
	                             top 1 a.EATTRIBUTE1 
                            FROM
	                            LANTAVIATransfer a 
                            WHERE
	                            TransferNO = @p0 
	                            AND Sequence = @p1 
	                            AND WorkPoint = @p2 
	                            AND Type = @p3";
                // Rows[0] requires the transfer line to exist. A DBNull EATTRIBUTE1 becomes an
                // empty string and so falls back to the work point. The resolved value is later
                // written into the WorkPoint columns of the source and child lot, not into
                // LocationCode.
                string EATTRIBUTE1 = QueryTable(cmd, sqllocationCode, TransCode, TransSequence, WorkPoint, TransType).Rows[0]["EATTRIBUTE1"].ToString();
                if (EATTRIBUTE1 == null || EATTRIBUTE1 == "")
                {
                    locationCode = WorkPoint;
                }
                else
                {
                    locationCode = EATTRIBUTE1;
                }
                //获取出库日期用于作为入库的入库时间
                string getInDate = "SELECT top 1 MTIME FROM LANTAVIAWareHouseLotInfo WHERE  InvCode=(SELECT" +
                                    @"
	                             top 1 a.InvCode 
                            FROM
	                            LANTAVIATransfer a 
                            WHERE
	                            TransferNO = @p0 
	                            AND Sequence = @p1 
	                            AND WorkPoint = @p2 
	                            AND Type = @p3) AND Quantity>0 ORDER BY MTIME ";

                // QueryTable never returns null, so this branch always runs, and an empty result
                // throws at Rows[0].
                DataTable getInDatetable = QueryTable(cmd, getInDate, TransCode, TransSequence, WorkPoint, TransType);
                if (getInDatetable != null)
                {
                    // The child's in-date is the earliest MTIME among positive stock rows of the
                    // same item, moved back one day. For example, an earliest MTIME at 08:00
                    // yields 08:00 on the previous day.
                    IndtTIme = Convert.ToDateTime(getInDatetable.Rows[0]["MTIME"].ToString()).AddDays(-1);
                }

                // Releases this lot's reservation for this line: LockQuantity drops by the summed
                // TransType 15 log quantity, then those log rows are deleted so they are not
                // released again. The affected count covers both statements, so it is positive if
                // either one touched a row.
                string strSql = @" update b set b.LockQuantity = convert(decimal(18, 6), b.LockQuantity) - convert(decimal(18, 6), c.Quantity)
                                from dbo.LANTAVIAWareHouseLotInfo b
                                inner join (select sum(Quantity) as Quantity, LotNo from LANTAVIAWareHouseLotInfolog where
                                LotNo=@p0 AND TransCode =@p1 AND TransSequence=@p2
                                and TransType = '15' and WorkPoint = @p3 group by LotNo) c
                                on c.LotNo = b.LotNo
                                delete from LANTAVIAWareHouseLotInfoLog 
                                where LotNo=@p0 and TransCode=@p1 and TransSequence=@p2 and WorkPoint=@p3 and TransType=15";
                if (!(ExecuteCommand(cmd, strSql, LotNo, TransCode, TransSequence, WorkPoint) > 0))
                {
                    throw new Exception("库存日志写入失败！");
                }
                // Logs the source lot before the split with business code 31 and its current stock
                // quantity. The batch first raises an error if the operator has no account at this
                // work point. Positions used: @p0 lot, @p1 work point, @p2 user, @p3
                // identification, @p4 type, @p7 order, @p8 sequence, @p9 resolved work point.
                strSql = @"IF NOT EXISTS(SELECT F_Account FROM Sys_SRM_User WHERE F_Account=@p2 AND F_Location=@p1)
                        BEGIN
	                        RAISERROR('操作人：%s 不存在！',16,1,@p2);
                            RETURN
                        END

                        INSERT INTO LANTAVIAWareHouseLotInfoLog(ID,Identification,TransCode,TransSequence,LotNo,InvCode,
                        FromWarehouseCode,FromLocationCode,ToWarehouseCode,ToLocationCode,Quantity,
                        Memo,Lock,TransType,BusinessCode,ERPUpload,ERPID,
                        ERPDetailID,ERPCode,ERPSequence,MUSER,MUSERName,
                        MTIME,WorkPoint,EATTRIBUTE1)
                        SELECT NEWID(),@p3,@p7,@p8,a.LotNo ,a.InvCode ,
                        c.WarehouseCode,c.LocationCode,'','',c.Quantity,
                        '','0',@p4,'31','0','',
                        '','','',f.F_Account ,f.F_RealName ,
                        SYSDATETIME() ,@p1 ,@p9
                        FROM LANTAVIAInventoryLot a
                        INNER JOIN LANTAVIAInventoryLotDetail b ON a.LotNo=b.LotNo AND a.WorkPoint=b.WorkPoint
                        INNER JOIN LANTAVIAWareHouseLotInfo c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
                        INNER JOIN Sys_SRM_User f ON f.F_Account=@p2 AND a.WorkPoint=f.F_Location
                        WHERE a.LotNo=@p0 AND a.WorkPoint=@p1
                        ";
                if (!(ExecuteCommand(cmd, strSql, LotNo, WorkPoint, User, Identification, TransType, BusinessCode, Quantity, TransCode, TransSequence, locationCode) > 0))
                {
                    throw new Exception("库存日志写入失败！");
                }
                // Deducts the moved quantity from the source stock row and rebinds both that row
                // and the lot record from the original work point to the resolved one.
                strSql = @"UPDATE LANTAVIAWareHouseLotInfo SET Quantity=ISNULL(Quantity,0)-@p2,--LocationCode = @p3,
		                            WorkPoint =@p4--,MTIME=@p5,InDate=@p5 --分批后的原条码入库时间不变 20240320 devuser
                                WHERE LotNo=@p0 AND WorkPoint=@p1;
                           UPDATE LANTAVIAInventoryLot SET WorkPoint=@p4 WHERE LotNo=@p0 AND WorkPoint=@p1;

                               IF EXISTS(SELECT a.LotNo FROM LANTAVIAWareHouseLotInfo a WHERE a.LotNo=@p0 AND a.WorkPoint=@p1 AND Quantity<0)
                                BEGIN
	                                RAISERROR('条码：%s 库存数量不足！',16,1,@p0);
                                    RETURN
                                END";
                if (!(ExecuteCommand(cmd, strSql, LotNo, WorkPoint, Quantity, LocationCode, locationCode, IndtTIme.ToString("yyyy-MM-dd HH:mm:ss")) > 0))
                {
                    throw new Exception("库存表更新失败！");

                }
                // Finds the highest-numbered existing child of this lot at the resolved work
                // point. Children carry the parent lot number in EATTRIBUTE1, and the ORDER BY
                // casts the text after the last '-' to an int.
                strSql = @"SELECT  TOP 1 LotNO FROM LANTAVIAInventoryLot WHERE EATTRIBUTE1=@p0 AND WorkPoint=@p1 
                            ORDER BY CAST(SUBSTRING(LotNO, (LEN(LotNO)-CHARINDEX('-',REVERSE(LotNO))+1)+1,CHARINDEX('-',REVERSE(LotNO))-1) AS INT) DESC";
                DataTable dt = QueryTable(cmd, strSql, LotNo, locationCode);
                // With no child yet the suffix is 1; otherwise it is the last '-' segment of the
                // highest child plus one. Example: parent A-7 with children A-7-1 and A-7-2 gives
                // A-7-3.
                if (dt.Rows.Count == 0)
                {
                    newLotNo = LotNo + "-" + 1;
                }
                else
                {
                    newLotNo = LotNo + "-" + (Convert.ToInt32((dt.Rows[0]["LotNO"].ToString()).Split('-')[(dt.Rows[0]["LotNO"].ToString()).Split('-').Length - 1]) + 1);
                }
                lotList.Add(newLotNo);
                // Creates the child lot record by copying the source lot at its new work point. It
                // takes the moved quantity and stores the parent lot number in EATTRIBUTE1, which
                // is the value the numbering query above matches.
                strSql = @"INSERT INTO LANTAVIAInventoryLot(ID,LotNo,InvCode,ProductDate,ExpirationDate,
                                Quantity,Amount,ExtensionID,Type,PrintTimes,
                                LastPrintUser,LastPrintTime,MUSER,MUSERName,MTIME,
                                WorkPoint,EATTRIBUTE1)
                            SELECT TOP 1 NEWID(),@p0,a.InvCode,a.ProductDate,a.ExpirationDate,
                            @p2,a.Amount,a.ExtensionID,a.Type,a.PrintTimes,
                            a.LastPrintUser,a.LastPrintTime,a.MUSER ,a.MUSERName ,GETDATE(),
                            @p3 ,@p1
                            From LANTAVIAInventoryLot a 
                            where a.LotNo=@p1 and a.WorkPoint=@p3";
                ret = ExecuteCommand(cmd, strSql, newLotNo, LotNo, Quantity, locationCode);
                if (!(ret > 0))
                {
                    throw new Exception("条码分批后条码表存入失败！");
                }
                // Creates the child's stock row in the destination warehouse and location with the
                // moved quantity and zero LockQuantity. The back-dated time is used as both InDate
                // and MTIME.
                strSql = @"INSERT INTO LANTAVIAWareHouseLotInfo(ID,LotNO,WarehouseCode,LocationCode,InvCode,Quantity,InDate,LockQuantity,MUSER,MUSERName,MTIME,WorkPoint,EATTRIBUTE1)
                            select NEWID(),@p0,@p4,@p5,InvCode,@p2,@p6,0
                            ,MUSER,MUSERName,@p6,@p3,''
                            from LANTAVIAWareHouseLotInfo
                            where LotNO=@p1 AND WorkPoint=@p3";
                ret = ExecuteCommand(cmd, strSql, newLotNo, LotNo, Quantity, locationCode, WarehouseCode, LocationCode, IndtTIme.ToString("yyyy-MM-dd HH:mm:ss"));
                if (!(ret > 0))
                {
                    throw new Exception("条码分批后条码表存入失败！");
                }
                // Repeats each document link found for the source lot at the resolved work point
                // as a link of the child lot, stamped with the operator.
                strSql = @"INSERT INTO LANTAVIAInventoryLotDetail(LotNo,TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint)
                        SELECT @p0,b.TransCode,b.TransSequence,f.F_Account ,f.F_RealName ,SYSDATETIME() ,@p1
                        FROM LANTAVIAInventoryLot a
                        INNER JOIN LANTAVIAInventoryLotDetail b ON b.LotNo=@p3 AND a.WorkPoint=b.WorkPoint
                        INNER JOIN Sys_SRM_User f ON f.F_Account=@p2 AND a.WorkPoint=f.F_Location
                        WHERE a.LotNo=@p3 AND a.WorkPoint=@p1";
                if (!(ExecuteCommand(cmd, strSql, newLotNo, locationCode, User, LotNo) > 0))
                {
                    throw new Exception("条码单据表写入失败！");
                }
                // Logs the child's movement. The From columns come from the source stock row at
                // the resolved work point, the To columns are the destination warehouse and
                // location, and the quantity is the moved amount. @p10 is the child lot, and @p9
                // fills LogID with an empty string.
                strSql = @"INSERT INTO LANTAVIAWareHouseLotInfoLog(ID,Identification,TransCode,TransSequence,LotNo,InvCode,
                        FromWarehouseCode,FromLocationCode,ToWarehouseCode,ToLocationCode,Quantity,
                        Memo,Lock,TransType,BusinessCode,ERPUpload,ERPID,
                        ERPDetailID,ERPCode,ERPSequence,MUSER,MUSERName,
                        MTIME,WorkPoint,EATTRIBUTE1,LogID)
                        SELECT NEWID(),@p3,@p4,@p5,@p10 ,a.InvCode ,
                        c.WarehouseCode,c.LocationCode,@p11,@p12,@p6,
                        '','0',@p7,@p8,'0','',
                        '','','',f.F_Account ,f.F_RealName ,
                        SYSDATETIME() ,@p1 ,@p13,@p9
                        FROM LANTAVIAInventoryLot a
                        INNER JOIN LANTAVIAWareHouseLotInfo c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
                        INNER JOIN Sys_SRM_User f ON f.F_Account=@p2 AND a.WorkPoint=f.F_Location
                        WHERE a.LotNo=@p0 AND a.WorkPoint=@p13
                        ";
                ret = ExecuteCommand(cmd, strSql, LotNo, WorkPoint, User, Identification, TransCode, TransSequence, Quantity, TransType, BusinessCode, "", newLotNo, WarehouseCode, LocationCode, locationCode);
                if (!(ret > 0))
                {
                    throw new Exception("条码分批后库存日志表存入失败！");
                }
                // Logs the source lot after the split with business code 32 and its remaining
                // quantity. Together with the code 31 row and the child row, this records the
                // quantity before, moved and left; MergeID gets an empty string.
                strSql = @"IF NOT EXISTS(SELECT F_Account FROM Sys_SRM_User WHERE F_Account=@p2 AND F_Location=@p1)
                        BEGIN
	                        RAISERROR('操作人：%s 不存在！',16,1,@p2);
                            RETURN
                        END

                        INSERT INTO LANTAVIAWareHouseLotInfoLog(ID,Identification,TransCode,TransSequence,LotNo,InvCode,
                        FromWarehouseCode,FromLocationCode,ToWarehouseCode,ToLocationCode,Quantity,
                        Memo,Lock,TransType,BusinessCode,ERPUpload,ERPID,
                        ERPDetailID,ERPCode,ERPSequence,MUSER,MUSERName,
                        MTIME,WorkPoint,EATTRIBUTE1,MergeID)
                        SELECT NEWID(),@p3,@p4,@p5,a.LotNo ,a.InvCode ,
                        c.WarehouseCode,c.LocationCode,'','',c.Quantity,
                        '','0',@p7,'32','0','',
                        '','','',f.F_Account ,f.F_RealName ,
                        SYSDATETIME() ,@p1 ,@p10,@p9
                        FROM LANTAVIAInventoryLot a
                        INNER JOIN LANTAVIAWareHouseLotInfo c ON a.LotNo=c.LotNo AND a.WorkPoint=c.WorkPoint
                        INNER JOIN Sys_SRM_User f ON f.F_Account=@p2 AND a.WorkPoint=f.F_Location
                        WHERE a.LotNo=@p0 AND a.WorkPoint=@p10
                        ";
                if (!(ExecuteCommand(cmd, strSql, LotNo, WorkPoint, User, Identification, TransCode, TransSequence, Quantity, TransType, BusinessCode, "", locationCode) > 0))
                {
                    throw new Exception("库存日志写入失败！");
                }

                if (isSplit.Equals("True"))
                {
                    strSql = @"select A.LotNO ,  C.Quantity AS OLDLotQty,  B.Quantity AS  LotQty ,b.InvCode,d.INVSTD,d.INVNAME,b.MTIME,A.TransCode
                                from LANTAVIAWareHouseLotInfolog A  
                                left join   LANTAVIAInventoryLot  B on  A.LotNO=B.LotNO and a.WorkPoint=b.WorkPoint 
                                left join  LANTAVIAWareHouseLotInfo C  ON A.LotNO=C.LotNO and a.WorkPoint=c.WorkPoint 
                                left join LANTAVIAInventory D on b.INVCODE=d.INVCODE and b.WorkPoint=d.WorkPoint 
                                where (a.BusinessCode =@p2 or a.BusinessCode='32')
                                and A.lotno like @p0 + '%'  and a.workpoint=@p1
								and a.TransCode=@p3 and a.TransSequence=@p4
                                ";
                    dtlotInfo = QueryTable(cmd, strSql, LotNo, WorkPoint, BusinessCode, TransCode, TransSequence);
                }

                // Once the order's summed transferred quantity reaches its summed required
                // quantity, every reservation still logged for the whole order is released.
                bool isover = false;
                strSql = @"select SUM(Quantity) as NeedQTY,SUM(TransferQuantity) AS HasQTY from LANTAVIATransfer
                        where TransferNO=@p0 and WorkPoint=@p1";
                DataTable dt1 = QueryTable(cmd, strSql, TransCode, WorkPoint);
                if (dt1.Rows.Count != 0)
                {
                    if (Convert.ToDecimal(dt1.Rows[0]["NeedQTY"]) == Convert.ToDecimal(dt1.Rows[0]["HasQTY"]))
                    {
                        isover = true;
                    }
                }
                if (isover)
                {
                    // strSql still begins with this SELECT; each loop pass appends one UPDATE, and
                    // the whole batch runs in a single ExecuteCommand. Indexes continue from the
                    // list size: with two rows, the first UPDATE uses @p2 and @p3 and the second
                    // uses @p4 and @p5, while @p1 stays the work point.
                    strSql = @"select LotNo,Quantity from LANTAVIAWareHouseLotInfoLog
                            where TransCode=@p0 AND WorkPoint=@p1 and TransType=15";
                    dt = QueryTable(cmd, strSql, TransCode, WorkPoint);
                    List<object> values = new List<object> { TransCode, WorkPoint };
                    foreach (DataRow dr in dt.Rows)
                    {
                        int n = values.Count;
                        strSql = strSql + @" update LANTAVIAWareHouseLotInfo set LockQuantity=CONVERT(decimal(18,6),LockQuantity)-@p" + n + @"
                                  where LotNo=@p" + (n + 1) + " AND WorkPoint=@p1 ";
                        values.Add(dr["Quantity"]);
                        values.Add(dr["LotNo"].ToString());
                    }
                    ExecuteCommand(cmd, strSql, values.ToArray());
                    // Deletes the released reservation rows so their quantities cannot be
                    // subtracted again.
                    strSql = @"DELETE FROM LANTAVIAWareHouseLotInfoLog
                            WHERE TransType=15 AND TransCode=@p0 AND WorkPoint=@p1";
                    ExecuteCommand(cmd, strSql, TransCode, WorkPoint);
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 调拨单单据传回ERP,扣减ERP领用数量
        /// </summary>
        /// <param name="TransferNO">调拨单号</param>
        /// <param name="WorkPoint">工厂</param>
        public static void OneStepTransferDocInERP(string Identification, string TransferNO, string WorkPoint, SqlCommand cmd)
        {
            // Reports the order only when its summed required quantity equals its summed
            // transferred quantity; otherwise it returns without calling the service. Rows[0]
            // assumes the order has lines, since GROUP BY yields no row otherwise.
            try
            {
                string ERPFlag = "";
                string ERPMsg = "";
                string strSql = @"select SUM(Quantity) AS Quantity,SUM(TransferQuantity) AS TransferQuantity from LANTAVIATransfer
                                      where TransferNO=@p0 and WorkPoint=@p1
                                      GROUP BY TransferNO,WorkPoint";

                DataTable dt = QueryTable(cmd, strSql, TransferNO, WorkPoint);
                if (Convert.ToDecimal(dt.Rows[0]["Quantity"]) == Convert.ToDecimal(dt.Rows[0]["TransferQuantity"]))
                {
                    BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_SK_WS_PZ wsFactory1 = new BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_SK_WS_PZ();
                    BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_SK_WS_PZ1 request = new BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_SK_WS_PZ1();
                    // NEWID carries the same GUID that was written to this order's log rows.
                    request.NEWID = Identification;
                    request.DANJU = TransferNO;

                    request.STATE = "0";  //状态，0新建（无反馈），1修改，2删除

                    List<BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_PZ> item = new List<BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_PZ>();
                    List<BrilaTro.FromERP.SAPCallBackDocVPN.ZWEBS_GERNR> batch = new List<BrilaTro.FromERP.SAPCallBackDocVPN.ZWEBS_GERNR>();
                    // This is a one-element array whose single entry is null.
                    request.Z_FLAG = new BrilaTro.FromERP.SAPCallBackDocVPN.ZWEB_RETURN[1];
                    string strSql1 = @" select A.TransferNO,A.SAPSequence,A.InvCode,A.Sequence,A.Quantity,A.TransferQuantity
                            ,ISNULL(B.BatchCode,'') AS BatchCode from LANTAVIATransfer A
                            LEFT JOIN LANTAVIAExtension B ON B.ID=A.ExtensionID AND B.WorkPoint=A.WorkPoint
                            WHERE TransferNO=@p0 AND A.WorkPoint=@p1";
                    DataTable dt1 = QueryTable(cmd, strSql1, TransferNO, WorkPoint);
                    foreach (DataRow dr in dt1.Rows)
                    {
                        // Only lines whose transferred quantity equals their required quantity
                        // become request items.
                        if (Convert.ToDecimal(dr["Quantity"].ToString()) == Convert.ToDecimal(dr["TransferQuantity"].ToString()))
                        {
                            BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_PZ lotinfo = new BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_PZ();
                            BrilaTro.FromERP.SAPCallBackDocVPN.ZWEBS_GERNR batchno = new BrilaTro.FromERP.SAPCallBackDocVPN.ZWEBS_GERNR();
                            lotinfo.DANJU = dr["TransferNO"].ToString();//单据
                            lotinfo.POSNR = dr["SAPSequence"].ToString();//行号
                            // The reported quantity is the line's required quantity rounded to
                            // three decimals; for example, 2.34567 becomes 2.346.
                            lotinfo.LINGYSL = decimal.Round(Convert.ToDecimal(dr["Quantity"].ToString()), 3);
                            item.Add(lotinfo);
                            // A batch entry is added only for lines whose extension row has a
                            // non-empty batch code.
                            if (dr["BatchCode"].ToString() != "")
                            {
                                batchno.DANJU = dr["TransferNO"].ToString();
                                batchno.POSNR = dr["SAPSequence"].ToString();
                                batchno.MATNR = dr["InvCode"].ToString();
                                batchno.GERNR = dr["BatchCode"].ToString();
                                batch.Add(batchno);
                            }
                        }
                    }
                    // If no line is complete, no request is sent and nothing is thrown.
                    if (item.Count > 0)
                    {
                        request.Z_ITEM = item.ToArray();
                        if (batch.Count > 0)
                        {
                            request.Z_GERNR = batch.ToArray();
                        }
                        else
                        {
                            // Without batch codes the field gets a one-element array holding null
                            // rather than an empty array.
                            request.Z_GERNR = new BrilaTro.FromERP.SAPCallBackDocVPN.ZWEBS_GERNR[1];
                        }

                        BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_SK_WS_PZResponse result = new BrilaTro.FromERP.SAPCallBackDocVPN.ZWMS_SK_WS_PZResponse();
                        result = wsFactory1.CallZWMS_SK_WS_PZ(request);
                        // A Z_NULL of "N" marks a rejection. Every returned message is joined one
                        // per line and thrown below so the caller rolls back. If Z_FLAG is empty,
                        // ERPFlag stays blank and nothing is thrown.
                        if (result.Z_NULL == "N")
                        {
                            foreach (BrilaTro.FromERP.SAPCallBackDocVPN.ZWEB_RETURN item1 in result.Z_FLAG)
                            {
                                ERPFlag = "N";
                                ERPMsg = ERPMsg + item1.L_MESSAGE + "\r\n";
                            }
                        }
                    }
                }
                if (ERPFlag == "N")
                {
                    throw new Exception(ERPMsg);
                }
            }
            catch (Exception ErrorMsg)
            {
                throw ErrorMsg;
            }
        }

        private static void PrepareCommand(SqlCommand cmd, string sql, object[] values)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
        }

        /// <summary>
        /// Fills a table through the command, so the query runs on its open connection inside its
        /// transaction. The parameters are cleared afterwards.
        /// </summary>
        private static DataTable QueryTable(SqlCommand cmd, string sql, params object[] values)
        {
            PrepareCommand(cmd, sql, values);
            DataTable table = new DataTable();
            new SqlDataAdapter(cmd).Fill(table);
            cmd.Parameters.Clear();
            return table;
        }

        /// <summary>
        /// Returns the rows affected by the whole batch; callers treat zero as a failure. A
        /// RAISERROR at severity 16 inside a batch arrives as a SqlException instead.
        /// </summary>
        private static int ExecuteCommand(SqlCommand cmd, string sql, params object[] values)
        {
            PrepareCommand(cmd, sql, values);
            int count = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return count;
        }
    }
}
