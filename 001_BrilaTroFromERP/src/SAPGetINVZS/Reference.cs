using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrilaTro.FromERP.SAPGetINVZS
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.9032.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ZWMS_SK_MARA", Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_MARA : SoapHttpClientProtocol
    {
        private SendOrPostCallback CallZWMS_SK_MARAOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public ZWMS_SK_MARA()
        {
            this.Url = global::BrilaTro.FromERP.Properties.Settings.Default.BrilaTro_FromERP_SAPGetINVZS_ZWMS_SK_MARA;
            if (this.IsLocalFileSystemWebService(this.Url))
            {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url
        {
            get { return base.Url; }
            set
            {
                if (this.IsLocalFileSystemWebService(base.Url)
                    && !this.useDefaultCredentialsSetExplicitly
                    && !this.IsLocalFileSystemWebService(value))
                {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials
        {
            get { return base.UseDefaultCredentials; }
            set
            {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public event CallZWMS_SK_MARACompletedEventHandler CallZWMS_SK_MARACompleted;

        [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ZWMS_SK_MARAResponse", Namespace = "urn:sap-com:document:sap:rfc:functions")]
        public ZWMS_SK_MARAResponse CallZWMS_SK_MARA([XmlElement(Namespace = "urn:sap-com:document:sap:rfc:functions")] ZWMS_SK_MARA1 ZWMS_SK_MARA)
        {
            object[] results = this.Invoke("CallZWMS_SK_MARA", new object[] { ZWMS_SK_MARA });
            return (ZWMS_SK_MARAResponse)results[0];
        }

        public void CallZWMS_SK_MARAAsync(ZWMS_SK_MARA1 ZWMS_SK_MARA)
        {
            this.CallZWMS_SK_MARAAsync(ZWMS_SK_MARA, null);
        }

        public void CallZWMS_SK_MARAAsync(ZWMS_SK_MARA1 ZWMS_SK_MARA, object userState)
        {
            if (this.CallZWMS_SK_MARAOperationCompleted == null)
            {
                this.CallZWMS_SK_MARAOperationCompleted = new SendOrPostCallback(this.OnCallZWMS_SK_MARAOperationCompleted);
            }
            this.InvokeAsync("CallZWMS_SK_MARA", new object[] { ZWMS_SK_MARA }, this.CallZWMS_SK_MARAOperationCompleted, userState);
        }

        private void OnCallZWMS_SK_MARAOperationCompleted(object arg)
        {
            if (this.CallZWMS_SK_MARACompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.CallZWMS_SK_MARACompleted(this, new CallZWMS_SK_MARACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url)
        {
            if (url == null || url == string.Empty)
            {
                return false;
            }
            Uri wsUri = new Uri(url);
            if (wsUri.Port >= 1024 && string.Compare(wsUri.Host, "localHost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            return false;
        }
    }

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.9032.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_MARA1
    {
        private string cHG_BYField;
        private string cHG_DATEField;
        private string lGORTField;
        private string mATNRField;
        private ZWMS_MARA[] t_MARAField;
        private string wERKSField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string CHG_BY
        {
            get { return this.cHG_BYField; }
            set { this.cHG_BYField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string CHG_DATE
        {
            get { return this.cHG_DATEField; }
            set { this.cHG_DATEField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LGORT
        {
            get { return this.lGORTField; }
            set { this.lGORTField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string MATNR
        {
            get { return this.mATNRField; }
            set { this.mATNRField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_MARA[] T_MARA
        {
            get { return this.t_MARAField; }
            set { this.t_MARAField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string WERKS
        {
            get { return this.wERKSField; }
            set { this.wERKSField = value; }
        }
    }
}
