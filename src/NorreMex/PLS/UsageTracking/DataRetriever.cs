/*
 * Answers XPath queries against named device XML documents and returns the trimmed text, or null
 * when the query cannot be made. Each document gets its own parser, built on first use from
 * connection and path settings read from the device wrapper, updated once, then cached so later
 * queries on that document reuse it. Whether namespace-aware queries are used is read once, in the
 * constructor, from a device setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreMex.App.ElteLin.HPXML;
using NorreMex.App.HPTools.HPDebug;
using NorreMex.App.ElteLin.AlsaRen;

namespace NorreMex.PLS.UsageTracking
{
    public class DataRetriever : IDataRetriever
    {
        private IClientDeviceWrapper _device;
        /// <summary>
        /// Parsers keyed by document name; entries are added but never removed or refreshed.
        /// </summary>
        private Dictionary<string, DynamicXPathObject> _xpathObjects;
        private bool? _hasNamespace = null;

        public DataRetriever(IClientDeviceWrapper device)
        {
            _device = device;
            // A null setting leaves this null, which GetValue treats the same as false.
            _hasNamespace = (bool?)_device["deviceXMLFilesHaveNamespace"];
            _xpathObjects = new Dictionary<string, DynamicXPathObject>();
        }


        #region IDataRetriever Members

        public object GetValue(string document, string xpath)
        {
            object retval = null;
            try
            {
                DynamicXPathObject parser = GetXPathObject(document);
                
                if (parser != null)
                {
                    string retstr = string.Empty;
                    // Only an explicit true selects namespace-aware queries.
                    if (_hasNamespace == true)
                    {                
                        retstr = parser.QueryStringNS(xpath);
                    }
                    else
                    {
                        retstr = parser.QueryString(xpath);
                    }

                    retval = retstr.Trim();
                    DebugOutput.WriteLine("Retrieved \"{0}\" from {1}:{2}", DebugOutput.DEBUG_LEVEL_VERBOSE, retval, document, xpath);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown while building or updating the parser, is
                // logged and yields null.
                DebugOutput.WriteLine("Failed to query {0} from {1}: {2}", 3, xpath, document, e.Message);
            }

            return retval;
        }

        private DynamicXPathObject GetXPathObject(string document)
        {
            DynamicXPathObject parser = null;
            if (_xpathObjects.ContainsKey(document))
            {
                parser = _xpathObjects[document];
            }
            else
            {
                ConnectionStreams conn = (ConnectionStreams)_device["HTTPStreams"];
                string DXPATH_SOURCE = (string)_device["xmlURLPath"];
                string DXPATH_STORAGE = (string)_device["ProductPath"] + (string)_device["xpathQueriesFile"];
                object[] objArray = new object[] { _device.InheritanceList };
                parser = new DynamicXPathObject(conn, DXPATH_SOURCE, DXPATH_STORAGE, objArray);
                // The parser is cached only after this call returns, so if Update throws, the next
                // query for this document tries again.
                parser.Update(document, -1);
                _xpathObjects[document] = parser;
            }

            return parser;
        }

        #endregion
    }
}
