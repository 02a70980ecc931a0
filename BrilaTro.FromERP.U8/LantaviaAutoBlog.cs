/*
 * Quartz job that runs under a process-wide lock. It loads the tenant database rows from GetERPDB
 * and, for each row, reads the ERPDB setting and that row's TenantId. An exception from the lookup
 * or the loop ends the run and is logged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Reflection;
using Quartz;
using System.Net.Mail;
using System.Timers;
using BrilaTro.FromERP.U8.Model;
using Newtonsoft.Json;
using BrilaTro.FromERP.U8.Enum;
using Aspose.Cells;
using MySql.Data.MySqlClient;
 



namespace BrilaTro.FromERP.U8
{
    public class LantaviaAutoBlog : IJob
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// This object is shared by every instance, so overlapping triggers in one process wait for
        /// the current run.
        /// </summary>
        private static object key = new object();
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
 
                // A null table from the lookup throws at Rows and is caught below.
                DataTable dtDB = LANTAVIAHelper.GetERPDB(LANTAVIAHelper.GetConnectString());
                foreach (DataRow drDB in dtDB.Rows)
                {
                    
                    string strDBCode = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string tenantID = drDB["TenantId"].ToString();

                    
                    
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }




 

    }
}
