using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

using Forms = System.Windows.Forms;

namespace Geometry
{
    // --------------------------------------------------------------------

    public class ValueStore : IPathElement, ItemNode
    {
        private List<string> m_Names;
        private List<object> m_Values;

        // --------------------------------------------------------------------

        public ValueStore()
        {
            m_Names  = new List<string>();
            m_Values = new List<object>();
        }

        // --------------------------------------------------------------------

        public List<string> GetNames()
        {
            return m_Names;
        }

        // --------------------------------------------------------------------

        public List<object> GetValues()
        {
            return m_Values;
        }

        // --------------------------------------------------------------------

        public bool SetValue(int Index, object Value)
        {
            m_Values[Index] = Value;
            return false;
        }

        // --------------------------------------------------------------------

        public object GetValue(int Index)
        {
            return m_Values[Index];
        }

        // --------------------------------------------------------------------

        public string GetName(int Index)
        {
            return m_Names[Index];
        }

        // --------------------------------------------------------------------

        public int GetCount()
        {
            return m_Values.Count;
        }

        // --------------------------------------------------------------------

        public bool HasChanges()
        {
            return false;
        }

        // --------------------------------------------------------------------

        public System.Windows.Media.FontFamily GetFontFamily(int Index)
        {
            return null;
        }

        // --------------------------------------------------------------------

        public int[] GetHiddenIndices()
        {
            return new int[0];
        }

        // --------------------------------------------------------------------

        public int[] GetSelectedIndices()
        {
            return new int[0];
        }

        // --------------------------------------------------------------------

        internal static double GetLeft(System.Windows.Window Window, int Key1, int Key2)
        {
            return Window.Left;
        }

        // --------------------------------------------------------------------

        internal static void ClearItems(System.Windows.Controls.ItemCollection Items, int Key1, int Key2)
        {
            Items.Clear();
        }

        // --------------------------------------------------------------------

        internal static void ApplyDefaultCredentials(WebProxy MyProxy, bool UseDefault, int Key1, int Key2)
        {
            MyProxy.UseDefaultCredentials = UseDefault;
        }

        // --------------------------------------------------------------------

        internal static void StartTimer(System.Windows.Threading.DispatcherTimer Timer, int Key1, int Key2)
        {
            Timer.Start();
        }

        // --------------------------------------------------------------------

        string IFontProvider.GetLabel(int index) { return this.GetName(index); }
        bool IFontProvider.IsModified() { return this.HasChanges(); }
        int[] IFontProvider.GetIndexList() { return this.GetHiddenIndices(); }
        int[] IFontProvider.FormatHelper() { return this.GetSelectedIndices(); }
    }

    // --------------------------------------------------------------------

    public class ConfigSyncClient
    {
        private bool   m_Succeeded;
        private string m_ErrorMessage;
        private string m_Key;
        private string m_User;
        private string m_ClientName;
        private string m_ClientKey;
        private string m_SessionName;
        private bool   m_Warned;
        private bool   m_UserConfirmed;
        private bool   m_KeyConfirmed;
        private bool   m_RefreshRequested;

        // --------------------------------------------------------------------

        public ConfigSyncClient(string ClientName, string ClientKey)
        {
            m_Succeeded      = false;
            m_ErrorMessage   = StringDecoder.DecodeString4(1467998781);

            m_ClientName     = ClientName;
            m_ClientKey      = ClientKey;
        }

        // --------------------------------------------------------------------

        public bool Connect(string User, string Key)
        {
            m_User   = User;
            m_Key    = Key;
            m_Warned = false;

            return PostData(StringDecoder.Decrypt(957506339), false);
        }

        // --------------------------------------------------------------------

        public bool IsSucceeded()
        {
            return m_Succeeded;
        }

        // --------------------------------------------------------------------

        public string GetErrorMessage()
        {
            return m_ErrorMessage;
        }

        // --------------------------------------------------------------------

        public string GetSessionName()
        {
            return m_SessionName;
        }

        // --------------------------------------------------------------------

        public bool IsWarned()
        {
            return m_Warned;
        }

        // --------------------------------------------------------------------

        public void RequestRefresh()
        {
            m_RefreshRequested = true;
        }

        // --------------------------------------------------------------------
        //  PRIVATE METHODS
        // --------------------------------------------------------------------

