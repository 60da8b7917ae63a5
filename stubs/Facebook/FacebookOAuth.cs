// Stand-in for the Facebook C# SDK 5.x FacebookOAuthClient and FacebookOAuthResult (not served by NuGet): only the members
// Program calls. The sign-in service itself is Facebook's; this only builds its address and reads its redirect.
using System;
using System.Collections.Generic;

namespace Facebook
{
    /// <summary>Builds the address of Facebook's OAuth login dialog.</summary>
    public class FacebookOAuthClient
    {
        private const string LoginDialogUrl = "https://www.facebook.com/dialog/oauth";
        private const string DefaultRedirectUri = "https://www.facebook.com/connect/login_success.html";

        public string AppId { get; set; }

        /// <summary>The login dialog address with client_id, redirect_uri (login_success by default) and the given parameters.</summary>
        public Uri GetLoginUrl(IDictionary<string, object> parameters)
        {
            var query = new Dictionary<string, object>();
            query["client_id"] = AppId;
            query["redirect_uri"] = DefaultRedirectUri;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> pair in parameters)
                {
                    query[pair.Key] = pair.Value;
                }
            }

            return new Uri(LoginDialogUrl + "?" + FacebookClient.EncodeForm(query));
        }
    }

    /// <summary>The outcome of the login dialog, read from the address it redirects to.</summary>
    public class FacebookOAuthResult
    {
        private FacebookOAuthResult()
        {
        }

        public string AccessToken { get; private set; }

        /// <summary>True when the redirect carries no error.</summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// Reads access_token, code and error from the query and the fragment of a redirect address.
        /// False when the address carries none of them (an ordinary page of the dialog).
        /// </summary>
        public static bool TryParse(Uri uri, out FacebookOAuthResult result)
        {
            result = null;
            if (uri == null || !uri.IsAbsoluteUri)
            {
                return false;
            }

            var values = new Dictionary<string, string>();
            foreach (string part in new[] { uri.Query, uri.Fragment })
            {
                foreach (string pair in part.TrimStart('?', '#').Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                    {
                        values[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                    }
                }
            }

            string accessToken;
            values.TryGetValue("access_token", out accessToken);
            if (accessToken == null && !values.ContainsKey("code") && !values.ContainsKey("error"))
            {
                return false;
            }
            result = new FacebookOAuthResult { AccessToken = accessToken, IsSuccess = !values.ContainsKey("error") };
            return true;
        }
    }
}
