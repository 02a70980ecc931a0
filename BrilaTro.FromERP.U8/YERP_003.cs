/*
 * Sends intercompany ledger entries for the previous and current accounting periods to a SOAP
 * endpoint. Execute(context) holds a static lock and calls the parameterless Execute. That method
 * checks the config file with GetConfig, builds yyyyMM period codes, runs a ledger stored
 * procedure inside a transaction and reads its result table. Every row is wrapped as a CORP_CMISN
 * element in one envelope and posted over HTTPS with a client certificate and configured
 * credentials; the response is logged.
 */
using log4net;
using MySql.Data.MySqlClient;
using Quartz;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using static System.Collections.Specialized.BitVector32;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 公司间金额
    /// </summary>
    public class YERP_003 : IJob
    {
        /// <summary>
        /// Static per class, so YERP_003 runs wait on each other but not on YERP_002, which has its
        /// own key.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The inner Execute has no await, so it finishes synchronously while the lock is
                // held. Exceptions that escape are logged and not passed to Quartz.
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
        public async void Execute()
        {
            try
            {
                // The result is unused; this call only aborts the run, through the catch below,
                // when the assembly's .config file is missing.
                GetConfig();
                DateTime currentTime = DateTime.Now;
                string u8Connetion = LANTAVIAHelper.GetConnectString();
                string year = currentTime.ToString("yyyy");
                // The year is taken from the shifted date rather than the current one, so a run in
                // month 01 of year Y gives periods (Y-1)12 and Y01.
                string lastMonthYear = currentTime.AddMonths(-1).ToString("yyyy");
                string lastMonth = currentTime.AddMonths(-1).ToString("MM");
                string month = currentTime.ToString("MM");
                string beginPeriod = lastMonthYear + lastMonth;
                string endPeriod = year + month;
                // Calls the procedure for account 6001 from beginPeriod to endPeriod, then reads
                // tempdb..zyywsrmxz, the table named in @tblname. ODR_ACC is blanked when cDCode
                // is 120 characters or longer. DBTO_CRDTO_DVSN gives 平 for a null ibook, 贷 for '1'
                // and 借 otherwise. BLNC is a running sum of -tmpme over every table row with
                // autoid up to the current one, including rows the CHARINDEX filter drops: tmpme
                // -100 then 30 gives 100 then 70. The rollback undoes the batch's changes after
                // the select has returned its rows.
                string sql = @"
begin transaction

exec GL_Ledger @tblname=N'zyywsrmxz',@KmCode=N'6001',@beginPeriod='{0}',@endPeriod='{1}',@bVouch=0,@bequal=1,@sum=0,@bMJ=1,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0

select iyear Created_Year,imonth Created_Month,autoid,cCode SBJ_CD,ccode_name SBJ_NM,iyear YYYY,imonth MM,iday DD,csign_no SPTDOC,cDigest SMR,case when len(cDCode) >= 120 then '' else cDCode end ODR_ACC,md DBTO_AMT,mc CRDTO_AMT,(case when ibook is null then  '平' else (case when ibook ='1' then  '贷' else '借' end) end) DBTO_CRDTO_DVSN,tmpme,
(Select Sum(-tmpme) from tempdb..zyywsrmxz where autoid<=a.autoid) BLNC from tempdb..zyywsrmxz a
where  CHARINDEX('CHEMICALS CO.,LTD', cDigest) > 0

rollback transaction";
                // {0} and {1} become the yyyyMM period strings passed to the procedure.
                sql = string.Format(sql,beginPeriod, endPeriod);

                log.Info("YERP_003 sql:"+sql);

                DataTable dt = LANTAVIAHelper.ExecuteTable(u8Connetion, sql);
                log.Info("sql结果数量" + dt.Rows.Count.ToString());
                // No rows means no request is built or sent.
                if (dt.Rows.Count > 0)
                {
                    StringBuilder XmlRequest = new StringBuilder();
                    XmlRequest.Append("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:yerp=\"http://partner.example/YERP_003_CORP_COMMISSION\">");
                    XmlRequest.Append("<soapenv:Header/>");
                    XmlRequest.Append("<soapenv:Body>");
                    XmlRequest.Append("<yerp:YERP_003_OA1_MT>");
                    // DBNull values give empty tags, and text columns are escaped with
                    // SecurityElement.Escape. autoid and tmpme are selected only for BLNC and are
                    // not sent.
                    foreach (DataRow dr in dt.Rows)
                    {
                        XmlRequest.Append("<CORP_CMISN>");
                        XmlRequest.Append(dr["Created_Year"] != null ? "<Created_Year>" + dr["Created_Year"].ToString() + "</Created_Year>" : "<Created_Year></Created_Year>");
                        XmlRequest.Append(dr["Created_Month"] != null ? "<Created_Month>" + dr["Created_Month"].ToString() + "</Created_Month>" : "<Created_Month></Created_Month>");
                        XmlRequest.Append(dr["SBJ_CD"] != null ? "<SBJ_CD>" + dr["SBJ_CD"].ToString() + "</SBJ_CD>" : "<SBJ_CD></SBJ_CD>");
                        XmlRequest.Append(dr["SBJ_NM"] != null ? "<SBJ_NM>" + System.Security.SecurityElement.Escape(dr["SBJ_NM"].ToString()) + "</SBJ_NM>" : "<SBJ_NM></SBJ_NM>");
                        XmlRequest.Append(dr["YYYY"] != null ? "<YYYY>" + dr["YYYY"].ToString() + "</YYYY>" : "<YYYY></YYYY>");
                        XmlRequest.Append(dr["MM"] != null ? "<MM>" + dr["MM"].ToString() + "</MM>" : "<MM></MM>");
                        XmlRequest.Append(dr["DD"] != null ? "<DD>" + dr["DD"].ToString() + "</DD>" : "<DD></DD>");
                        XmlRequest.Append(dr["SPTDOC"] != null ? "<SPTDOC>" + System.Security.SecurityElement.Escape(dr["SPTDOC"].ToString()) + "</SPTDOC>" : "<SPTDOC></SPTDOC>");
                        XmlRequest.Append(dr["SMR"] != null ? "<SMR>" + System.Security.SecurityElement.Escape(dr["SMR"].ToString()) + "</SMR>" : "<SMR></SMR>");
                        XmlRequest.Append(dr["ODR_ACC"] != null ? "<ODR_ACC>" + System.Security.SecurityElement.Escape(dr["ODR_ACC"].ToString()) + "</ODR_ACC>" : "<ODR_ACC></ODR_ACC>");
                        XmlRequest.Append(dr["DBTO_AMT"] != null ? "<DBTO_AMT>" + dr["DBTO_AMT"].ToString() + "</DBTO_AMT>" : "<DBTO_AMT></DBTO_AMT>");
                        XmlRequest.Append(dr["CRDTO_AMT"] != null ? "<CRDTO_AMT>" + dr["CRDTO_AMT"].ToString() + "</CRDTO_AMT>" : "<CRDTO_AMT></CRDTO_AMT>");
                        XmlRequest.Append(dr["DBTO_CRDTO_DVSN"] != null ? "<DBTO_CRDTO_DVSN>" + dr["DBTO_CRDTO_DVSN"].ToString() + "</DBTO_CRDTO_DVSN>" : "<DBTO_CRDTO_DVSN></DBTO_CRDTO_DVSN>");
                        XmlRequest.Append(dr["BLNC"] != null ? "<BLNC>" + dr["BLNC"].ToString() + "</BLNC>" : "<BLNC></BLNC>");
                        XmlRequest.Append("</CORP_CMISN>");
                    }
                    XmlRequest.Append("</yerp:YERP_003_OA1_MT>");
                    XmlRequest.Append("</soapenv:Body>");
                    XmlRequest.Append("</soapenv:Envelope>");

                    string result = XmlRequest.ToString();
                    log.Info("YERP_003 xmlRequest:" + result);
                    // Process-wide TLS setting, applied before the HTTPS post.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    RestOpHelper hp = new RestOpHelper();

                    hp.Clientp12path = @"C:\Users\Administrator\Desktop\client-cert\wildcard.pfx";
                    hp.Clientp12PassWord = LANTAVIAHelper.GetConfigString()["YERPClientp12PassWord"];
                    hp.Url = @"https://sap-proxy.example/XISOAPAdapter/MessageServlet?senderParty=&senderService=YERP_P&receiverParty=&receiverService=&interface=YERP_003_OA1_SI&interfaceNamespace=http://partner.example/YERP_003_CORP_COMMISSION";
                    // One request carries every row. The status and body come back through out
                    // parameters and are only logged.
                    hp.RequestSAP(hp.Url, 10000, result, "IF_YERP", LANTAVIAHelper.GetConfigString()["YERPPassword"], out var statusCode, out var resultContent);

                    log.Info("YERP_003 statusCode:" + statusCode + "\r\nresultContent:" + resultContent);
                   
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Opens &lt;calling assembly location&gt;.config as a mapped configuration, and throws
        /// FileNotFoundException when the file is absent.
        /// </summary>
        public static Configuration GetConfig()
        {
            //取得当前运行dll的文件
            Assembly currentAssembly = Assembly.GetCallingAssembly();
            //根据dll文件名/路径 查找相应的配置信息
            string configPath = string.Format("{0}.config", currentAssembly.Location);

            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException(configPath + "路径下的文件未找到！");
            }
            //打开dll的配置文件
            try
            {
                return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
