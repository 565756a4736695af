/*
 * A labelled, typed value for a grid-like editor. FormattedValue renders the value by its runtime
 * type and an optional format string, and Text parses entered text back into that same type
 * through ConversionHelpers. The Value setter raises ValueChanged. Caption doubles as the display
 * text when no separate text is set.
 */
namespace Geometry
    { 
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

public class ValueCell
	{
private global::System.String caption;
private global::System.String displayText;
private global::System.Object cellValue;
private global::System.Boolean readOnly;
private global::System.String format;
private global::System.Collections.Generic.List<System.Object> items;
private global::System.Windows.Forms.HorizontalAlignment alignment;
/// <summary>
/// Public delegate field, raised only by the Value setter through OnValueChanged; assignments made
/// by Text do not raise it.
/// </summary>
public global::System.EventHandler ValueChanged;

public global::System.String Caption
 {
				get { return caption; }
}

public global::System.String DisplayText
 {
				get
				 {
								if (displayText != null)
												return displayText;
								return caption;
				}
}

public global::System.Object Value
 {
				get { return cellValue; }
				set
				 {
								// Compares references, so assigning a new box of an equal value
								// type, such as 5 over a stored 5, still counts as a change.
								if (cellValue != value) {
												cellValue = value;
												OnValueChanged();
								}
				}
}

public global::System.Boolean ReadOnly
 {
				get { return readOnly; }
}

public global::System.Windows.Forms.HorizontalAlignment Alignment
 {
				get { return alignment; }
}

public global::System.Collections.Generic.List<System.Object> Items
 {
				get { return items; }
}

public global::System.String FormattedValue
 {
				get
				 {
								// A null value renders as a fixed decoded string, whatever the
								// format.
								if (cellValue == null)
												return StringDecoder.DecodeText(1401822842);

								if (cellValue is global::System.DateTime) {
												global::System.DateTime dt = (global::System.DateTime)cellValue;
												// Dates use the format unless it is null or equals a
												// decoded sentinel, and otherwise fall back to the
												// short date pattern.
												if (format != null && format != StringDecoder.DecryptString2(920046895))
																return dt.ToString(format);
												return dt.ToShortDateString();
								}
								if (cellValue is global::System.Drawing.Font) {
												// Fonts ignore format entirely.
												return ConversionHelpers.FormatFont((global::System.Drawing.Font)cellValue);
								}
								if (format == null || format == StringDecoder.DecryptString3(871140242))
												return cellValue.ToString();

								// Numeric types apply the format with the current culture; for
								// example, 3.14159 as a Double with format F2 gives 3.14.
								if (cellValue is global::System.Int16) {
												global::System.Int16 s = (global::System.Int16)cellValue;
												return s.ToString(format);
								} else if (cellValue is global::System.Int32) {
												global::System.Int32 i = (global::System.Int32)cellValue;
												return i.ToString(format);
								} else if (cellValue is global::System.Single) {
												global::System.Single flt = (global::System.Single)cellValue;
												return flt.ToString(format);
								} else if (cellValue is global::System.Double) {
												global::System.Double d = (global::System.Double)cellValue;
												return d.ToString(format);
								} else if (cellValue is global::System.Decimal) {
												global::System.Decimal dm = (global::System.Decimal)cellValue;
												return dm.ToString(format);
								}
								// Any other type ignores the format.
								return cellValue.ToString();
				}
}

public global::System.String Text
 {
				set
				 {
								// With no value yet, the raw string is stored, and because a
								// string matches none of the type checks below, later Text
								// assignments leave it unchanged.
								if (cellValue == null) {
												cellValue = value;
												return;
								}
								if (cellValue is global::System.Int16)
												cellValue = ConversionHelpers.ToInt16Safe(value);
								if (cellValue is global::System.Int32)
												cellValue = ConversionHelpers.ToInt32Safe(value);
								if (cellValue is global::System.Single)
												cellValue = ConversionHelpers.ToSingleSafe(value);
								if (cellValue is global::System.Double)
												cellValue = ConversionHelpers.ToDoubleSafe(value);
								if (cellValue is global::System.Decimal)
												cellValue = ConversionHelpers.ToDecimalSafe(value);
								if (cellValue is global::System.DateTime)
												cellValue = ConversionHelpers.ToDateTimeSafe(value);
								// Colors are parsed through RectHeightReader.ParseColor rather
								// than ConversionHelpers.
								if (cellValue is global::System.Drawing.Color)
												cellValue = RectHeightReader.ParseColor(value);
				}
}

protected virtual void OnValueChanged()
 {
				if (ValueChanged != null)
								ValueChanged(this, new global::System.EventArgs());
}

	/// <summary>
	/// Returns the 2D matrix's M22; the overload below reads the same element of a Matrix3D.
	/// </summary>
	internal static double ReadM22(ref System.Windows.Media.Matrix matrix, int key1, int key2)
	{
		return matrix.M22;
	}

	internal static double ReadM22(ref System.Windows.Media.Media3D.Matrix3D matrix, int key1, int key2)
	{
		return matrix.M22;
	}
}
}
