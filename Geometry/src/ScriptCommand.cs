/*
 * Holds one named script command whose value is either a literal prefix or a formula beginning
 * with "=". Setting the value or reading it from a stream runs isExpression, which splits the
 * parenthesised text into Arguments and fills the value slots with placeholders. BuildExpression
 * then either appends three coordinates to the literal or, for a formula, builds and runs a script
 * through the assigned Script and evaluates the extracted call. Failures are logged and reported
 * as the string "error".
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using PririTra.Script;
using TORVITRO.Script;

namespace Geometry
{
    public class ScriptCommand
    {
        private string _name;
        private string _value;
        private Script _script;
        /// <summary>
        /// Set by checkValue to the trimmed call text and later evaluated by getResultString, so it
        /// is only meaningful after checkValue has run.
        /// </summary>
        private string _expression;
        private string[] _paraArray;
        /// <summary>
        /// Argument values sent to the script, one per entry in _paraArray once isExpression has
        /// run; callers replace the placeholders through Values.
        /// </summary>
        private object[] _docarray;

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Expression
        {
            get
            {
                return this._value;
            }
            // Setting a formula rebuilds Arguments and resets the values to placeholders, so
            // Values must be assigned after Expression, not before.
            set
            {
                this._value = value;
                this.isExpression();
            }
        }

        public string Output
        {
            get
            {
                if (this._name.StartsWith("="))
                    return Localizer.ResourceLookup.ExpressionCalc(this._name);
                return this._name;
            }
        }

        /// <summary>
        /// Must be set before BuildExpression is called on a formula, since checkValue and
        /// getResultString call into it; Clone and CopyFrom do not carry it over.
        /// </summary>
        public Script Script
        {
            set
            {
                this._script = value;
            }
        }

        public string[] Arguments
        {
            get
            {
                return this._paraArray;
            }
        }

        public object[] Values
        {
            set
            {
                this._docarray = value;
            }
        }

        public ScriptCommand()
        {
            this._value = "0.0";
            this._name = "input";
            this._paraArray = new string[0];
            this._docarray = new object[0];
        }

        /// <summary>
        /// Array.Clone gives new arrays but shares their elements, and the clone's Script is left
        /// unset.
        /// </summary>
        public ScriptCommand Clone()
        {
            ScriptCommand inputData = new ScriptCommand();
            inputData._name = this._name;
            inputData._value = this._value;
            inputData._paraArray = (string[])this._paraArray.Clone();
            inputData._docarray = (object[])this._docarray.Clone();
            return inputData;
        }

        public void CopyFrom(ScriptCommand Name)
        {
            this._name = Name._name;
            this._value = Name._value;
            this._paraArray = (string[])Name._paraArray.Clone();
            this._docarray = (object[])Name._docarray.Clone();
        }

        /// <summary>
        /// For "=f(a,b)" the first '(' gives start 3 and the first ')' gives end 5, so the
        /// substring is "a,b" and Arguments becomes ["a","b"] with two "macro" values. "=f()" gives
        /// start 3 and end 2, failing start &lt;= end, so the existing arrays are kept. Values
        /// without "=" also leave them untouched.
        /// </summary>
        private void isExpression()
        {
            if (!this._value.StartsWith("="))
            {
                return;
            }
            int argumentsStart = this._value.IndexOf('(') + 1;
            int argumentsEnd = this._value.IndexOf(')') - 1;
            if (argumentsStart > 0 && argumentsStart < this._value.Length && argumentsEnd > 0 && argumentsEnd < this._value.Length && argumentsStart <= argumentsEnd)
            {
                string str = this._value.Substring(argumentsStart, argumentsEnd - argumentsStart + 1);
                string[] strArrays1 = str.Split(new char[] { ',' });
                this._paraArray = strArrays1;
                this._docarray = new object[this._paraArray.Length];
                int argumentIndex = 0;
                while (argumentIndex < this._paraArray.Length)
                {
                    this._docarray[argumentIndex] = "macro";
                    argumentIndex++;
                }
            }
        }

        /// <summary>
        /// A non-formula value gets all three coordinates appended plus a closing ')', so
        /// doubleArray needs at least three elements; a value "pt(" with {1,2,3} yields
        /// "pt(1,2,3)".
        /// </summary>
        public string BuildExpression(double[] doubleArray)
        {
            if (this._value.StartsWith("="))
            {
                if (this.checkValue())
                {
                    // getResultString relies on _expression, which checkValue has just set.
                    return this.getResultString();
                }
                return "error";
            }
            double[] coordinates = doubleArray;
            string valueString = string.Concat(this._value, coordinates[0].ToString(), ",", coordinates[1].ToString(), ",", coordinates[2].ToString(), ")");
            return valueString;
        }

        /// <summary>
        /// Builds the script as the whole value, a newline, then the extracted call with each
        /// argument in turn, quoting any that Normalizer.IsNumber rejects. With values {2, "x"} the
        /// tail reads "(2,'x')".
        /// </summary>
        private bool checkValue()
        {
            try
            {
                int openParenthesisIndex = this._value.IndexOf("(");
                // Text starts four characters past the first '(' and stops at the next ')'; if no
                // ')' follows, Substring gets length -1 and throws, which the catch turns into
                // false.
                this._expression = this._value.Substring(openParenthesisIndex + 4);
                this._expression = this._expression.Substring(0, this._expression.IndexOf(")")).Trim();
                string str1 = string.Concat(this._value, "\n", this._expression, "(");
                if (this._docarray != null && this._docarray.Length > 0)
                {
                    // BeginArguments and EndArguments bracket the argument loop and are skipped
                    // entirely when there are no values.
                    AppPaths.BeginArguments(false);
                    int argumentIndex = 0;
                    while (argumentIndex < this._docarray.Length)
                    {
                        if (argumentIndex > 0)
                        {
                            str1 = str1 + ',';
                        }
                        if (!Normalizer.IsNumber(Convert.ToString(this._docarray[argumentIndex])))
                        {
                            str1 = str1 + '\'';
                        }
                        str1 = str1 + Convert.ToString(this._docarray[argumentIndex]);
                        if (!Normalizer.IsNumber(Convert.ToString(this._docarray[argumentIndex])))
                        {
                            str1 = str1 + '\'';
                        }
                        argumentIndex++;
                    }
                    AppPaths.EndArguments(false);
                }
                str1 = str1 + ")";
                this._script.Execute(str1);
                // Errors reported through Script.Exception rather than thrown are logged with
                // their line and column and also make the check fail.
                if (this._script.Exception != null)
                {
                    object[] stateInfo = new object[1];
                    stateInfo[0] = string.Concat(new object[] { "CheckValue ", this.Output, " - ", this._script.Exception.Line, " - ", this._script.Exception.Column, " - ", this._script.Exception.Message });
                    Logger.RunLog(stateInfo);
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.RunLog(exception.Message);
                object[] stateInfo = new object[1];
                stateInfo[0] = exception.Message;
                Logger.RunLog(stateInfo);
                return false;
            }
        }

        private string getResultString()
        {
            object result;
            string value;
            try
            {
                // A null result is returned as the text "null", and any thrown exception yields
                // "error" after logging.
                result = this._script.Evaluate(this._expression);
                if (result == null)
                {
                    value = "null";
                }
                else
                {
                    value = Convert.ToString(result);
                }
            }
            catch (Exception exception)
            {
                this.ErrorLog(exception);
                value = "error";
            }
            return value;
        }

        private void ErrorLog(Exception exception)
        {
            string str;
            // Syntax errors are logged with line and column; every other exception gets only its
            // message.
            if (exception is Microsoft.Scripting.SyntaxErrorException)
            {
                str = string.Concat("表达式语法有误:", this._expression, "\n位置:", ((Microsoft.Scripting.SyntaxErrorException)exception).Line.ToString(), " 列:", ((Microsoft.Scripting.SyntaxErrorException)exception).Column.ToString(), "\n描述：", exception.Message);
            }
            else
            {
                str = string.Concat("表达式运算出错", this._expression, "\n描述：", exception.Message);
            }
            Logger.RunLog(str);
            object[] objArray = new object[1];
            objArray[0] = str;
            Logger.RunLog(objArray);
        }

        public void Read(System.IO.BinaryReader br)
        {
            string version;
            // Newer formats store tagged pairs: a tag string then its value, repeated until the
            // tag "null". Tag "0" is the name and tag "1" is the value. Formats 2006 and earlier
            // store the name then the value with no tags.
            if (DrillDocument.VersionNumber > 2006u)
            {
                version = br.ReadString();
                while (version != "null")
                {
                    if (version == "0")
                    {
                        this._name = br.ReadString();
                    }
                    else if (version == "1")
                    {
                        this._value = br.ReadString();
                    }
                    version = br.ReadString();
                }
            }
            else
            {
                this._name = br.ReadString();
                this._value = br.ReadString();
            }
            // Arguments are derived from the loaded value, not stored, so they are rebuilt here;
            // the values return to placeholders.
            isExpression();
        }

        public void Write(System.IO.BinaryWriter bw)
        {
            // The version check must match Read's exactly, or a file written in one layout would
            // be read in the other.
            if (DrillDocument.VersionNumber <= 2006u)
            {
                bw.Write(this._name);
                bw.Write(this._value);
                return;
            }
            StreamWriterHelper.WriteEntry(bw, "0", this._name);
            StreamWriterHelper.WriteEntry(bw, "1", this._value);
            // This terminator ends Read's tag loop.
            bw.Write("null");
        }

        /// <summary>
        /// key1 and key2 are ignored; the lookup uses key alone.
        /// </summary>
        internal static object GetResourceValue(ResourceDictionary resources, object key, int key1, int key2)
        {
            return resources[key];
        }

        /// <summary>
        /// key1 and key2 are ignored.
        /// </summary>
        internal static void SetTextWrapping(System.Windows.Controls.TextBox textBox, TextWrapping wrapping, int key1, int key2)
        {
            textBox.TextWrapping = wrapping;
        }

        /// <summary>
        /// The command's name, its key in the command list.
        /// </summary>
        public string GetKey()
        {
            return this.Name;
        }
    }
}
