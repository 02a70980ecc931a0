/*
 * Exposes the SOAP endpoint addresses used by the service clients as read-only string properties
 * on one shared instance. Each getter calls LANTAVIAHelper.GetConfigString() and indexes it with a
 * key spelled exactly like the property. Renaming a property without also changing the key string
 * in its getter, and the key in the config file, breaks the lookup.
 */
namespace BrilaTro.FromERP.Properties
{
    /// <summary>
    /// 作业库的设置：SAP Web 服务地址取自 <assembly>.dll.config 的 appSettings 节（键名即属性名），经 LANTAVIAHelper.GetConfigString() 读取。
    /// </summary>
    internal sealed class Settings
    {
        /// <summary>
        /// Created once when the class is first used. Default hands back this same object every
        /// time, and the class keeps no other state.
        /// </summary>
        private static readonly Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public string BrilaTro_FromERP_SAPGetINV_ZWMS_SK_MARA
        {
            // The value is looked up on every read rather than cached here. The client
            // constructors copy the result into their Url only once.
            get { return LANTAVIAHelper.GetConfigString()["BrilaTro_FromERP_SAPGetINV_ZWMS_SK_MARA"]; }
        }

        public string BrilaTro_FromERP_SAPGetINVZS_ZWMS_SK_MARA
        {
            get { return LANTAVIAHelper.GetConfigString()["BrilaTro_FromERP_SAPGetINVZS_ZWMS_SK_MARA"]; }
        }

        public string BrilaTro_FromERP_SAPGetDocInfo_ZWMS_SK_WS_HEAD
        {
            get { return LANTAVIAHelper.GetConfigString()["BrilaTro_FromERP_SAPGetDocInfo_ZWMS_SK_WS_HEAD"]; }
        }

        public string BrilaTro_FromERP_SAPGetChkDocInfoZS_ZWMS_SK_WS_CHECK
        {
            get { return LANTAVIAHelper.GetConfigString()["BrilaTro_FromERP_SAPGetChkDocInfoZS_ZWMS_SK_WS_CHECK"]; }
        }

        public string BrilaTro_FromERP_SAPDispatchGetZS_ZWMS_SK_DO_READ
        {
            get { return LANTAVIAHelper.GetConfigString()["BrilaTro_FromERP_SAPDispatchGetZS_ZWMS_SK_DO_READ"]; }
        }

        public string BrilaTro_FromERP_SAPCallBackDocVPN_ZWMS_SK_WS_PZ
        {
            get { return LANTAVIAHelper.GetConfigString()["BrilaTro_FromERP_SAPCallBackDocVPN_ZWMS_SK_WS_PZ"]; }
        }

        public string BrilaTro_FromERP_GetItemAge_ZWMS_SK_KB_WXQKCZL
        {
            get { return LANTAVIAHelper.GetConfigString()["BrilaTro_FromERP_GetItemAge_ZWMS_SK_KB_WXQKCZL"]; }
        }
    }
}
