/*
 * Checks a product's version against a server and, when needed, fetches further text from it, with
 * both exchanges done as XML posted over HTTP. Configure drives the flow: CheckVersion posts the
 * product id and parses the reply into serverVersion and the isCurrent flag; then, only if IsBusy
 * reports false, FetchText posts a second request that carries the product id, the server version
 * and the local version. Both request methods take optional proxy settings from PropertyBag2 and
 * make one retry with Expect100Continue turned off before logging through FileLogger. Results and
 * errors are kept in instance fields, so one instance holds the state of one check.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Geometry
{
    public partial class XmlPostClient
    {
        /// <summary>
        /// errorMessage holds the text of the last exception, or an error text taken from the
        /// version reply; serverVersion starts as a cached string in Configure and is replaced by
        /// the version parsed from the reply.
        /// </summary>
        string errorMessage, productId, serverVersion;
        /// <summary>
        /// Set once the reader meets the element that ends useful content; it is never reset, so on
        /// a reused instance later calls to ReadVersionResponse skip every element.
        /// </summary>
        bool endReached;
        /// <summary>
        /// currentVersion is the local version given to Configure, compared with serverVersion and
        /// sent in the info request.
        /// </summary>
        string currentVersion;
        /// <summary>
        /// result holds the text from FetchText, and stays null if that call is skipped.
        /// </summary>
        string result;
        /// <summary>
        /// isCurrent is set by CompareVersions: true when the local version is not older than the
        /// server's, or when the server sends the special version value.
        /// </summary>
        bool isCurrent;

        /// <summary>
        /// Gives errorMessage a starting value so it is not null before any request runs.
        /// </summary>
        public XmlPostClient()
        {
            errorMessage = StringDecoder.DecryptString3(871140242);
        }

        /// <summary>
        /// Returns whether the version check got a reply, not whether an update exists. Order
        /// matters: CheckVersion must run first, because it fills serverVersion and isCurrent, and
        /// WriteInfoRequest then sends serverVersion.
        /// </summary>
        public bool Configure(int id, string version)
        {
            this.currentVersion = version;
            this.productId = id.ToString();

            // serverVersion gets this value back if the reply has no version element, and
            // WriteInfoRequest sends that value.
            serverVersion = StringDecoder.ResolveCachedString(1265196957);
            bool ok = CheckVersion(StringDecoder.DecodeString(1390533443),false);
            if (ok)
            {
                // The second request is sent only when isCurrent is false, which means the reply
                // named a server version newer than the local one. If CheckVersion failed, ok is
                // false and nothing more is sent.
                if (!IsBusy())
                {
                    result = FetchText(StringDecoder.DecodeString3(1596659478),false);
                }
            }
            return ok;
        }

        public string GetResult()
        {
            return result;
        }

        public string GetProductVersion()
        {
            return serverVersion;
        }

        public bool IsBusy()
        {
            return isCurrent;
        }

        /// <summary>
        /// Posts an info request to url and returns the whole response body as text. On any
        /// exception it calls itself once with retry set to true; a second failure logs the message
        /// and returns a fixed decoded string, so callers never see an exception.
        /// </summary>
        public string FetchText(string url,bool retry=false)
        {
            try
            {
                // This runs on every call and changes the default proxy for the whole process, not
                // just this request.
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = StringDecoder.DecodeString(1390533442);
                request.ContentType = StringDecoder.DecodeString4(978986624);
                // Only the retry turns off the 100-Continue handshake, so the second try sends the
                // body without waiting for the server's interim response.
                if (retry)
                {
                    request.ServicePoint.Expect100Continue = false;
                }

                // Proxy use is opt-in through a bool setting. An address equal to the cached
                // sentinel string means no proxy is set, and the request keeps the default proxy.
                if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986631), false))
                {
                    string address = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString2(920046648),StringDecoder.DecryptString4(1188681552));
                    if (address != StringDecoder.ResolveCachedString(1265196957))
                    {
                        WebProxy proxy = new WebProxy(address, true);
                        // When the stored value equals its own default, which is also the value
                        // when the setting is missing, the proxy uses the process's default
                        // credentials. Any other value leads to an explicit user name and password
                        // read from two more settings.
                        if (PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString4(1188681639), StringDecoder.DecryptString2(920046895)) == StringDecoder.DecryptString2(920046895))
                        {
                            proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                            proxy.BypassProxyOnLocal = true;
                            object[] cs = new object[] {
                                StringDecoder.DecodeString2(417595820)
                            };
                            FileLogger.Write(cs);
                        }
                        else
                        {
                            proxy.Credentials = new System.Net.NetworkCredential(PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString3(871139984), StringDecoder.ResolveCachedString(1265196957)), PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString3(871139991), StringDecoder.ResolveCachedString(1265196957)));
                            object[] cas = new object[] {
                                StringDecoder.DecodeString(1390533501)
                            };
                            FileLogger.Write(cas);
                        }
                        request.Proxy = proxy;
                        object[] ps = new object[] {
                            StringDecoder.DecodeString4(978986630) + address
                        };
                        FileLogger.Write(ps);
                    }
                }

                // The request body has to be written before GetResponse, because writing to the
                // request stream is no longer allowed once the response has been asked for.
                WriteInfoRequest(request);

                WebResponse response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                string text = reader.ReadToEnd();
                reader.Close();
                stream.Dispose();

                return text;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                // The retry depth is at most one: the nested call passes true, so its own catch
                // goes on to log and return.
                if (!retry)
                {
                    {
                        return FetchText(url, true);
                    }
                }
                {
                    object[] i = new object[]
            {
                StringDecoder.DecodeString4(978986629)+e.Message
            };
                    FileLogger.Write(i);

                    return StringDecoder.DecryptString(428062858);
                }
            }
        }

        /// <summary>
        /// Works like FetchText, with different setting keys and log strings, but parses the reply
        /// through ReadVersionResponse and returns true. After one failed retry it returns false,
        /// and errorMessage keeps the exception text.
        /// </summary>
        bool CheckVersion(string url,bool retry=false)
        {
            try
            {
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = StringDecoder.DecodeString4(978986628);
                request.ContentType = StringDecoder.DecryptString2(920046651);
                if (retry)
                {
                    request.ServicePoint.Expect100Continue = false;
                }

                if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString2(920046650), false))
                {
                    string address = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString2(417595823),StringDecoder.DecodeText(1401822842));
                    if (address != StringDecoder.DecodeString(1390533207))
                    {
                        WebProxy proxy = new WebProxy(address, true);
                        if (PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeText(1401823092), StringDecoder.DecodeString2(417595552)) == StringDecoder.DecodeString2(417595552))
                        {
                            proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                            proxy.BypassProxyOnLocal = true;
                            object[] cs = new object[] {
                                StringDecoder.DecryptString3(871139990),
                            };
                            FileLogger.Write(cs);
                        }
                        else
                        {
                            proxy.Credentials = new System.Net.NetworkCredential(PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString3(1596659479),StringDecoder.DecodeString(1390533207)), PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString3(1596659464),StringDecoder.DecodeString(1390533207)));
                            object[] cas = new object[] {
                                StringDecoder.DecodeString4(978986635)
                            };
                            FileLogger.Write(cas);
                        }
                        request.Proxy = proxy;
                        object[] ps = new object[] {
                            StringDecoder.DecryptString2(920046597) + address
                        };
                        FileLogger.Write(ps);
                    }
                }

                WriteVersionRequest(request);

                WebResponse response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                // The parse fills serverVersion, isCurrent and possibly errorMessage as side
                // effects. The response object is not closed here; only its stream is disposed.
                ReadVersionResponse(stream);
                stream.Dispose();
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                if (!retry)
                {
                    return CheckVersion(url, true);
                }
                {
                    object[] i = new object[]
            {
                StringDecoder.DecryptString3(871139989)+e.Message
            };
                    FileLogger.Write(i);

                    return false;
                }
            }
        }

        /// <summary>
        /// Writes a UTF-8 XML body of four nested elements, plus one element string at the first
        /// level, with productId placed at the deepest level. Disposing the writer in finally
        /// flushes the XML into the request stream before the caller asks for the response.
        /// </summary>
        void WriteVersionRequest(HttpWebRequest request)
        {
            Stream stream = request.GetRequestStream();
            XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
            try
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(StringDecoder.DecodeString(1390533500));
                writer.WriteElementString(StringDecoder.DecodeString4(978986634), StringDecoder.DecryptString(428063112));
                writer.WriteStartElement(StringDecoder.DecryptString4(1188681638));
                writer.WriteStartElement(StringDecoder.DecodeText(1401823093));
                writer.WriteStartElement(StringDecoder.ResolveCachedString(1265196695));
                writer.WriteElementString(StringDecoder.DecodeString(1390533199), productId);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            finally
            {
                if (writer != null)
                {
                    ((IDisposable)writer).Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the info request body: under the root, three sibling branches carry productId,
        /// serverVersion and currentVersion, each two levels deep. Configure must already have set
        /// all three values, or null values end up in the element strings.
        /// </summary>
        void WriteInfoRequest(HttpWebRequest request)
        {
            Stream stream = request.GetRequestStream();
            XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
            try
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(StringDecoder.DecodeString4(978986633));
                writer.WriteElementString(StringDecoder.DecryptString2(920046596), StringDecoder.DecryptString4(1188681305));
                writer.WriteStartElement(StringDecoder.DecodeText(1401823094));
                writer.WriteStartElement(StringDecoder.ResolveCachedString(1265196692));
                writer.WriteStartElement(StringDecoder.DecodeString(1390533503));
                writer.WriteElementString(StringDecoder.DecodeString4(978986632), productId);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement(StringDecoder.DecodeString(1390533502));
                writer.WriteStartElement(StringDecoder.DecodeString4(978986639));
                writer.WriteElementString(StringDecoder.DecryptString2(920046599), serverVersion);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement(StringDecoder.DecodeString4(978986638));
                writer.WriteStartElement(StringDecoder.DecryptString2(920046598));
                writer.WriteElementString(StringDecoder.DecodeString2(417595822), currentVersion);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            finally
            {
                if (writer != null)
                {
                    ((IDisposable)writer).Dispose();
                }
            }
        }

        /// <summary>
        /// Scans elements by name and depends on a fixed reply layout: after a matching element it
        /// moves a set number of nodes forward and reads the value it lands on. XmlResolver is set
        /// to null, so external entities and DTDs are not fetched.
        /// </summary>
        void ReadVersionResponse(Stream stream)
        {
            XmlTextReader reader=null;

            reader = new XmlTextReader(stream);
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType != System.Xml.XmlNodeType.Element)
                {
                    continue;
                }
                // Once this marker element appears, every later element is ignored, including
                // itself. Because the flag lives in a field, this carries over to later calls.
                if (reader.Name == StringDecoder.DecryptString(428063113))
                {
                    endReached = true;
                }
                if (endReached)
                {
                    continue;
                }
                if (reader.Name != StringDecoder.DecryptString2(920046598))
                {
                    continue;
                }
                // The two Reads move from the matching element to a child node whose Value says
                // what kind of entry follows; a version entry and an error entry are handled.
                reader.Read();
                reader.Read();
                if (reader.Value == StringDecoder.DecryptString3(871139988))
                {
                    // SkipNodes moves six nodes forward to the node whose Value is the payload.
                    // Each version entry found updates serverVersion and runs the comparison
                    // again, so the last one wins.
                    SkipNodes(reader);
                    serverVersion = reader.Value;
                    CompareVersions();
                    continue;
                }
                if (reader.Value == StringDecoder.ResolveCachedString(1265196693))
                {
                    SkipNodes(reader);
                    // The error text is stored after a decoded substring is replaced with another
                    // one.
                    errorMessage = reader.Value.Replace(StringDecoder.DecodeString3(1596659465), StringDecoder.DecodeString(1390533497));
                }
            }
        }

        /// <summary>
        /// Six plain Reads with no checks. If the reply ends early, reader.Value reads from
        /// wherever the reader stopped.
        /// </summary>
        void SkipNodes(XmlTextReader reader)
        {
            reader.Read();
            reader.Read();
            reader.Read();
            reader.Read();
            reader.Read();
            reader.Read();
        }

        /// <summary>
        /// Sets isCurrent to false only when the local version is strictly older. A special server
        /// value, or exactly equal strings, leaves it true without any parsing.
        /// </summary>
        void CompareVersions()
        {
            isCurrent = true;
            if (serverVersion == StringDecoder.DecodeString4(978986909))
            {
                return;
            }
            if (currentVersion == serverVersion)
            {
                return;
            }

            int i;
            // Versions are compared as up to four numbers split on dots. Parts past the fourth are
            // ignored, and missing or non-numeric parts count as 0.
            int[] serverNumbers = new int[0x4];

            string[] serverParts = serverVersion.Split('.');
            for (i = 0; i < serverParts.Length && i < serverNumbers.Length; i++)
            {
                try
                {
                    serverNumbers[i] = Convert.ToInt32(serverParts[i]);
                }
                catch
                {
                }
            }

            int[] localNumbers = new int[0x4];
            string[] localParts = currentVersion.Split('.');
            for (i = 0; i < localParts.Length && i < localNumbers.Length; i++)
            {
                try
                {
                    localNumbers[i] = Convert.ToInt32(localParts[i]);
                }
                catch
                {
                }
            }

            for (i = 0; i < serverNumbers.Length && i < localNumbers.Length; i++)
            {
                if (localNumbers[i] > serverNumbers[i])
                {
                    return;
                }
                if (localNumbers[i] < serverNumbers[i])
                {
                    isCurrent = false;
                    return;
                }
            }
        }
    }
}
