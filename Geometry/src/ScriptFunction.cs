/*
 * Holds a named script function whose signature text yields its argument list, turns coordinates
 * into a result string and saves itself to a binary stream. Setting the signature through
 * Signature() or loading it with Read reparses the text between its parentheses into arguments,
 * and resets values to one default per argument. Format either substitutes three coordinates
 * straight into the signature, or builds call text from the signature, the function name and the
 * values. In that second case it runs the text in the assigned script and then calls the function,
 * so Script must be set first. Read and Write pick their layout from DrawingDocument.Version, so
 * both sides must see the same version.
 */
using System;
using System.IO;

namespace Geometry
{
	public class ScriptFunction
	{
		private string name;

		private string signature;

		/// <summary>
		/// Only DefineFunction and Invoke use this, and nothing but the Script setter assigns it,
		/// so a new instance, a Clone copy or a CopyFrom target has to be given a script
		/// separately.
		/// </summary>
		private TORVITRO.Script.Script script;

		/// <summary>
		/// Set only by DefineFunction and read by Invoke and ReportError, so Invoke relies on a
		/// DefineFunction call having run just before it.
		/// </summary>
		private string functionName;

		private string[] arguments;

		/// <summary>
		/// Kept parallel to arguments by ParseArguments, but the Values setter replaces the array
		/// without checking its length.
		/// </summary>
		private object[] values;

		public string Name()
		{
		    return this.name;
		}

		public void Name(string value)
		{
		    this.name = value;
		}

		public string Signature()
		{
		    return this.signature;
		}

		public void Signature(string value)
		{
		    this.signature = value;
		    // Reparsing here means any values set earlier are replaced by fresh defaults.
		    this.ParseArguments();
		}

		public string DisplayName()
		{
		    // Only names that pass this test go through the localizer; any other name is shown
		    // exactly as stored.
		    if (Position3D.TextStartsWith(this.name, StringDecoder.DecodeString3(1540053399), 463, 398))
		    {
		    	return Localizer.Creator.Translate(this.name);
		    }
		    return this.name;
		}

		public TORVITRO.Script.Script Script
		{
			set
			{
				this.script = value;
			}
		}

		public string[] Arguments()
		{
		    return this.arguments;
		}

		public object[] Values
		{
			set
			{
				this.values = value;
			}
		}

		static ScriptFunction()
		{
			StringDecoder.Initialize();
		}

		public ScriptFunction()
		{
			// The defaults are not parsed here, so arguments and values stay empty until a
			// signature is set or read; empty arrays, not null, let Clone, CopyFrom and the value
			// loop run safely.
			this.signature = StringDecoder.DecryptString2(687115555);
			this.name = StringDecoder.ResolveString(1017064632);
			this.arguments = new string[0];
			this.values = new object[0];
		}

		public ScriptFunction Clone()
		{
			// The copy gets its own argument and value arrays, but not script or functionName, so
			// it needs Script set before Format can run its script.
			ScriptFunction copy = new ScriptFunction();
			copy.name = this.name;
			copy.signature = this.signature;
			copy.arguments = (string[])ArrayCloner.Copy(this.arguments, 491, 443);
			copy.values = (object[])ArrayCloner.Copy(this.values, 46, 126);
			return copy;
		}

		public void CopyFrom(ScriptFunction source)
		{
			// This object's script and functionName stay as they were.
			this.name = source.name;
			this.signature = source.signature;
			this.arguments = (string[])ArrayCloner.Copy(source.arguments, 147, 195);
			this.values = (object[])ArrayCloner.Copy(source.values, 352, 304);
		}

		private void ParseArguments()
		{
			int start = default(int);
			int end = default(int);
			if (ArcSegment.StringContains(this.signature, StringDecoder.DecryptString(1890623730), 194, 216))
			{
				// start lies one past the '(' position and end one before the ')' position, so the
				// slice takes end - start + 1 characters: for "f(a,b)", positions 1 and 5 give
				// start 2 and end 4, which is three characters "a,b" and two arguments.
				start = SecondSampleEntries.IndexOfChar(this.signature, '(', 99, 108) + 1;
				end = SecondSampleEntries.IndexOfChar(this.signature, ')', 222, 209) - 1;
				// Both parentheses must exist and enclose at least one character; otherwise the
				// previous arguments and values are kept unchanged.
				if (start > 0 && start < SuggestionBox.GetLength(this.signature, 721, 756) && end > 0 && end < SuggestionBox.GetLength(this.signature, 8, 45) && start <= end)
				{
					string text = SubmitEventArgs.Slice(this.signature, start, end - start + 1, 113, 119);
					this.arguments = StringSplitter.Split(text, new char[1]
					{
						','
					}, 227, 166);
					this.values = new object[this.arguments.Length];
					for (int i = 0; i < this.arguments.Length; i++)
					{
						// Every argument starts with the same default value.
						this.values[i] = StringDecoder.Decrypt(957506102);
					}
				}
			}
		}

