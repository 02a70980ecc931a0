namespace BrilaTro.FromERP.SAPGetDocInfo {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWMS_SK_WS_HEADResponse {
        
        private ZWEBS_GERNR[] z_GERNRField;
        
        private ZWMS_SK_HEAD[] z_HEADField;
        
        private ZWEBSERVICE_ITEM[] z_ITEMField;
        
        private string z_NULLField;
        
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Z_NULL {
            get {
                return this.z_NULLField;
            }
            set {
                this.z_NULLField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWEBS_GERNR {
        
        private string mANDTField;
        
        private string dANJUField;
        
        private string pOSNRField;
        
        private int gERNR_KEYField;
        
        private string mATNRField;
        
        private string gERNRField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MANDT {
            get {
                return this.mANDTField;
            }
            set {
                this.mANDTField = value;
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
        public string POSNR {
            get {
                return this.pOSNRField;
            }
            set {
                this.pOSNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int GERNR_KEY {
            get {
                return this.gERNR_KEYField;
            }
            set {
                this.gERNR_KEYField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR {
            get {
                return this.mATNRField;
            }
            set {
                this.mATNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GERNR {
            get {
                return this.gERNRField;
            }
            set {
                this.gERNRField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWMS_SK_HEAD {
        
        private string mANDTField;
        
        private string lEIXINGField;
        
        private string dANJUField;
        
        private string wERKSField;
        
        private string mIAOSHUField;
        
        private string kOSTLField;
        
        private string aUFNRField;
        
        private string eBELNField;
        
        private decimal tAOSHUField;
        
        private string mATNR_FATField;
        
        private string mAKTX_FATField;
        
        private string cHURUField;
        
        private string bEIZHUField;
        
        private string dATE_CField;
        
        private string eRNAM_CField;
        
        private string gRUNDField;
        
        private string pERNRField;
        
        private string xINGMINGField;
        
        private string xLOEKField;
        
        private string nOTMODIFYField;
        
        private string p_GWField;
        
        private string p_DDField;
        
        private string p_DDNAMEField;
        
        private string p_SLField;
        
        private string p_SLNAMEField;
        
        private string p_JJField;
        
        private string zXQRQField;
        
        private System.DateTime zXQSJField;
        
        private string zBEIZField;
        
        private string kTSCHField;
        
        private string tEST1Field;
        
        private string tEST2Field;
        
        private string tEST3Field;
        
        private string tEST4Field;
        
        private string tEST5Field;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MANDT {
            get {
                return this.mANDTField;
            }
            set {
                this.mANDTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LEIXING {
            get {
                return this.lEIXINGField;
            }
            set {
                this.lEIXINGField = value;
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
        public string WERKS {
            get {
                return this.wERKSField;
            }
            set {
                this.wERKSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MIAOSHU {
            get {
                return this.mIAOSHUField;
            }
            set {
                this.mIAOSHUField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string KOSTL {
            get {
                return this.kOSTLField;
            }
            set {
                this.kOSTLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AUFNR {
            get {
                return this.aUFNRField;
            }
            set {
                this.aUFNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EBELN {
            get {
                return this.eBELNField;
            }
            set {
                this.eBELNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TAOSHU {
            get {
                return this.tAOSHUField;
            }
            set {
                this.tAOSHUField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR_FAT {
            get {
                return this.mATNR_FATField;
            }
            set {
                this.mATNR_FATField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX_FAT {
            get {
                return this.mAKTX_FATField;
            }
            set {
                this.mAKTX_FATField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CHURU {
            get {
                return this.cHURUField;
            }
            set {
                this.cHURUField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU {
            get {
                return this.bEIZHUField;
            }
            set {
                this.bEIZHUField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_C {
            get {
                return this.dATE_CField;
            }
            set {
                this.dATE_CField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ERNAM_C {
            get {
                return this.eRNAM_CField;
            }
            set {
                this.eRNAM_CField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GRUND {
            get {
                return this.gRUNDField;
            }
            set {
                this.gRUNDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PERNR {
            get {
                return this.pERNRField;
            }
            set {
                this.pERNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string XINGMING {
            get {
                return this.xINGMINGField;
            }
            set {
                this.xINGMINGField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string XLOEK {
            get {
                return this.xLOEKField;
            }
            set {
                this.xLOEKField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string NOTMODIFY {
            get {
                return this.nOTMODIFYField;
            }
            set {
                this.nOTMODIFYField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_GW {
            get {
                return this.p_GWField;
            }
            set {
                this.p_GWField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_DD {
            get {
                return this.p_DDField;
            }
            set {
                this.p_DDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_DDNAME {
            get {
                return this.p_DDNAMEField;
            }
            set {
                this.p_DDNAMEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_SL {
            get {
                return this.p_SLField;
            }
            set {
                this.p_SLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_SLNAME {
            get {
                return this.p_SLNAMEField;
            }
            set {
                this.p_SLNAMEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_JJ {
            get {
                return this.p_JJField;
            }
            set {
                this.p_JJField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZXQRQ {
            get {
                return this.zXQRQField;
            }
            set {
                this.zXQRQField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="time")]
        public System.DateTime ZXQSJ {
            get {
                return this.zXQSJField;
            }
            set {
                this.zXQSJField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZBEIZ {
            get {
                return this.zBEIZField;
            }
            set {
                this.zBEIZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string KTSCH {
            get {
                return this.kTSCHField;
            }
            set {
                this.kTSCHField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST1 {
            get {
                return this.tEST1Field;
            }
            set {
                this.tEST1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST2 {
            get {
                return this.tEST2Field;
            }
            set {
                this.tEST2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST3 {
            get {
                return this.tEST3Field;
            }
            set {
                this.tEST3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST4 {
            get {
                return this.tEST4Field;
            }
            set {
                this.tEST4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST5 {
            get {
                return this.tEST5Field;
            }
            set {
                this.tEST5Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWEBSERVICE_ITEM {
        
        private string mANDTField;
        
        private string dANJUField;
        
        private string pOSNRField;
        
        private string eBELNField;
        
        private string eBELPField;
        
        private string rSNUMField;
        
        private string rSPOSField;
        
        private string mATNRField;
        
        private string mAKTXField;
        
        private string mATNR_FAField;
        
        private string mAKTX_FAField;
        
        private decimal sHENGYSLField;
        
        private decimal lINGYSLField;
        
        private decimal kUCUNSLField;
        
        private string mEINSField;
        
        private string lGORTField;
        
        private string sOBKZField;
        
        private string vBELN_VAField;
        
        private string pOSNR_VAField;
        
        private string wERKS_JSField;
        
        private string lGORT_JSField;
        
        private string mATNR_JSField;
        
        private string mAKTX_JSField;
        
        private string sOBKZ_JSField;
        
        private string vBELN_JSField;
        
        private string pOSNR_JSField;
        
        private string zHUANGTField;
        
        private string mBLNRField;
        
        private string zEILEField;
        
        private string bEIZHU2Field;
        
        private string bEIZHU3Field;
        
        private string bEIZHU4Field;
        
        private string bEIZHU5Field;
        
        private string bEIZHU6Field;
        
        private string bEIZHU7Field;
        
        private string dATE_CField;
        
        private string eRNAM_CField;
        
        private string dATE_XField;
        
        private string eRNAM_XField;
        
        private string dATE_WField;
        
        private string cUOWUXXField;
        
        private string gRUNDField;
        
        private decimal wEIGZSLField;
        
        private string dATE_QField;
        
        private string sERNPField;
        
        private int dATE1Field;
        
        private string cHARGField;
        
        private string sCHARGField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MANDT {
            get {
                return this.mANDTField;
            }
            set {
                this.mANDTField = value;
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
        public string POSNR {
            get {
                return this.pOSNRField;
            }
            set {
                this.pOSNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EBELN {
            get {
                return this.eBELNField;
            }
            set {
                this.eBELNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EBELP {
            get {
                return this.eBELPField;
            }
            set {
                this.eBELPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RSNUM {
            get {
                return this.rSNUMField;
            }
            set {
                this.rSNUMField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RSPOS {
            get {
                return this.rSPOSField;
            }
            set {
                this.rSPOSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR {
            get {
                return this.mATNRField;
            }
            set {
                this.mATNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX {
            get {
                return this.mAKTXField;
            }
            set {
                this.mAKTXField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR_FA {
            get {
                return this.mATNR_FAField;
            }
            set {
                this.mATNR_FAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX_FA {
            get {
                return this.mAKTX_FAField;
            }
            set {
                this.mAKTX_FAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal SHENGYSL {
            get {
                return this.sHENGYSLField;
            }
            set {
                this.sHENGYSLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal LINGYSL {
            get {
                return this.lINGYSLField;
            }
            set {
                this.lINGYSLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal KUCUNSL {
            get {
                return this.kUCUNSLField;
            }
            set {
                this.kUCUNSLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MEINS {
            get {
                return this.mEINSField;
            }
            set {
                this.mEINSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LGORT {
            get {
                return this.lGORTField;
            }
            set {
                this.lGORTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SOBKZ {
            get {
                return this.sOBKZField;
            }
            set {
                this.sOBKZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VBELN_VA {
            get {
                return this.vBELN_VAField;
            }
            set {
                this.vBELN_VAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string POSNR_VA {
            get {
                return this.pOSNR_VAField;
            }
            set {
                this.pOSNR_VAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WERKS_JS {
            get {
                return this.wERKS_JSField;
            }
            set {
                this.wERKS_JSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LGORT_JS {
            get {
                return this.lGORT_JSField;
            }
            set {
                this.lGORT_JSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR_JS {
            get {
                return this.mATNR_JSField;
            }
            set {
                this.mATNR_JSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX_JS {
            get {
                return this.mAKTX_JSField;
            }
            set {
                this.mAKTX_JSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SOBKZ_JS {
            get {
                return this.sOBKZ_JSField;
            }
            set {
                this.sOBKZ_JSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VBELN_JS {
            get {
                return this.vBELN_JSField;
            }
            set {
                this.vBELN_JSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string POSNR_JS {
            get {
                return this.pOSNR_JSField;
            }
            set {
                this.pOSNR_JSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZHUANGT {
            get {
                return this.zHUANGTField;
            }
            set {
                this.zHUANGTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MBLNR {
            get {
                return this.mBLNRField;
            }
            set {
                this.mBLNRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZEILE {
            get {
                return this.zEILEField;
            }
            set {
                this.zEILEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU2 {
            get {
                return this.bEIZHU2Field;
            }
            set {
                this.bEIZHU2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU3 {
            get {
                return this.bEIZHU3Field;
            }
            set {
                this.bEIZHU3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU4 {
            get {
                return this.bEIZHU4Field;
            }
            set {
                this.bEIZHU4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU5 {
            get {
                return this.bEIZHU5Field;
            }
            set {
                this.bEIZHU5Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU6 {
            get {
                return this.bEIZHU6Field;
            }
            set {
                this.bEIZHU6Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU7 {
            get {
                return this.bEIZHU7Field;
            }
            set {
                this.bEIZHU7Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_C {
            get {
                return this.dATE_CField;
            }
            set {
                this.dATE_CField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ERNAM_C {
            get {
                return this.eRNAM_CField;
            }
            set {
                this.eRNAM_CField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_X {
            get {
                return this.dATE_XField;
            }
            set {
                this.dATE_XField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ERNAM_X {
            get {
                return this.eRNAM_XField;
            }
            set {
                this.eRNAM_XField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_W {
            get {
                return this.dATE_WField;
            }
            set {
                this.dATE_WField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CUOWUXX {
            get {
                return this.cUOWUXXField;
            }
            set {
                this.cUOWUXXField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GRUND {
            get {
                return this.gRUNDField;
            }
            set {
                this.gRUNDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal WEIGZSL {
            get {
                return this.wEIGZSLField;
            }
            set {
                this.wEIGZSLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_Q {
            get {
                return this.dATE_QField;
            }
            set {
                this.dATE_QField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SERNP {
            get {
                return this.sERNPField;
            }
            set {
                this.sERNPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int DATE1 {
            get {
                return this.dATE1Field;
            }
            set {
                this.dATE1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CHARG {
            get {
                return this.cHARGField;
            }
            set {
                this.cHARGField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SCHARG {
            get {
                return this.sCHARGField;
            }
            set {
                this.sCHARGField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void CallZWMS_SK_WS_HEADCompletedEventHandler(object sender, CallZWMS_SK_WS_HEADCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CallZWMS_SK_WS_HEADCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal CallZWMS_SK_WS_HEADCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ZWMS_SK_WS_HEADResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ZWMS_SK_WS_HEADResponse)(this.results[0]));
            }
        }
    }
}
