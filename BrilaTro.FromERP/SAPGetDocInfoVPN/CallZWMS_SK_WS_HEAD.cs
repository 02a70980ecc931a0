using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using ZWEBS_GERNR = BrilaTro.FromERP.SAPGetDocInfo.ZWEBS_GERNR;

namespace BrilaTro.FromERP.SAPGetDocInfoVPN
{
    [GeneratedCode("System.Xml", "4.8.9032.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWEBSERVICE_ITEM
    {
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

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MANDT
        {
            get => mANDTField;
            set => mANDTField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DANJU
        {
            get => dANJUField;
            set => dANJUField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string POSNR
        {
            get => pOSNRField;
            set => pOSNRField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EBELN
        {
            get => eBELNField;
            set => eBELNField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EBELP
        {
            get => eBELPField;
            set => eBELPField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RSNUM
        {
            get => rSNUMField;
            set => rSNUMField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RSPOS
        {
            get => rSPOSField;
            set => rSPOSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR
        {
            get => mATNRField;
            set => mATNRField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX
        {
            get => mAKTXField;
            set => mAKTXField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR_FA
        {
            get => mATNR_FAField;
            set => mATNR_FAField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX_FA
        {
            get => mAKTX_FAField;
            set => mAKTX_FAField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal SHENGYSL
        {
            get => sHENGYSLField;
            set => sHENGYSLField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal LINGYSL
        {
            get => lINGYSLField;
            set => lINGYSLField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal KUCUNSL
        {
            get => kUCUNSLField;
            set => kUCUNSLField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MEINS
        {
            get => mEINSField;
            set => mEINSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LGORT
        {
            get => lGORTField;
            set => lGORTField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SOBKZ
        {
            get => sOBKZField;
            set => sOBKZField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VBELN_VA
        {
            get => vBELN_VAField;
            set => vBELN_VAField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string POSNR_VA
        {
            get => pOSNR_VAField;
            set => pOSNR_VAField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WERKS_JS
        {
            get => wERKS_JSField;
            set => wERKS_JSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LGORT_JS
        {
            get => lGORT_JSField;
            set => lGORT_JSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR_JS
        {
            get => mATNR_JSField;
            set => mATNR_JSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX_JS
        {
            get => mAKTX_JSField;
            set => mAKTX_JSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SOBKZ_JS
        {
            get => sOBKZ_JSField;
            set => sOBKZ_JSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string VBELN_JS
        {
            get => vBELN_JSField;
            set => vBELN_JSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string POSNR_JS
        {
            get => pOSNR_JSField;
            set => pOSNR_JSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZHUANGT
        {
            get => zHUANGTField;
            set => zHUANGTField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MBLNR
        {
            get => mBLNRField;
            set => mBLNRField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZEILE
        {
            get => zEILEField;
            set => zEILEField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU2
        {
            get => bEIZHU2Field;
            set => bEIZHU2Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU3
        {
            get => bEIZHU3Field;
            set => bEIZHU3Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU4
        {
            get => bEIZHU4Field;
            set => bEIZHU4Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU5
        {
            get => bEIZHU5Field;
            set => bEIZHU5Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU6
        {
            get => bEIZHU6Field;
            set => bEIZHU6Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU7
        {
            get => bEIZHU7Field;
            set => bEIZHU7Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_C
        {
            get => dATE_CField;
            set => dATE_CField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ERNAM_C
        {
            get => eRNAM_CField;
            set => eRNAM_CField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_X
        {
            get => dATE_XField;
            set => dATE_XField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ERNAM_X
        {
            get => eRNAM_XField;
            set => eRNAM_XField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_W
        {
            get => dATE_WField;
            set => dATE_WField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CUOWUXX
        {
            get => cUOWUXXField;
            set => cUOWUXXField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GRUND
        {
            get => gRUNDField;
            set => gRUNDField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal WEIGZSL
        {
            get => wEIGZSLField;
            set => wEIGZSLField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_Q
        {
            get => dATE_QField;
            set => dATE_QField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SERNP
        {
            get => sERNPField;
            set => sERNPField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int DATE1
        {
            get => dATE1Field;
            set => dATE1Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CHARG
        {
            get => cHARGField;
            set => cHARGField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SCHARG
        {
            get => sCHARGField;
            set => sCHARGField = value;
        }
    }

    [GeneratedCode("System.Xml", "4.8.9032.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_WS_HEADResponse
    {
        private ZWEBS_GERNR[] z_GERNRField;
        private ZWMS_SK_HEAD[] z_HEADField;
        private ZWEBSERVICE_ITEM[] z_ITEMField;
        private string z_NULLField;

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWEBS_GERNR[] Z_GERNR
        {
            get => z_GERNRField;
            set => z_GERNRField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWMS_SK_HEAD[] Z_HEAD
        {
            get => z_HEADField;
            set => z_HEADField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ZWEBSERVICE_ITEM[] Z_ITEM
        {
            get => z_ITEMField;
            set => z_ITEMField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Z_NULL
        {
            get => z_NULLField;
            set => z_NULLField = value;
        }
    }

    [GeneratedCode("System.Xml", "4.8.9032.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public class ZWMS_SK_HEAD
    {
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
        private DateTime zXQSJField;
        private string zBEIZField;
        private string kTSCHField;
        private string tEST1Field;
        private string tEST2Field;
        private string tEST3Field;
        private string tEST4Field;
        private string tEST5Field;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MANDT
        {
            get => mANDTField;
            set => mANDTField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LEIXING
        {
            get => lEIXINGField;
            set => lEIXINGField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DANJU
        {
            get => dANJUField;
            set => dANJUField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string WERKS
        {
            get => wERKSField;
            set => wERKSField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MIAOSHU
        {
            get => mIAOSHUField;
            set => mIAOSHUField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string KOSTL
        {
            get => kOSTLField;
            set => kOSTLField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AUFNR
        {
            get => aUFNRField;
            set => aUFNRField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string EBELN
        {
            get => eBELNField;
            set => eBELNField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public decimal TAOSHU
        {
            get => tAOSHUField;
            set => tAOSHUField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MATNR_FAT
        {
            get => mATNR_FATField;
            set => mATNR_FATField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MAKTX_FAT
        {
            get => mAKTX_FATField;
            set => mAKTX_FATField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CHURU
        {
            get => cHURUField;
            set => cHURUField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string BEIZHU
        {
            get => bEIZHUField;
            set => bEIZHUField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DATE_C
        {
            get => dATE_CField;
            set => dATE_CField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ERNAM_C
        {
            get => eRNAM_CField;
            set => eRNAM_CField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GRUND
        {
            get => gRUNDField;
            set => gRUNDField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string PERNR
        {
            get => pERNRField;
            set => pERNRField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string XINGMING
        {
            get => xINGMINGField;
            set => xINGMINGField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string XLOEK
        {
            get => xLOEKField;
            set => xLOEKField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string NOTMODIFY
        {
            get => nOTMODIFYField;
            set => nOTMODIFYField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_GW
        {
            get => p_GWField;
            set => p_GWField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_DD
        {
            get => p_DDField;
            set => p_DDField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_DDNAME
        {
            get => p_DDNAMEField;
            set => p_DDNAMEField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_SL
        {
            get => p_SLField;
            set => p_SLField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_SLNAME
        {
            get => p_SLNAMEField;
            set => p_SLNAMEField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string P_JJ
        {
            get => p_JJField;
            set => p_JJField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZXQRQ
        {
            get => zXQRQField;
            set => zXQRQField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "time")]
        public DateTime ZXQSJ
        {
            get => zXQSJField;
            set => zXQSJField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ZBEIZ
        {
            get => zBEIZField;
            set => zBEIZField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string KTSCH
        {
            get => kTSCHField;
            set => kTSCHField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST1
        {
            get => tEST1Field;
            set => tEST1Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST2
        {
            get => tEST2Field;
            set => tEST2Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST3
        {
            get => tEST3Field;
            set => tEST3Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST4
        {
            get => tEST4Field;
            set => tEST4Field = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TEST5
        {
            get => tEST5Field;
            set => tEST5Field = value;
        }
    }

    [GeneratedCode("System.Web.Services", "4.8.9032.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class CallZWMS_SK_WS_HEADCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal CallZWMS_SK_WS_HEADCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ZWMS_SK_WS_HEADResponse Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return ((ZWMS_SK_WS_HEADResponse)(results[0]));
            }
        }
    }
}
