/*
 * Stand-in for SharpRaven, the Sentry client, which the package registry does not serve: only the
 * members that the signature agent calls. It sends nothing to Sentry; each event it is given is
 * written to System.Diagnostics.Trace.
 */
using System;
using System.Diagnostics;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly string dsn;

        public RavenClient(string dsn)
        {
            this.dsn = dsn;
        }

        public string Capture(SentryEvent @event)
        {
            string eventId = Guid.NewGuid().ToString("N");
            Trace.TraceError("Sentry event {0} for {1}, level {2}: {3}", eventId, dsn, @event.Level, @event.Exception);
            return eventId;
        }
    }
}

namespace SharpRaven.Data
{
    public enum ErrorLevel
    {
        Fatal,
        Error,
        Warning,
        Info,
        Debug
    }

    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public ErrorLevel Level { get; set; } = ErrorLevel.Error;
    }
}