        private bool PostData(string Url, bool Retry = false)
        {
            HttpWebRequest  wRequest;
            WebProxy        MyProxy;
            string          ProxyAddress;
            WebResponse     wResponse;
            Stream          strResponse;

            try
            {
                PririTra.Script.Polygon3D.GetDefaultProxy(570, 539).Credentials = SubmitEventArgs.GetDefaultCredentials(939, 979);
                wRequest = (HttpWebRequest)PositionComparer.CreateRequest(Url, 78, 58);
                AnimatedPanel.ConfigureRequest(wRequest, StringDecoder.DecryptString2(687115424), 652, 732);
                AnimatedPanel.ConfigureRequest(wRequest, StringDecoder.ResolveString(1017064926), 118, 39);

                if (Retry == true)
                {
                    TracePoint.SetExpect100Continue(ExtrudedSolid.GetServicePoint(wRequest, 913, 954), false, 577, 593);
                }

                if (SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064897), false))
                {
                    ProxyAddress = SettingsStore2.FieldAccessor.GetString(StringDecoder.DecryptString(1890623765), StringDecoder.DecodeString6(224054228));

                    if (Gauge.NotEquals(ProxyAddress, StringDecoder.DecodeString4(1467998781), 519, 623))
                    {
                        MyProxy = new WebProxy(ProxyAddress, true);

                        if (ArcSegment.StringsEqual(SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString6(224053892), StringDecoder.DecryptString(1890623625)), StringDecoder.DecryptString(1890623625), 58, 72))
                        {
                            ColorPickerControl.SetProxyCredentials(MyProxy, SubmitEventArgs.GetDefaultCredentials(483, 411), 660, 707);
                            ValueStore.ApplyDefaultCredentials(MyProxy, true, 497, 430);
                            Logger2.Log(new object[] { StringDecoder.DecodeString2(1906432978) });
                        }
                        else
                        {
                            ColorPickerControl.SetProxyCredentials(MyProxy, new NetworkCredential(SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString5(1434660854), StringDecoder.DecodeString4(1467998781)), SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString5(1434660682), StringDecoder.DecodeString4(1467998781))), 431, 504);
                            Logger2.Log(new object[] { StringDecoder.DecryptString2(687115427) });
                        }

