// Stand-in for the Facebook C# SDK 5.x FacebookClient (not served by NuGet): only the members Program calls.
// Sends the Graph requests over HTTP to https://graph.facebook.com/, or to the address in the environment
// variable FACEBOOK_GRAPH_URL (e.g. http://127.0.0.1:8080/), and parses the JSON answer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Facebook
{
    /// <summary>Client of the Facebook Graph API, with the event-based asynchronous calls of SDK 5.x.</summary>
    public class FacebookClient
    {
        /// <summary>Environment variable that points the Graph address elsewhere (e.g. at this machine).</summary>
        public const string GraphUrlVariable = "FACEBOOK_GRAPH_URL";

        private const string DefaultGraphUrl = "https://graph.facebook.com/";

        public FacebookClient()
        {
        }

        /// <summary>Access token sent with every request.</summary>
        public string AccessToken { get; set; }

        public event EventHandler<FacebookApiEventArgs> GetCompleted;
        public event EventHandler<FacebookApiEventArgs> PostCompleted;
        public event EventHandler<FacebookApiEventArgs> DeleteCompleted;

        /// <summary>GET of a Graph path (it may carry its own query string); raises GetCompleted.</summary>
        public void GetAsync(string path)
        {
            RunAsync("GET", path, null, () => GetCompleted);
        }

        /// <summary>POST to a Graph path with no parameters; raises PostCompleted.</summary>
        public void PostAsync(string path)
        {
            RunAsync("POST", path, null, () => PostCompleted);
        }

        /// <summary>POST to a Graph path as form data (multipart when a FacebookMediaObject is present); raises PostCompleted.</summary>
        public void PostAsync(string path, IDictionary<string, object> parameters)
        {
            RunAsync("POST", path, parameters, () => PostCompleted);
        }

        /// <summary>DELETE of a Graph path; raises DeleteCompleted.</summary>
        public void DeleteAsync(string path)
        {
            RunAsync("DELETE", path, null, () => DeleteCompleted);
        }

        private void RunAsync(string method, string path, IDictionary<string, object> parameters, Func<EventHandler<FacebookApiEventArgs>> completed)
        {
            // The completion is raised on the caller's synchronization context (the UI thread), as the SDK does.
            AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
            string accessToken = AccessToken;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                object result = null;
                Exception error = null;
                try
                {
                    result = Request(method, path, parameters, accessToken);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                var args = new FacebookApiEventArgs(error, false, null, result);
                operation.PostOperationCompleted(state =>
                {
                    EventHandler<FacebookApiEventArgs> handler = completed();
                    if (handler != null)
                    {
                        handler(this, args);
                    }
                }, null);
            });
        }

        private static object Request(string method, string path, IDictionary<string, object> parameters, string accessToken)
        {
            string baseUrl = Environment.GetEnvironmentVariable(GraphUrlVariable);
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = DefaultGraphUrl;
            }
            string url = baseUrl.TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');

            var fields = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> pair in parameters)
                {
                    fields[pair.Key] = pair.Value;
                }
            }
            if (!string.IsNullOrEmpty(accessToken))
            {
                fields["access_token"] = accessToken;
            }

            if (method != "POST" && fields.Count > 0)
            {
                url += (url.IndexOf('?') < 0 ? "?" : "&") + EncodeForm(fields);
            }

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (method == "POST")
            {
                WriteForm(request, fields);
            }

            string body;
            try
            {
                using (var response = request.GetResponse())
                {
                    body = ReadBody(response);
                }
            }
            catch (WebException ex)
            {
                // An HTTP error: the Graph error in its body if there is one, else the HTTP failure itself.
                object errorResult = null;
                if (ex.Response != null)
                {
                    try
                    {
                        errorResult = JsonReader.Parse(ReadBody(ex.Response));
                    }
                    catch (FormatException)
                    {
                    }
                }
                throw GraphError(errorResult, ex) ?? new FacebookApiException(ex.Message, null, ex);
            }

            object result = JsonReader.Parse(body);
            FacebookApiException graphError = GraphError(result, null);
            if (graphError != null)
            {
                throw graphError;
            }
            return result;
        }

        /// <summary>A Graph {"error":{"message":...,"type":...}} answer as a FacebookApiException; null for any other answer.</summary>
        private static FacebookApiException GraphError(object result, Exception inner)
        {
            var obj = result as JsonObject;
            object errorValue;
            if (obj == null || !obj.TryGetValue("error", out errorValue))
            {
                return null;
            }
            var error = errorValue as JsonObject;
            object message = null, type = null;
            if (error != null)
            {
                error.TryGetValue("message", out message);
                error.TryGetValue("type", out type);
            }
            return new FacebookApiException(ToText(message ?? errorValue), type as string, inner);
        }

        private static void WriteForm(HttpWebRequest request, Dictionary<string, object> fields)
        {
            bool multipart = false;
            foreach (object value in fields.Values)
            {
                multipart |= value is FacebookMediaObject;
            }

            var body = new MemoryStream();
            if (!multipart)
            {
                WriteText(body, EncodeForm(fields));
                request.ContentType = "application/x-www-form-urlencoded";
            }
            else
            {
                string boundary = "----FacebookBoundary" + Guid.NewGuid().ToString("N");
                foreach (KeyValuePair<string, object> pair in fields)
                {
                    var media = pair.Value as FacebookMediaObject;
                    if (media == null)
                    {
                        WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + pair.Key + "\"\r\n\r\n" + ToText(pair.Value) + "\r\n");
                        continue;
                    }
                    WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + pair.Key + "\"; filename=\"" + media.FileName + "\"\r\n"
                        + "Content-Type: " + (media.ContentType ?? "application/octet-stream") + "\r\n\r\n");
                    byte[] data = media.GetValue() ?? new byte[0];
                    body.Write(data, 0, data.Length);
                    WriteText(body, "\r\n");
                }
                WriteText(body, "--" + boundary + "--\r\n");
                request.ContentType = "multipart/form-data; boundary=" + boundary;
            }

            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                body.WriteTo(stream);
            }
        }

        private static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string ReadBody(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>"key=value&amp;..." with both sides escaped, for a query string or a form body.</summary>
        internal static string EncodeForm(IEnumerable<KeyValuePair<string, object>> fields)
        {
            var form = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in fields)
            {
                form.Append(form.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(ToText(pair.Value)));
            }
            return form.ToString();
        }

        private static string ToText(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
