/*
 * Holds a named script source, the argument names read from the source's bracketed parameter list,
 * and one value per argument. FormatCall either puts three numbers straight into the source text,
 * or runs the source on the engine given through Engine and returns what the named function
 * yields. TryDefineFunction must succeed before Evaluate runs, and both share functionName. Read
 * and Write store name and source as tagged entries for file versions after 2006 and as two plain
 * strings otherwise. Read and the Source setter both re-read the argument list.
 */
using System;
using System.IO;
using System.Windows.Media.Media3D;
using Microsoft.Scripting;

namespace Geometry
{
	public class ScriptSession
	{
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
				// Because of this step, Arguments and the reset values follow each new source, and
				// SetValue reparses too.
				this.ParseArguments();
			}
		}

		public string Value
		{
			get
			{
				if (ShapeFileImporter.MatchesAffix(this.name, StringDecoder.DecryptString4(1188681478), 689, 651))
				{
					return DocumentManager.Instance.Lookup(this.name);
				}
				return this.name;
			}
		}

		public TORVITRO.Script.Script Engine
		{
			set
			{
				this.engine = value;
			}
		}

		public string[] Arguments
		{
			get
			{
				return this.argumentNames;
			}
		}

		public object[] Values
		{
			set
			{
				this.argumentValues = value;
			}
		}

		public ScriptSession()
		{
			this.source = StringDecoder.DecryptString2(920046895);
			this.name = StringDecoder.DecodeString2(417595552);
			this.argumentNames = new string[0];
			this.argumentValues = new object[0];
		}

		// The default list (SettingsCollection.AddDefaults) gives each entry its source and then its
		// name.
		public void SetValue(string value)
		{
			this.Source = value;
		}

		public void SetName(string value)
		{
			this.Name = value;
		}

		public ScriptSession Clone()
		{
			// The arrays are copied, so the copy's names and values can change without touching
			// this instance. The engine and functionName stay unset in the copy.
			ScriptSession copy = new ScriptSession();
			copy.name = this.name;
			copy.source = this.source;
			copy.argumentNames = (string[])this.argumentNames.Clone();
			copy.argumentValues = (object[])this.argumentValues.Clone();
			return copy;
		}

		public void CopyFrom(ScriptSession other)
		{
			// Only the four data fields are taken, so this instance keeps its own engine and
			// function name.
			this.name = other.name;
			this.source = other.source;
			this.argumentNames = (string[])other.argumentNames.Clone();
			this.argumentValues = (object[])other.argumentValues.Clone();
		}

		private void ParseArguments()
		{
			if (!this.source.Contains(StringDecoder.DecryptString3(871140325)))
			{
				return;
			}
			// The list is the text between the first '(' and the first ')'. For "f(a,b)", '(' is
			// at 1 and ')' at 5, so start is 2 and end is 4, the list is "a,b" and the names are
			// "a" and "b". Names are not trimmed.
			int start = this.source.IndexOf('(') + 1;
			int end = this.source.IndexOf(')') - 1;
			// Without a '(' start is 0, and without a ')' end is -2. Each early return leaves the
			// previous names and values in place.
			if (start <= 0)
			{
				return;
			}
			if (start >= this.source.Length)
			{
				return;
			}
			if (end <= 0)
			{
				return;
			}
			if (end >= this.source.Length)
			{
				return;
			}
			// An empty list (start > end) is rejected, and the old names and values stay. A list
			// of one character (start == end) is read.
			if (start > end)
			{
				return;
			}
			string list = this.source.Substring(start, end - start + 1);
			this.argumentNames = list.Split(new char[]
			{
				','
			});
			// Each successful parse resets every value to the same default and drops values set
			// through Values.
			this.argumentValues = new object[this.argumentNames.Length];
			for (int i = 0; i < this.argumentNames.Length; i++)
			{
				this.argumentValues[i] = StringDecoder.DecodeString(1390533207);
			}
		}

		public string FormatCall(double[] values)
		{
			if (!this.source.Contains(StringDecoder.DecodeString3(1596659269)))
			{
				// The source is used as a template here. values must hold at least three numbers,
				// or indexing throws. Each number is formatted with the current culture.
				return this.source
					.Replace(StringDecoder.DecodeString2(417595592), values[0].ToString())
					.Replace(StringDecoder.DecodeString3(1596659270), values[1].ToString())
					.Replace(StringDecoder.DecryptString4(1188681529), values[2].ToString());
			}
			if (this.TryDefineFunction())
			{
				return this.Evaluate();
			}
			// This fallback string is the one Evaluate also returns when the call throws.
			return StringDecoder.DecryptString4(1188681552);
		}

		private bool TryDefineFunction()
		{
			try
			{
				int start = this.source.IndexOf(StringDecoder.DecryptString(428062974));
				// The function name is the text from four characters after the marker up to the
				// next separator, trimmed. If no separator follows, Substring throws, and the
				// catch below returns false.
				this.functionName = this.source.Substring(start + 4);
				this.functionName = this.functionName.Substring(0, this.functionName.IndexOf(StringDecoder.DecodeString4(978987003))).Trim();
				// The engine runs the whole source followed by a call of the function, so defining
				// and calling happen in one execution.
				string call = string.Concat(this.source, StringDecoder.DecryptString2(920046918), this.functionName, StringDecoder.DecodeString2(417595595));
				if (this.argumentValues != null && this.argumentValues.Length > 0)
				{
					// The BeginArguments and EndArguments calls bracket the numeric checks. An exception
					// between them skips End.
					AppPaths.BeginArguments(false);
					for (int i = 0; i < this.argumentValues.Length; i++)
					{
						if (i > 0)
						{
							call += ",";
						}
						string text = this.argumentValues[i].ToString();
						bool numeric = ConversionHelpers.IsNumericText(text);
						if (!numeric)
						{
							call += "'";
						}
						// Numeric text goes in as it is, and other text is put in single quotes.
						// Values 2 and abc give 2,'abc'.
						call += text;
						if (!numeric)
						{
							call += "'";
						}
					}
					AppPaths.EndArguments(false);
				}
				call += StringDecoder.DecryptString4(1188681528);
				SvgImporter.ExecuteScript(this.engine, call, 189, 163);
				// An engine error is logged with Value, line, column and message, and FormatCall
				// then returns the fallback.
				if (RenderBridge.HasScriptError(this.engine, 313, 319))
				{
					FileLogger.Write(new object[]
					{
						string.Concat(new object[]
						{
							StringDecoder.ResolveCachedString(1265197050),
							this.Value,
							StringDecoder.DecodeText(1401822775),
							this.engine.Exception.Line,
							StringDecoder.DecryptString2(920046913),
							this.engine.Exception.Column,
							StringDecoder.DecryptString(428062975),
							this.engine.Exception.Message
						})
					});
					return false;
				}
			}
			catch (Exception ex)
			{
				FileLogger.Acknowledge(ex.Message);
				FileLogger.Write(new object[]
				{
					ex.Message
				});
				return false;
			}
			return true;
		}

		private string Evaluate()
		{
			string result;
			try
			{
				// This calls the function by the name found in TryDefineFunction. A null result
				// maps to a fixed string.
				object value = SvgImporter.CallScript(this.engine, this.functionName, 374, 329);
				if (value != null)
				{
					result = value.ToString();
				}
				else
				{
					result = StringDecoder.DecodeString4(978986909);
				}
			}
			catch (Exception ex)
			{
				this.ReportError(ex);
				result = StringDecoder.DecryptString4(1188681552);
			}
			return result;
		}

		private void ReportError(Exception error)
		{
			string message;
			SyntaxErrorException syntaxError = error as SyntaxErrorException;
			if (syntaxError != null)
			{
				message = string.Concat(new object[]
				{
					StringDecoder.DecryptString(428062972),
					this.functionName,
					StringDecoder.DecodeString2(417595594),
					syntaxError.Line,
					StringDecoder.DecodeString(1390533202),
					syntaxError.Column,
					StringDecoder.DecryptString4(1188681531),
					error.Message
				});
			}
			else
			{
				message = StringDecoder.DecodeString4(978987002) + this.functionName + StringDecoder.DecryptString2(920046912) + error.Message;
			}
			FileLogger.Acknowledge(message);
			FileLogger.Write(new object[]
			{
				message
			});
		}

		public void Read(BinaryReader reader)
		{
			if (Document2.FileVersion > 2006u)
			{
				string tag = reader.ReadString();
				// Only two tags are recognised. Any other string is read as a tag without a value
				// and skipped, until the end tag appears.
				while (tag != StringDecoder.DecryptString4(1188681530))
				{
					if (tag == StringDecoder.DecryptString(428062973))
					{
						this.name = reader.ReadString();
					}
					else if (tag == StringDecoder.ResolveCachedString(1265196975))
					{
						this.source = reader.ReadString();
					}
					tag = reader.ReadString();
				}
			}
			else
			{
				this.name = reader.ReadString();
				this.source = reader.ReadString();
			}
			// The fields were set directly and bypassed the Source setter, so the arguments are
			// parsed here.
			this.ParseArguments();
		}

		public void Write(BinaryWriter writer)
		{
			if (Document2.FileVersion > 2006u)
			{
				BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString2(920046873), this.name);
				BinaryExtensions.WriteNamedString(writer, StringDecoder.ResolveCachedString(1265196975), this.source);
				// Read accepts the named entries in any order and stops at this end marker.
				writer.Write(StringDecoder.DecryptString(428062962));
				return;
			}
			// The older layout is name then source, the order Read uses for those versions.
			writer.Write(this.name);
			writer.Write(this.source);
		}

		internal static bool AreTypesEqual(Type first, Type second, int key1, int key2)
		{
			// key1 and key2 play no part in the result.
			return first == second;
		}

		internal static double GetLengthSquared(ref Vector3D vector, int key1, int key2)
		{
			return vector.LengthSquared;
		}

		private string name;

		private string source;

		private TORVITRO.Script.Script engine;

		/// <summary>
		/// This field is set by TryDefineFunction and read by Evaluate and ReportError. It holds
		/// the last name found.
		/// </summary>
		private string functionName;

		private string[] argumentNames;

		private object[] argumentValues;
	}
}
