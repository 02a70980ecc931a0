namespace BrilaTro.FromERP.Properties
{
    /// <summary>
    /// Application settings of BrilaTro.FromERP: the addresses of the SAP web services
    /// (SAPGetINV, SAPGetINVZS). A value in the applicationSettings section
    /// "BrilaTro.FromERP.Properties.Settings" of the config file overrides the default.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1/sap/bc/srt/rfc/sap/zwms_sk_mara")]
        public string BrilaTro_FromERP_SAPGetINV_ZWMS_SK_MARA
        {
            get
            {
                return ((string)(this["BrilaTro_FromERP_SAPGetINV_ZWMS_SK_MARA"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1/sap/bc/srt/rfc/sap/zwms_sk_mara")]
        public string BrilaTro_FromERP_SAPGetINVZS_ZWMS_SK_MARA
        {
            get
            {
                return ((string)(this["BrilaTro_FromERP_SAPGetINVZS_ZWMS_SK_MARA"]));
            }
        }
    }
}
