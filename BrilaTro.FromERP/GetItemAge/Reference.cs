/*
 * Calls one SAP SOAP function over HTTP through the .NET XML Web Services client. A caller creates
 * ZWMS_SK_KB_WXQKCZLClient, whose constructor reads the endpoint Url from application settings.
 * The caller then fills ClientCredentials.UserName and passes a ZwmsSkKbWxqkczl request that holds
 * ItGcny rows, ItWxqkczl rows and a Zflag string. The call lets Invoke serialize that request as a
 * bare document-literal element and returns a ZwmsSkKbWxqkczlResponse, whose ItWxqkczl array
 * carries ZwxqkczlStrc rows.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrilaTro.FromERP.GetItemAge
{
    /// <summary>
    /// SAP 库龄服务 ZWMS_SK_KB_WXQKCZL 的客户端；地址取自配置键 BrilaTro_FromERP_GetItemAge_ZWMS_SK_KB_WXQKCZL。
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ZWMS_SK_KB_WXQKCZL", Namespace = "urn:sap-com:document:sap:soap:functions:mc-style")]
    public class ZWMS_SK_KB_WXQKCZLClient : SoapHttpClientProtocol
    {
        /// <summary>
        /// Created together with the client, so callers can set UserName fields straight away; each
        /// client instance has its own credential object.
        /// </summary>
        private ClientCredentials clientCredentialsField = new ClientCredentials();

        /// <summary>
        /// 调用凭据：UserName 中的用户名和密码在调用时作为 HTTP 认证凭据送出。
        /// </summary>
        public ClientCredentials ClientCredentials
        {
            get { return this.clientCredentialsField; }
        }

        /// <summary>
        /// Url is filled from settings here, but it is a public property, so a caller can point one
        /// instance at another endpoint before calling.
        /// </summary>
        public ZWMS_SK_KB_WXQKCZLClient()
        {
            this.Url = global::BrilaTro.FromERP.Properties.Settings.Default.BrilaTro_FromERP_GetItemAge_ZWMS_SK_KB_WXQKCZL;
        }

        [SoapDocumentMethod("urn:sap-com:document:sap:soap:functions:mc-style:ZWMS_SK_KB_WXQKCZL:ZwmsSkKbWxqkczlRequest", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ZwmsSkKbWxqkczlResponse", Namespace = "urn:sap-com:document:sap:soap:functions:mc-style")]
        public ZwmsSkKbWxqkczlResponse ZwmsSkKbWxqkczl([XmlElement("ZwmsSkKbWxqkczl", Namespace = "urn:sap-com:document:sap:soap:functions:mc-style")] ZwmsSkKbWxqkczl ZwmsSkKbWxqkczl1)
        {
            // Reassigned on every call. NetworkCredential is a reference type, so any value set on
            // UserName before the call takes effect.
            this.Credentials = this.ClientCredentials.UserName;
            // With bare parameter style, the request object is the whole SOAP body element, and
            // Invoke returns the deserialized response as the first array item.
            object[] results = this.Invoke("ZwmsSkKbWxqkczl", new object[] { ZwmsSkKbWxqkczl1 });
            return (ZwmsSkKbWxqkczlResponse)results[0];
        }
    }

    /// <summary>
    /// 客户端的调用凭据。
    /// </summary>
    public class ClientCredentials
    {
        /// <summary>
        /// Starts with an empty user name and password, and nothing here fills them, so they stay
        /// empty unless a caller sets them.
        /// </summary>
        private System.Net.NetworkCredential userNameField = new System.Net.NetworkCredential();

        public System.Net.NetworkCredential UserName
        {
            get { return this.userNameField; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:soap:functions:mc-style")]
    public class ZwmsSkKbWxqkczl
    {
        private ZgcnyStrc[] itGcnyField;
        private ZwxqkczlStrc[] itWxqkczlField;
        private string zflagField;

        /// <summary>
        /// Serialized as an unqualified ItGcny wrapper element with one unqualified item element
        /// per entry.
        /// </summary>
        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZgcnyStrc[] ItGcny
        {
            get { return this.itGcnyField; }
            set { this.itGcnyField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZwxqkczlStrc[] ItWxqkczl
        {
            get { return this.itWxqkczlField; }
            set { this.itWxqkczlField = value; }
        }

        /// <summary>
        /// Nothing gives this string a default, so XmlSerializer leaves the element out of the
        /// request while it is null.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Zflag
        {
            get { return this.zflagField; }
            set { this.zflagField = value; }
        }
    }

    /// <summary>
    /// One request row of three plain strings; the client neither parses nor checks them.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:soap:functions:mc-style")]
    public class ZgcnyStrc
    {
        private string mandtField;
        private string werksField;
        private string kmonthField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Mandt
        {
            get { return this.mandtField; }
            set { this.mandtField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Werks
        {
            get { return this.werksField; }
            set { this.werksField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Kmonth
        {
            get { return this.kmonthField; }
            set { this.kmonthField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:soap:functions:mc-style")]
    public class ZwxqkczlStrc
    {
        private string werksField;
        private string kmonthField;
        private string zagingField;
        /// <summary>
        /// Decimal is a value type, so a row whose Zstock element is absent deserializes with 0
        /// instead of null.
        /// </summary>
        private decimal zstockField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Werks
        {
            get { return this.werksField; }
            set { this.werksField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Kmonth
        {
            get { return this.kmonthField; }
            set { this.kmonthField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Zaging
        {
            get { return this.zagingField; }
            set { this.zagingField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public decimal Zstock
        {
            get { return this.zstockField; }
            set { this.zstockField = value; }
        }
    }

    /// <summary>
    /// ItWxqkczl stays null when the reply has no such element, and a foreach over it then throws a
    /// NullReferenceException.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:soap:functions:mc-style")]
    public class ZwmsSkKbWxqkczlResponse
    {
        private ZwxqkczlStrc[] itWxqkczlField;

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZwxqkczlStrc[] ItWxqkczl
        {
            get { return this.itWxqkczlField; }
            set { this.itWxqkczlField = value; }
        }
    }
}
