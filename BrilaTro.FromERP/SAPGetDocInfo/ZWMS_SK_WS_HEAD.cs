/*
 * Calls the ZWMS_SK_WS_HEAD SOAP operation and defines its request message. The client takes its
 * address from Settings when constructed. CallZWMS_SK_WS_HEAD sends a ZWMS_SK_WS_HEAD1 as the bare
 * SOAP body and returns the deserialized ZWMS_SK_WS_HEADResponse. The request holds five string
 * scalars, among them CLEAR_NOTMODIFY and SET_NOTMODIFY, plus the row arrays Z_GERNR, Z_HEAD and
 * Z_ITEM.
 */
namespace BrilaTro.FromERP.SAPGetDocInfo {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    
    
    /// <summary>
    /// SAP 单据读取服务 ZWMS_SK_WS_HEAD 的客户端；地址取自配置键 BrilaTro_FromERP_SAPGetDocInfo_ZWMS_SK_WS_HEAD。
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ZWMS_SK_WS_HEAD", Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWMS_SK_WS_HEAD : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ZWMS_SK_WS_HEAD() {
            // Url is fixed here from Settings. Reassign it on the instance, or create a new
            // client, to use a different address.
            this.Url = global::BrilaTro.FromERP.Properties.Settings.Default.BrilaTro_FromERP_SAPGetDocInfo_ZWMS_SK_WS_HEAD;
        }
        
        /// <summary>
        /// Bare parameter style makes the parameter object the body element itself, named
        /// ZWMS_SK_WS_HEAD after the parameter. The response element name is given explicitly.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("ZWMS_SK_WS_HEADResponse", Namespace="urn:sap-com:document:sap:rfc:functions")]
        public ZWMS_SK_WS_HEADResponse CallZWMS_SK_WS_HEAD([System.Xml.Serialization.XmlElementAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")] ZWMS_SK_WS_HEAD1 ZWMS_SK_WS_HEAD) {
            // The method name string must stay equal to this method's name so the base class can
            // find its SOAP mapping. Faults and transport errors are thrown from here.
            object[] results = this.Invoke("CallZWMS_SK_WS_HEAD", new object[] {
                        ZWMS_SK_WS_HEAD});
            // Index 0 is the return value; there are no out parameters.
            return ((ZWMS_SK_WS_HEADResponse)(results[0]));
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWMS_SK_WS_HEAD1 {
        
        /// <summary>
        /// CHG_DATE is text. No formatting or parsing happens here, so it is sent exactly as set.
        /// </summary>
        private string cHG_DATEField;
        
        /// <summary>
        /// CLEAR_NOTMODIFY and SET_NOTMODIFY are plain strings passed through as given. A null one
        /// is left out of the request.
        /// </summary>
        private string cLEAR_NOTMODIFYField;
        
        private string dANJUField;
        
        private string sET_NOTMODIFYField;
        
        private string wERKSField;
        
        private ZWEBS_GERNR[] z_GERNRField;
        
        private ZWMS_SK_HEAD[] z_HEADField;
        
        private ZWEBSERVICE_ITEM[] z_ITEMField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CHG_DATE {
            get {
                return this.cHG_DATEField;
            }
            set {
                this.cHG_DATEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CLEAR_NOTMODIFY {
            get {
                return this.cLEAR_NOTMODIFYField;
            }
            set {
                this.cLEAR_NOTMODIFYField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DANJU {
            get {
                return this.dANJUField;
            }
            set {
                this.dANJUField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SET_NOTMODIFY {
            get {
                return this.sET_NOTMODIFYField;
            }
            set {
                this.sET_NOTMODIFYField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WERKS {
            get {
                return this.wERKSField;
            }
            set {
                this.wERKSField = value;
            }
        }
        
        /// <summary>
        /// Each array becomes a wrapper with one item child per row. Null arrays are omitted, empty
        /// arrays send an empty wrapper, and null rows are skipped.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZWEBS_GERNR[] Z_GERNR {
            get {
                return this.z_GERNRField;
            }
            set {
                this.z_GERNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZWMS_SK_HEAD[] Z_HEAD {
            get {
                return this.z_HEADField;
            }
            set {
                this.z_HEADField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZWEBSERVICE_ITEM[] Z_ITEM {
            get {
                return this.z_ITEMField;
            }
            set {
                this.z_ITEMField = value;
            }
        }
    }
}
