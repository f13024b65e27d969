/*
 * Stand-in for the servers that the signature agent talks to, which can't be had here: the
 * signature portal, the update service, Exchange Web Services, Google's token endpoint and the
 * Gmail send-as endpoint. It is none of them, only enough of each for the agent's requests.
 *
 *   StandInServers.exe <port> <data folder>      (listens on http://127.0.0.1:<port>/)
 *
 * GET /<path> serves <data folder>/<path>, 404 when there is no such file: the portal's
 * signatures/<address>.htm and .txt, the update service's updates/update.xml and its installer.
 * <data folder>/access.txt says who may change which mailbox, a line each: an EWS bearer token or
 * a Google service-account address, a space, a mailbox. A signature that is set is kept in
 * <data folder>/mailboxes/<mailbox>.htm.
 *   POST /ews/exchange.asmx: UpdateUserConfiguration; 401 for a token it doesn't know,
 *     ErrorAccessDenied for a mailbox that the token may not change.
 *   POST /google/token: a JWT-bearer grant (the assertion's signature is not checked); issues an
 *     access token to act as the assertion's sub when access.txt lets its iss do so.
 *   PATCH /gmail/v1/users/{user}/settings/sendAs/{address}: only an issued token's own address.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace FenleVik.SignatureAgent.StandInServers
{
    internal static class Program
    {
        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        private static readonly ConcurrentDictionary<string, string> IssuedGoogleTokens = new ConcurrentDictionary<string, string>();

        private static string dataFolder;

        private static void Main(string[] args)
        {
            dataFolder = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Stand-in servers on http://127.0.0.1:{0}/, data in {1}", args[0], dataFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Answer(context.Response, 500, "text/plain", ex.Message);
                }
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            Stream content = request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
            string body = new StreamReader(content, Encoding.UTF8).ReadToEnd();
            string bearer = (request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
            string[] segments = path.Split('/');

            if (request.HttpMethod == "GET")
            {
                string file = Path.Combine(dataFolder, path);
                if (File.Exists(file))
                    Answer(response, 200, "application/octet-stream", File.ReadAllBytes(file));
                else
                    Answer(response, 404, "text/plain", "Not found");
            }
            else if (path == "ews/exchange.asmx")
                SetOwaSignature(response, XElement.Parse(body), bearer);
            else if (path == "google/token")
                IssueGoogleToken(response, HttpUtility.ParseQueryString(body)["assertion"]);
            else if (request.HttpMethod == "PATCH" && path.StartsWith("gmail/v1/users/") && segments.Length == 7)
                SetSendAsSignature(response, segments[6], (string)Json.Deserialize<Dictionary<string, object>>(body)["signature"], bearer);
            else
                Answer(response, 404, "text/plain", "Not found");
        }

        private static void SetOwaSignature(HttpListenerResponse response, XElement request, string token)
        {
            if (!Access().Any(line => line[0] == token))
            {
                Answer(response, 401, "text/plain", "Unauthorized");
                return;
            }
            string mailbox = request.Descendants(Types + "EmailAddress").First().Value;
            string signature = request.Descendants(Types + "DictionaryEntry")
                .Where(entry => entry.Element(Types + "DictionaryKey").Element(Types + "Value").Value == "signaturehtml")
                .Select(entry => entry.Element(Types + "DictionaryValue").Element(Types + "Value").Value)
                .First();
            bool allowed = MayChange(token, mailbox);
            if (allowed)
                Keep(mailbox, signature);
            Answer(response, 200, "text/xml; charset=utf-8",
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                "<m:UpdateUserConfigurationResponse xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\"><m:ResponseMessages>" +
                "<m:UpdateUserConfigurationResponseMessage ResponseClass=\"" + (allowed ? "Success" : "Error") + "\">" +
                "<m:ResponseCode>" + (allowed ? "NoError" : "ErrorAccessDenied") + "</m:ResponseCode></m:UpdateUserConfigurationResponseMessage>" +
                "</m:ResponseMessages></m:UpdateUserConfigurationResponse></s:Body></s:Envelope>");
        }

        private static void IssueGoogleToken(HttpListenerResponse response, string assertion)
        {
            string payload = assertion.Split('.')[1].Replace('-', '+').Replace('_', '/');
            var claims = Json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
            string user = (string)claims["sub"];
            if (!MayChange((string)claims["iss"], user))
            {
                Answer(response, 400, "application/json", Json.Serialize(new { error = "unauthorized_client", error_description = "Client is unauthorized to retrieve access tokens using this method." }));
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            IssuedGoogleTokens[token] = user;
            Answer(response, 200, "application/json", Json.Serialize(new { access_token = token, token_type = "Bearer", expires_in = 3600 }));
        }

        private static void SetSendAsSignature(HttpListenerResponse response, string sendAsEmail, string signature, string token)
        {
            if (!IssuedGoogleTokens.TryGetValue(token, out string user))
                Answer(response, 401, "application/json", Json.Serialize(new { error = new { code = 401, message = "Invalid Credentials" } }));
            else if (!string.Equals(user, sendAsEmail, StringComparison.OrdinalIgnoreCase))
                Answer(response, 403, "application/json", Json.Serialize(new { error = new { code = 403, message = "Not allowed to change " + sendAsEmail } }));
            else
            {
                Keep(sendAsEmail, signature);
                Answer(response, 200, "application/json", Json.Serialize(new { sendAsEmail, signature }));
            }
        }

        private static IEnumerable<string[]> Access()
        {
            return File.ReadAllLines(Path.Combine(dataFolder, "access.txt")).Select(line => line.Split(' '));
        }

        private static bool MayChange(string credential, string mailbox)
        {
            return Access().Any(line => line[0] == credential && string.Equals(line[1], mailbox, StringComparison.OrdinalIgnoreCase));
        }

        private static void Keep(string mailbox, string signature)
        {
            Directory.CreateDirectory(Path.Combine(dataFolder, "mailboxes"));
            File.WriteAllText(Path.Combine(dataFolder, "mailboxes", mailbox + ".htm"), signature);
        }

        private static void Answer(HttpListenerResponse response, int status, string contentType, string text)
        {
            Answer(response, status, contentType, Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerResponse response, int status, string contentType, byte[] content)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.Close();
        }
    }
}
