/*
 * Builds a daily stock report for one work point and mails it. The Quartz entry point takes a
 * static lock and calls the parameterless Execute. That method reads sender, recipient and
 * location-prefix settings from a dictionary table, then queries stock with positive quantity
 * whose location starts with that prefix. It renders the rows as an HTML table and queues that
 * message as a row in LANTAVIASendMail. It then fills an NPOI workbook from a template file and
 * sends the same HTML over SMTP with the saved workbook attached. Errors are logged rather than
 * passed to the scheduler, and a separate parameterless SendEmail sends a fixed message through
 * Exchange Web Services.
 */
using BrilaTro.Base.Config.AppConfig;
using BrilaTro.Frame.Data.Entity;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Transactions;
using NPOI.SS.UserModel;
using System.Data.Linq;

using System.Web.Services.Protocols;
using Aspose.Cells;

namespace BrilaTro.FromERP
{
   /// <summary>
   /// Quartz job. Execute(IJobExecutionContext) runs the stock report in Execute().
   /// </summary>
   public class ICSWHSendMail : IJob
    {
        /// <summary>
        /// Static, so every instance of this job class in the process shares it; overlapping Quartz
        /// firings build and send the report one at a time rather than in parallel.
        /// </summary>
        private static Object key = new object();
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The context is not read. Any exception from the report is logged here and swallowed, so
        /// the scheduler sees each run as completed.
        /// </summary>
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

