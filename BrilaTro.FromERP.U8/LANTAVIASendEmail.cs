/*
 * Mails reminders for delivery notices that are overdue and not yet received, as a Quartz job run
 * under a static lock. For each work point, Execute() selects ICSASN rows with status 2 whose
 * expected arrival is at least three days past and that have no ICSPOArrive record. If mail is
 * switched on, it reads the SMTP settings once and mails the vendor and auditor of each row.
 * SendEmail delivers through SmtpClient, then InsertData writes a LANTAVIASendMail record with
 * status 1, or status 2 with the error text, using ExecuteDate to run the insert in its own
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using Quartz;
using System.Data;
using System.Data.SqlClient;
using log4net;

namespace BrilaTro.FromERP.U8
{
    public class LANTAVIASendEmail : IJob
    {
        /// <summary>
        /// Shared by all instances, so reminder runs never overlap.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public void Execute(Quartz.IJobExecutionContext context)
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
        /// Errors in the ASN query or in reading the port are not caught here; they reach
        /// Execute(context), which logs them and ends the run. Only errors from a single mail are
        /// caught inside the loop.
        /// </summary>
        public void Execute()
        {
            string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
            string ConnectionString = LANTAVIAHelper.GetConnectString();
            string miJobName = GetType().Namespace;
            foreach (DataRow dr in LANTAVIAHelper.GetERPDB(ConnectionString).Rows)
            {
                string TenantId = dr["WorkPointCode"].ToString();
                string _mstrJobKey = GetType().Name + TenantId; ;
                erpDb = string.Format(erpDb, TenantId);

                #region 发送交货单到货提醒
                // datediff(dd, ...) counts the day boundaries crossed: an expected arrival on the
                // 1st checked on the 4th gives 3, so the row qualifies. Since the WHERE keeps only
                // rows where c.cCode is null, the CASE yields a.STSTATUS.
                string sql = @"SELECT  a.ASNID, a.STNO,a.VENDORCODE,b.cVenName AS VENDORNAME,a.Auditor,CONVERT(NVARCHAR(50),a.CREATETIME,23) as CREATETIME,
                           a.CREATEUSER,a.ADDITION1,a.ADDITION2,CONVERT(NVARCHAR(50),
                           a.EXPARRIVALDATE,23) as EXPARRIVALDATE,
                           CASE WHEN c.cCode IS NULL THEN a.STSTATUS ELSE '3' END AS STATUS
                           FROM dbo.ICSASN a 
                           LEFT JOIN dbo.LANTAVIAVendor b ON a.VENDORCODE=b.cVenCode and a.WOrkPoint=b.WorkPoint
                           LEFT JOIN ICSPOArrive c ON a.STNO = c.STNO
						   where  datediff( dd, EXPARRIVALDATE,getdate())>=3 and a.STSTATUS='2' and c.cCode IS NULL ";
                // Quotes in the work point code are doubled so the value stays one SQL literal.
                sql += " and a.WorkPoint='" + TenantId.Replace("'", "''") + "' ";
                DataTable dt1 = LANTAVIAHelper.ExecuteTable(ConnectionString, sql);
                // Mail goes out only when there is at least one overdue row and MailOpen is
                // exactly the string true; otherwise nothing is sent or recorded.
                if (dt1.Rows.Count > 0 && LANTAVIAHelper.GetConfigString("MailOpen") == "true")
                {
                    //获取邮件发送配置信息
                    string SendHost = LANTAVIAHelper.GetConfigString("SendHost");
                    string sendport = LANTAVIAHelper.GetConfigString("SendPort");
                    // Port 25 is used when SendPort is empty; a non-numeric value makes
                    // Convert.ToInt32 throw outside the per-mail try, which ends this run.
                    int SendPort = 25;
                    if (!string.IsNullOrEmpty(sendport))
                    {
                        SendPort = Convert.ToInt32(LANTAVIAHelper.GetConfigString("SendPort"));
                    }
                    string SendDisplayName = LANTAVIAHelper.GetConfigString("SendDisplayName");
                    string SendAddress = LANTAVIAHelper.GetConfigString("SendAddress");
                    string SendPassword = LANTAVIAHelper.GetConfigString("SendPassword");
                    //获取邮件相关人员
                    foreach (DataRow dr1 in dt1.Rows)
                    {
                        var cVenCode = dr1["VENDORCODE"].ToString();
                        var Auditor = dr1["Auditor"].ToString();
                        // Matches user accounts equal to the vendor code or the auditor. An
                        // account equal to both yields a single row.
                        string sql2 = " SELECT F_Email FROM dbo.Sys_SRM_User WHERE F_Account= '" + cVenCode.Replace("'", "''") + "' or  F_Account='" + Auditor.Replace("'", "''") + "'";
                        DataTable dt2 = LANTAVIAHelper.ExecuteTable(ConnectionString, sql2);
                        string TOAddress = string.Empty;
                        foreach (DataRow dr2 in dt2.Rows)
                        {
                            // A null F_Email becomes an empty string, which leaves an empty entry
                            // between commas. SendEmail skips empty entries, so two users of whom
                            // one has no email give one recipient.
                            TOAddress += dr2["F_Email"].ToString() + ",";
                        }
                        // With no matching users TOAddress is empty, so the message has no
                        // recipients and SmtpClient.Send throws. That failure is recorded with
                        // status 2 and then logged by the catch below.
                        TOAddress = TOAddress.TrimEnd(',');
                        //邮件内容组装
                        string CCAddress = "";
                        string Subject = "有来自示例SRM平台送货订单信息";
                        bool IsBodyHtml = false;
                        string VENDORNAME = dr1["VENDORNAME"].ToString();

                        string FBillNo = dr1["STNO"].ToString();

                        // First variant of the current culture's long date pattern.
                        string FDate = DateTime.Now.GetDateTimeFormats('D')[0];
                        string Body = VENDORNAME + "：";
                        Body += "\r\n";
                        Body += "                               您好！有来自示例SRM送货订单：" + FBillNo + " ，已超3天未入库，请联系相关人员查询！";
                        Body += "\r\n";
                        Body += "                                                                                                                                           顺颂商祺！";
                        Body += "\r\n";
                        Body += "                                                                                                                                           示例科技有限公司";
                        Body += "\r\n";
                        Body += "                                                                                                                                           " + FDate;

                        //发送并记录
                        try
                        {
                            // Each row is sent on its own, so one failed mail does not stop the
                            // rest.
                            SendEmail(ConnectionString, SendHost, SendPort, SendDisplayName, SendAddress, SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml, Body);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex.ToString());
                        }
                    }


                }
                #endregion

            }
        }
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="ConnectionString"></param>
        /// <param name="SendHost"></param>
        /// <param name="SendPort"></param>
        /// <param name="SendDisplayName"></param>
        /// <param name="SendAddress"></param>
        /// <param name="SendPassword"></param>
        /// <param name="TOAddress"></param>
        /// <param name="CCAddress"></param>
        /// <param name="Subject"></param>
        /// <param name="IsBodyHtml"></param>
        /// <param name="Body"></param>
        public static void SendEmail(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress, string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body)
        {
            try
            {
                using (SmtpClient client = new SmtpClient())
                {
                // Default credentials are switched off so the login uses the configured sender
                // address and password.
                client.UseDefaultCredentials = false;
                client.Host = SendHost;
                client.Port = SendPort;
                client.Credentials = new NetworkCredential(SendAddress, SendPassword);

                using (MailMessage message = new MailMessage())
                {
                message.Subject = Subject;
                message.SubjectEncoding = Encoding.GetEncoding("utf-8");
                message.BodyEncoding = Encoding.GetEncoding("utf-8");
                message.From = new MailAddress(SendAddress, SendDisplayName);
                message.IsBodyHtml = IsBodyHtml;
                message.Body = Body;
                // Splitting on commas and skipping empty parts copes with the trailing or doubled
                // commas the caller can produce; the caller passes an empty CC, so no copies are
                // added.
                foreach (string para in TOAddress.Split(','))
                {
                    if (!string.IsNullOrEmpty(para))
                    {
                        message.To.Add(para);
                    }
                }
                foreach (string para in CCAddress.Split(','))
                {
                    if (!string.IsNullOrEmpty(para))
                    {
                        message.CC.Add(para);
                    }
                }
                client.Send(message);
                }
                }
                // Runs after both using blocks have disposed the client and the message. If this
                // success record fails to insert, control falls to the catch, which tries a second
                // record with status 2.
                InsertData(ConnectionString, SendHost, SendPort, SendDisplayName, SendAddress, SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml, Body, "1", null);
            }
            catch (Exception ex)
            {
                InsertData(ConnectionString, SendHost, SendPort, SendDisplayName, SendAddress, SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml, Body, "2", ex.Message);
                // Rethrows after recording so the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Writes one LANTAVIASendMail row with a parameterised insert. Retry starts at 0, and the
        /// password column is always stored as an empty string, not the value passed in. Null
        /// strings become empty, and the port and IsBodyHtml are stored as text, e.g. 25 and False.
        /// </summary>
        private static void InsertData(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress, string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body, string Status, string Message)
        {
            try
            {
                try
                {
                    string insertSql = @"INSERT INTO LANTAVIASendMail(ID, SendHost, SendPort, SendDisplayName, SendAddress, 
                                                        SendPassword, TOAddress, CCAddress, Subject, IsBodyHtml, 
                                                        Body, Retry, Status, Message, MUSER, MUSERName, CreatTIME, ModifyTIME)
                                                        VALUES(NEWID(),@SendHost,@SendPort,@SendDisplayName,@SendAddress,
                                                        @SendPassword,@TOAddress,@CCAddress,@Subject,@IsBodyHtml,
                                                        @Body,'0',@Status,@Message,'','',GETDATE(),GETDATE())";
                    ExecuteDate(ConnectionString, insertSql,
                        new SqlParameter("@SendHost", SendHost ?? ""),
                        new SqlParameter("@SendPort", SendPort.ToString()),
                        new SqlParameter("@SendDisplayName", SendDisplayName ?? ""),
                        new SqlParameter("@SendAddress", SendAddress ?? ""),
                        new SqlParameter("@SendPassword", ""),
                        new SqlParameter("@TOAddress", TOAddress ?? ""),
                        new SqlParameter("@CCAddress", CCAddress ?? ""),
                        new SqlParameter("@Subject", Subject ?? ""),
                        new SqlParameter("@IsBodyHtml", IsBodyHtml.ToString()),
                        new SqlParameter("@Body", Body ?? ""),
                        new SqlParameter("@Status", Status ?? ""),
                        new SqlParameter("@Message", Message ?? ""));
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
        /// 数据执行方法
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        private static void ExecuteDate(string conStr, string sql, params SqlParameter[] parameters)
        {
            try
            {
                // Each call opens its own connection and transaction. The commit follows a
                // successful ExecuteNonQuery, and any failure rolls back before the exception goes
                // back to InsertData.
                using (SqlConnection sqlConnection = new SqlConnection(conStr))
                {
                    sqlConnection.Open();
                    try
                    {
                        using (SqlTransaction sqlTransaction = sqlConnection.BeginTransaction())
                        {
                            using (SqlCommand sqlCommand = new SqlCommand())
                            {
                                sqlCommand.Connection = sqlConnection;
                                sqlCommand.Transaction = sqlTransaction;
                                sqlCommand.CommandText = sql;
                                // Parameters are optional; with none the SQL runs as given.
                                if (parameters != null)
                                {
                                    sqlCommand.Parameters.AddRange(parameters);
                                }
                                try
                                {
                                    sqlCommand.ExecuteNonQuery();
                                    sqlTransaction.Commit();
                                }
                                catch (Exception ex)
                                {
                                    sqlTransaction.Rollback();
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
                        if (sqlConnection.State == ConnectionState.Open)
                        {
                            sqlConnection.Close();
                        }
                        sqlConnection.Dispose();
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
