// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices, not served here): only the members
// this project calls. A small client that sends a message as an EWS CreateItem SOAP request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// An e-mail message sent through an <see cref="ExchangeService"/>.
    /// </summary>
    public class EmailMessage
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

        private readonly ExchangeService service;

        public EmailMessage(ExchangeService service)
        {
            this.service = service;
        }

        /// <summary>
        /// SMTP addresses of the recipients.
        /// </summary>
        public List<string> ToRecipients { get; } = new List<string>();

        public string Subject { get; set; }

        /// <summary>
        /// Body of the message, sent as plain text.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Posts a CreateItem request (MessageDisposition SendAndSaveCopy, copy saved in Sent Items) to the
        /// service's Url with its credentials. Throws on an HTTP error or when the answer's ResponseClass is Error.
        /// </summary>
        public void SendAndSaveCopy()
        {
            XDocument request = new XDocument(
                new XElement(Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XAttribute(XNamespace.Xmlns + "t", Types),
                    new XAttribute(XNamespace.Xmlns + "m", Messages),
                    new XElement(Soap + "Body",
                        new XElement(Messages + "CreateItem",
                            new XAttribute("MessageDisposition", "SendAndSaveCopy"),
                            new XElement(Messages + "SavedItemFolderId",
                                new XElement(Types + "DistinguishedFolderId", new XAttribute("Id", "sentitems"))),
                            new XElement(Messages + "Items",
                                new XElement(Types + "Message",
                                    new XElement(Types + "Subject", Subject ?? ""),
                                    new XElement(Types + "Body", new XAttribute("BodyType", "Text"), Body ?? ""),
                                    new XElement(Types + "ToRecipients",
                                        ToRecipients.Select(address =>
                                            new XElement(Types + "Mailbox", new XElement(Types + "EmailAddress", address))))))))));

            byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + request.ToString(SaveOptions.DisableFormatting));

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(service.Url);
            http.Method = "POST";
            http.ContentType = "text/xml; charset=utf-8";
            http.Credentials = service.Credentials?.Credential;
            using (Stream stream = http.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            XDocument answer;
            using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                answer = XDocument.Load(stream);
            }

            foreach (XElement message in answer.Descendants(Messages + "CreateItemResponseMessage"))
            {
                if ((string)message.Attribute("ResponseClass") == "Error")
                {
                    throw new InvalidOperationException("CreateItem failed: " + (string)message.Element(Messages + "ResponseCode") + " " + (string)message.Element(Messages + "MessageText"));
                }
            }
        }
    }
}
