using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Provides HTTP methods.
    /// </summary>
    public static class Http
    {
        private static readonly HttpClient _client = new HttpClient();
        public static Gemini _gemini = new Gemini();
        /// <summary>
        /// Blocks until the model answers. Sampling values are passed through, while the project,
        /// region, publisher and model are fixed here.
        /// </summary>
        public static string AI_Get_Gemini_Response(string prompt,
                                                   double temperature,
                                                   double topP,
                                                   double topK,
                                                   int maxOutputTokens)
        {
            string outString = "no result";
            try
            {
                outString = _gemini.Query(
                    prompt,
                    temperature,
                    topP,
                    topK,
                    maxOutputTokens,
                    "YOUR_PROJECT_ID",
                    "us-east4",
                    "google",
                    "gemini-1.0-pro").Result;
            }
            catch (AggregateException e)
            {
                // A failure is returned as text in place of the answer, so callers receive an
                // error message as an ordinary string.
                outString = e.InnerException == null ? e.Message : e.InnerException.Message;
            }
            return outString;
        }
        /// <summary>
        /// Gets the content from URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>The response body (string)</returns>
        /// <exception cref="System.InvalidOperationException">You must supply a url to interrogate for this function to work.</exception>
        private static async Task<string> HttpClientKludge(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException("You must supply a url to interrogate for this function to work.");
            Uri u;

            try
            {
                u = new Uri(url);
            }
            catch (UriFormatException e)
            {
                return e.Message + "\r\n" + url;
            }

            // Lets the UI thread process pending messages before the request, because the caller
            // blocks on the result.
            System.Windows.Forms.Application.DoEvents();

            // this value has to be small
            System.Threading.Thread.Sleep(20);

            // ConfigureAwait(false) lets the continuation run without the UI context, so GetURL
            // blocking on .Result from the UI thread does not deadlock.
            return await _client.GetStringAsync(u).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the content from URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="captureExceptions">if set to <c>true</c> [capture exceptions].</param>
        /// <returns>Content from URL.</returns>
        public static string GetURL(string url, bool captureExceptions = true)
        {
            string result;

            try
            {
                // An empty URL raises InvalidOperationException, which .Result wraps in
                // AggregateException. A malformed URL is returned as the error text followed by
                // the URL.
                result = HttpClientKludge(url).Result;
            }
            catch (AggregateException e)
            {
                // make the exceptions more reasonable
                if (!captureExceptions)
                    throw;

                result = e.InnerException == null ? e.Message : e.InnerException.Message;
            }

            return result;
        }
    }
}
