/*
 * Sends last month's sales invoice lines from the ERP database to a SOAP endpoint in a single
 * batch. A Quartz trigger calls Execute(context), which holds a static lock and then calls the
 * parameterless Execute. That method checks the config file through GetConfig, works out the first
 * and last day of the previous month, and queries invoice headers joined to their lines and lookup
 * tables. Each row becomes an SLS_INVC element in one envelope, which is posted over HTTPS with a
 * client certificate and configured credentials. The response is logged but not acted on.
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
using System.Text.RegularExpressions;
using static System.Collections.Specialized.BitVector32;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 销售发票汇总
    /// </summary>
    public class YERP_002 : IJob
    {
        /// <summary>
        /// Shared by every instance of this class, so overlapping triggers of YERP_002 wait for
        /// each other; other job classes hold their own key.
        /// </summary>
        static object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; the context is not read. The inner Execute contains no await, so it
        /// runs to completion synchronously and the whole export happens inside the lock.
        /// Exceptions that escape are logged here and not passed back to Quartz.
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
        public async void Execute()
        {
            try
            {
                // Called only for its check: the returned Configuration is discarded, but a
                // missing .config file throws. The catch below logs that, and the run stops before
                // any query.
                GetConfig();
                DateTime currentTime = DateTime.Now;
                string u8Connetion = LANTAVIAHelper.GetConnectString();
                string year = currentTime.ToString("yyyy");
                string month = currentTime.ToString("MM");
                string day = currentTime.ToString("dd");
                DateTime dx = currentTime.AddMonths(-1);
                string LastMonth = dx.ToString("MM");
                // Start is the first day of the previous month. Subtracting Day-1 days lands on
                // the 1st of this month, then AddMonths(-1) steps back one month: run on the 15th,
                // AddDays(-14) reaches the 1st, and the month step gives the 1st of last month.
                dx = currentTime.AddDays(-currentTime.Day + 1);
                dx = dx.AddMonths(-1);
                string start = dx.ToString("yyyy-MM-dd");
                // End is the day before the 1st of this month, which is the last day of the
                // previous month whatever its length. Both bounds are inclusive in the WHERE
                // clause.
                dx = currentTime.AddDays(-currentTime.Day);
                string end = dx.ToString("yyyy-MM-dd");
                // Left joins keep an invoice header even when a line or lookup row is missing, and
                // give one output row per invoice line. CUR replaces the Chinese renminbi name
                // with CNY and passes other currency names through. INVC_DE uses convert style
                // 112, yyyymmdd. INVT_ACD, Printnum and dDate are selected but never written to
                // the XML.
                string sql = @"
select year(a.dDate) as Created_Year,month(a.dDate) as Created_Month,b.cSOCode P_ORDER_NUM,cBusType BIZ_TYP,cSTName SL_TYP,cSBVCode INVC_NO,convert(nvarchar(10),dDate,112) INVC_DE,cDLCode DO_NO,cCusCode CUST_CD,cCusName CUST_NM,
case when cexch_name = '人民币' then 'CNY' else cexch_name end CUR,iExchRate ER,
cDepName SL_TEAM, cPsn_Name SL_PIC,cWhCode WH, b.cInvCode INVT_CD, c.cInvAddCode INVT_ACD, c.cInvName INVT_NM, c.cInvStd STDD_MDL, b.iQuantity QTY, b.iQuotedPrice STMT, iTaxUnitPrice PRTX_UPRC,
iUnitPrice FRTX_UPRC, iMoney FRTX_AMT,b.iTaxRate TXRTO, iTax TX_AMT,iSum PRTX_AMT, KL DISRTO1,KL2 DISRTO2, iDisCount DIS_AMT,cMaker CRTR, cChecker REVR,a.csscode STTL_TYP_CD, a.cSCCode DLVR_TYP_CD,
d.cSCName DLVR_TYP, cSSName STTL_TYP,
iSum - iExchSum OUTST_AMT, --原币价税合计 - 累计原币收款金额
iNatSum - iMoneySum OUTST_LCUR, --本币价税合计-累计本币收款金额
0 Printnum,a.dDate
from dbo.SaleBillVouch a left join dbo.SaleBillVouchs b on A.SBVID = B.SBVID
left join dbo.Inventory c on b.cInvCode = c.cInvCode
left join dbo.ShippingChoice d on a.cSCCode = d.cSCCode
left join dbo.SettleStyle e on a.csscode = e.cSSCode
left join dbo.SaleType f on a.cSTCode = f.cSTCode
left join dbo.hr_hi_person h on a.cPersonCode = h.cPsn_Num
left join dbo.Department j on j.cDepCode = a.cDepCode WHERE 1 = 1 and a.dDate >= '{0}' and a.dDate <= '{1}'";
                // {0} and {1} become the start and end strings, quoted in the SQL as date
                // literals.
                sql = string.Format(sql,start,end);

                log.Info("YERP_002 sql:" + sql);

                DataTable dt = LANTAVIAHelper.ExecuteTable(u8Connetion, sql);
                log.Info("sql结果数量" + dt.Rows.Count.ToString());
                // With no rows, nothing is built or sent; the run only logs the count.
                if (dt.Rows.Count > 0)
                {
                    StringBuilder XmlRequest = new StringBuilder();
                    XmlRequest.Append("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:yerp=\"http://partner.example/YERP_002_SALES_INVOICE\">");
                    XmlRequest.Append("<soapenv:Header/>");
                    XmlRequest.Append("<soapenv:Body>");
                    XmlRequest.Append("<yerp:YERP_002_OA1_MT>");
                    // Each DataRow becomes one SLS_INVC element with its tags in a fixed order. A
                    // database NULL arrives as DBNull, whose ToString is empty, so that tag is
                    // written empty. Free-text columns go through SecurityElement.Escape, which
                    // turns &, <, > and quotes into entities; codes and numbers are appended as
                    // they are.
                    foreach (DataRow dr in dt.Rows)
                    {
                        XmlRequest.Append("<SLS_INVC>");
                        XmlRequest.Append(dr["Created_Year"] != null ? "<Created_Year>" + dr["Created_Year"].ToString() + "</Created_Year>" : "<Created_Year></Created_Year>");
                        XmlRequest.Append(dr["Created_Month"] != null ? "<Created_Month>" + dr["Created_Month"].ToString() + "</Created_Month>" : "<Created_Month></Created_Month>");
                        XmlRequest.Append(dr["P_ORDER_NUM"] != null ? "<P_ORDER_NUM>" + dr["P_ORDER_NUM"].ToString() + "</P_ORDER_NUM>" : "<P_ORDER_NUM></P_ORDER_NUM>");
                        XmlRequest.Append(dr["BIZ_TYP"] != null ? "<BIZ_TYP>" + System.Security.SecurityElement.Escape(dr["BIZ_TYP"].ToString()) + "</BIZ_TYP>" : "<BIZ_TYP></BIZ_TYP>");
                        XmlRequest.Append(dr["SL_TYP"] != null ? "<SL_TYP>" + System.Security.SecurityElement.Escape(dr["SL_TYP"].ToString()) + "</SL_TYP>" : "<SL_TYP></SL_TYP>");
                        XmlRequest.Append(dr["INVC_NO"] != null ? "<INVC_NO>" + dr["INVC_NO"].ToString() + "</INVC_NO>" : "<INVC_NO></INVC_NO>");
                        XmlRequest.Append(dr["INVC_DE"] != null ? "<INVC_DE>" + dr["INVC_DE"].ToString() + "</INVC_DE>" : "<INVC_DE></INVC_DE>");
                        XmlRequest.Append(dr["DO_NO"] != null ? "<DO_NO>" + dr["DO_NO"].ToString() + "</DO_NO>" : "<DO_NO></DO_NO>");
                        XmlRequest.Append(dr["CUST_CD"] != null ? "<CUST_CD>" + dr["CUST_CD"].ToString() + "</CUST_CD>" : "<CUST_CD></CUST_CD>");
                        XmlRequest.Append(dr["CUST_NM"] != null ? "<CUST_NM>" + System.Security.SecurityElement.Escape(dr["CUST_NM"].ToString()) + "</CUST_NM>" : "<CUST_NM></CUST_NM>");
                        XmlRequest.Append(dr["CUR"] != null ? "<CUR>" + dr["CUR"].ToString() + "</CUR>" : "<CUR></CUR>");
                        XmlRequest.Append(dr["ER"] != null ? "<ER>" + dr["ER"].ToString() + "</ER>" : "<ER></ER>");
                        XmlRequest.Append(dr["SL_TEAM"] != null ? "<SL_TEAM>" + System.Security.SecurityElement.Escape(dr["SL_TEAM"].ToString()) + "</SL_TEAM>" : "<SL_TEAM></SL_TEAM>");
                        XmlRequest.Append(dr["SL_PIC"] != null ? "<SL_PIC>" + System.Security.SecurityElement.Escape(dr["SL_PIC"].ToString()) + "</SL_PIC>" : "<SL_PIC></SL_PIC>");
                        XmlRequest.Append(dr["WH"] != null ? "<WH>" + dr["WH"].ToString() + "</WH>" : "<WH></WH>");
                        XmlRequest.Append(dr["INVT_CD"] != null ? "<INVT_CD>" + dr["INVT_CD"].ToString() + "</INVT_CD>" : "<INVT_CD></INVT_CD>");
                        XmlRequest.Append(dr["INVT_NM"] != null ? "<INVT_NM>" + System.Security.SecurityElement.Escape(dr["INVT_NM"].ToString()) + "</INVT_NM>" : "<INVT_NM></INVT_NM>");
                        // Only digits survive, because every run of non-digit characters is
                        // removed. A model text like AB-12x3 becomes 123, and one with no digits
                        // gives an empty tag.
                        XmlRequest.Append(dr["STDD_MDL"] != null ? "<STDD_MDL>" + Regex.Replace(dr["STDD_MDL"].ToString(), @"[^0-9]+", "") + "</STDD_MDL>" : "<STDD_MDL></STDD_MDL>");
                        XmlRequest.Append(dr["QTY"] != null ? "<QTY>" + dr["QTY"].ToString() + "</QTY>" : "<QTY></QTY>");
                        XmlRequest.Append(dr["STMT"] != null ? "<STMT>" + dr["STMT"].ToString() + "</STMT>" : "<STMT></STMT>");
                        XmlRequest.Append(dr["PRTX_UPRC"] != null ? "<PRTX_UPRC>" + dr["PRTX_UPRC"].ToString() + "</PRTX_UPRC>" : "<PRTX_UPRC></PRTX_UPRC>");
                        XmlRequest.Append(dr["FRTX_UPRC"] != null ? "<FRTX_UPRC>" + dr["FRTX_UPRC"].ToString() + "</FRTX_UPRC>" : "<FRTX_UPRC></FRTX_UPRC>");
                        XmlRequest.Append(dr["FRTX_AMT"] != null ? "<FRTX_AMT>" + dr["FRTX_AMT"].ToString() + "</FRTX_AMT>" : "<FRTX_AMT></FRTX_AMT>");
                        XmlRequest.Append(dr["TXRTO"] != null ? "<TXRTO>" + dr["TXRTO"].ToString() + "</TXRTO>" : "<TXRTO></TXRTO>");
                        XmlRequest.Append(dr["TX_AMT"] != null ? "<TX_AMT>" + dr["TX_AMT"].ToString() + "</TX_AMT>" : "<TX_AMT></TX_AMT>");
                        XmlRequest.Append(dr["PRTX_AMT"] != null ? "<PRTX_AMT>" + dr["PRTX_AMT"].ToString() + "</PRTX_AMT>" : "<PRTX_AMT></PRTX_AMT>");
                        XmlRequest.Append(dr["DISRTO1"] != null ? "<DISRTO1>" + dr["DISRTO1"].ToString() + "</DISRTO1>" : "<DISRTO1></DISRTO1>");
                        XmlRequest.Append(dr["DISRTO2"] != null ? "<DISRTO2>" + dr["DISRTO2"].ToString() + "</DISRTO2>" : "<DISRTO2></DISRTO2>");
                        XmlRequest.Append(dr["DIS_AMT"] != null ? "<DIS_AMT>" + dr["DIS_AMT"].ToString() + "</DIS_AMT>" : "<DIS_AMT></DIS_AMT>");
                        XmlRequest.Append(dr["CRTR"] != null ? "<CRTR>" + System.Security.SecurityElement.Escape(dr["CRTR"].ToString()) + "</CRTR>" : "<CRTR></CRTR>");
                        XmlRequest.Append(dr["REVR"] != null ? "<REVR>" + System.Security.SecurityElement.Escape(dr["REVR"].ToString()) + "</REVR>" : "<REVR></REVR>");
                        XmlRequest.Append(dr["STTL_TYP_CD"] != null ? "<STTL_TYP_CD>" + dr["STTL_TYP_CD"].ToString() + "</STTL_TYP_CD>" : "<STTL_TYP_CD></STTL_TYP_CD>");
                        XmlRequest.Append(dr["DLVR_TYP_CD"] != null ? "<DLVR_TYP_CD>" + dr["DLVR_TYP_CD"].ToString() + "</DLVR_TYP_CD>" : "<DLVR_TYP_CD></DLVR_TYP_CD>");
                        XmlRequest.Append(dr["DLVR_TYP"] != null ? "<DLVR_TYP>" + System.Security.SecurityElement.Escape(dr["DLVR_TYP"].ToString()) + "</DLVR_TYP>" : "<DLVR_TYP></DLVR_TYP>");
                        XmlRequest.Append(dr["STTL_TYP"] != null ? "<STTL_TYP>" + System.Security.SecurityElement.Escape(dr["STTL_TYP"].ToString()) + "</STTL_TYP>" : "<STTL_TYP></STTL_TYP>");
                        XmlRequest.Append(dr["OUTST_AMT"] != null ? "<OUTST_AMT>" + dr["OUTST_AMT"].ToString() + "</OUTST_AMT>" : "<OUTST_AMT></OUTST_AMT>");
                        XmlRequest.Append(dr["OUTST_LCUR"] != null ? "<OUTST_LCUR>" + dr["OUTST_LCUR"].ToString() + "</OUTST_LCUR>" : "<OUTST_LCUR></OUTST_LCUR>");
                        XmlRequest.Append("</SLS_INVC>");
                    }
                    XmlRequest.Append("</yerp:YERP_002_OA1_MT>");
                    XmlRequest.Append("</soapenv:Body>");
                    XmlRequest.Append("</soapenv:Envelope>");

                    string result = XmlRequest.ToString();
                    log.Info("YERP_002 xmlRequest:" + result);
                    // Sets the allowed TLS versions for the whole process before the HTTPS call,
                    // so the setting also applies to any connection the process opens afterward.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    RestOpHelper hp = new RestOpHelper();

                    hp.Clientp12path = @"C:\Users\Administrator\Desktop\client-cert\wildcard.pfx";
                    // The certificate password and, below, the request password are read from
                    // LANTAVIAHelper.GetConfigString() under the keys shown, so they can change
                    // without a rebuild.
                    hp.Clientp12PassWord = LANTAVIAHelper.GetConfigString()["YERPClientp12PassWord"];
                    hp.Url = @"https://sap-proxy.example/XISOAPAdapter/MessageServlet?senderParty=&senderService=YERP_P&receiverParty=&receiverService=&interface=YERP_002_OA1_SI&interfaceNamespace=http://partner.example/YERP_002_SALES_INVOICE";
                    // The whole month goes out in one request. The status code and response body
                    // come back through out parameters, and this method only logs them, with no
                    // check or retry.
                    hp.RequestSAP(hp.Url, 10000, result, "IF_YERP", LANTAVIAHelper.GetConfigString()["YERPPassword"],out var statusCode, out var resultContent);

                    log.Info("YERP_002 statusCode:" + statusCode + "\r\nresultContent:" + resultContent);
                   
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Builds the path &lt;assembly location&gt;.config for the assembly that called this
        /// method, which here is this class's own. It throws FileNotFoundException when that file
        /// is absent and otherwise opens it as a mapped exe configuration.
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
