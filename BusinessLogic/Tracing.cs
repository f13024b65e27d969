/*
 * Passes error and warning messages to System.Diagnostics.Trace, calling string.Format only when
 * arguments are given, so a plain message that contains braces goes out unchanged.
 */
using System.Diagnostics;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    public static class Tracing
    {
        public static void TraceError(string format, params object[] args)
        {
            Trace.TraceError(args.Length == 0 ? format : string.Format(format, args));
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Trace.TraceWarning(args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
