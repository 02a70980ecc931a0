/*
 * Emails a reminder for each supplier delivery notice (ICSASN row) of every plant that is in
 * status '2', expected at least three days ago and still has no matching arrival in ICSPOArrive,
 * then records each send attempt. The Quartz entry point locks and calls the parameterless
 * Execute, which queries the ASNs per plant, looks up addresses in Sys_SRM_User and calls
 * SendEmail once per ASN. SendEmail sends through SMTP and then writes a LANTAVIASendMail row
 * through InsertData, which builds the INSERT with Escape and runs it with ExecuteDate inside a
 * transaction. Mail goes out only when the MailOpen setting is exactly "true".
 */
using Quartz;
using System;
using System.Text;


using log4net;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;

using System.Net.Mail;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;

namespace BrilaTro.FromERP
{
    public class LANTAVIASendEmail : IJob
    {
        /// <summary>
        /// Static lock object shared by all instances of this job class.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // Serializes runs, so a slow SMTP server delays the next trigger instead of
                // letting runs overlap.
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
            // Read once before the loop, and the loop overwrites it.
            string sourceDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
            string ConnectionString = LANTAVIAHelper.GetConnectString();

            string nameSpace = this.GetType().Namespace;
            DataTable dt = LANTAVIAHelper.GetERPDB(ConnectionString);
            // This method has no catch of its own; any exception, including a send failure
            // rethrown by SendEmail, ends the whole run and is logged by the entry point.
            foreach (DataRow row in dt.Rows)
            {


                string WorkPointCode = row["WorkPointCode"].ToString();

                string jobName = this.GetType().Name + WorkPointCode;

                sourceDB = string.Format(sourceDB, WorkPointCode);


                // The query is filtered by WorkPoint, so each plant iteration selects only its
                // own ASNs.
                string sql = @"SELECT  a.ASNID, a.STNO,a.VENDORCODE,b.VenName AS VENDORNAME,a.Auditor,CONVERT(NVARCHAR(50),a.CREATETIME,23) as CREATETIME,
                           a.CREATEUSER,a.ADDITION1,a.ADDITION2,CONVERT(NVARCHAR(50),
                           a.EXPARRIVALDATE,23) as EXPARRIVALDATE,
                           CASE WHEN c.cCode IS NULL THEN a.STSTATUS ELSE '3' END AS STATUS
                           FROM dbo.ICSASN a 
                           LEFT JOIN dbo.LANTAVIAVendor b ON a.VENDORCODE=b.VenCode and a.WOrkPoint=b.WorkPoint
                           LEFT JOIN ICSPOArrive c ON a.STNO = c.STNO
						   where  datediff( dd, EXPARRIVALDATE,getdate())>=3 and a.STSTATUS='2' and c.cCode IS NULL ";

                // Single quotes in the plant code are doubled before being put into the SQL text.
                // Because the query demands c.cCode IS NULL, the STATUS column always equals
                // STSTATUS, so '2'. DATEDIFF in days counts date boundaries, so an ASN expected on
                // the 1st is picked from the 4th onward whatever the time of day.
                sql += " and a.WorkPoint='" + WorkPointCode.Replace("'", "''") + "' ";
                DataTable dtPO = LANTAVIAHelper.ExecuteTable(ConnectionString, sql);

                // No matching ASN means no settings are read and nothing is sent for this plant.
                if (dtPO.Rows.Count> 0)
                {
                    // Compared case-sensitively, so "True" or "TRUE" turns mail off.
                    string ISMail = LANTAVIAHelper.GetConfigString("MailOpen");
                    if (ISMail== "true")
                    {
                        string SendHost = LANTAVIAHelper.GetConfigString("SendHost");
                        string SportString = LANTAVIAHelper.GetConfigString("SendPort");
                        // Port 25 is used when SendPort is empty; a non-numeric value makes
                        // Convert.ToInt32 throw.
                        int SendPort = 25;
                        if (!string.IsNullOrEmpty(SportString))
                            SendPort = Convert.ToInt32(LANTAVIAHelper.GetConfigString("SendPort"));


                        string SendDisplayName = LANTAVIAHelper.GetConfigString("SendDisplayName");
                        string SendAddress = LANTAVIAHelper.GetConfigString("SendAddress");
                        string SendPassword = LANTAVIAHelper.GetConfigString("SendPassword");
                        // One separate mail per ASN, even when several ASNs share a vendor.
                        foreach (DataRow rowPO in dtPO.Rows)
                        {
                           
                            string VENDORCODE = rowPO["VENDORCODE"].ToString();
                            string Auditor = rowPO["Auditor"].ToString();
                            // Addresses come from every user whose account equals the vendor code
                            // or the auditor, so one ASN can reach both.
                            string emailSql = " SELECT F_Email FROM dbo.Sys_SRM_User WHERE F_Account= '" + VENDORCODE.Replace("'", "''") + "' or  F_Account='" + Auditor.Replace("'", "''") + "'";
                            DataTable dtEmail = LANTAVIAHelper.ExecuteTable(ConnectionString, emailSql);
                            string E_MAIL = string.Empty;
                            foreach (DataRow row1 in dtEmail.Rows)
                            {
                                // A blank F_Email adds an empty entry such as ",,", which
                                // SendEmail skips when splitting; if every entry is blank the
                                // trimmed string is empty.
                                E_MAIL = E_MAIL + row1["F_Email"].ToString() + ",";
                            }

                            // With no matching user, TOAddress is empty and the ASN is
                            // skipped.
                            string TOAddress = E_MAIL.TrimEnd(',');
                            if (string.IsNullOrEmpty(TOAddress)) continue;
                            // An empty CC string splits into one empty entry, which SendEmail
                            // skips, so no CC is added.
                            string CCAddress = "";
                            string Subject = "有来自示例SRM平台送货订单信息";
                            bool IsBodyHtml = false;
                            string VENDORNAME = rowPO["VENDORNAME"].ToString();

                           string STNO = rowPO["STNO"].ToString();
                            // Long date pattern of the current culture, taken at send time.
                            string datetiem = DateTime.Now.GetDateTimeFormats('D')[0];//年月日
                            string body = VENDORNAME + "：";
                            body += ("\r\n");
                            body += "                               您好！有来自示例SRM送货订单："+STNO+" ，已超3天未入库，请联系相关人员查询！";
                            body += ("\r\n");
                            body += "                                                                                                                                           顺颂商祺！";
                            body += ("\r\n");
                            body += "                                                                                                                                           示例企业集团";
                            body += ("\r\n");
                            body += "                                                                                                                                           "+ datetiem;
                            // One call per ASN; a failure logs a status "2" row and the rethrown
                            // exception stops all remaining ASNs and plants.
                            SendEmail(ConnectionString, SendHost, SendPort, SendDisplayName, SendAddress,
                                 SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml, body);

                        }
                    }
                }



            }

        }




