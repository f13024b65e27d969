using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// The tests share the settings, the registry and the config file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenleVik.SignatureAgent.Tests
{
    internal static class TestEnvironment
    {
        public const string Ada = "ada@fenlevik.example";

        public const string Grace = "grace@fenlevik.example";

        public const string Nobody = "nobody@fenlevik.example";

        /// <summary>
        /// A file in the data folder of the running stand-in servers.
        /// </summary>
        public static string StubData(string path) => Path.Combine(Environment.GetEnvironmentVariable("STUB_DATA"), path);

        public static string OutlookSignature(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Signatures", name);
    }

    /// <summary>
    /// Runs a check in an AppDomain of its own, whose config file has another value for one of the
    /// appSettings (Mono reads appSettings once per AppDomain).
    /// </summary>
    internal static class OtherAppSetting
    {
        public static string Run(string key, string value, Func<string> check)
        {
            string configFile = Path.GetTempFileName();
            XDocument configuration = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            configuration.Descendants("add").Single(setting => (string)setting.Attribute("key") == key).SetAttributeValue("value", value);
            configuration.Save(configFile);
            AppDomain domain = AppDomain.CreateDomain(key, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            try
            {
                domain.SetData("check", check);
                domain.DoCallBack(RunCheck);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void RunCheck()
        {
            AppDomain.CurrentDomain.SetData("result", ((Func<string>)AppDomain.CurrentDomain.GetData("check"))());
        }
    }
}
