/*
 * Builds an EWS SOAP UpdateUserConfiguration request that writes into the mailbox's
 * OWA.UserOptions configuration at the root folder: signaturehtml holds the HTML and
 * autoaddsignature is set to true. The request is posted with WebClient under a bearer token to
 * the EwsUrl of appSettings. The reply is then searched for a response message whose class is
 * Success.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// Sets a mailbox's Outlook on the web signature through Exchange Web Services, with a token for
    /// EWS.AccessAsUser.All, at the EWS address of the config file.
    /// </summary>
    public class Office365Service : ICloudEmailService
    {
        /// <summary>
        /// The SOAP envelope, EWS types and EWS messages namespaces; each element of the request
        /// belongs to exactly one of them.
        /// </summary>
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

        private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

        /// <summary>
        /// Sent as given with every request; this class never renews it.
        /// </summary>
        private readonly string accessToken;

        public Office365Service(string accessToken)
        {
            this.accessToken = accessToken;
        }

        /// <summary>
        /// Sends UpdateUserConfiguration for the mailbox's OWA.UserOptions; true only when Exchange
        /// answers Success. A refused token gives a WebException.
        /// </summary>
        public bool SetSignature(string emailAddress, string htmlSignature)
        {
            // RequestServerVersion Exchange2013 names the schema version the request is written
            // against.
            var request = new XElement(Soap + "Envelope",
                new XElement(Soap + "Header", new XElement(Types + "RequestServerVersion", new XAttribute("Version", "Exchange2013"))),
                new XElement(Soap + "Body",
                    new XElement(Messages + "UpdateUserConfiguration",
                        new XElement(Messages + "UserConfiguration",
                            new XElement(Types + "UserConfigurationName", new XAttribute("Name", "OWA.UserOptions"),
                                new XElement(Types + "DistinguishedFolderId", new XAttribute("Id", "root"),
                                    new XElement(Types + "Mailbox", new XElement(Types + "EmailAddress", emailAddress)))),
                            new XElement(Types + "Dictionary",
                                DictionaryEntry("signaturehtml", "String", htmlSignature),
                                DictionaryEntry("autoaddsignature", "Boolean", "true"))))));

            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                // X-AnchorMailbox names the target mailbox, so Exchange Online routes the request
                // to that mailbox's server.
                client.Headers["X-AnchorMailbox"] = emailAddress;
                // UploadString posts the text as UTF-8 because of Encoding. An HTTP error status
                // throws a WebException rather than returning.
                XElement response = XElement.Parse(client.UploadString(DeploymentToolConfiguration.Setting("EwsUrl"), request.ToString()));
                // A reply whose response message has the Error class, or that has no response
                // message, yields false.
                return response.Descendants(Messages + "UpdateUserConfigurationResponseMessage").Any(message => (string)message.Attribute("ResponseClass") == "Success");
            }
        }

        /// <summary>
        /// Every key is typed String, while the value's type is passed in, such as Boolean for
        /// autoaddsignature.
        /// </summary>
        private static XElement DictionaryEntry(string key, string type, string value)
        {
            return new XElement(Types + "DictionaryEntry",
                new XElement(Types + "DictionaryKey", new XElement(Types + "Type", "String"), new XElement(Types + "Value", key)),
                new XElement(Types + "DictionaryValue", new XElement(Types + "Type", type), new XElement(Types + "Value", value)));
        }
    }
}
