/*
 * Reads the product name and version from the entry assembly, or from this library's own assembly
 * when GetEntryAssembly returns null.
 */
using System;
using System.Reflection;

namespace FenleVik.SignatureAgent.AutoUpdate
{
    /// <summary>
    /// The running program's product name and version.
    /// </summary>
    public static class AppInformation
    {
        private static Assembly Program => Assembly.GetEntryAssembly() ?? typeof(AppInformation).Assembly;

        /// <summary>
        /// Null when the assembly carries no product attribute.
        /// </summary>
        public static string ProductName => Program.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

        public static Version Version => Program.GetName().Version;
    }
}