        /// <summary>
        /// /发送邮箱，并且记录
        /// </summary>
        public static void SendEmail(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress,
          string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body)
        {
            // Every attempt is logged to LANTAVIASendMail: status "1" after a successful send, "2" with
            // the error text on failure. The exception is then rethrown.
            try
            {
                // Explicit credentials are set and default credentials switched off, so the server
                // sees the configured sender account.
                using (SmtpClient client = new SmtpClient
                {
                    UseDefaultCredentials = false,
                    Host = SendHost,
                    Port = SendPort,
                    Credentials = new NetworkCredential(SendAddress, SendPassword)
                })
                using (MailMessage mail = new MailMessage
                {
                    Subject = Subject,
                    SubjectEncoding = Encoding.GetEncoding("utf-8"),
                    BodyEncoding = Encoding.GetEncoding("utf-8"),
                    From = new MailAddress(SendAddress, SendDisplayName),
                    IsBodyHtml = IsBodyHtml,
                    Body = Body
                })
                {

                // Empty pieces from doubled or trailing commas are skipped; an address with
                // invalid syntax makes MailAddressCollection.Add throw, which lands in the failure
                // branch below.
                string[] arrTOAddress = TOAddress.Split(',');
                foreach (string itemAddress in arrTOAddress)
                {
                    if (!string.IsNullOrEmpty(itemAddress))
                    {
                        mail.To.Add(itemAddress);
                    }
                }

                // Handled the same way as the To list.
                string[] arrCCAddress = CCAddress.Split(',');
                foreach (string itemAddress in arrCCAddress)
                {
                    if (!string.IsNullOrEmpty(itemAddress))
                    {
                        mail.CC.Add(itemAddress);
                    }
                }

                // The client and message are disposed before the log row is written.
                client.Send(mail);
                }

                // Status "1" with a null message marks a successful send.
                InsertData(ConnectionString, SendHost, SendPort, SendDisplayName, SendAddress,
            SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml, Body, "1", null);
            }
            catch (Exception ex)
            {
                InsertData(ConnectionString, SendHost, SendPort, SendDisplayName, SendAddress,
                SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml, Body, "2", ex.Message);
                // Rethrown after logging, so callers see the failure.
                throw;
            }


        }
        /// <summary>
        /// 插入邮箱数据
        /// </summary>
        private static void InsertData(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress,
            string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body, string Status, string Message)
        {
            try
            {
                try
                {


                    // Retry starts at '0' and both timestamps take the database time.
                    string insertSql = @"INSERT INTO LANTAVIASendMail(ID, SendHost, SendPort, SendDisplayName, SendAddress,
                        SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml,
                    Body, Retry, Status, Message, MUSER, MUSERName, CreatTIME, ModifyTIME)
                    VALUES(NEWID(),'{0}','{1}','{2}','{3}',
                        '{4}','{5}','{6}','{7}','{8}',
                        '{9}','0','{10}','{11}','','',GETDATE(),GETDATE())";

                    // The password slot {4} is filled with an empty string, so the stored row
                    // never holds the credential. A null Message passes through Escape as null and
                    // string.Format renders it as empty text; IsBodyHtml is written as True or
                    // False.
                    insertSql = string.Format(insertSql, Escape(SendHost), SendPort, Escape(SendDisplayName), Escape(SendAddress),
                   "", Escape(TOAddress), Escape(CCAddress), Escape(Subject), IsBodyHtml,
                  Body.Replace("'", "''"), Escape(Status), Escape(Message));

                    ExecuteDate(ConnectionString, insertSql);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL string literal: a'b becomes a''b.
        /// Null is returned unchanged.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static void ExecuteDate(string conStr, string sql)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(conStr))
                {
                    conn.Open();
                    try
                    {
                        // The insert runs in its own transaction: committed when ExecuteNonQuery
                        // succeeds, rolled back when it throws.
                        using (SqlTransaction tx = conn.BeginTransaction())
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = conn;
                                cmd.Transaction = tx;
                                cmd.CommandText = sql;
                                try
                                {
                                    int rows = cmd.ExecuteNonQuery();
                                    tx.Commit();
                                }
                                catch (Exception ex)
                                {
                                    tx.Rollback();
                                    throw ex;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        // Closes the connection even when the insert failed; the surrounding using
                        // then disposes it again.
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