        /// <summary>
        /// Sends a fixed subject and body through Exchange Web Services, logging in as a domain
        /// account whose password comes from the ExchangePassword config key. SendAndSaveCopy also
        /// keeps a copy in the sender's Sent Items. Failures are logged, not thrown.
        /// </summary>
        public  void SendEmail()
        {
            try
            {
                string UserName = "corp\\mailuser";
                string Password = LANTAVIAHelper.GetConfigString()["ExchangePassword"];
                string ServiceUrl = "mail.example";
                ExchangeService MyService = new ExchangeService();
                MyService.Credentials = new WebCredentials(UserName, Password, ServiceUrl);
                MyService.Url = new Uri("https://mail.example/EWS/Exchange.asmx");
                EmailMessage email = new EmailMessage(MyService);
                email.ToRecipients.Add("recipient@mail.example");//接受者地址
                email.Subject = "测试";
                email.Body = "测试";
                // The callback is static on ServicePointManager, so it applies to every later TLS
                // connection in the process, not only this send. It accepts a server certificate
                // only when there were no policy errors, and it is set before SendAndSaveCopy so
                // this request uses it.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback((obj, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None);
                email.SendAndSaveCopy();//发送邮件保存到已发送                 
                log.Info($"结束……………………………………………………………………");
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }  
        /// <summary>
        /// Builds the casting virtual warehouse stock report for work point 1701. It is queued as a
        /// row in LANTAVIASendMail and also sent right away over SMTP with an .xls attachment.
        /// </summary>
        public void Execute()
        {
            log.Info($"发送邮件开始……………………………………………………………………");
            string sql = "";
           try
            {
                string connString = LANTAVIAHelper.GetConnectString();
                // GetERPDB yields one row per work point, and the loop skips all but 1701, so only
                // that work point's report is built.
                DataTable tenantTable = LANTAVIAHelper.GetERPDB(connString);
                foreach (DataRow dr in tenantTable.Rows)
                {
                    string WorkPointCode = dr["WorkPointCode"].ToString();
                    if (WorkPointCode != "1701")
                    {
                        continue;
                    }
                    // Settings are the detail rows of the dictionary item coded WHSendMail, in
                    // F_SortCode order. F_ItemCode 001 holds the sender fields, read from
                    // F_Define1 (host and address), F_Define2 (password), F_Define3 (port) and
                    // F_Define4 (display name). 002 holds To in F_Define1 and CC in F_Define2, and
                    // 003 holds the location prefix in F_Define1.
                    string sql1 = "SELECT  b.F_ItemCode,	b.F_ItemName,	 	b.F_Define1,	b.F_Define2,	b.F_Define3,	b.F_Define4  \r\n" +
                        "FROM [dbo].[Sys_SRM_Items] a\r\n" +
                        "left join [Sys_SRM_ItemsDetail]  b on a.f_id = b.f_itemid\r\n" +
                        " where a.F_EnCode = 'WHSendMail'\r\n" +
                        "order by b.F_SortCode";
                    DataTable dataTables = LANTAVIAHelper.ExecuteTable(connString, sql1);
                    var senderRows = dataTables.Select("F_ItemCode = '001'");
                    var recipientRows = dataTables.Select("F_ItemCode = '002'");

                    var locationRows = dataTables.Select("F_ItemCode = '003'");

                    // Indexing [0] needs at least one row for each of the codes 001, 002 and 003.
                    // If one is missing, IndexOutOfRangeException goes to the outer catch, which
                    // logs it, and nothing is queued or sent. When a code has several rows, only
                    // the first in sort order is used.
                    string SendHost = senderRows[0]["F_Define1"].ToString();
                    string SendAddress = senderRows[0]["F_Define1"].ToString();
                    string SendPassword = senderRows[0]["F_Define2"].ToString();
                    string SendPort = senderRows[0]["F_Define3"].ToString();
                    string SendDisplayName = senderRows[0]["F_Define4"].ToString();

                    // TO and CC may each hold several addresses separated by commas; the SMTP
                    // SendEmail splits them, while the queued row stores them as written.
                    string TO = recipientRows[0]["F_Define1"].ToString();
                    string CC = recipientRows[0]["F_Define2"].ToString();


                    // Lists stock lots with positive quantity at the work point whose location
                    // code starts with the configured prefix; for example, prefix 108 matches
                    // 108-108-GJ. The day column counts whole days from mtime to now. The left
                    // joins to lot detail and inventory detail can return a lot more than once
                    // when it has several matching rows there. The column aliases are the names
                    // that the HTML loop and ZLFExcel read.
                    sql = " \r\n   SELECT a.LotNO ,\r\n   			a.INVCode ,c.INVNAME ,\r\n   			CAST(a.Quantity as DECIMAL(18,4))  as Quantity ,\r\n   			LockQuantity,\r\n   			d.WarehouseName,\r\n   			a.LocationCode,\r\n   			a.MUSERName ,\r\n   			a.mtime,\r\n   			datediff(day,a.mtime,GETDATE()) as day,\r\n   			f.ProjectCode,\r\n   			f.BatchCode,\r\n   			f.Brand,\r\n   			cc.LocationCode LocationCode1,h.TrackingNumber,h.DepCode,h.DNID\r\n   FROM dbo.LANTAVIAWareHouseLotInfo a\r\n   LEFT JOIN dbo.LANTAVIAInventoryLot b ON a.LotNO=b.LotNO and a.WorkPoint=b.WorkPoint\r\n   LEFT JOIN dbo.ICSINVENTORY c ON a.INVCode=c.INVCODE and a.WorkPoint=c.WorkPoint\r\n   left join LANTAVIAInventoryDetail cc on cc.WHCode=a.WarehouseCode and cc.INVCode=a.InvCode and cc.WorkPoint=a.WorkPoint\r\n   LEFT JOIN LANTAVIAWarehouse d on d.WarehouseCode=a.WarehouseCode and a.WorkPoint=d.WorkPoint\r\n   left join LANTAVIALocation e on e.LocationCode=a.LocationCode and e.WorkPoint=a.WorkPoint\r\n   left join LANTAVIAExtension f on b.ExtensionID=f.ID and b.WorkPoint=f.WorkPoint\r\n   left join LANTAVIAInventoryLotDetail g on a.LotNo=g.LotNo and a.WorkPoint=g.WorkPoint\r\n   left join LANTAVIADeliveryNotice h on h.DNCode=g.TransCode and a.WorkPoint=h.WorkPoint AND h.Sequence=g.TransSequence\r\n   WHERE 1=1 and a.Quantity>0 and '{0}'=a.WorkPoint and a.LocationCode like '{1}%'\r\n   order by a.INVCode ,a.mtime";
                    // SqlEscape doubles single quotes before string.Format fills the two
                    // placeholders; a % or _ in the prefix still acts as a LIKE wildcard.
                    sql = string.Format(sql, SqlEscape(WorkPointCode), SqlEscape(locationRows[0]["F_Define1"].ToString()));

                    DataTable dataTablex = LANTAVIAHelper.ExecuteTable(connString, sql);
                    // The header cells follow the same 17-column order that the row loop and
                    // ZLFExcel use. An empty result still yields a table with only the header row.
                    string sHTML = "<html><body>\r\n        <table border = 1 cellspacing = 0 cellpadding = 5><tbody>\r\n        <tr><td>物料条码</td><td>物料代码</td><td>物料描述</td><td>数量</td><td>占料数量</td><td>仓库名称</td><td>库位代码</td><td>入库人员</td><td>入库时间</td><td>呆滞天数</td>\r\n            <td>销售凭证</td><td>序列号</td><td>销售凭证项号</td><td>区域</td><td>请求号码</td><td>供应商</td><td>采购订单号</td></tr> ";

                    for (int i = 0; i < dataTablex.Rows.Count; i++)
                    {
                        // Each value is written with ToString, so DBNull gives an empty cell, and
                        // dates and decimals take the process's current culture format.
                        sHTML += $"<tr><td>{dataTablex.Rows[i]["LotNO"].ToString()}</td><td>{dataTablex.Rows[i]["INVCode"].ToString()}</td><td>{ dataTablex.Rows[i]["INVNAME"].ToString()}</td><td>{ dataTablex.Rows[i]["Quantity"].ToString()}</td><td>{ dataTablex.Rows[i]["LockQuantity"].ToString()}</td><td>{dataTablex.Rows[i]["WarehouseName"].ToString()}</td><td>{ dataTablex.Rows[i]["LocationCode"].ToString()}</td><td>{ dataTablex.Rows[i]["MUSERName"].ToString()}</td><td>{ dataTablex.Rows[i]["mtime"].ToString()}</td><td>{ dataTablex.Rows[i]["day"].ToString()}</td>\r\n                                                    <td>{ dataTablex.Rows[i]["ProjectCode"].ToString()}</td><td>{dataTablex.Rows[i]["BatchCode"].ToString()}</td><td>{ dataTablex.Rows[i]["Brand"].ToString()}</td><td>{ dataTablex.Rows[i]["LocationCode1"].ToString()}</td><td>{ dataTablex.Rows[i]["TrackingNumber"].ToString()}</td><td>{dataTablex.Rows[i]["DepCode"].ToString()}</td><td>{ dataTablex.Rows[i]["DNID"].ToString()}</td></tr> ";
                    }

                    sHTML += "</tbody></table><br/>";

                    // The title carries the run day's date as yyyy-MM-dd; ZLFExcel reuses the
                    // title as the attachment's file name.
                    string result = DateTime.Now.ToString("yyyy-MM-dd");
                    string titleMail = "铸件虚拟库每日库存（" + result + "）";

                    // VALUES has no column list, so each position must line up with
                    // LANTAVIASendMail's column order. The columns are filled in turn by display
                    // name, port, host, address, password, To, CC, title, a literal '1', the HTML
                    // body, two literal '0' values, a NULL, job, job, getdate() and a final NULL.
                    sql = $@"INSERT INTO LANTAVIASendMail
VALUES (newid(), '{SqlEscape(SendDisplayName)}', '{SqlEscape(SendPort)}', '{SqlEscape(SendHost)}', '{SqlEscape(SendAddress)}', '{SqlEscape(SendPassword)}', '{SqlEscape(TO)}', '{SqlEscape(CC)}', '{SqlEscape(titleMail)}', '1', '{SqlEscape(sHTML)}', '0', '0', NULL, 'job', 'job', getdate(), NULL);";



                    // The queued row is written before the attachment is built and the SMTP send
                    // runs, and nothing below removes it. A failure in either step therefore still
                    // leaves the row in LANTAVIASendMail.
                    LANTAVIAHelper.ExecuteDate(connString, sql);

                    try
                    {
                        // ZLFExcel returns the full path of the written .xls. A non-numeric
                        // SendPort makes Convert.ToInt32 throw, and any exception here is rethrown
                        // to the outer catch, which logs it.
                        string DOWN_File = ZLFExcel(dataTablex, titleMail);  //下载路径，类似于： C:\Windows\data.rar   
                        log.Info(DOWN_File);
                        SendEmail(SendHost, Convert.ToInt32(SendPort), SendDisplayName, SendAddress, SendPassword, TO, CC, titleMail, true, sHTML, DOWN_File);
                    }
                    catch (Exception e)
                    {

                        throw e;
                    }


                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }


            log.Info($"发送邮件结束……………………………………………………………………");
        }

        /// <summary>
        /// Doubles single quotes for use inside a SQL string literal; for example, O'Brien becomes
        /// O''Brien. A null input returns null, which string.Format and interpolation render as an
        /// empty string, so the literal becomes ''.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value?.Replace("'", "''");
        }


        /// <summary>
        /// Sends one message over SMTP using the given host, port and login, with exactly one
        /// attachment read from File. Exceptions propagate to the caller.
        /// </summary>
        public static void SendEmail(string SendHost, int SendPort, string SendDisplayName, string SendAddress,string SendPassword,
            string TOAddress,string CCAddress, string Subject, bool IsBodyHtml,string Body,string File)
        {
            
            try
            {
                SmtpClient smtpClient = new SmtpClient();
                MailMessage msg = new MailMessage();
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Host = SendHost; //指定邮件服务器                              
                smtpClient.Port = SendPort; //指定邮件服务器端口                 
                smtpClient.Credentials = new NetworkCredential(SendAddress, SendPassword);

                msg.Subject = Subject;//邮件标题
                // UTF-8 for subject and body keeps the Chinese title and table headings intact.
                msg.SubjectEncoding = Encoding.GetEncoding("utf-8");//邮件标题编码
                msg.BodyEncoding = Encoding.GetEncoding("utf-8");              
                msg.From = new MailAddress(SendAddress, SendDisplayName);//SENDER                
                msg.IsBodyHtml = IsBodyHtml;//邮件正文是否为Html格式
                msg.Body = Body;

                string FileName = File;
                // The attachment is opened from the path, so File must name an existing file. Its
                // creation, last-write and last-access times are copied into the
                // Content-Disposition header.
                var attachmentFile = new System.Net.Mail.Attachment(FileName, "application/octet-stream");
                //获取附件属性
                var disposition = attachmentFile.ContentDisposition;
                disposition.CreationDate = System.IO.File.GetCreationTime(FileName);
                disposition.ModificationDate = System.IO.File.GetLastWriteTime(FileName);
                disposition.ReadDate = System.IO.File.GetLastAccessTime(FileName);
                msg.Attachments.Add(attachmentFile);            

                // Splits on commas and skips empty pieces, so doubled or trailing commas add
                // nothing; for example, two addresses followed by a trailing comma yield two
                // recipients. Pieces are not trimmed.
                string[] To_Address = TOAddress.Split(',');//发送给谁
                foreach (var item in To_Address)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        msg.To.Add(item);
                    }
                    
                }
                string[] CC_Address = CCAddress.Split(',');//抄送给谁               
                foreach (var item in CC_Address)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        msg.CC.Add(item);
                    }

                }

