using System;
using System.Collections;

namespace NorreMex.App.ElteLin.HPProxy {
    /// <summary>
    /// Parse out HTTP response data and expose functionality for accessing that data.
    /// </summary>
    public class HttpResponse {
    #region Protected/Private Instance Fields
        /// <summary>Maps header name keys to header values.</summary>
        protected Hashtable m_headers;
        /// <summary>Device response HTTP version.</summary>
        protected string m_responseVersion;
        protected string m_responseCode;
        protected string m_responseCodeMessage;
    #endregion

    #region Constructors
        /// <summary>
        /// headers[0] must be the status line. Later elements are "Name: value" header lines.
        /// </summary>
        public HttpResponse(string[] headers) {
            m_headers = new Hashtable();
            AddHeaders(headers);
        }
    #endregion

    #region Utility Methods
        private void AddHeaders(string[] headers) {
            // handle response line first
            string[] responseCodeInfo = headers[0].Split(new char[] { ' ' }, 3);
            m_responseVersion = responseCodeInfo[0];
            m_responseCode = responseCodeInfo[1];
            m_responseCodeMessage = responseCodeInfo[2];

            // handle other lines
            for (int i = 1; i < headers.Length; i++) {
                int index = headers[i].IndexOf(':');

                string key = "";
                string val = "";

                if (index != -1) {
                    // Header names are stored upper-cased, so GetHeaderValue must be called with
                    // an upper-case key. For lines without a colon the key keeps its original
                    // case.
                    key = headers[i].Substring(0, index).ToUpper();
                    val = headers[i].Substring(index + 1).Trim();
                } else {
                    key = headers[i];
                }

                if (!key.Equals(string.Empty)) {
                    // A repeated header name overwrites the earlier value, so only the last one is
                    // kept.
                    m_headers[key] = val;
                }
            }
        }
    #endregion

    #region Access Methods
        /// <summary>
        /// Gets a collection of header line information associated with the response.
        /// </summary>
        /// <returns>A collection of header line information associated with the response.</returns>
        public ICollection GetHeaderValues() {
            return m_headers.Values;
        }

        /// <summary>
        /// Gets a header value from the response.
        /// </summary>
        /// <param name="key">The key associated with the value to acquire.</param>
        /// <returns>The value.</returns>
        public string GetHeaderValue(string key) {
            return (string)m_headers[key];
        }

        /// <summary>
        /// Gets the HTTP version contained within the HTTP response.
        /// </summary>
        /// <returns>The HTTP version.</returns>
        public string GetResponseVersion() {
            return m_responseVersion;
        }

        /// <summary>
        /// Gets the HTTP response code contained within the HTTP response.
        /// </summary>
        /// <returns>The HTTP response code.</returns>
        public string GetResponseCode() {
            return m_responseCode;
        }

        public string GetResponseCodeMessage() {
            return m_responseCodeMessage;
        }
    #endregion
    }
}
