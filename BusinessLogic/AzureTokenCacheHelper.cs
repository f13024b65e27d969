using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Identity.Client;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// Keeps MSAL's token cache in a file of the user's, protected for that user, so that a silent
    /// sign-in works at the next start.
    /// </summary>
    public static class AzureTokenCacheHelper
    {
        private static readonly string CacheFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenleVik", "SignatureAgent", "TokenCache.bin");

        private static readonly object FileLock = new object();

        public static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        /// <summary>
        /// Deletes the cached tokens; the next access finds an empty cache.
        /// </summary>
        public static void ClearCachedToken()
        {
            lock (FileLock)
                File.Delete(CacheFilePath);
        }

        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                byte[] data = File.Exists(CacheFilePath) ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser) : null;
                args.TokenCache.DeserializeMsalV3(data, true);
            }
        }

        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (!args.HasStateChanged)
                return;
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath));
                File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
            }
        }
    }
}
