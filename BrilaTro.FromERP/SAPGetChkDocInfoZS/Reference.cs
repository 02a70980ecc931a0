/*
 * Calls the ZWMS_SK_WS_CHECK SOAP operation and defines its XML messages. A caller fills
 * ZWMS_SK_WS_CHECK1 with the scalars CHG_DATE, PRUEFLOS and WERKS and the ZCHECK_HEAD and
 * ZCHECK_ITEM arrays, then passes it to CallZWMS_SK_WS_CHECK. The returned
 * ZWMS_SK_WS_CHECKResponse carries only those two arrays. ZWMS_SK_CHECK_HEAD and
 * ZWMS_SK_CHECK_ITEM each hold a PRUEFLOS field and serve both messages, so changing a row type
 * changes the request and the response together. The client address is taken from Settings in the
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrilaTro.FromERP.SAPGetChkDocInfoZS
{
    /// <summary>
    /// SAP 检验批读取服务 ZWMS_SK_WS_CHECK 的客户端；地址取自配置键 BrilaTro_FromERP_SAPGetChkDocInfoZS_ZWMS_SK_WS_CHECK。
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ZWMS_SK_WS_CHECK", Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_WS_CHECK : SoapHttpClientProtocol
    {
        public ZWMS_SK_WS_CHECK()
        {
            // Taken once per client. Url can still be reassigned on an instance before calling,
            // since Invoke posts to its current value.
            this.Url = global::BrilaTro.FromERP.Properties.Settings.Default.BrilaTro_FromERP_SAPGetChkDocInfoZS_ZWMS_SK_WS_CHECK;
        }

        /// <summary>
        /// Document/literal bare: the parameter object itself is the SOAP body element, named
        /// ZWMS_SK_WS_CHECK after the parameter. Renaming the parameter therefore changes the
        /// request XML.
        /// </summary>
        [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ZWMS_SK_WS_CHECKResponse", Namespace = "urn:sap-com:document:sap:rfc:functions")]
        public ZWMS_SK_WS_CHECKResponse CallZWMS_SK_WS_CHECK([XmlElement(Namespace = "urn:sap-com:document:sap:rfc:functions")] ZWMS_SK_WS_CHECK1 ZWMS_SK_WS_CHECK)
        {
            // The string must equal this method's name for the base class to find its SOAP
            // mapping. The call blocks, and a fault or transport error is thrown instead of a
            // result being returned.
            object[] results = this.Invoke("CallZWMS_SK_WS_CHECK", new object[] { ZWMS_SK_WS_CHECK });
            // With no out parameters, the results array holds just the response, at index 0.
            return (ZWMS_SK_WS_CHECKResponse)results[0];
        }
    }

    /// <summary>
    /// As an anonymous type, this class writes no schema type name. Its element name comes from the
    /// parameter of CallZWMS_SK_WS_CHECK.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_WS_CHECK1
    {
        /// <summary>
        /// All three scalars are strings sent unchanged, with no date or code formatting applied
        /// here. A null scalar is left out of the request.
        /// </summary>
        private string cHG_DATEField;
        /// <summary>
        /// PRUEFLOS appears here as a scalar and again on each head and item row. Each occurrence
        /// is serialized independently, so nothing here keeps them equal.
        /// </summary>
        private string pRUEFLOSField;
        private string wERKSField;
        private ZWMS_SK_CHECK_HEAD[] zCHECK_HEADField;
        private ZWMS_SK_CHECK_ITEM[] zCHECK_ITEMField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string CHG_DATE
        {
            get { return this.cHG_DATEField; }
            set { this.cHG_DATEField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string PRUEFLOS
        {
            get { return this.pRUEFLOSField; }
            set { this.pRUEFLOSField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string WERKS
        {
            get { return this.wERKSField; }
            set { this.wERKSField = value; }
        }

        /// <summary>
        /// Written as a ZCHECK_HEAD wrapper with one item element per row. A null array is omitted,
        /// an empty array gives an empty wrapper, and null rows are skipped because IsNullable is
        /// false.
        /// </summary>
        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_SK_CHECK_HEAD[] ZCHECK_HEAD
        {
            get { return this.zCHECK_HEADField; }
            set { this.zCHECK_HEADField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_SK_CHECK_ITEM[] ZCHECK_ITEM
        {
            get { return this.zCHECK_ITEMField; }
            set { this.zCHECK_ITEMField = value; }
        }
    }

    /// <summary>
    /// A named XmlType in the rfc:functions namespace. Unlike the anonymous request and response
    /// classes, its class name becomes the schema type name.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_CHECK_HEAD
    {
        /// <summary>
        /// Every head field is a string, including VDATUM, so no date or number conversion happens
        /// in this class.
        /// </summary>
        private string pRUEFLOSField;
        private string wERKSField;
        private string aRTField;
        private string lIFNRField;
        private string nAME1Field;
        private string eBELNField;
        private string eBELPField;
        private string aUFNRField;
        private string vDATUMField;
        /// <summary>
        /// TEST1 to TEST4 are four separate elements, each omitted when null.
        /// </summary>
        private string tEST1Field;
        private string tEST2Field;
        private string tEST3Field;
        private string tEST4Field;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string PRUEFLOS
        {
            get { return this.pRUEFLOSField; }
            set { this.pRUEFLOSField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string WERKS
        {
            get { return this.wERKSField; }
            set { this.wERKSField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ART
        {
            get { return this.aRTField; }
            set { this.aRTField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LIFNR
        {
            get { return this.lIFNRField; }
            set { this.lIFNRField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string NAME1
        {
            get { return this.nAME1Field; }
            set { this.nAME1Field = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string EBELN
        {
            get { return this.eBELNField; }
            set { this.eBELNField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string EBELP
        {
            get { return this.eBELPField; }
            set { this.eBELPField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string AUFNR
        {
            get { return this.aUFNRField; }
            set { this.aUFNRField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string VDATUM
        {
            get { return this.vDATUMField; }
            set { this.vDATUMField = value; }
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
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_CHECK_ITEM
    {
        /// <summary>
        /// Each property maps to an unqualified element of the same name. Renaming one renames its
        /// element, unless its XmlElement attribute is given an explicit name.
        /// </summary>
        private string pRUEFLOSField;
        private string mATNRField;
        private string mAKTXField;
        private string mEINSField;
        /// <summary>
        /// HGMENGE is the only decimal in the item row. Rows where it is unset send 0. In a
        /// response, an empty or non-numeric HGMENGE makes the whole reply fail to deserialize.
        /// </summary>
        private decimal hGMENGEField;
        private string l_LMEField;
        private string lGORTField;
        private string lTKZAField;
        private string sOBKZField;
        private string kDAUFField;
        private string kDPOSField;
        private string mEMOField;

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string PRUEFLOS
        {
            get { return this.pRUEFLOSField; }
            set { this.pRUEFLOSField = value; }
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
        public string MEINS
        {
            get { return this.mEINSField; }
            set { this.mEINSField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public decimal HGMENGE
        {
            get { return this.hGMENGEField; }
            set { this.hGMENGEField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string L_LME
        {
            get { return this.l_LMEField; }
            set { this.l_LMEField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LGORT
        {
            get { return this.lGORTField; }
            set { this.lGORTField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LTKZA
        {
            get { return this.lTKZAField; }
            set { this.lTKZAField = value; }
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
        public string MEMO
        {
            get { return this.mEMOField; }
            set { this.mEMOField = value; }
        }
    }

    /// <summary>
    /// The element name, ZWMS_SK_WS_CHECKResponse, is set by the return attribute on
    /// CallZWMS_SK_WS_CHECK, not by this class.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_WS_CHECKResponse
    {
        /// <summary>
        /// Arrays absent from the reply stay null rather than empty, so callers must check both
        /// arrays for null before looping.
        /// </summary>
        private ZWMS_SK_CHECK_HEAD[] zCHECK_HEADField;
        private ZWMS_SK_CHECK_ITEM[] zCHECK_ITEMField;

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_SK_CHECK_HEAD[] ZCHECK_HEAD
        {
            get { return this.zCHECK_HEADField; }
            set { this.zCHECK_HEADField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_SK_CHECK_ITEM[] ZCHECK_ITEM
        {
            get { return this.zCHECK_ITEMField; }
            set { this.zCHECK_ITEMField = value; }
        }
    }
}
