// Stand-in for the Facebook C# SDK 5.x FacebookApiEventArgs and FacebookApiException (not served by NuGet): only the members Program calls.
using System;
using System.ComponentModel;

namespace Facebook
{
    /// <summary>Result of a FacebookClient asynchronous call; Error holds the failure, if any.</summary>
    public class FacebookApiEventArgs : AsyncCompletedEventArgs
    {
        private readonly object result;

        public FacebookApiEventArgs(Exception error, bool cancelled, object userState, object result)
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        /// <summary>The parsed answer (JsonObject, JsonArray or a plain value); throws when the call failed.</summary>
        public object GetResultData()
        {
            RaiseExceptionIfNecessary();
            return result;
        }
    }

    /// <summary>A failed Graph call: an HTTP failure, or the error the Graph API answered with.</summary>
    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message, string errorType, Exception innerException)
            : base(message, innerException)
        {
            ErrorType = errorType;
        }

        /// <summary>The Graph error type (e.g. "OAuthException"); null for an HTTP failure with no Graph error.</summary>
        public string ErrorType { get; private set; }
    }
}