		/// <summary>
		/// When the first branch is taken, coordinates needs at least three entries;
		/// double.ToString() formats them with the current culture.
		/// </summary>
		public string Format(double[] coordinates)
		{
			string result = default(string);
			if (!ArcSegment.StringContains(this.signature, StringDecoder.DecodeString2(1906432727), 991, 965))
			{
				// Three nested substitutions are applied to the signature, each pairing one token
				// with coordinates 0, 1 and 2 in that order.
				result = SplineShape.SelectString(SplineShape.SelectString(SplineShape.SelectString(this.signature, StringDecoder.ResolveString(1017064657), coordinates[0].ToString(), 678, 730), StringDecoder.DecodeString2(1906432726), coordinates[1].ToString(), 950, 970), StringDecoder.DecodeString3(1540053392), coordinates[2].ToString(), 807, 859);
			}
			else if (this.DefineFunction())
			{
				result = this.Invoke();
			}
			else
			{
				// A failed definition returns the same fallback text as Invoke's error path.
				result = StringDecoder.DecodeString3(1540053451);
			}
			return result;
		}

		private bool DefineFunction()
		{
			try
			{
				int markerIndex = OffsetPathBuilder.IndexOfText(this.signature, StringDecoder.DecodeString5(1434660382), 862, 846);
				this.functionName = ArcEventArgs.SubstringFrom(this.signature, markerIndex + 4, 183, 235);
				this.functionName = ViewportControl.ParseText(SubmitEventArgs.Slice(this.functionName, 0, OffsetPathBuilder.IndexOfText(this.functionName, StringDecoder.DecodeString4(1467998811), 220, 204), 441, 447), 709, 667);
				// The call text is the whole signature followed by a call to functionName, and the
				// values are appended as its arguments.
				string code = PathBuilder.Concat(this.signature, StringDecoder.DecryptString2(687115587), this.functionName, StringDecoder.ResolveString(1017064656), 99, 61);
				if (this.values != null && this.values.Length > 0)
				{
					AppInfo.BeginFormatting(false);
					for (int i = 0; i < this.values.Length; i++)
					{
						if (i > 0)
						{
							code = PointXComparer.ConcatToString(code, ',', 662, 740);
						}
						// Numbers are written bare and anything else in single quotes, so values
						// {3, "abc"} append 3,'abc'.
						if (Converter.IsNumber(ImageAsset.ObjectToString(this.values[i], 238, 139)))
						{
							code = SyntaxColorizer.ConcatStrings(code, ImageAsset.ObjectToString(this.values[i], 49, 84), 744, 752);
						}
						else
						{
							code = PointXComparer.ConcatToString(code, '\'', 117, 7);
							code = SyntaxColorizer.ConcatStrings(code, ImageAsset.ObjectToString(this.values[i], 953, 988), 744, 752);
							code = PointXComparer.ConcatToString(code, '\'', 952, 970);
						}
					}
					AppInfo.EndFormatting(false);
				}
				code = SyntaxColorizer.ConcatStrings(code, StringDecoder.DecodeString3(1540053393), 356, 380);
				MotionBridge.ExecuteScript(this.script, code, 981, 993);
				// A script error is reported with the display name, line, column and message, and
				// false makes Format return its fallback.
				if (SettingsStore2.HasError(this.script, 717, 723))
				{
					Logger2.Report(new object[]
					{
						StringDecoder.DecodeString6(224054205) + this.DisplayName() + StringDecoder.DecodeString(540082092) + D3DIndexBuffer.GetErrorLine(SecondSampleEntries.GetException(this.script, 1000, 1003), 603, 514) + StringDecoder.DecryptString2(687115586) + this.script.Exception.Column + StringDecoder.DecodeString5(1434660383) + this.script.Exception.Message
					});
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				// Any exception is both logged and reported and ends in false instead of
				// propagating.
				Logger2.Log(ex.Message);
				Logger2.Report(new object[]
				{
					ex.Message
				});
			}
			return false;
		}

		private string Invoke()
		{
			try
			{
				// A null result maps to a fixed string; any other result goes through
				// ObjectToString.
				object result = PririTra.Script.Circle.CallFunction(this.script, this.functionName, 39, 10);
				if (result != null)
				{
					return ImageAsset.ObjectToString(result, 841, 812);
				}
				return StringDecoder.DecodeString4(1467998781);
			}
			catch (Exception ex)
			{
				this.ReportError(ex);
				return StringDecoder.DecodeString3(1540053451);
			}
		}

		private void ReportError(Exception ex)
		{
			string text = MotionDevice.GetMessage(ex, 443, 408);
			// Syntax errors get the function name with line and column; other exceptions get only
			// the name and message.
			text = ((ex is Microsoft.Scripting.SyntaxErrorException) ? PririTra.Script.Dot.Concat(new object[]
			{
				StringDecoder.DecodeString5(1434660376),
				this.functionName,
				StringDecoder.ResolveString(1017064659),
				D3DIndexBuffer.GetErrorLine((Microsoft.Scripting.SyntaxErrorException)ex, 752, 681),
				StringDecoder.Decrypt(957506093),
				ActivationWindow.GetErrorColumn((Microsoft.Scripting.SyntaxErrorException)ex, 49, 47),
				StringDecoder.DecodeString3(1540053394),
				MotionDevice.GetMessage(ex, 360, 331)
			}, 48, 11) : (StringDecoder.DecodeString4(1467998810) + this.functionName + StringDecoder.DecryptString2(687115589) + ex.Message));
			Logger2.Log(text);
			Logger2.Report(new object[]
			{
				text
			});
		}

		public void Read(BinaryReader reader)
		{
			if (DrawingDocument.Version > 2006u)
			{
				string text = LineRenderer.ReadText(reader, 904, 924);
				// The newer layout is a list of key/value strings ending at a closing string; only
				// two keys are recognised, and any other string is skipped and the next one read
				// as a key.
				while (text != StringDecoder.DecodeString3(1540053395))
				{
					if (text != null)
					{
						if (ArcSegment.StringsEqual(text, StringDecoder.DecodeString5(1434660377), 536, 618))
						{
							this.name = LineRenderer.ReadText(reader, 169, 189);
						}
						else if (ArcSegment.StringsEqual(text, StringDecoder.DecodeString6(224054250), 402, 480))
						{
							this.signature = reader.ReadString();
						}
					}
					text = reader.ReadString();
				}
			}
			else
			{
				this.name = LineRenderer.ReadText(reader, 713, 733);
				this.signature = LineRenderer.ReadText(reader, 979, 967);
			}
			// Values are not stored, so loading always rebuilds arguments and default values from
			// the signature.
			this.ParseArguments();
		}

		public void Write(BinaryWriter writer)
		{
			if (DrawingDocument.Version > 2006u)
			{
				// Writes name and signature as keyed entries followed by a closing string, so
				// Read's loop can stop.
				BinaryHelper.WriteProperty(writer, StringDecoder.DecryptString2(687115542), this.name);
				BinaryHelper.WriteProperty(writer, StringDecoder.DecodeString6(224054250), this.signature);
				writer.Write(StringDecoder.DecodeString5(1434660378));
				return;
			}
			// Older layout: name, then signature, in the order the else branch of Read expects.
			RouteGenerator.WriteLabel(writer, this.name, 293, 297);
			RouteGenerator.WriteLabel(writer, this.signature, 365, 353);
		}

		// The settings lists show each function under this name.
		public string GetDisplayName()
		{
			return this.DisplayName();
		}

		internal static bool AreReferenceEqual(object first, object second, int key1, int key2)
		{
			// key1 and key2 are ignored; only identity is compared.
			return object.ReferenceEquals(first, second);
		}

		internal static char CharAt(string text, int index, int key1, int key2)
		{
			// The keys are ignored; an index outside text throws IndexOutOfRangeException.
			return text[index];
		}
	}
}
