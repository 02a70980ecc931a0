/*
 * Copies pending FAT test records from the middle database into the common database on a Quartz
 * schedule. Execute(context) runs Execute() under a static lock. Execute() first checks for
 * pending rows, then inserts the missing ones and then flags the copied source rows. All three
 * statements use the single LANTAVIAHelper connection string, and the database names come from the
 * ComDB and MidDB settings.
 */
using log4net;
using MySql.Data.MySqlClient;
using Quartz;
using System;
using System.Reflection;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaFatMesToCom : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class shares it and two runs in one process cannot
        /// overlap.
        /// </summary>
        static Object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
        /// <summary>
        /// 将数据
        /// </summary>
        public void Execute()
        {
            try
            {
                string ConStrCom;
                ConStrCom = LANTAVIAHelper.GetConnectString();

                string ComDB = LANTAVIAHelper.GetConfigString()["ComDB"];
                string MidDB = LANTAVIAHelper.GetConfigString()["MidDB"];
                // Pending means Status is null and ProcessingStatus is null or '0'. When no row
                // qualifies, both writes below are skipped.
                string sqlrh = "Select * from {0}.dbo.FAT where Status is null and isnull(ProcessingStatus,'0') ='0'";
                sqlrh = string.Format(sqlrh, MidDB);
                if (LANTAVIAHelper.ExecuteTable(ConStrCom, sqlrh).Rows.Count > 0)
                {

                    // The left join keeps only rows whose FATID is not yet in the common table, so
                    // a rerun inserts no duplicate. This filter tests Status but not
                    // ProcessingStatus.
                    sqlrh = @" Insert into {1}.dbo.FAT(FATID,WorkOrderID,WorkOrderNumber,SalesOrder,SOLitem,ValveModel,ValveService,VaultDocument,
                            GAUGENO,TestedBy,INSPECTEDBY,TestDate,SerialNo,SetPressure,CDTP,UOMPressure,ProcessingStatus,TagNumber,CreateTime,MaterialNumber)
                            Select distinct a.FATID,a.WorkOrderID,a.WorkOrderNumber,a.SalesOrder,a.SOLitem,a.ValveModel,a.ValveService,a.VaultDocument,
                            a.GAUGENO,a.TestedBy,a.INSPECTEDBY,a.TestDate,a.SerialNo,a.SetPressure,a.CDTP,a.UOMPressure,a.ProcessingStatus,a.TagNumber,a.CreateTime
                            ,a.MaterialNumber
                            from {0}.dbo.FAT a
                            left join {1}.dbo.FAT b on a.FATID = b.FATID
                            where b.FATID is null and a.Status is null";
                    sqlrh = string.Format(sqlrh, MidDB, ComDB);
                    LANTAVIAHelper.ExecuteDateNonQuery(ConStrCom, sqlrh);

                    // This runs after the insert so that the exists test flags only rows now
                    // present in the common table. A row that failed to copy stays pending for the
                    // next run.
                    sqlrh = @"  update a set Status='Y' from {0}.dbo.FAT a where a.Status is null and isnull(a.ProcessingStatus,'0') ='0'
                            and exists (select 1 from {1}.dbo.FAT b where b.FATID = a.FATID)";
                    sqlrh = string.Format(sqlrh, MidDB, ComDB);
                    LANTAVIAHelper.ExecuteDateNonQuery(ConStrCom, sqlrh);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
