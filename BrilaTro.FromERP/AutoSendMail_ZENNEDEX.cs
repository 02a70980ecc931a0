/*
 * A Quartz job that mails reminders for material check results still not re-judged after 48 hours.
 * For each work point from GetOldERPDB it reads the overdue LantaviaMatCheckResult rows, the SMTP
 * settings and the recipients stored as SQESendMail enum items. It then calls SendEmail once per
 * row, with a plain-text body naming the check number. SendEmail builds a UTF-8 message from the
 * sender settings and the comma-separated address lists and sends it synchronously.
 */
using Quartz;
using System;
using System.Data;
using System.Reflection;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Net.Security;

namespace BrilaTro.FromERP
{
    public class AutoSendMail_ZENNEDEX : IJob
    {
        private static object key = new object();

        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The static key lock keeps runs in one process from overlapping. Any exception from
        /// Execute, including a failed send, is logged here and ends the run.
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


        void Execute()
        {
            string erpDb = LANTAVIAHelper.GetConfigString()["ERPDB"];
            string connStr_My = LANTAVIAHelper.GetConnectString();
            string nameSpace = this.GetType().Namespace;//Job所属的命名空间
            DataTable combinationdt = LANTAVIAHelper.GetOldERPDB(connStr_My);
            foreach (DataRow dr in combinationdt.Rows)
            {
                var workPointCode = dr["WorkPointCode"].ToString();
                string Name = this.GetType().Name + workPointCode;//获取功能名称
                //获取质检复判超过48小时未复判反馈异常合格接收
                 string sql = @"select
a.*
from LantaviaMatCheckResult a with(nolock)
where 1=1
and a.WorkPoint=@WorkPoint
--and a.CheckNo='CR202410290034'
and isnull(a.IsCheckComplete,'')<>'是'
and a.Mtime<=dateadd(hour,-48,getdate())
--and a.AsnCode='DNA08S000072400088'
--and a.InvCode='8S11332'
--and a.InvBatcgNo=''

order by a.Mtime desc
";
                // A row is overdue when IsCheckComplete is not 是 (NULL counts as not complete
                // through ISNULL) and Mtime is at least 48 hours before the database's current
                // time. The work point is passed as a parameter.
                DataTable dtMsg = LANTAVIAHelper.ExecuteTable(connStr_My, sql, new System.Data.SqlClient.SqlParameter("@WorkPoint", workPointCode));
                if (dtMsg == null || dtMsg.Rows.Count == 0) { continue; }
                //获取发送邮箱参数
                if (LANTAVIAHelper.GetConfigString("MailOpen") != "true")
                    return;
                var SendHost = LANTAVIAHelper.GetConfigString("SendHost");
                var SendPortStr = LANTAVIAHelper.GetConfigString("SendPort");
                // Port 25 is used when SendPort is empty. A non-numeric value makes
                // Convert.ToInt32 throw, which ends the run.
                int SendPort = 25;
                if (!string.IsNullOrEmpty(SendPortStr))
                {
                    SendPort = Convert.ToInt32(LANTAVIAHelper.GetConfigString("SendPort"));
                }
                var SendDisplayName = LANTAVIAHelper.GetConfigString("SendDisplayName");
                var SendAddress = LANTAVIAHelper.GetConfigString("SendAddress");
                var SendPassword = LANTAVIAHelper.GetConfigString("SendPassword");
                //获取收件人邮箱
                string eSql = @" select *
from V_QuerySysEnumItem a
where a.F_EnCode = 'SQESendMail'";
                DataTable dtEmail = LANTAVIAHelper.ExecuteTable(connStr_My, eSql);
                string sToMail = string.Empty;
                // Each Ext1 value is followed by a comma. The trailing comma is trimmed before
                // sending, and SendEmail also skips empty entries.
                foreach (DataRow drEmail in dtEmail.Rows)
                {
                    sToMail += drEmail["Ext1"].ToString() + ",";
                }
                // Sends one message per overdue row, so three rows send three mails to the same
                // list. Nothing here records that a mail was sent, so a row still overdue on the
                // next run is mailed again.
                foreach (DataRow drs in dtMsg.Rows)
                {
                    var sTo = sToMail.TrimEnd(',');
                    string sCc = "";
                    var Subject = "SQE复判提醒";
                    bool IsBodyHtml = false;
                    // The long date pattern of the current culture, placed at the foot of the
                    // body.
                    var time = System.DateTime.Now.GetDateTimeFormats('D')[0];
                    var Body = $@"SQE复判：";
                    Body += "\r\n";
                    Body = Body+$@" 您好！有一个来料复判的检验单,单号为:{drs["CheckNo"].ToString()} 的检验单已经超过48小时没有复判,请及时处理 ！";
                    Body += "\r\n";
                    // The leading spaces push the signature lines to the right in the plain-text
                    // body.
                    Body += $@"                                                                                                                                           示例企业";
                    Body+="\r\n";
                    Body += $@"                                                                                                                                           {time}";
                   // SendEmail rethrows any send failure, which stops the remaining rows and work
                   // points.
                   SendEmail(connStr_My, SendHost, SendPort, SendDisplayName, SendAddress, SendPassword, sTo, sCc, Subject, IsBodyHtml, Body);
                }
            }
        }

        public void SendEmail(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress, string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body)
        {
            try
            {
                // Authenticates with the sender address and password instead of default
                // credentials. Client and message are disposed after the synchronous send.
                using (SmtpClient smtp = new SmtpClient())
                {
                smtp.UseDefaultCredentials = false;
                smtp.Host = SendHost; //指定发送邮件的服务器
                smtp.Port = SendPort; //指定端口为
                smtp.Credentials = new NetworkCredential(SendAddress, SendPassword);//用户名和密码
                using (MailMessage mailMessage = new MailMessage()
                {
                    Subject = Subject,
                    SubjectEncoding = Encoding.GetEncoding("utf-8"),
                    BodyEncoding = Encoding.GetEncoding("utf-8"),
                    From = new MailAddress(SendAddress, SendDisplayName),
                    IsBodyHtml = IsBodyHtml,//指定邮件格式,支持HTML格式
                    Body = Body,//邮件内容
                })
                {
                // Addresses are split on commas and empty pieces are skipped, so "A,B," gives two
                // recipients and an empty CC string adds none. If no recipient remains,
                // SmtpClient.Send throws.
                string[] strToMailArr = TOAddress.Split(',');
                foreach (var strToMail in strToMailArr)
                {
                    if (!string.IsNullOrEmpty(strToMail))
                    {
                        mailMessage.To.Add(strToMail);
                    }
                }
                string[] strCCMailArr = CCAddress.Split(',');
                foreach (var strCCMail in strCCMailArr)
                {
                    if (!string.IsNullOrEmpty(strCCMail))
                    {
                        mailMessage.CC.Add(strCCMail);
                    }
                }
                smtp.Send(mailMessage);//发送邮件
                }
                }
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
