/*
 * A Quartz job that emails a reminder for each incoming-material check result left unfinished for
 * more than 48 hours. Execute(context) runs the work one job at a time and logs any error. The
 * private Execute goes through each work point returned by LANTAVIAHelper.GetOldERPDB and queries
 * that point's overdue LantaviaMatCheckResult rows. It then reads the SMTP settings and the
 * recipient list and calls SendEmail once per overdue row.
 */
using log4net;
using Quartz;
using System;
using System.Data;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;

namespace BrilaTro.FromERP.U8
{
    public class AutoSendMail_ZENNEDEX : IJob
    {
        /// <summary>
        /// Static, so every job instance in the process shares it; locking on it makes overlapping
        /// triggers run one after the other.
        /// </summary>
        static Object key = new object();
        static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public void Execute(IJobExecutionContext context)
        {
            // Any exception, including a failed send, is logged and not rethrown, so Quartz sees
            // the run as finished while the remaining work points and rows of that run are
            // skipped.
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex) { log.Error(ex.ToString()); }
        }
        void Execute()
        {
            var ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
            string conStr = LANTAVIAHelper.GetConnectString();
            System.Data.DataTable dt = LANTAVIAHelper.GetOldERPDB(conStr);

            foreach (DataRow d in dt.Rows)
            {
                string WorkPointCode = d["WorkPointCode"].ToString();

                // Matches rows of this work point whose IsCheckComplete is not '是' (null counts as
                // not complete) and whose Mtime is at least 48 hours before the database clock.
                // Apostrophes are doubled so a code like O'B stays inside the literal. The --
                // lines are SQL comments and filter nothing.
                string checkSql = "select\r\n" +
                        "a.*\r\n" +
                        "from LantaviaMatCheckResult a with(nolock)\r\n" +
                        "where 1=1\r\n" +
                        "and a.WorkPoint='" + WorkPointCode.Replace("'", "''") + "'\r\n" +
                        "--and a.CheckNo='CR202410290034'\r\n" +
                        "and isnull(a.IsCheckComplete,'')<>'是'\r\n" +//判定未完成
                        "and a.Mtime<=dateadd(hour,-48,getdate())\r\n" +
                        "--and a.AsnCode='DNA08S000072400088'\r\n" +
                        "--and a.InvCode='8S11332'\r\n" +
                        "--and a.InvBatcgNo=''\r\n" +
                        "\r\n" +
                        "order by a.Mtime desc\r\n";
                DataTable dcheckT = LANTAVIAHelper.ExecuteTable(conStr, checkSql);
                // No overdue row here, so the loop moves to the next work point without reading
                // any mail settings.
                if (dcheckT == null || dcheckT.Rows.Count == 0)
                {
                    continue;
                }
                //开关
                if (LANTAVIAHelper.GetConfigString("MailOpen") != "true")
                {
                    // Leaves the whole run, not only this work point, when MailOpen is anything
                    // other than the exact lowercase string "true".
                    return;
                }
                string SendHost = LANTAVIAHelper.GetConfigString("SendHost");
                string SendPortString = LANTAVIAHelper.GetConfigString("SendPort");
                // Port 25 is used when SendPort is empty; a non-numeric value makes
                // Convert.ToInt32 throw, which ends the run through the outer catch.
                int SendPort = 25;//默认是25
                if (!string.IsNullOrEmpty(SendPortString))
                {
                    SendPort = Convert.ToInt32(LANTAVIAHelper.GetConfigString("SendPort"));
                }
                string SendDisplayName = LANTAVIAHelper.GetConfigString("SendDisplayName");
                string SendAddress = LANTAVIAHelper.GetConfigString("SendAddress");
                string SendPassword = LANTAVIAHelper.GetConfigString("SendPassword");
                string mailSql = @" select *
from V_QuerySysEnumItem a
where a.F_EnCode = 'SQESendMail'";
                DataTable mailDT = LANTAVIAHelper.ExecuteTable(conStr, mailSql);
                // Ext1 of every SQESendMail row is appended with a comma, e.g. a@x and b@y give
                // "a@x,b@y,"; the trailing comma is trimmed below.
                string Mails = string.Empty;
                foreach (DataRow md in mailDT.Rows)
                {
                    Mails += md["Ext1"].ToString() + ",";
                    
                }
                // Sends a separate mail for each overdue check, all to the same recipients with no
                // CC; if one send fails, the mails after it are not sent.
                foreach (DataRow c in dcheckT.Rows)
                {
                    string TOAddress = Mails.TrimEnd(',');
                    string CCAddress = "";
                    string Subject = "SQE复判提醒";//邮件标题
                    bool IsBodyHtml = false;
                    string dt1 = DateTime.Now.GetDateTimeFormats('D')[0];//取得日期
                    string Body = "SQE复判：";
                    Body += "\r\n";
                    Body += " 您好！有一个来料复判的检验单,单号为:" + c["CheckNo"].ToString() + " 的检验单已经超过48小时没有复判,请及时处理 ！";
                    Body += "\r\n                                                                                                                                           Example Co., Ltd.";
                    Body += "\r\n                                                                                                                                           " + dt1;

                    SendEmail(conStr, SendHost, SendPort, SendDisplayName, SendAddress, SendPassword, TOAddress, CCAddress,
                        Subject, IsBodyHtml, Body);

                }
            }
        }
        public void SendEmail(string ConnectionString, string SendHost, int SendPort, string SendDisplayName, string SendAddress, string SendPassword, string TOAddress, string CCAddress, string Subject, bool IsBodyHtml, string Body)
        {
            try
            {

                using (SmtpClient m_SmtpClient = new SmtpClient())
                {
                m_SmtpClient.UseDefaultCredentials = false;
                //指定SMTP服务器地址
                m_SmtpClient.Host = SendHost;
                m_SmtpClient.Port = SendPort;
                m_SmtpClient.Credentials = new NetworkCredential(SendAddress, SendPassword);
        

                using (MailMessage Msg = new MailMessage())
                {
                Msg.Subject = Subject;
                Msg.SubjectEncoding = Encoding.GetEncoding("utf-8");
                Msg.BodyEncoding = Encoding.GetEncoding("utf-8");
                Msg.From = new MailAddress(SendAddress, SendDisplayName);
                Msg.IsBodyHtml = IsBodyHtml;
                Msg.Body = Body;

                // Split keeps empty pieces, e.g. "a@x,,b@y" gives three, and the empty check drops
                // them, so an empty CCAddress adds no CC; a malformed piece makes Add throw.
                string[] TOAddresss = TOAddress.Split(',');
                foreach (string to in TOAddresss)
                {
                    if (!string.IsNullOrEmpty(to))
                    {
                        Msg.To.Add(to);
                    }
                }
                string[] CCAddresss = CCAddress.Split(',');
                foreach (string cc in CCAddresss)
                {
                    if (!string.IsNullOrEmpty(cc))
                    {
                        Msg.CC.Add(cc);
                    }
                }

                // If no To or CC address is left, Send throws, and the exception reaches the job's
                // catch through SendEmail.
                m_SmtpClient.Send(Msg);
                }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }


    }
}
