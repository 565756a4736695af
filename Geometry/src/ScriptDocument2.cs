/*
 * Wraps a script file on disk as an editable, scriptable document. Reload compares the file's
 * write time, rereads and executes the source in the given PythonScript, then instantiates a type
 * named after the file, retrying with altered spellings of that name. After loading, the other
 * methods call named members on that instance, convert the results to bools, strings, counts or
 * arrays, and fall back to defaults. Errors go to ReportError, which logs and prints them. Most
 * methods first mark this document as selected on the watcher, and several wrap the script call in
 * BeginScriptCall/EndScriptCall, ending it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections;
using Win32Api;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class ScriptDocument2 : IPathElement, IFileBacked, IScriptObject, IEditable2
	{
		private string path;

		private string name;

		private string typeName;

		private bool isLoaded;

		private bool loadFailed;

		private DateTime lastWriteTime;

		private FileInfo fileInfo;

		/// <summary>
		/// Script host supplied by the caller: Reload executes the source in it and creates
		/// instance from it.
		/// </summary>
		private PythonScript script;

		/// <summary>
		/// Target object for every member invocation; it stays null until an instantiation in
		/// Reload succeeds.
		/// </summary>
		private object instance;

		/// <summary>
		/// Last source text that was executed; Reload skips execution when the reread text equals
		/// it, and ModuleName returns it.
		/// </summary>
		private string source;

		private ScriptFolderWatcher watcher;

		/// <summary>
		/// Previous results of ReadLabel and ReadDescription; they are compared with new results to
		/// set valueChanged and titleChanged.
		/// </summary>
		private string lastLabel;

		private string lastDescription;

		private bool valueChanged;

		private bool titleChanged;

		public string Path
		{
			get
			{
				return path;
			}
			// Only name and typeName are recomputed here; fileInfo is rebuilt from path on the
			// next Reload.
			set
			{
				path = value;
				name = PathHelper2.GetBaseName(path);
				typeName = PathHelper2.GetTypeName(path);
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public bool IsLoaded
		{
			get
			{
				return isLoaded;
			}
		}

		public string ModuleName
		{
			get
			{
				return source;
			}
		}

		public bool ValueChanged
		{
			get
			{
				return valueChanged;
			}
		}

		public bool TitleChanged
		{
			get
			{
				return titleChanged;
			}
		}

		/// <summary>
		/// Nothing is loaded here, so instance stays null until Reload runs; the starting write
		/// time is what Reload compares against.
		/// </summary>
		public ScriptDocument2(string path, ScriptFolderWatcher watcher, PythonScript script)
		{
			this.path = path;
			fileInfo = new FileInfo(path);
			lastWriteTime = TracePoint.GetLastWriteTime(fileInfo, 859, 796);
			this.script = script;
			name = PathHelper2.GetBaseName(path);
			typeName = PathHelper2.GetTypeName(path);
			this.watcher = watcher;
			Localizer.Creator.AddCultureChangedHandler(OnCultureChanged);
		}

		public void Reload()
		{
			fileInfo = new FileInfo(path);
			// A changed write time clears isLoaded, which forces the source to be reread below.
			if (MeshBuilder.DatesDiffer(lastWriteTime, TracePoint.GetLastWriteTime(fileInfo, 909, 970), 934, 930))
			{
				isLoaded = false;
				lastWriteTime = TracePoint.GetLastWriteTime(fileInfo, 3, 68);
			}
			// Set only when the reread text equals source; it suppresses the status report in the
			// finally block.
			bool sourceUnchanged = false;
			if (!isLoaded)
			{
				try
				{
					try
					{
						watcher.SetSelectedScript(this);
						string text = VertexBufferManager2.ReadSource(path, 712, 663);
						if (Gauge.NotEquals(text, source, 201, 161))
						{
							source = text;
							loadFailed = false;
							MotionBridge.ExecuteScript(script, source, 750, 730);
							// An execution error is reported here, but the code still goes on to
							// instantiate. The document is not marked loaded afterwards.
							if (SettingsStore2.HasError(script, 885, 875))
							{
								ReportError(SecondSampleEntries.GetException(script, 270, 269));
								isLoaded = false;
								loadFailed = true;
							}
							// Instantiation is tried up to three times: with typeName as-is, then
							// with the first character adjusted according to its case, then
							// lowercased. If all three fail, typeName is restored from path and
							// the method returns. The finally block still runs on that return with
							// isLoaded false, so the not-loaded message is reported as well.
							try
							{
								instance = DrawingDocument2.InstantiateScript(script, typeName, 835, 815);
							}
							catch
							{
								try
								{
									if (Win32Api.Gdi.IsLowerCase(PropertyEditorWindow.GetCharAt(typeName, 0, 394, 488), 388, 432))
									{
										typeName = PathHelper2.Capitalize(typeName);
									}
									else
									{
										typeName = VertexBufferManager2.ReadSource(typeName, 27, 69);
									}
									instance = DrawingDocument2.InstantiateScript(script, typeName, 576, 556);
								}
								catch
								{
									try
									{
										typeName = TextFormatter.ToLowerCase(typeName, 634, 556);
										instance = DrawingDocument2.InstantiateScript(script, typeName, 508, 400);
									}
									catch
									{
										typeName = PathHelper2.GetTypeName(path);
										ReportError(new Exception(SplineShape.SelectString(StringDecoder.DecodeString3(1540053064), typeName, StringDecoder.DecodeString(540081750), 781, 886)));
										loadFailed = true;
										return;
									}
								}
							}
							// These calls run only when an instantiation attempt succeeded.
							CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString5(1434660826), 641, 672);
							// These calls run only after an instantiation attempt has succeeded.
							// They pass the current culture and prime lastLabel and
							// lastDescription, so later change flags compare against these values.
							CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053838), 238, 207);
							script.Method(instance, StringDecoder.DecryptString2(687115396), new object[1] { Localizer.Creator.GetCulture() });
							ReadLabel();
							ReadDescription();
						}
						else
						{
							// The text is unchanged, so nothing is re-executed. The next line then
							// reuses loadFailed from the earlier attempt: a file that failed
							// before stays unloaded, and one that succeeded becomes loaded again.
							sourceUnchanged = true;
						}
						// An execution error sets loadFailed, which keeps the document unloaded
						// even if an instance was created.
						isLoaded = !loadFailed;
					}
					catch (Exception ex)
					{
						// IO and access errors (for example, a file still being written) are not
						// reported here. isLoaded remains false, so the finally block still
						// reports the not-loaded message.
						if (!(ex is IOException) && !(ex is UnauthorizedAccessException))
						{
							ReportError(ex);
							isLoaded = false;
						}
					}
				}
				finally
				{
					// After a real load attempt, exactly one of two status messages is reported,
					// chosen by whether the load succeeded.
					if (!sourceUnchanged)
					{
						if (!isLoaded)
						{
							ReportError(new Exception(StringDecoder.DecodeString5(1434660827)));
						}
						else
						{
							ReportError(new Exception(StringDecoder.DecodeString(540081749)));
						}
					}
				}
			}
		}

		private void OnCultureChanged(object sender, EventArgs e)
		{
			// The culture is forwarded only to a loaded instance; before loading, instance may be
			// null.
			if (isLoaded)
			{
				ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString5(1434660820), new object[1] { Localizer.Creator.GetCulture() }, 629, 533);
			}
		}

		/// <summary>
		/// A null result is printed and replaced by one fixed fallback string. An exception yields
		/// a different fallback and is not reported.
		/// </summary>
		public virtual string ReadText()
		{
			object result;
			string value;
			watcher.SetSelectedScript(this);
			AppInfo.BeginScriptCall(false);
			try
			{
				result = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053065), 510, 479);
				if (result == null)
				{
					Logger2.Print(new object[1] { result });
					value = StringDecoder.DecodeString3(1540053451);
				}
				else
				{
					value = ImageAsset.ObjectToString(result, 255, 154);
				}
			}
			catch
			{
				value = StringDecoder.DecodeString5(1434660460);
			}
			finally
			{
				AppInfo.EndScriptCall(false);
			}
			return value;
		}

		/// <summary>
		/// Any result that is not a bool, including null, is printed and treated as false.
		/// Exceptions also give false without a report.
		/// </summary>
		public virtual bool EvaluateBool(int index)
		{
			object result;
			watcher.SetSelectedScript(this);
			AppInfo.BeginScriptCall(false);
			try
			{
				result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString(540081748), new object[1] { index }, 1022, 926);
				if (result is bool)
				{
					return (bool)result;
				}
				Logger2.Print(new object[1] { result });
				return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				AppInfo.EndScriptCall(false);
			}
		}

		public virtual bool EvaluateFlag(int index)
		{
			object result;
			watcher.SetSelectedScript(this);
			AppInfo.BeginScriptCall(false);
			try
			{
				result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString6(224053837), new object[1] { index }, 36, 68);
				if (result is bool)
				{
					return (bool)result;
				}
				Logger2.Print(new object[1] { result });
				return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				AppInfo.EndScriptCall(false);
			}
		}

		/// <summary>
		/// The outer catch silently covers a failed invocation. The inner catch reports conversion
		/// failures: a null result fails on Count, and an element that is not a boxed int fails the
		/// unboxing cast. Both paths return an empty array.
		/// </summary>
		public virtual int[] ReadIntArray()
		{
			object result;
			int[] values;
			watcher.SetSelectedScript(this);
			AppInfo.BeginScriptCall(false);
			try
			{
				result = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.Decrypt(957506432), 361, 328);
				try
				{
					values = new int[((IList)result).Count];
					int elementIndex = 0;
					while (elementIndex < ((IList)result).Count)
					{
						values[elementIndex] = (int)((IList)result)[elementIndex];
						elementIndex++;
					}
					return values;
				}
				catch (Exception ex)
				{
					ReportError(ex);
					return new int[0];
				}
			}
			catch
			{
				return new int[0];
			}
			finally
			{
				AppInfo.EndScriptCall(false);
			}
		}

		public virtual int[] ReadIntArrayFallback()
		{
			return new int[0];
		}

		/// <summary>
		/// Passes the index and the new value to the script. A result that is not a bool is both
		/// logged and printed, then treated as a refusal.
		/// </summary>
		public bool Dispatch(int index, object value)
		{
			object result;
			watcher.SetSelectedScript(this);
			AppInfo.BeginScriptCall(false);
			try
			{
				result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecryptString2(687115399), new object[2] { index, value }, 415, 511);
				if (result is bool)
				{
					return (bool)result;
				}
				Logger2.Log(result);
				object[] printArguments = new object[1] { result };
				Logger2.Print(printArguments);
				return false;
			}
			catch (Exception ex)
			{
				ReportError(ex);
				return false;
			}
			finally
			{
				AppInfo.EndScriptCall(false);
			}
		}

		/// <summary>
		/// A list result becomes a string array with each element converted to text. Any other
		/// result, including null, is returned unchanged, and an exception returns null after it is
		/// reported.
		/// </summary>
		public object ReadStringArray(int index)
		{
			object result;
			string[] strings;
			int elementIndex;
			watcher.SetSelectedScript(this);
			AppInfo.BeginScriptCall(false);
			try
			{
				result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.ResolveString(1017064755), new object[1] { index }, 240, 144);
				if (result is IList)
				{
					strings = new string[(result as IList).Count];
					elementIndex = 0;
					while (elementIndex < (result as IList).Count)
					{
						strings[elementIndex] = ImageAsset.ObjectToString((result as IList)[elementIndex], 564, 593);
						elementIndex++;
					}
					return strings;
				}
				return result;
			}
			catch (Exception ex)
			{
				ReportError(ex);
				return null;
			}
			finally
			{
				AppInfo.EndScriptCall(false);
			}
		}

		/// <summary>
		/// The cast accepts null, but any other non-string result throws and is reported, and a
		/// fallback text is returned. Unlike the evaluators above, this call is not wrapped in
		/// BeginScriptCall/EndScriptCall.
		/// </summary>
		public string FormatItem(int index)
		{
			watcher.SetSelectedScript(this);
			try
			{
				return (string)ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString(540081747), new object[1] { index }, 407, 503);
			}
			catch (Exception ex)
			{
				ReportError(ex);
				return StringDecoder.DecodeString4(1467998781);
			}
		}

		/// <summary>
		/// The result is unboxed as int, so null or another numeric type throws; the error is
		/// reported and 0 is returned.
		/// </summary>
		public int ReadCount()
		{
			watcher.SetSelectedScript(this);
			try
			{
				return (int)CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053836), 670, 703);
			}
			catch (Exception ex)
			{
				ReportError(ex);
				return 0;
			}
		}

		public bool IsReadOnly()
		{
			watcher.SetSelectedScript(this);
			return false;
		}

		public System.Windows.Media.FontFamily GetFontFamily(int index)
		{
			watcher.SetSelectedScript(this);
			return null;
		}

		private void ReportError(Exception ex)
		{
			string text;
			watcher.SetSelectedScript(this);
			if (ex is Microsoft.Scripting.SyntaxErrorException)
			{
				object[] parts = new object[8];
				parts[0] = StringDecoder.DecryptString(1890623800);
				parts[1] = name;
				parts[2] = StringDecoder.DecodeString4(1467999134);
				parts[3] = D3DIndexBuffer.GetErrorLine((Microsoft.Scripting.SyntaxErrorException)ex, 194, 155) - PathHelper2.SplitLines(ItemSelector.GetHeader(script, 292, 258)).Count;
				parts[4] = StringDecoder.Decrypt(957506093);
				parts[5] = ActivationWindow.GetErrorColumn((Microsoft.Scripting.SyntaxErrorException)ex, 580, 602);
				parts[6] = StringDecoder.DecodeString3(1540053394);
				parts[7] = MotionDevice.GetMessage(ex, 210, 241);
				text = PririTra.Script.Dot.Concat(parts, 1015, 972);
			}
			else
			{
				text = StringDecoder.DecodeString4(1467999133) + name + StringDecoder.DecryptString2(687115589) + ex.Message;
			}
			Logger2.Log(text);
			Logger2.Print(new object[1] { text });
		}

		/// <summary>
		/// valueChanged reflects only the latest call compared with the previous label. On an
		/// exception, neither the flag nor lastLabel is updated.
		/// </summary>
		public string ReadLabel()
		{
			object result;
			string value;
			watcher.SetSelectedScript(this);
			try
			{
				result = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.ResolveString(1017064754), 79, 110);
				value = StringDecoder.DecryptString(1890623625);
				if (result != null)
				{
					value = ImageAsset.ObjectToString(result, 376, 285);
				}
				valueChanged = Gauge.NotEquals(value, lastLabel, 773, 877);
				lastLabel = value;
			}
			catch (Exception ex)
			{
				ReportError(ex);
				value = StringDecoder.DecodeString3(1540053451);
			}
			return value;
		}

		/// <summary>
		/// Same pattern as ReadLabel, but it updates titleChanged and lastDescription.
		/// </summary>
		public string ReadDescription()
		{
			object result;
			string value;
			watcher.SetSelectedScript(this);
			try
			{
				result = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString(1890623801), 964, 997);
				value = StringDecoder.DecodeString2(1906432652);
				if (result != null)
				{
					value = ImageAsset.ObjectToString(result, 350, 315);
				}
				titleChanged = Gauge.NotEquals(value, lastDescription, 128, 232);
				lastDescription = value;
			}
			catch (Exception ex)
			{
				ReportError(ex);
				value = StringDecoder.DecodeString(540082149);
			}
			return value;
		}

		/// <summary>
		/// A non-null result is unboxed as bool, so any other type throws, is reported, and counts
		/// as not ready.
		/// </summary>
		public bool CheckReady()
		{
			object result;
			bool value;
			watcher.SetSelectedScript(this);
			try
			{
				result = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString2(1906433013), 334, 367);
				value = ((result != null) ? ((bool)result) : false);
			}
			catch (Exception ex)
			{
				ReportError(ex);
				value = false;
			}
			return value;
		}

		/// <summary>
		/// The dialog is shown only when CheckReady returns true. Otherwise value stays true and
		/// the apply call still runs without a dialog. NotifyAfterEdit runs whether or not the edit
		/// was applied.
		/// </summary>
		public void EditProperties()
		{
			watcher.SetSelectedScript(this);
			bool value = true;
			NotifyBeforeEdit();
			if (CheckReady())
			{
				ConfigWindow window = new ConfigWindow();
				window.SetModel(this);
				window.ItemList.ViewWidth = 150.0;
				window.SetAllowResize(false);
				window.ShowDialog();
				bool? result = window.DialogResult;
				value = result.Value;
			}
			if (value)
			{
				try
				{
					CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053066), 462, 495);
				}
				catch (Exception ex)
				{
					ReportError(ex);
				}
				finally
				{
					// Forces collection after the apply call, whether it succeeded or threw.
					ReplTextBox.ForceCollect(790, 821);
				}
			}
			NotifyAfterEdit();
		}

		/// <summary>
		/// MissingMemberException is ignored, so a script may omit this hook; any other failure is
		/// reported.
		/// </summary>
		private void NotifyBeforeEdit()
		{
			try
			{
				CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString2(1906433012), 293, 260);
			}
			catch (MissingMemberException)
			{
			}
			catch (Exception ex)
			{
				ReportError(ex);
			}
		}

		private void NotifyAfterEdit()
		{
			try
			{
				CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString5(1434660391), 788, 821);
			}
			catch (MissingMemberException)
			{
			}
			catch (Exception ex)
			{
				ReportError(ex);
			}
		}

		/// <summary>
		/// Same conversion as CheckReady: null gives false, and a non-bool result is reported and
		/// gives false.
		/// </summary>
		public bool IsValid()
		{
			object result;
			bool value;
			watcher.SetSelectedScript(this);
			try
			{
				result = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053835), 484, 453);
				value = ((result != null) ? ((bool)result) : false);
			}
			catch (Exception ex)
			{
				ReportError(ex);
				value = false;
			}
			return value;
		}

		public void RunCommand()
		{
			watcher.SetSelectedScript(this);
			try
			{
				CheckBoxEditor.InvokeScript(script, instance, StringDecoder.Decrypt(957506435), 533, 564);
			}
			catch (Exception ex)
			{
				ReportError(ex);
			}
		}

		/// <summary>
		/// The caller's string is passed in the position where other methods pass a member name;
		/// any failure is reported.
		/// </summary>
		public void ExecuteLine(string line)
		{
			try
			{
				watcher.SetSelectedScript(this);
				CheckBoxEditor.InvokeScript(script, instance, line, 1000, 969);
			}
			catch (Exception ex)
			{
				ReportError(ex);
			}
		}

		/// <summary>
		/// The integer parameters are ignored by these static helpers.
		/// </summary>
		internal static FontWeight GetFontWeight(int a, int b)
		{
			return FontWeights.Normal;
		}

		/// <summary>
		/// Normalizes the caller's vector in place through the ref parameter.
		/// </summary>
		internal static void NormalizeVector(ref SlimDX.Vector3 a, int b, int c)
		{
			a.Normalize();
		}

		/// <summary>
		/// Builds a left-handed view matrix from the eye position, target and up vector.
		/// </summary>
		internal static SlimDX.Matrix CreateLookAt(SlimDX.Vector3 a, SlimDX.Vector3 b, SlimDX.Vector3 c, int d, int e)
		{
			return SlimDX.Matrix.LookAtLH(a, b, c);
		}

		/// <summary>
		/// The explicit members forward to the public methods. IsModified returns IsReadOnly's
		/// value, which is false.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.Dispatch(index, value); }

		object IFontProvider.GetValue(int index) { return this.ReadStringArray(index); }

		string IFontProvider.GetLabel(int index) { return this.FormatItem(index); }

		int IFontProvider.GetCount() { return this.ReadCount(); }

		bool IFontProvider.IsModified() { return this.IsReadOnly(); }

		int[] IFontProvider.GetIndexList() { return this.ReadIntArray(); }

		int[] IFontProvider.FormatHelper() { return this.ReadIntArrayFallback(); }

		/// <summary>
		/// IsLinkItem and IsEnabled both map to EvaluateBool, while IsGroupItem and IsVisible both
		/// map to EvaluateFlag.
		/// </summary>
		bool IFileBacked.IsLinkItem(int index) { return this.EvaluateBool(index); }

		bool IFileBacked.IsGroupItem(int index) { return this.EvaluateFlag(index); }

		bool IFileBacked.IsEnabled(int index) { return this.EvaluateBool(index); }

		bool IFileBacked.IsVisible(int index) { return this.EvaluateFlag(index); }

		string IScriptObject.GetStatusMessage() { return this.ReadText(); }

		/// <summary>
		/// Both members return Path, the file location, not the source text.
		/// </summary>
		string IEditable2.Source() { return this.Path; }

		string IEditable2.GetFilePath() { return this.Path; }
	}
}