                // Replaces the process-wide certificate callback with one that accepts a server
                // only when there are no policy errors. It is set before Send, so it governs this
                // connection.
                ServicePointManager.ServerCertificateValidationCallback = (obj, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;
                smtpClient.Send(msg);                
            }
            catch (Exception )
            {                
                throw;
            }
        }



        /// <summary>
        /// Fills the spreadsheet template with the report rows and saves the result in the 邮件
        /// folder under the current directory, named FileName plus .xls, then returns that path.
        /// The template itself is opened read-only and is not written to.
        /// </summary>
        public string ZLFExcel(DataTable dt1,string FileName)
        {
            string strFileName = Directory.GetCurrentDirectory() + "\\邮件\\铸件虚拟库每日库存.xls";
            log.Info("111");
            IWorkbook workbook = null;
            // FileShare.ReadWrite lets the template be read even while another process holds it
            // open. The stream is closed once WorkbookFactory has loaded the workbook into memory.
            using (FileStream fso = System.IO.File.Open(strFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = WorkbookFactory.Create(fso);
                fso.Close();
            }

            ISheet sheet = workbook.GetSheetAt(0);
            //设置单元格样式
            ICellStyle cellStyle = workbook.CreateCellStyle();
            //表格边框
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;

            ICell cell = null;
            IRow rows = null;


            // Row 0 of the first sheet keeps the template's header, and n starts at 1, so data
            // fills the second row downward with one sheet row per DataTable row. Each of the 17
            // cells gets the thin-border, centered style.
            int n = 1;
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                rows = sheet.CreateRow(n);



                // j follows the same column order as the HTML table, from 0 for LotNO to 16 for
                // DNID. Every value is written as text, so quantities and day counts are strings
                // in the sheet.
                for (int j = 0; j < 17; j++)
                {
                    cell = rows.CreateCell(j);
                    cell.CellStyle = cellStyle;
                    if (j == 0)
                        cell.SetCellValue(dt1.Rows[i]["LotNO"].ToString());
                    else if (j == 1)
                        cell.SetCellValue(dt1.Rows[i]["INVCode"].ToString());
                    else if (j == 2)
                        cell.SetCellValue(dt1.Rows[i]["INVNAME"].ToString());
                    else if (j == 3)
                        cell.SetCellValue(dt1.Rows[i]["Quantity"].ToString());
                    else if (j == 4)
                        cell.SetCellValue(dt1.Rows[i]["LockQuantity"].ToString());
                    else if (j == 5)
                        cell.SetCellValue(dt1.Rows[i]["WarehouseName"].ToString());
                    else if (j == 6)
                        cell.SetCellValue(dt1.Rows[i]["LocationCode"].ToString());
                    else if (j == 7)
                        cell.SetCellValue(dt1.Rows[i]["MUSERName"].ToString());
                    else if (j == 8)
                        cell.SetCellValue(dt1.Rows[i]["mtime"].ToString());
                    else if (j == 9)
                        cell.SetCellValue(dt1.Rows[i]["day"].ToString());
                    else if (j == 10)
                        cell.SetCellValue(dt1.Rows[i]["ProjectCode"].ToString());
                    else if (j == 11)
                        cell.SetCellValue(dt1.Rows[i]["BatchCode"].ToString());
                    else if (j == 12)
                        cell.SetCellValue(dt1.Rows[i]["Brand"].ToString());
                    else if (j == 13)
                        cell.SetCellValue(dt1.Rows[i]["LocationCode1"].ToString());
                    else if (j == 14)
                        cell.SetCellValue(dt1.Rows[i]["TrackingNumber"].ToString());
                    else if (j == 15)
                        cell.SetCellValue(dt1.Rows[i]["DepCode"].ToString());
                    else if (j == 16)
                        cell.SetCellValue(dt1.Rows[i]["DNID"].ToString());

                }
                n++;

            }




            IFont font = workbook.CreateFont();

            font.IsBold = false;
            font.FontHeightInPoints = 16;//字体的高度；

            // The output name is the mail title plus .xls, so each day gets its own file, and
            // FileMode.Create overwrites it on a second run the same day.
            string titleMail = FileName + ".xls";
            string DOWN_File = Directory.GetCurrentDirectory() + "\\邮件\\" + titleMail;  //下载路径，类似于： C:\Windows\data.rar            
            log.Info(DOWN_File);
            try
            {
                // The workbook is serialized into memory and then copied to the file. AllowClose
                // is cleared around Write so that a Close issued during Write does not shut the
                // stream before Seek and ToArray run.
                using (NpoiMemoryStream ms = new NpoiMemoryStream())
                {
                    using (FileStream fs = new FileStream(
                        DOWN_File,
                        FileMode.Create,
                        FileAccess.Write))
                    {
                        ms.AllowClose = false;
                        workbook.Write(ms);
                        ms.Flush();
                        ms.Seek(0, SeekOrigin.Begin);
                        ms.AllowClose = true;
                        byte[] data = ms.ToArray();
                        fs.Write(data, 0, data.Length);
                        fs.Flush();
                    }

                }

            }
            catch (Exception e)
            {
                // A write failure is only logged, and the method still returns DOWN_File.
                log.Error(e.ToString());
            }

            Workbook wbk = new Workbook(DOWN_File);

            return DOWN_File;
        }


    }

    /// <summary>
    /// A MemoryStream whose Close can be switched off: Close does nothing while AllowClose is
    /// false. The constructor sets it to true, so by default it behaves as a normal MemoryStream.
    /// </summary>
    public class NpoiMemoryStream : MemoryStream
    {
        public NpoiMemoryStream()
        {
            AllowClose = true;
        }

        public bool AllowClose { get; set; }

        public override void Close()
        {
            if (AllowClose)
                base.Close();
        }
    }
}
