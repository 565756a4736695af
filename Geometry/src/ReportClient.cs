/*
 * Asks a remote SOAP endpoint for the current version that matches an instance id and compares it
 * with the version the caller is running. When versionOk stays false, it posts a second SOAP
 * request and keeps the text reply. SendReport drives the flow: it stores the id and running
 * version in fields, QueryVersion sends the version request, and ParseResponse fills
 * currentVersion or errorMessage and calls CompareVersions, which sets versionOk. Both request
 * methods share the same optional proxy setup and retry once on any exception. All state lives in
 * instance fields, so the getters only mean something after SendReport has run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace Geometry
{
	public class ReportClient
	{
		/// <summary>
		/// Starts as a decoded constant set by the constructor, then holds the last exception
		/// message or the Error text taken from a reply.
		/// </summary>
		private string errorMessage;

		private string instanceId;

		private string currentVersion;

		/// <summary>
		/// Once ParseResponse sets this, it is never cleared. Every later element in that parse,
		/// and in later parses on the same instance, is skipped.
		/// </summary>
		private bool markerFound;

		private string runningVersion;

		private string responseBody;

		/// <summary>
		/// Only CompareVersions writes this and SendReport does not reset it. A reply that carries
		/// no version keeps false on a new instance, or keeps the value left by an earlier call.
		/// </summary>
		private bool versionOk;

		[SecuritySafeCritical]
		static ReportClient()
		{
			Bootstrap.EnsureInitialized();
		}

		public ReportClient()
		{
			this.errorMessage = StringDecoder.Decode(1825513560);
		}

		public string GetResponseBody()
		{
			return this.responseBody;
		}

		public string GetCurrentVersion()
		{
			return this.currentVersion;
		}

		/// <summary>
		/// Returns versionOk as it is: true when the running version is equal to or newer than the
		/// server's, or when the server answered "(online version)".
		/// </summary>
		public bool IsUpdateAvailable()
		{
			return this.versionOk;
		}

		public bool SendReport(int id, string version)
		{
			bool querySucceeded;
			// These fields must be set before QueryVersion, because WriteVersionRequest reads
			// instanceId and CompareVersions reads runningVersion. Clearing currentVersion stops
			// an earlier value from reaching the report request when the reply has no version.
			this.runningVersion = version;
			this.instanceId = id.ToString();
			this.currentVersion = "";
			querySucceeded = this.QueryVersion("http://www.versionservice.example/api/getCurrentPririTraVersionForRunningInstance.gg", false);
			// The download runs only when the query succeeded and versionOk is false. The return
			// value reflects only the version query, not the download.
			if (querySucceeded && !this.IsUpdateAvailable())
			{
				this.responseBody = this.DownloadText(StringDecoder.DecodeString3(1419167420), false);
			}
			return querySucceeded;
		}

		/// <summary>
		/// Posts the SOAP 1.2 body built by WriteReportRequest and returns the whole reply as text.
		/// On any exception it saves the message and calls itself once with retry set. If that
		/// second try fails, it logs the error and returns a decoded constant instead of throwing.
		/// </summary>
		public string DownloadText(string url, bool retry = false)
		{
			string str;
			try
			{
				PririTra.Script.Line.GetDefaultWebProxy(591, 556).Credentials = DpiYReader.GetDefaultCredentials(210, 184);
				HttpWebRequest request = (HttpWebRequest)DrillPath.CreateWebRequest(url, 787, 809);
				ParticleSystem.SetRequestMethod(request, "POST", 847, 843);
				SlopedProfile.SetContentType(request, "application/soap+xml; charset=utf-8", 823, 790);
				if (retry)
				{
					// Only the retry turns off Expect: 100-continue on the service point, so the
					// second attempt sends its body without waiting for a 100 reply.
					SplineCurve2.SetExpect100Continue(TextOverlay.GetServicePoint(request, 951, 1019), false, 520, 570);
				}
				if (FontFactory.Api.GetBoolSetting(StringDecoder.ResolveString3(1195819845), false))
				{
					string address = FontFactory.Api.GetStringSetting("HTTP_PROXY", StringDecoder.DecodeString2(673209530));
					// A proxy is applied only when the boolean setting is on and the HTTP_PROXY
					// address passes the MatchesName check against an empty string.
					if (Drill2.MatchesName(address, "", 186, 157))
					{
						WebProxy proxy = new WebProxy(address, true);
						// The setting is compared with the same value that is passed as its
						// default. On a match the proxy uses default credentials and bypasses
						// local addresses. Otherwise it uses the HTTP_PROXY_USERNAME and
						// HTTP_PROXY_PASSWORD settings, which fall back to empty strings.
						if (MeshBuilder.StringEquals(FontFactory.Api.GetStringSetting(StringDecoder.DecodeString2(673209411), StringDecoder.DecodeString(1266591437)), StringDecoder.DecodeString(1266591437), 613, 590))
						{
							TextEditor2.SetProxyCredentials(proxy, DpiYReader.GetDefaultCredentials(676, 718), 593, 630);
							BrushFactory2.SetBypassProxyOnLocal(proxy, true, 399, 444);
							Logger.WriteLog(new object[] { StringDecoder.DecodeString4(877433945) });
						}
						else
						{
							TextEditor2.SetProxyCredentials(proxy, new NetworkCredential(FontFactory.Api.GetStringSetting("HTTP_PROXY_USERNAME", ""), FontFactory.Api.GetStringSetting("HTTP_PROXY_PASSWORD", "")), 273, 310);
							Logger.WriteLog(new object[] { StringDecoder.ResolveString(1296867309) });
						}
						Converter.SetProxy(request, proxy, 34, 125);
						Logger.WriteLog(new object[] { CuboidModel.Concat(StringDecoder.ResolveString3(1195819844), address, 686, 709) });
					}
				}
				// The body has to be written and its stream closed before GetResponse sends the
				// request.
				this.WriteReportRequest(request);
				WebResponse webResponse = request.GetResponse();
				Stream responseStream = webResponse.GetResponseStream();
				StreamReader streamReader = new StreamReader(responseStream);
				string end = streamReader.ReadToEnd();
				streamReader.Close();
				responseStream.Dispose();
				str = end;
			}
			catch (Exception exception)
			{
				this.errorMessage = exception.Message;
				if (!retry)
				{
					// Recursion depth is at most two, because the nested call passes retry as true
					// and ends in the else branch if it fails.
					str = this.DownloadText(url, true);
				}
				else
				{
					Logger.WriteLog(new object[] { StringDecoder.ResolveString3(1195819847) + exception.Message });
					str = StringDecoder.DecryptString(65597238);
				}
			}
			return str;
		}

		/// <summary>
		/// Uses the same request and proxy setup as DownloadText but with a text/xml content type.
		/// The reply is parsed into fields instead of being returned. Parse errors are caught too,
		/// so a bad reply also triggers the one retry.
		/// </summary>
		private bool QueryVersion(string url, bool retry = false)
		{
			bool succeeded;
			try
			{
				PririTra.Script.Line.GetDefaultWebProxy(216, 187).Credentials = DpiYReader.GetDefaultCredentials(741, 655);
				HttpWebRequest request = (HttpWebRequest)DrillPath.CreateWebRequest(url, 355, 345);
				ParticleSystem.SetRequestMethod(request, "POST", 494, 490);
				SlopedProfile.SetContentType(request, "text/xml; charset=utf-8", 140, 173);
				if (retry)
				{
					SplineCurve2.SetExpect100Continue(TextOverlay.GetServicePoint(request, 655, 707), false, 897, 947);
				}
				if (FontFactory.Api.GetBoolSetting(StringDecoder.DecodeString(1266591693), false))
				{
					string address = FontFactory.Api.GetStringSetting("HTTP_PROXY", StringDecoder.ResolveString2(2082973737));
					if (Drill2.MatchesName(address, "", 1016, 991))
					{
						WebProxy proxy = new WebProxy(address, true);
						if (MeshBuilder.StringEquals(FontFactory.Api.GetStringSetting(StringDecoder.ResolveString2(2082973894), StringDecoder.DecodeString4(877434034)), StringDecoder.DecodeString4(877434034), 869, 846))
						{
							TextEditor2.SetProxyCredentials(proxy, DpiYReader.GetDefaultCredentials(988, 950), 390, 417);
							BrushFactory2.SetBypassProxyOnLocal(proxy, true, 785, 802);
							Logger.WriteLog(new object[] { StringDecoder.Decode(1825513807) });
						}
						else
						{
							TextEditor2.SetProxyCredentials(proxy, new NetworkCredential(FontFactory.Api.GetStringSetting("HTTP_PROXY_USERNAME", ""), FontFactory.Api.GetStringSetting("HTTP_PROXY_PASSWORD", "")), 330, 365);
							Logger.WriteLog(new object[] { StringDecoder.ResolveString3(1195819849) });
						}
						Converter.SetProxy(request, proxy, 23, 72);
						Logger.WriteLog(new object[] { CuboidModel.Concat(StringDecoder.DecodeString(1266591692), address, 1021, 918) });
					}
				}
				this.WriteVersionRequest(request);
				WebResponse webResponse = request.GetResponse();
				Stream responseStream = webResponse.GetResponseStream();
				this.ParseResponse(responseStream);
				responseStream.Dispose();
				succeeded = true;
			}
			catch (Exception exception)
			{
				this.errorMessage = exception.Message;
				if (!retry)
				{
					succeeded = this.QueryVersion(url, true);
				}
				else
				{
					Logger.WriteLog(new object[] { StringDecoder.Decode(1825513806) + exception.Message });
					// False is returned only after both attempts have thrown.
					succeeded = false;
				}
			}
			return succeeded;
		}

		/// <summary>
		/// Writes a SOAP 1.1 envelope whose item element carries instanceId. Header is opened and
		/// not closed before Body, so Body and the method element sit inside it. The four
		/// WriteEndElement calls close the method, Body, Header and Envelope elements in that
		/// order.
		/// </summary>
		private void WriteVersionRequest(HttpWebRequest request)
		{
			Stream requestStream = QuadMesh.OpenRequestStream(request, 931, 987);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(requestStream, RibbonMeshBuilder.GetAsciiEncoding(729, 702));
			try
			{
				OutlinePanel.WriteDocumentStart(xmlTextWriter, 0, 3);
				PolylineShape.WriteElementStart(xmlTextWriter, "soapenv:Envelope", 132, 219);
				ListElement.WriteEntry(xmlTextWriter, "xmlns:soapenv", "http://schemas.xmlsoap.org/soap/envelope/", 198, 212);
				PolylineShape.WriteElementStart(xmlTextWriter, "soapenv:Header", 646, 729);
				PolylineShape.WriteElementStart(xmlTextWriter, "soapenv:Body", 966, 921);
				PolylineShape.WriteElementStart(xmlTextWriter, "getCurrentPririTraVersionForRunningInstance", 994, 957);
				xmlTextWriter.WriteElementString("item", this.instanceId);
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
			}
			finally
			{
				// Disposing the XmlTextWriter also closes the request stream it wraps, which
				// finishes the body before GetResponse.
				if (xmlTextWriter != null)
				{
					((IDisposable)xmlTextWriter).Dispose();
				}
			}
		}

		/// <summary>
		/// Builds the second request from instanceId, the currentVersion filled by the version
		/// query, and runningVersion under a self element. It must therefore run after
		/// QueryVersion. Where each element nests depends on the writer's open-element stack, as
		/// changed by the CloseXmlElement calls.
		/// </summary>
		private void WriteReportRequest(HttpWebRequest request)
		{
			Stream requestStream = QuadMesh.OpenRequestStream(request, 896, 1016);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(requestStream, RibbonMeshBuilder.GetAsciiEncoding(321, 294));
			try
			{
				OutlinePanel.WriteDocumentStart(xmlTextWriter, 695, 692);
				PolylineShape.WriteElementStart(xmlTextWriter, "soap12:Envelope", 703, 736);
				ListElement.WriteEntry(xmlTextWriter, StringDecoder.DecodeString(1266591691), StringDecoder.DecodeString2(673209789), 683, 697);
				PolylineShape.WriteElementStart(xmlTextWriter, "soap12:Header", 719, 656);
				PolylineShape.WriteElementStart(xmlTextWriter, "soap12:Body", 597, 522);
				PolylineShape.WriteElementStart(xmlTextWriter, "getCurrentPririTraVersionForRunningInstance", 166, 249);
				ListElement.WriteEntry(xmlTextWriter, "item", this.instanceId, 447, 429);
				ScriptEditorWindow3.CloseXmlElement(xmlTextWriter, 87, 15);
				ScriptEditorWindow3.CloseXmlElement(xmlTextWriter, 762, 674);
				PolylineShape.WriteElementStart(xmlTextWriter, StringDecoder.ResolveString(1296867314), 386, 477);
				PolylineShape.WriteElementStart(xmlTextWriter, StringDecoder.ResolveString3(1195819853), 380, 291);
				xmlTextWriter.WriteElementString(StringDecoder.DecodeString(1266591690), this.currentVersion);
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("soap12:Body");
				xmlTextWriter.WriteStartElement("getCurrentPririTraVersionForRunningInstanceResponse");
				xmlTextWriter.WriteElementString("self", this.runningVersion);
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
			}
			finally
			{
				if (xmlTextWriter != null)
				{
					((IDisposable)xmlTextWriter).Dispose();
				}
			}
		}

		/// <summary>
		/// DTDs are ignored and no resolver is set, so the reply cannot make the reader load
		/// external resources.
		/// </summary>
		private void ParseResponse(Stream stream)
		{
			XmlTextReader xmlTextReader = new XmlTextReader(stream);
			xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
			xmlTextReader.XmlResolver = null;
			while (xmlTextReader.Read())
			{
				if (xmlTextReader.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				if (MeshBuilder.StringEquals(ControlFocusHelper.GetNodeName(xmlTextReader, 112, 97), StringDecoder.DecryptString(65596964), 49, 26))
				{
					this.markerFound = true;
				}
				if (this.markerFound)
				{
					continue;
				}
				if (!MeshBuilder.StringEquals(ControlFocusHelper.GetNodeName(xmlTextReader, 111, 126), "getCurrentPririTraVersionForRunningInstanceResponse", 404, 447))
				{
					continue;
				}
				// Advances two nodes past the response element and compares the value reached
				// there with a decoded constant or with "Error" to pick a branch.
				SectionModel.ReadNext(xmlTextReader, 355, 349);
				SectionModel.ReadNext(xmlTextReader, 916, 938);
				if (MeshBuilder.StringEquals(GridRenderer.ReadXmlValue(xmlTextReader, 764, 679), StringDecoder.Decode(1825513805), 441, 402))
				{
					this.SkipNodes(xmlTextReader);
					this.currentVersion = xmlTextReader.Value;
					this.CompareVersions();
				}
				else if (xmlTextReader.Value == "Error")
				{
					this.SkipNodes(xmlTextReader);
					// The reader has already decoded one level of escaping, so text sent as
					// "&amp;amp;" arrives as "&amp;" and becomes "&" here.
					this.errorMessage = xmlTextReader.Value.Replace("&amp;", "&");
				}
			}
		}

		/// <summary>
		/// Moves forward six nodes: three through ReadNext and three through Read. This leaves the
		/// reader on the node whose Value the caller reads. XmlTextReader reports whitespace nodes
		/// by default, so any change in the reply's layout shifts that position.
		/// </summary>
		private void SkipNodes(XmlTextReader reader)
		{
			SectionModel.ReadNext(reader, 603, 613);
			SectionModel.ReadNext(reader, 840, 886);
			SectionModel.ReadNext(reader, 192, 254);
			reader.Read();
			reader.Read();
			reader.Read();
		}

		/// <summary>
		/// Sets versionOk to true and clears it only when a numeric part of the running version is
		/// lower than the server's.
		/// </summary>
		private void CompareVersions()
		{
			this.versionOk = true;
			if (MeshBuilder.StringEquals(this.currentVersion, "(online version)", 139, 160))
			{
				return;
			}
			if (MeshBuilder.StringEquals(this.runningVersion, this.currentVersion, 388, 431))
			{
				return;
			}
			// Parts that are missing or fail to parse stay 0, and any parts past the fourth are
			// ignored. For example, "1.2.3.4.5" and "1.2.3.4.9" compare as equal.
			int[] serverVersionElements = new int[4];
			string[] serverParts = ShapeState.SplitText(this.currentVersion, new char[] { '.' }, 52, 82);
			for (int i = 0; i < serverParts.Length && i < serverVersionElements.Length; i++)
			{
				try
				{
					serverVersionElements[i] = AssimpModel.ParseIntValue(serverParts[i], 124, 67);
				}
				catch
				{
				}
			}
			int[] clientVersionElements = new int[4];
			string[] clientParts = ShapeState.SplitText(this.runningVersion, new char[] { '.' }, 350, 312);
			for (int j = 0; j < clientParts.Length && j < clientVersionElements.Length; j++)
			{
				try
				{
					clientVersionElements[j] = AssimpModel.ParseIntValue(clientParts[j], 634, 581);
				}
				catch
				{
				}
			}
			for (int partIndex = 0; partIndex < serverVersionElements.Length && partIndex < clientVersionElements.Length; partIndex++)
			{
				if (clientVersionElements[partIndex] < serverVersionElements[partIndex])
				{
					this.versionOk = false;
					return;
				}
				if (clientVersionElements[partIndex] > serverVersionElements[partIndex])
				{
					return;
				}
			}
		}

		/// <summary>
		/// key1 and key2 are not read here or in the wrappers below; each one just forwards a
		/// single call or property access.
		/// </summary>
		internal static Process StartProcess(string fileName, int key1, int key2)
		{
			return Process.Start(fileName);
		}

		internal static void SetLargeChange(RangeBase range, double value, int key1, int key2)
		{
			range.LargeChange = value;
		}

		internal static double GetLargeChange(RangeBase range, int key1, int key2)
		{
			return range.LargeChange;
		}

		internal static void AddDragOverHandler(UIElement element, DragEventHandler handler, int key1, int key2)
		{
			element.DragOver += handler;
		}
	}
}
