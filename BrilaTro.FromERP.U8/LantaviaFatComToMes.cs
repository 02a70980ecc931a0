/*
 * Quartz job that passes FAT records between the two databases named by the ComDB and MidDB
 * settings. It selects FATIDs in ComDB with ProcessingStatus '1' and no Status, and sets
 * ProcessingStatus '1' on the same FATIDs in MidDB. It then marks them Status 'Y' in ComDB so the
 * next run does not select them again. Both updates go out in one ExecuteDateNonQuery call.
 */
using System;
using System.Linq;
using System.Data;
using log4net;
using System.Reflection;
using System.Net.Http;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 配置档案
    /// </summary>
    public class LantaviaFatComToMes : IJob
    {
        private static Object key = new object();

        static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        public void Execute()
        {
            try
            {
                string strConn = LANTAVIAHelper.GetConnectString();

                string ComDB = LANTAVIAHelper.GetConfigString()["ComDB"];
                string MidDB = LANTAVIAHelper.GetConfigString()["MidDB"];

                string strSQLHave = "Select FATID from {0}.dbo.FAT where  ProcessingStatus ='1' and Status is null";
                strSQLHave = string.Format(strSQLHave, ComDB);
                DataTable dtHave = LANTAVIAHelper.ExecuteTable(strConn, strSQLHave);
                if (dtHave.Rows.Count > 0)
                {
                    // Builds a quoted IN list: IDs A and B give "'A','B'" once the trailing comma
                    // is trimmed.
                    string FATIDSet = "";
                    foreach (DataRow drItem in dtHave.Rows)
                    {
                        string FATID = drItem["FATID"].ToString().Replace("'", "''");
                        FATIDSet = FATIDSet + "'"+FATID+"',";
                    }
                    FATIDSet = FATIDSet.TrimEnd(',');

                    // Formatted in two passes: {0} takes MidDB before the second statement is
                    // appended, and that statement's {0} then takes ComDB.
                    string strSQLHavew = "  Update {0}.dbo.FAT set ProcessingStatus ='1' where FATID IN ("+ FATIDSet + ");";
                    strSQLHavew = string.Format(strSQLHavew, MidDB);
                    // Repeats the ProcessingStatus and Status filter, so a row whose state changed
                    // after the select is not marked.
                    strSQLHavew = strSQLHavew + " Update {0}.dbo.FAT set Status ='Y' where   ProcessingStatus ='1' and Status is null and FATID IN (" + FATIDSet + ")";
                    strSQLHavew = string.Format(strSQLHavew, ComDB);
                    LANTAVIAHelper.ExecuteDateNonQuery(strConn, strSQLHavew);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
