using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrilaTro.FromERP.SAPGetINV
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ZWMS_SK_MARA", Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_MARA : SoapHttpClientProtocol
    {
        private SendOrPostCallback CallZWMS_SK_MARAOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public ZWMS_SK_MARA()
        {
            this.Url = global::BrilaTro.FromERP.Properties.Settings.Default.BrilaTro_FromERP_SAPGetINV_ZWMS_SK_MARA;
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
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.4084.0")]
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

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_MARA
    {
        private string wERKSField;
        private string lGORTField;
        private string mATNRField;
        private string mTARTField;
        private string mAKTXField;
        private string dESCRField;
        private string mEINSField;
        private string mATKLField;
        private string eXTWGField;
        private decimal nTGEWField;
        private string lTKZAField;
        private string oVERTOPField;
        private string tEST1Field;
        private string tEST2Field;
        private string tEST3Field;
        private string tEST4Field;
        private string tEST5Field;
        private string tEST6Field;
        private string tEST7Field;
        private string tEST8Field;
        private string tEST9Field;
        private string tEST10Field;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string WERKS
        {
            get { return this.wERKSField; }
            set { this.wERKSField = value; }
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

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string MTART
        {
            get { return this.mTARTField; }
            set { this.mTARTField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string MAKTX
        {
            get { return this.mAKTXField; }
            set { this.mAKTXField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string DESCR
        {
            get { return this.dESCRField; }
            set { this.dESCRField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string MEINS
        {
            get { return this.mEINSField; }
            set { this.mEINSField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string MATKL
        {
            get { return this.mATKLField; }
            set { this.mATKLField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string EXTWG
        {
            get { return this.eXTWGField; }
            set { this.eXTWGField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public decimal NTGEW
        {
            get { return this.nTGEWField; }
            set { this.nTGEWField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LTKZA
        {
            get { return this.lTKZAField; }
            set { this.lTKZAField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string OVERTOP
        {
            get { return this.oVERTOPField; }
            set { this.oVERTOPField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST1
        {
            get { return this.tEST1Field; }
            set { this.tEST1Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST2
        {
            get { return this.tEST2Field; }
            set { this.tEST2Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST3
        {
            get { return this.tEST3Field; }
            set { this.tEST3Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST4
        {
            get { return this.tEST4Field; }
            set { this.tEST4Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST5
        {
            get { return this.tEST5Field; }
            set { this.tEST5Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST6
        {
            get { return this.tEST6Field; }
            set { this.tEST6Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST7
        {
            get { return this.tEST7Field; }
            set { this.tEST7Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST8
        {
            get { return this.tEST8Field; }
            set { this.tEST8Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST9
        {
            get { return this.tEST9Field; }
            set { this.tEST9Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string TEST10
        {
            get { return this.tEST10Field; }
            set { this.tEST10Field = value; }
        }
    }

    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_MARAResponse
    {
        private string l_FLGField;
        private string l_MESSField;
        private ZWMS_MARA[] t_MARAField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string L_FLG
        {
            get { return this.l_FLGField; }
            set { this.l_FLGField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string L_MESS
        {
            get { return this.l_MESSField; }
            set { this.l_MESSField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_MARA[] T_MARA
        {
            get { return this.t_MARAField; }
            set { this.t_MARAField = value; }
        }
    }

    public delegate void CallZWMS_SK_MARACompletedEventHandler(object sender, CallZWMS_SK_MARACompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class CallZWMS_SK_MARACompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal CallZWMS_SK_MARACompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ZWMS_SK_MARAResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (ZWMS_SK_MARAResponse)this.results[0];
            }
        }
    }
}
