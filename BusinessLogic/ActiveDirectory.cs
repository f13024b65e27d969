using System.DirectoryServices;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    public static class ActiveDirectory
    {
        /// <summary>
        /// The mail attribute of the user in the current domain; outside a domain the search throws
        /// a COMException.
        /// </summary>
        public static string GetDefaultEmailAddress(string userName)
        {
            using (var searcher = new DirectorySearcher("(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + userName + "))", new[] { "mail" }))
            {
                SearchResult result = searcher.FindOne();
                return result != null && result.Properties["mail"].Count > 0 ? (string)result.Properties["mail"][0] : null;
            }
        }
    }
}
