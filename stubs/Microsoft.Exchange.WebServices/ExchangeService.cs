// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices, not served here): only the members
// this project calls. A small client that sends a message as an EWS CreateItem SOAP request.
using System;
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// An Exchange Web Services endpoint and the credentials used to call it.
    /// </summary>
    public class ExchangeService
    {
        /// <summary>
        /// Credentials sent with each request.
        /// </summary>
        public WebCredentials Credentials { get; set; }

        /// <summary>
        /// Address of the EWS endpoint, e.g. https://host/EWS/Exchange.asmx.
        /// </summary>
        public Uri Url { get; set; }
    }

    /// <summary>
    /// User name, password and domain for an Exchange service.
    /// </summary>
    public class WebCredentials
    {
        private readonly NetworkCredential credential;

        public WebCredentials(string username, string password, string domain)
        {
            credential = new NetworkCredential(username, password, domain);
        }

        internal ICredentials Credential
        {
            get { return credential; }
        }
    }
}
