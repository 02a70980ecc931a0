/*
 * Calls the ZWMS_SK_WS_PZ SOAP operation in document/literal bare style and defines the XML shapes
 * it sends and receives. A caller builds a ZWMS_SK_WS_PZ1 with the scalars DANJU, NEWID and STATE
 * and the row arrays Z_FLAG, Z_GERNR and Z_ITEM, then passes it to CallZWMS_SK_WS_PZ. The caller
 * reads Z_FLAG and Z_NULL from the returned ZWMS_SK_WS_PZResponse. The client's address is fixed
 * from Settings when the client is constructed. ZWEB_RETURN rows appear in both directions, as
 * Z_FLAG in the request and in the response.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrilaTro.FromERP.SAPCallBackDocVPN
{
    /// <summary>
    /// SAP 单据回写服务 ZWMS_SK_WS_PZ 的客户端；地址取自配置键 BrilaTro_FromERP_SAPCallBackDocVPN_ZWMS_SK_WS_PZ。
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ZWMS_SK_WS_PZ", Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_WS_PZ : SoapHttpClientProtocol
    {
        public ZWMS_SK_WS_PZ()
        {
            // The configured address is copied once per instance. A config change after
            // construction does not reach an existing client, so create a new client or reassign
            // Url to use the new address.
            this.Url = global::BrilaTro.FromERP.Properties.Settings.Default.BrilaTro_FromERP_SAPCallBackDocVPN_ZWMS_SK_WS_PZ;
        }

        /// <summary>
        /// With Bare style the request body element is named after the parameter, ZWMS_SK_WS_PZ, so
        /// renaming that parameter changes what goes over the wire.
        /// </summary>
        [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ZWMS_SK_WS_PZResponse", Namespace = "urn:sap-com:document:sap:rfc:functions")]
        public ZWMS_SK_WS_PZResponse CallZWMS_SK_WS_PZ([XmlElement(Namespace = "urn:sap-com:document:sap:rfc:functions")] ZWMS_SK_WS_PZ1 ZWMS_SK_WS_PZ)
        {
            // The name passed to Invoke must match this method's name, because the base class
            // finds the method's SOAP mapping by that name. A SOAP fault from the service is
            // thrown here as SoapException.
            object[] results = this.Invoke("CallZWMS_SK_WS_PZ", new object[] { ZWMS_SK_WS_PZ });
            // Invoke returns the return value first, followed by any out values. This method has
            // no out parameters, so only index 0 is used.
            return (ZWMS_SK_WS_PZResponse)results[0];
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_WS_PZ1
    {
        private string dANJUField;
        private string nEWIDField;
        private string sTATEField;
        private ZWEB_RETURN[] z_FLAGField;
        private ZWEBS_GERNR[] z_GERNRField;
        private ZWMS_PZ[] z_ITEMField;

        /// <summary>
        /// Unqualified form writes child elements in no namespace, while the outer element stays in
        /// the rfc:functions namespace. Changing this form on a member moves its element into that
        /// namespace and alters the XML.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string DANJU
        {
            get { return this.dANJUField; }
            set { this.dANJUField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string NEWID
        {
            get { return this.nEWIDField; }
            set { this.nEWIDField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string STATE
        {
            get { return this.sTATEField; }
            set { this.sTATEField = value; }
        }

        /// <summary>
        /// The array is written as a Z_FLAG wrapper holding one item element per row. A null array
        /// leaves the wrapper out, an empty array sends an empty wrapper, and null entries are
        /// skipped.
        /// </summary>
        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWEB_RETURN[] Z_FLAG
        {
            get { return this.z_FLAGField; }
            set { this.z_FLAGField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWEBS_GERNR[] Z_GERNR
        {
            get { return this.z_GERNRField; }
            set { this.z_GERNRField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_PZ[] Z_ITEM
        {
            get { return this.z_ITEMField; }
            set { this.z_ITEMField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_PZ
    {
        private string dANJUField;
        private string pOSNRField;
        /// <summary>
        /// A decimal has no unset state here, so a row whose LINGYSL was never assigned is sent as
        /// 0. Values are written in invariant form: for example, 1234.5m goes out as 1234.5 with no
        /// group separator, whatever the machine culture.
        /// </summary>
        private decimal lINGYSLField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string DANJU
        {
            get { return this.dANJUField; }
            set { this.dANJUField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string POSNR
        {
            get { return this.pOSNRField; }
            set { this.pOSNRField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public decimal LINGYSL
        {
            get { return this.lINGYSLField; }
            set { this.lINGYSLField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWEBS_GERNR
    {
        private string dANJUField;
        private string pOSNRField;
        private string mATNRField;
        private string gERNRField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string DANJU
        {
            get { return this.dANJUField; }
            set { this.dANJUField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string POSNR
        {
            get { return this.pOSNRField; }
            set { this.pOSNRField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string MATNR
        {
            get { return this.mATNRField; }
            set { this.mATNRField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string GERNR
        {
            get { return this.gERNRField; }
            set { this.gERNRField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWEB_RETURN
    {
        private string l_MESSAGEField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string L_MESSAGE
        {
            get { return this.l_MESSAGEField; }
            set { this.l_MESSAGEField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_WS_PZResponse
    {
        private ZWEB_RETURN[] z_FLAGField;
        private string z_NULLField;

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWEB_RETURN[] Z_FLAG
        {
            get { return this.z_FLAGField; }
            set { this.z_FLAGField = value; }
        }

        /// <summary>
        /// Null strings are omitted on write, and an absent Z_NULL element reads back as null, so
        /// check for null before using it.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Z_NULL
        {
            get { return this.z_NULLField; }
            set { this.z_NULLField = value; }
        }
    }
}