                        DialogHelper.SetRequestProxy(wRequest, MyProxy, 61, 36);
                        Logger2.Log(new object[] { SyntaxColorizer.ConcatStrings(StringDecoder.ResolveString(1017064896), ProxyAddress, 782, 790) });
                    }
                }

                WriteRequest(wRequest);

                wResponse   = SystemInfoCollector.GetWebResponse(wRequest, 931, 897);
                strResponse = wResponse.GetResponseStream();
                GetServerAnswer(strResponse);

                strResponse.Close();
                wResponse.Close();
            }
            catch(Exception exDown)
            {
                m_ErrorMessage = exDown.Message;
                if (Retry == false)
                {
                    return PostData(Url, true);
                }
                Logger2.Log(new object[] { StringDecoder.DecodeString4(1467999028) + exDown.Message });
                return false;
            }
            return true;
        }

        // --------------------------------------------------------------------

        private void WriteRequest(HttpWebRequest wRequest)
        {
            Stream Os = SelectionDialog.OpenRequestStream(wRequest, 96, 4);

            using (XmlTextWriter XmlRequest = new XmlTextWriter(Os, ScriptEditorWindow.GetUtf8Encoding(557, 527)))
            {
                PririTra.Script.CamScriptInterface.WriteDocumentStart(XmlRequest, 420, 469);

                ValueEditorBase.WriteElementStart(XmlRequest, StringDecoder.DecodeString4(1467999024), 590, 523);
                PanelSettings.WriteXmlValue(XmlRequest, StringDecoder.DecryptString2(687115272), m_RefreshRequested ? StringDecoder.DecryptString2(687115426) : StringDecoder.DecodeString2(1906433005), 395, 436);

                ValueEditorBase.WriteElementStart(XmlRequest, StringDecoder.ResolveString(1017064899), 354, 295);
                ValueEditorBase.WriteElementStart(XmlRequest, StringDecoder.DecryptString(1890623762), 28, 89);

                ValueEditorBase.WriteElementStart(XmlRequest, StringDecoder.DecodeString2(1906433004), 388, 449);
                PanelSettings.WriteXmlValue(XmlRequest, StringDecoder.DecodeString5(1434660449), m_ClientName, 27, 36);

                CadLoader.EndXmlElement(XmlRequest, 118, 83);
                CadLoader.EndXmlElement(XmlRequest, 795, 830);

                ValueEditorBase.WriteElementStart(XmlRequest, StringDecoder.DecodeString2(1906433007), 552, 621);
                ValueEditorBase.WriteElementStart(XmlRequest, StringDecoder.DecodeString5(1434660855), 120, 61);
                XmlRequest.WriteElementString(StringDecoder.DecodeString3(1540053153), m_ClientKey);
                XmlRequest.WriteEndElement();
                XmlRequest.WriteEndElement();

                XmlRequest.WriteStartElement(StringDecoder.DecodeString5(1434660848));
                XmlRequest.WriteStartElement(StringDecoder.DecodeString3(1540053154));
                XmlRequest.WriteElementString(StringDecoder.DecodeString(540081777), m_User);
                XmlRequest.WriteEndElement();

                XmlRequest.WriteEndElement();
                XmlRequest.WriteEndElement();
                XmlRequest.WriteEndElement();
            }
        }

        // --------------------------------------------------------------------

        private void GetServerAnswer(Stream OsAnswer)
        {
            XmlTextReader XmlToken;
            string[]      Expected;
            string[]      Received;

            m_UserConfirmed = false;
            m_KeyConfirmed  = false;

            XmlToken = new XmlTextReader(OsAnswer);

            while (XmlToken.Read())
            {
                if (ArcEdge.GetNodeType(XmlToken, 559, 561) != XmlNodeType.Element)
                {
                    continue;
                }

                if (ArcSegment.StringsEqual(PlotDocument.GetNodeName(XmlToken, 712, 710), StringDecoder.Decrypt(957506470), 277, 359))
                {
                    m_Warned = true;
                }

                if (m_Warned == true)
                {
                    continue;
                }

                if (!ArcSegment.StringsEqual(PlotDocument.GetNodeName(XmlToken, 659, 669), StringDecoder.DecodeString5(1434660855), 388, 502))
                {
                    continue;
                }

                NavigationPanel.ReadNext(XmlToken, 385, 447);
                NavigationPanel.ReadNext(XmlToken, 868, 858);

                if (ArcSegment.StringsEqual(UndoRedoHistory.ReadValue(XmlToken, 844, 822), StringDecoder.DecodeString4(1467999162), 794, 872))
                {
                    SkipNodes(XmlToken);
                    if (ArcSegment.StringsEqual(UndoRedoHistory.ReadValue(XmlToken, 477, 423), m_User, 855, 805))
                    {
                        m_UserConfirmed = true;
                    }
                }
                else if (ArcSegment.StringsEqual(UndoRedoHistory.ReadValue(XmlToken, 911, 1013), StringDecoder.Decrypt(957506482), 69, 55))
                {
                    SkipNodes(XmlToken);
                    if (ArcSegment.StringsEqual(UndoRedoHistory.ReadValue(XmlToken, 992, 922), m_Key, 716, 702))
                    {
                        m_KeyConfirmed = true;
                    }
                    else
                    {
                        Expected = PathHelper2.Split(UndoRedoHistory.ReadValue(XmlToken, 764, 646), StringDecoder.ResolveString(1017064901));
                        Received = PathHelper2.Split(UndoRedoHistory.ReadValue(XmlToken, 55, 77), StringDecoder.Decrypt(957506465));

                        if (Expected[0] == Received[0])
                        {
                            m_SessionName = Received[1];
                        }
                    }
                }
                else if (XmlToken.Value == StringDecoder.DecodeString4(1467999161))
                {
                    SkipNodes(XmlToken);
                    m_ErrorMessage = XmlToken.Value.Replace(StringDecoder.DecodeString3(1540053155), StringDecoder.DecryptString2(687115636));
                }
            }

            if (m_UserConfirmed == true && m_KeyConfirmed == true)
            {
                m_Succeeded = true;
            }
        }

        // --------------------------------------------------------------------

        private void SkipNodes(XmlTextReader XmlToken)
        {
            NavigationPanel.ReadNext(XmlToken, 88, 102);
            NavigationPanel.ReadNext(XmlToken, 358, 344);
            NavigationPanel.ReadNext(XmlToken, 553, 535);

            XmlToken.Read();
            XmlToken.Read();
            XmlToken.Read();
        }

        // --------------------------------------------------------------------

        internal static void ApplyVisibility(Forms.Control Control, int Key1, int Key2)
        {
            if ((Key2 ^ Key1) == 9)
            {
                Control.BringToFront();
            }
            else
            {
                Control.Hide();
            }
        }

        // --------------------------------------------------------------------

        internal static bool IsRectEmpty(ref System.Windows.Rect Rect, int Key1, int Key2)
        {
            return Rect.IsEmpty;
        }

        // --------------------------------------------------------------------

        internal static System.Windows.Media.Media3D.Vector3D AddVectors(System.Windows.Media.Media3D.Vector3D First, System.Windows.Media.Media3D.Vector3D Second, int Key1, int Key2)
        {
            return First + Second;
        }

        // --------------------------------------------------------------------

        internal static double GetGridLengthValue(ref System.Windows.GridLength Length, int Key1, int Key2)
        {
            return Length.Value;
        }

        // --------------------------------------------------------------------
    }
}
