/*
 * Creates one lot per qualifying manufacturing order, per tenant, as a Quartz job. A tenant
 * without a 'Mo2Lot' label rule is skipped. For each item-code prefix, every order with a MoCode
 * starting 'MOSCZP', a planned quantity of 1 and no LantaviaMo2Lot row gets three things: a serial
 * code from Addins_GetSerialCode, a release update on icsmo and a lot insert. These statements are
 * sent as one batch per prefix.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using Quartz;
 using log4net;
using log4net.Repository.Hierarchy;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaAutoMo2Lot : IJob
    {


        /// <summary>
        /// Static, so all instances share one lock, and triggers of this job in one process run one
        /// at a time.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void Execute(IJobExecutionContext context) {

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

            try {
                string localConnString = LANTAVIAHelper.GetConnectString();
                string ModulCode = this.GetType().Namespace;

                DataTable erpdt = LANTAVIAHelper.GetERPDB(localConnString);
                // Keys act as ItemCode prefixes in a LIKE pattern, so 'KA10' matches 'KA10X'.
                Dictionary<string, string> ruledic = new Dictionary<string, string>() {{ "A2001", "ZP01_Route" }, { "A2002", "ZP02_Route" }, { "KA10", "ZP03_Route" }, { "A2003", "ZP04_Route" }};
                foreach (DataRow dtDetailsRow in erpdt.Rows)
                {

                    string sErpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    // Quotes are doubled because the id goes into SQL literals: a'b becomes a''b.
                    string checkmotenantid = dtDetailsRow["TenantId"].ToString().Replace("'", "''");
                    string checkmotenantcode = dtDetailsRow["TenantCode"].ToString();

                    string sql = $@"select RuleCode,a.Prefix,a.Suffix,a.DateCode,a.SerialLength,a.RuleSeq
from SysLabelRule a with(nolock) where RuleCode='Mo2Lot'  and TenantId='{checkmotenantid}'  ";
                    DataTable ruledt = LANTAVIAHelper.ExecuteTable(localConnString, sql);
                    // Without a rule there is nothing to build a serial code from, so the tenant
                    // is skipped.
                    if (ruledt == null || ruledt.Rows.Count==0)
                        continue;

                    foreach (var item in ruledic)
                    {
                        // Orders that already have a lot are excluded, so later runs do not create
                        // a second lot for them.
                        sql = $@"    	 select a.MoCode,a.MoSeq, a.Id,a.MoPlanQty from LantaviaMo a  with(nolock)
	   where a.ItemCode like '{item.Key}%'    and not exists (select MoCode from LantaviaMo2Lot with(nolock) where MoCode=a.MoCode)   and a.mocode like 'MOSCZP%'    and a.MoPlanQty=1    and a.TenantId='{checkmotenantid}' ";
                        DataTable dt = LANTAVIAHelper.ExecuteTable(localConnString, sql);
                        if ( dt != null && dt.Rows.Count>0)
                        {
                            string sql1 = "";
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Only orders still in 'mostatus_initial' are released; orders in
                                // any other status keep it.
                                sql1 += $@"
	  update icsmo
set MoStatus='mostatus_release',LastModificationTime=GETDATE(),LastModifierUserId='c65321b94c804dc26eb93a0ba67c8a2a',LastModifierUserName='jobuser'
where Id={ dr["Id"].ToInt64()} and MoStatus='mostatus_initial'  and TenantId='{checkmotenantid}'   ";
                                // DateCode is used as a .NET date format for the current time, so
                                // 'yyMM' gives the two-digit year followed by the month. The
                                // procedure runs once per order, before the batch is sent.
                                string sql2 = $@"
  EXEC Addins_GetSerialCode '{checkmotenantid}','LantaviaMo2Lot','Lotno','{ruledt.Rows[0]["Prefix"].ToString().Replace("'", "''")}','{ruledt.Rows[0]["Suffix"].ToString().Replace("'", "''")}','{DateTime.Now.ToString(ruledt.Rows[0]["DateCode"].ToString()).Replace("'", "''")}',{ ruledt.Rows[0]["SerialLength"].ToInt()},'{ruledt.Rows[0]["RuleSeq"].ToStringExt()?.Replace("'", "''")}'";

                                string serial_code = LANTAVIAHelper.ExecuteScalar(localConnString, sql2).ToStringExt();

                                sql1+= $@"
 insert into LantaviaMo2Lot (MoId,MoCode,MoSeq,Lotno,LotSeq,LotQty,LotStatus,PrintTimes,TenantId,CreationTime,CreatorUserId,CreatorUserName)
 select {dr["Id"].ToInt64()},'{dr["MoCode"].ToStringExt()?.Replace("'", "''")}',{dr["MoSeq"].ToInt64()},'{serial_code?.Replace("'", "''")}',1,{dr["MoPlanQty"].ToDecimal()},'lotstatus_new',0,'{checkmotenantid}',GETDATE(),'c65321b94c804dc26eb93a0ba67c8a2a','jobuser'";
                            }
                            // An exception here reaches the outer catch, which logs it and ends
                            // the run for all remaining prefixes and tenants.
                            LANTAVIAHelper.ExecuteDate(localConnString, sql1);
                        }
                    }
                }
            }catch(Exception ex){
                log.Error(ex.ToString());
            }
        }

    }
}
