/*
 * Talks to a remote server over HTTP with hand-built XML bodies. Initialize must run first: it
 * stores the local version and product id that both request writers read. It then posts a version
 * request, and the parsed response fills serverVersion and statusMessage and sets upToDate through
 * CompareVersions. When that post succeeds but the result is not up to date, it posts a second
 * request carrying both versions and keeps the reply text as the payload. Both senders share the
 * same optional proxy setup and a single retry with Expect100Continue turned off.
 */
namespace Geometry
{
	public class RemoteSettingsClient
	{
		private string statusMessage;
		private string productId;
		private string serverVersion;
		/// <summary>
		/// Once a fault element has been seen, this stays true for the life of the object, so
		/// ReadVersionResponse skips every later element, including in later responses.
		/// </summary>
		private bool faultReceived;
		private string localVersion;
		private string payload;
		/// <summary>
		/// Starts false and is set only by CompareVersions, so a response without a version element
		/// leaves it false and triggers the payload download.
		/// </summary>
		private bool upToDate;

		public RemoteSettingsClient()
		{
			statusMessage = StringDecoder.DecryptString(1890623625);
		}
		/// <summary>
		/// Returns the result of the version post. The payload is fetched only when that post
		/// succeeded and upToDate is false, either because the server is newer or because no
		/// version was parsed.
		/// </summary>
		public bool Initialize(int id, string version)
		{
			localVersion = version;
			productId = id.ToString();
			// Resets serverVersion before the post, so a stale value from an earlier call is not
			// reused.
			serverVersion = StringDecoder.DecodeString6(224054228);
			var d = PostVersionRequest(StringDecoder.Decrypt(957506339));
			if(d && !IsLoaded())
			{
				payload = DownloadText(StringDecoder.DecodeString2(1906432628));
			}
			return d;
		}
		public string GetPayload()
		{
			return payload;
		}
		public string GetServerPath()
		{
			return serverVersion;
		}
		public bool IsLoaded()
		{
			return upToDate;
		}
		/// <summary>
		/// Posts the download body built from productId, serverVersion and localVersion, and
		/// returns the whole response text. Any exception triggers one retry; if the retry also
		/// fails, it returns a fixed fallback string instead of throwing.
		/// </summary>
		public string DownloadText(string url, bool retry = false)
		{
			try
			{
				System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
				var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				request.Method = StringDecoder.Decrypt(957506338);
				request.ContentType = StringDecoder.DecodeString4(1467999031);
				// Only the retry disables Expect100Continue, so the second attempt sends its body
				// without waiting for a 100 response.
				if(retry)
				{
					request.ServicePoint.Expect100Continue = false;
				}
				// The proxy is used only when this setting is on and the configured address
				// differs from the compared value. Otherwise the request keeps the default proxy,
				// whose credentials were set just above.
				if(SettingsStore2.FieldAccessor.GetBoolean(StringDecoder.DecodeString4(1467999030), false))
				{
					string proxyAddress = SettingsStore2.FieldAccessor.GetText(StringDecoder.DecryptString2(687115316), StringDecoder.DecodeString3(1540053451));
					if(proxyAddress != StringDecoder.DecodeString6(224054228))
					{
						var proxy = new System.Net.WebProxy(proxyAddress, true);
						// If the credential setting still equals its own default, the proxy uses
						// the process's default credentials. Otherwise it builds a
						// NetworkCredential from two further settings.
						if(SettingsStore2.FieldAccessor.GetText(StringDecoder.DecodeString3(1540053298), StringDecoder.DecryptString2(687115555)) == StringDecoder.DecryptString2(687115555))
						{
							proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
							proxy.UseDefaultCredentials = true;
							Logger2.WriteLog(new object[] { StringDecoder.ResolveString(1017064515) });
						}
						else
						{
							proxy.Credentials = new System.Net.NetworkCredential(SettingsStore2.FieldAccessor.GetText(StringDecoder.DecryptString(1890623883), StringDecoder.DecodeString6(224054228)), SettingsStore2.FieldAccessor.GetText(StringDecoder.DecryptString(1890623880), StringDecoder.DecodeString6(224054228)));
							Logger2.WriteLog(new object[] { StringDecoder.Decrypt(957506333) });
						}
						request.Proxy = proxy;
						Logger2.WriteLog(new object[] { StringDecoder.DecodeString4(1467999029) + proxyAddress });
					}
				}
				WriteDownloadRequest(request);
				var response = request.GetResponse();
				var responseStream = response.GetResponseStream();
				using(var reader = new System.IO.StreamReader(responseStream))
				{
					var text = reader.ReadToEnd();
					reader.Close();
					responseStream.Dispose();
					return text;
				}
			}
			catch(System.Exception ex)
			{
				statusMessage = ex.Message;
				// Recursion is bounded: the nested call passes retry true, so at most two attempts
				// are made and the exception message is logged only after the second.
				if(retry == false)
				{
					return DownloadText(url, true);
				}
				Logger2.WriteLog(new object[] { StringDecoder.DecodeString4(1467999028) + ex.Message });
			}
			return StringDecoder.DecodeString5(1434660460);
		}
		/// <summary>
		/// Same transport and retry logic as DownloadText, but it parses the reply into fields
		/// instead of returning it. It returns true only when sending and parsing both finish
		/// without an exception.
		/// </summary>
		private bool PostVersionRequest(string url, bool retry = false)
		{
			try
			{
				System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
				var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				request.Method = StringDecoder.DecodeString4(1467999027);
				request.ContentType = StringDecoder.DecryptString2(687115319);
				if(retry)
				{
					request.ServicePoint.Expect100Continue = false;
				}
				if(SettingsStore2.FieldAccessor.GetBoolean(StringDecoder.DecryptString2(687115318), false))
				{
					string proxyAddress = SettingsStore2.FieldAccessor.GetText(StringDecoder.ResolveString(1017064514), StringDecoder.DecodeString(540082149));
					if(proxyAddress != StringDecoder.Decrypt(957506102))
					{
						var proxy = new System.Net.WebProxy(proxyAddress, true);
						if(SettingsStore2.FieldAccessor.GetText(StringDecoder.DecodeString(540081894), StringDecoder.ResolveString(1017064632)) == StringDecoder.ResolveString(1017064632))
						{
							proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
							proxy.UseDefaultCredentials = true;
							Logger2.WriteLog(new object[] { StringDecoder.DecryptString(1890623881) });
						}
						else
						{
							proxy.Credentials = new System.Net.NetworkCredential(SettingsStore2.FieldAccessor.GetText(StringDecoder.DecodeString2(1906432631), StringDecoder.Decrypt(957506102)), SettingsStore2.FieldAccessor.GetText(StringDecoder.DecodeString2(1906432630), StringDecoder.Decrypt(957506102)));
							Logger2.WriteLog(new object[] { StringDecoder.DecodeString4(1467999026) });
						}
						request.Proxy = proxy;
						Logger2.WriteLog(new object[] { StringDecoder.DecryptString2(687115273) + proxyAddress });
					}
				}
				WriteVersionRequest(request);
				var response = request.GetResponse();
				var responseStream = response.GetResponseStream();
				ReadVersionResponse(responseStream);
				responseStream.Dispose();
				return true;
			}
			catch(System.Exception ex)
			{
				statusMessage = ex.Message;
				if(retry == false)
				{
					return PostVersionRequest(url, true);
				}
				Logger2.WriteLog(new object[] { StringDecoder.DecryptString(1890623878) + ex.Message });
				return false;
			}
		}
		/// <summary>
		/// Builds the XML body: a root element holding a value written by PanelSettings and three
		/// nested elements around the product id. Disposing the writer flushes the body before
		/// GetResponse is called.
		/// </summary>
		private void WriteVersionRequest(System.Net.HttpWebRequest request)
		{
			System.IO.Stream stream = request.GetRequestStream();
			using(System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement(StringDecoder.Decrypt(957506332));
				PanelSettings.WriteXmlValue(writer, StringDecoder.DecodeString4(1467999025), StringDecoder.DecodeString5(1434660718), 349, 354);
				writer.WriteStartElement(StringDecoder.DecodeString3(1540053299));
				writer.WriteStartElement(StringDecoder.DecodeString(540081893));
				writer.WriteStartElement(StringDecoder.DecodeString6(224053975));
				writer.WriteElementString(StringDecoder.Decrypt(957506089), productId);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes three sibling groups under one root: the product id, the server version from the
		/// earlier response, and the local version. Both versions must already be set, so this only
		/// makes sense after PostVersionRequest.
		/// </summary>
		private void WriteDownloadRequest(System.Net.HttpWebRequest request)
		{
			System.IO.Stream stream = request.GetRequestStream();
			using(System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement(StringDecoder.DecodeString4(1467999024));
				PanelSettings.WriteXmlValue(writer, StringDecoder.DecryptString2(687115272), StringDecoder.DecodeString3(1540053196), 301, 274);
				writer.WriteStartElement(StringDecoder.DecodeString(540081892));
				writer.WriteStartElement(StringDecoder.DecodeString6(224053974));
				writer.WriteStartElement(StringDecoder.Decrypt(957506335));
				PanelSettings.WriteXmlValue(writer, StringDecoder.DecodeString4(1467999023), productId, 1003, 980);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteStartElement(StringDecoder.Decrypt(957506334));
				writer.WriteStartElement(StringDecoder.DecodeString4(1467999022));
				writer.WriteElementString(StringDecoder.DecryptString2(687115275), serverVersion);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteStartElement(StringDecoder.DecodeString4(1467999021));
				writer.WriteStartElement(StringDecoder.DecryptString2(687115274));
				writer.WriteElementString(StringDecoder.ResolveString(1017064517), localVersion);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Walks elements in document order. A matching element name is followed by a key, and the
		/// key decides whether the value after it becomes serverVersion or a cleaned status
		/// message.
		/// </summary>
		private void ReadVersionResponse(System.IO.Stream stream)
		{
			var reader = new System.Xml.XmlTextReader(stream);
			// Setting the resolver to null stops the reader from fetching external DTDs or
			// entities named in the response.
			reader.XmlResolver = null;
			while(reader.Read())
			{
				if(reader.NodeType != System.Xml.XmlNodeType.Element)
				{
					continue;
				}
				if(reader.LocalName == StringDecoder.DecodeString5(1434660719))
				{
					faultReceived = true;
				}
				if(faultReceived)
				{
					continue;
				}
				if(reader.LocalName == StringDecoder.DecryptString2(687115274))
				{
					// The two reads move from the element to its key's text node. This depends on
					// the response having exactly that node layout; extra whitespace nodes would
					// shift the position.
					reader.Read();
					reader.Read();
					if(reader.Value == StringDecoder.DecryptString(1890623879))
					{
						SkipToValue(reader);
						serverVersion = reader.Value;
						CompareVersions();
					}
					else if(reader.Value == StringDecoder.DecodeString6(224053973))
					{
						SkipToValue(reader);
						statusMessage = reader.Value.Replace(StringDecoder.DecodeString2(1906432625), StringDecoder.Decrypt(957506329));
					}
				}
			}
		}
		/// <summary>
		/// Advances a fixed six nodes from the key to its value. Like the two reads above, it
		/// silently reads the wrong node if the response structure differs.
		/// </summary>
		private void SkipToValue(System.Xml.XmlTextReader reader)
		{
			reader.Read();
			reader.Read();
			reader.Read();
			reader.Read();
			reader.Read();
			reader.Read();
		}

		/// <summary>
		/// Marks upToDate true unless the local version is strictly lower. An equal string or the
		/// special server value returns immediately.
		/// </summary>
		private void CompareVersions()
		{
			upToDate = true;
			if(serverVersion == StringDecoder.DecodeString4(1467998781))
			{
				return;
			}
			if(localVersion == serverVersion)
			{
				return;
			}
			// Reads up to four dot-separated parts; missing or non-numeric parts stay 0. For
			// example, "1.2.x" becomes [1,2,0,0].
			var server = new int[4];
			var serverParts = serverVersion.Split('.');
			for(int i = 0; i < serverParts.Length && i < server.Length; i++)
			{
				try
				{
					server[i] = System.Convert.ToInt32(serverParts[i]);
				}
				catch
				{
				}
			}
			var local = new int[4];
			var localParts = localVersion.Split('.');
			for(int i = 0; i < localParts.Length && i < local.Length; i++)
			{
				try
				{
					local[i] = System.Convert.ToInt32(localParts[i]);
				}
				catch
				{
				}
			}
			for(int i = 0; i < server.Length && i < local.Length; i++)
			{
				if(local[i] > server[i])
				{
					return;
				}
				if(local[i] < server[i])
				{
					upToDate = false;
					return;
				}
			}
		}
	}
}
