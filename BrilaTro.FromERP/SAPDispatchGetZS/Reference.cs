/*
 * Calls the ZWMS_SK_DO_READ SOAP operation and defines its request and response XML. The request
 * ZWMS_SK_DO_READ1 carries the scalars CHG_DATE and VBELN plus the row arrays T_GERNR, T_HEAD and
 * T_ITEM. The response returns those same three arrays, built from ZWMS_DO_GERNR, ZWMS_DO_HEAD and
 * ZWMS_DO_ITEM rows, and each of these row types has a VBELN field. The request and response share
 * the row classes, so changing one row type changes both messages. The address comes from Settings
 * when a client is constructed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrilaTro.FromERP.SAPDispatchGetZS
{
    /// <summary>
    /// SAP 交货单读取服务 ZWMS_SK_DO_READ 的客户端；地址取自配置键 BrilaTro_FromERP_SAPDispatchGetZS_ZWMS_SK_DO_READ。
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ZWMS_SK_DO_READ", Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_DO_READ : SoapHttpClientProtocol
    {
        public ZWMS_SK_DO_READ()
        {
            // Set once per instance from Settings. Invoke posts to whatever Url currently holds,
            // so a caller can still overwrite Url after construction to point one client
            // elsewhere.
            this.Url = global::BrilaTro.FromERP.Properties.Settings.Default.BrilaTro_FromERP_SAPDispatchGetZS_ZWMS_SK_DO_READ;
        }

        /// <summary>
        /// Bare style names the request body element after the parameter, ZWMS_SK_DO_READ, and the
        /// return attribute names the response element explicitly. Both elements sit in the
        /// rfc:functions namespace.
        /// </summary>
        [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ZWMS_SK_DO_READResponse", Namespace = "urn:sap-com:document:sap:rfc:functions")]
        public ZWMS_SK_DO_READResponse CallZWMS_SK_DO_READ([XmlElement(Namespace = "urn:sap-com:document:sap:rfc:functions")] ZWMS_SK_DO_READ1 ZWMS_SK_DO_READ)
        {
            // Invoke finds the SOAP mapping by this method name, serializes the request, posts it,
            // and blocks until the reply has been read. A fault or transport error is thrown as
            // SoapException or WebException instead of a result.
            object[] results = this.Invoke("CallZWMS_SK_DO_READ", new object[] { ZWMS_SK_DO_READ });
            // Index 0 holds the deserialized ZWMS_SK_DO_READResponse; no out parameters follow it.
            return (ZWMS_SK_DO_READResponse)results[0];
        }
    }

    /// <summary>
    /// AnonymousType = true keeps this class from becoming a named schema type. Its element name
    /// comes from the parameter of CallZWMS_SK_DO_READ instead.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_DO_READ1
    {
        /// <summary>
        /// CHG_DATE is plain text. This class does no parsing or formatting of it, so it is sent
        /// exactly as the caller set it.
        /// </summary>
        private string cHG_DATEField;
        private ZWMS_DO_GERNR[] t_GERNRField;
        private ZWMS_DO_HEAD[] t_HEADField;
        private ZWMS_DO_ITEM[] t_ITEMField;
        private string vBELNField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string CHG_DATE
        {
            get { return this.cHG_DATEField; }
            set { this.cHG_DATEField = value; }
        }

        /// <summary>
        /// Each array becomes a wrapper element with one item child per row. A null array omits the
        /// wrapper, an empty array sends an empty one, and null rows are dropped.
        /// </summary>
        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_DO_GERNR[] T_GERNR
        {
            get { return this.t_GERNRField; }
            set { this.t_GERNRField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_DO_HEAD[] T_HEAD
        {
            get { return this.t_HEADField; }
            set { this.t_HEADField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_DO_ITEM[] T_ITEM
        {
            get { return this.t_ITEMField; }
            set { this.t_ITEMField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VBELN
        {
            get { return this.vBELNField; }
            set { this.vBELNField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_DO_HEAD
    {
        /// <summary>
        /// Every head field is a string, so LFDAT and the others pass through as received, with no
        /// conversion or validation here.
        /// </summary>
        private string vBELNField;
        private string lFARTField;
        private string vTEXTField;
        private string vSTELField;
        private string kUNNRField;
        private string nAME1Field;
        private string lFDATField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VBELN
        {
            get { return this.vBELNField; }
            set { this.vBELNField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LFART
        {
            get { return this.lFARTField; }
            set { this.lFARTField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VTEXT
        {
            get { return this.vTEXTField; }
            set { this.vTEXTField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VSTEL
        {
            get { return this.vSTELField; }
            set { this.vSTELField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string KUNNR
        {
            get { return this.kUNNRField; }
            set { this.kUNNRField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string NAME1
        {
            get { return this.nAME1Field; }
            set { this.nAME1Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LFDAT
        {
            get { return this.lFDATField; }
            set { this.lFDATField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_DO_ITEM
    {
        /// <summary>
        /// Each property maps to an unqualified element of the same name. Renaming a property
        /// therefore renames its element, unless an explicit name is added to its XmlElement
        /// attribute.
        /// </summary>
        private string vBELNField;
        private string pOSNRField;
        private string wERKSField;
        private string lGORTField;
        private string mATNRField;
        private string mAKTXField;
        private string dESCRField;
        /// <summary>
        /// LFIMG is the only numeric field of an item row. On write, an unset value is sent as 0.
        /// On read, an empty or non-numeric LFIMG element makes deserialization of the whole
        /// response fail.
        /// </summary>
        private decimal lFIMGField;
        private string vRKMEField;
        private string sOBKZField;
        private string kDAUFField;
        private string kDPOSField;
        private string sERAILField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VBELN
        {
            get { return this.vBELNField; }
            set { this.vBELNField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string POSNR
        {
            get { return this.pOSNRField; }
            set { this.pOSNRField = value; }
        }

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
        public decimal LFIMG
        {
            get { return this.lFIMGField; }
            set { this.lFIMGField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VRKME
        {
            get { return this.vRKMEField; }
            set { this.vRKMEField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string SOBKZ
        {
            get { return this.sOBKZField; }
            set { this.sOBKZField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string KDAUF
        {
            get { return this.kDAUFField; }
            set { this.kDAUFField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string KDPOS
        {
            get { return this.kDPOSField; }
            set { this.kDPOSField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string SERAIL
        {
            get { return this.sERAILField; }
            set { this.sERAILField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_DO_GERNR
    {
        /// <summary>
        /// A GERNR row carries only VBELN and GERNR. Both are strings that are left out of the XML
        /// when null.
        /// </summary>
        private string vBELNField;
        private string gERNRField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VBELN
        {
            get { return this.vBELNField; }
            set { this.vBELNField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string GERNR
        {
            get { return this.gERNRField; }
            set { this.gERNRField = value; }
        }
    }

    /// <summary>
    /// Anonymous like the request type. The element name is set by the return attribute on
    /// CallZWMS_SK_DO_READ, so the class name itself never reaches the XML.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_DO_READResponse
    {
        /// <summary>
        /// The response keeps the request's array element names and row types but has no CHG_DATE
        /// or VBELN. Arrays absent from the reply come back as null, not empty, so test for null
        /// before iterating.
        /// </summary>
        private ZWMS_DO_GERNR[] t_GERNRField;
        private ZWMS_DO_HEAD[] t_HEADField;
        private ZWMS_DO_ITEM[] t_ITEMField;

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_DO_GERNR[] T_GERNR
        {
            get { return this.t_GERNRField; }
            set { this.t_GERNRField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_DO_HEAD[] T_HEAD
        {
            get { return this.t_HEADField; }
            set { this.t_HEADField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_DO_ITEM[] T_ITEM
        {
            get { return this.t_ITEMField; }
            set { this.t_ITEMField = value; }
        }
    }
}
