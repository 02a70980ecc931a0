/*
 * Quartz job that downloads one Excel backlog report per day over HTTP and reads its first
 * worksheet into a DataTable. It records each sales document line in LantaviaMoBackLog for every
 * tenant. The file name is the DraderexHttp base address followed by the current date as yyyyMMdd.
 * For each tenant, lines whose document number and item are already stored are skipped, and the
 * rest form one INSERT batch run by LANTAVIAHelper.ExecuteDate. Download, parse or date errors end
 * the whole run and are only logged.
 */
using Aspose.Cells;
using Quartz;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 读取报表数据
    /// </summary>
    public class LantaviaAutoReadExcel : IJob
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
                string url = LANTAVIAHelper.GetConfigString()["DraderexHttp"] + "/Qingpu Backlog Report_" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
                // EnsureSuccessStatusCode throws on a non-success status, such as when that day's
                // file is absent, so nothing is written for any tenant.
                byte[] fileData = DownloadFile(url);
                DataTable dt = ConvertExcelToDataTable(fileData);
                if (dt.Rows.Count > 0)
                {

                    string strConn = LANTAVIAHelper.GetConnectString();

                    DataTable dtCompany = LANTAVIAHelper.GetERPDB(strConn);
                    foreach (DataRow drCompany in dtCompany.Rows)
                    {
                        string TenantId = drCompany["TenantId"].ToString();


                        string strSQL = "";
                        // Cells are read by header name, so the sheet's first row must hold every
                        // GT column used below; a missing one throws and stops the run.
                        foreach (DataRow dr in dt.Rows)
                        {
                            string GTSalesDocNum = dr["GTSalesDocNum"].ToString().Replace("'", "''");
                            string GTSalesDocItem = dr["GTSalesDocItem"].ToString().Replace("'", "''");
                            string GTPromiseShipDate = SqlDate(dr["GTPromiseShipDate"]);
                            string GTOrderLineCreatedDate = SqlDate(dr["GTOrderLineCreatedDate"]);
                            string GTLastRevisedPromisedDate = SqlDate(dr["GTLastRevisedPromisedDate"]);
                            string GTOriginalRequestedDate = SqlDate(dr["GTOriginalRequestedDate"]);
                            string GTLastRevisedRequestDate = SqlDate(dr["GTLastRevisedRequestDate"]);

                            #region 保存
                            // The existence check reads the database before any of this tenant's
                            // inserts run, so a line listed twice in the sheet is inserted twice.
                            // Lines already stored are left as they are, not updated.
                            string strSQLHave = "Select GTSalesDocNum from LantaviaMoBackLog Where GTSalesDocNum ='" + GTSalesDocNum + "' and GTSalesDocItem ='" + GTSalesDocItem + "' and TenantId ='" + TenantId + "'";

                            DataTable dtHave = LANTAVIAHelper.ExecuteTable(strConn, strSQLHave);
                            if (dtHave.Rows.Count == 0)
                            {
                                // Text values had their quotes doubled above, and date values
                                // arrive from SqlDate already quoted or as bare NULL, which is why
                                // their placeholders carry no quotes.
                                strSQL = strSQL + string.Format(@"  Insert into LantaviaMoBackLog(GTSalesDocNum,GTSalesDocItem,GTPromiseShipDate,GTOrderLineCreatedDate,
                                            GTLastRevisedPromisedDate,GTOriginalRequestedDate,GTLastRevisedRequestDate,
                                            TenantId,CreationTime,CreatorUserId,CreatorUserName)
                                            Values('{0}','{1}',{2},{3},
                                            {4},{5},{6},
                                            '{7}',getdate(),'job','job');", GTSalesDocNum, GTSalesDocItem, GTPromiseShipDate, GTOrderLineCreatedDate,
                                    GTLastRevisedPromisedDate, GTOriginalRequestedDate, GTLastRevisedRequestDate,
                                    TenantId);
                            }
                        }
                        #endregion


                        //存数据
                        if (!string.IsNullOrEmpty(strSQL))
                        {
                            // strSQL starts empty for each tenant and runs only when at least one
                            // new line was found.
                            LANTAVIAHelper.ExecuteDate(strConn, strSQL);
                        }
                    }



                }

            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Blank cells become the SQL keyword NULL. Other text is parsed with DateTime.Parse under
        /// the current culture and reduced to its date part, quoted as 'yyyy-MM-dd'; text that does
        /// not parse throws FormatException.
        /// </summary>
        private static string SqlDate(object value)
        {
            string text = value.ToString();
            return string.IsNullOrWhiteSpace(text) ? "NULL" : "'" + DateTime.Parse(text).ToString("yyyy-MM-dd") + "'";
        }

        public byte[] DownloadFile(string url)
        {
            // Blocks on .Result, so the job thread waits for the whole response body; a new client
            // is created and disposed for each download.
            using (var httpClient = new HttpClient())
            {
                var response = httpClient.GetAsync(url).Result;
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsByteArrayAsync().Result;
            }
        }

        public DataTable ConvertExcelToDataTable(byte[] fileData)
        {
            // 设置 Aspose.Cells 许可证
            Aspose.Cells.License license = new Aspose.Cells.License();
            string strLicense = "PLACEHOLDER_BASE64_ASPOSE_LICENSE";

            // The license is loaded from embedded Base64 text before any workbook is opened.
            license.SetLicense(new MemoryStream(Convert.FromBase64String(strLicense)));

            // 使用 Aspose.Cells API 打开 Excel 文件
            Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(new MemoryStream(fileData));
            Aspose.Cells.Worksheet worksheet = workbook.Worksheets[0];
            // Only the first worksheet is read. The export below adds 1 to the zero-based
            // MaxDataRow and MaxColumn to get counts and uses row 0 as column names. A sheet with
            // MaxDataRow 10 therefore yields 10 data rows, all as strings.
            Aspose.Cells.Cells cells = worksheet.Cells;

            // 将 Excel 数据导出为 DataTable
            DataTable dataTable = cells.ExportDataTableAsString(0, 0, cells.MaxDataRow + 1, cells.MaxColumn + 1, true);

            return dataTable;
        }
    }
}
