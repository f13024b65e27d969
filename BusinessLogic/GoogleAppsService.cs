using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// Sets the signature of the user's own send-as address through the Gmail API, signed in with
    /// the service-account key of GoogleAppsConfiguration and acting as the user.
    /// </summary>
    public class GoogleAppsService : ICloudEmailService
    {
        public bool SetSignature(string emailAddress, string htmlSignature)
        {
            GoogleCredential credential = CredentialFactory.FromFile<ServiceAccountCredential>(GoogleAppsConfiguration.Current.KeyFilePath).ToGoogleCredential()
                .CreateScoped(GmailService.Scope.GmailSettingsBasic)
                .CreateWithUser(emailAddress);
            var initializer = new BaseClientService.Initializer { HttpClientInitializer = credential, BaseUri = GoogleAppsConfiguration.Current.GmailApiUrl };
            using (var service = new GmailService(initializer))
            {
                service.Users.Settings.SendAs.Patch(new SendAs { Signature = htmlSignature }, "me", emailAddress).Execute();
                return true;
            }
        }
    }
}
