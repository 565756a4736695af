/*
 * Holds an integer code and tests it against twenty fixed rules, each a range or set-membership
 * check on values between 13 and 18. The first instance constructed becomes the shared static
 * Instance, and later instances leave it unchanged. ParseSource stores a dotted source string and
 * builds a key from its first two segments, which BuildMessage appends for codes 13 through 17.
 * SetCode changes which rules pass and which message branch runs, so callers should set the code
 * before reading results. A separate cleared flag is set by MarkCleared and read by IsCleared, and
 * nothing in the class resets it.
 */
using System;
using System.Windows.Forms;

namespace Geometry
{
    public class CodeChecker
    {
        private int code;
        private bool cleared = false;
        private string source;
        /// <summary>
        /// Stays null until ParseSource sees at least one dot, and keeps its previous value if a
        /// later source has no dot.
        /// </summary>
        private string sourceKey;

        public static CodeChecker Instance;

        public CodeChecker(int code)
        {
            this.code = code;

            // Only the first constructor call assigns Instance, so it keeps pointing at the
            // earliest instance.
            if (Instance == null)
                Instance = this;
        }

        public void MarkCleared()
        {
            cleared = true;
        }

        public bool IsCleared()
        {
            return cleared;
        }

        public bool ValidateRuleOne()
        {
            // For example, code 17 passes this rule and rule four, but fails rule two, which
            // accepts only 16.
            return code >= 16 && code <= 18;
        }

        public bool ValidateRuleTwo()
        {
            return code == 16;
        }

        public bool ValidateRuleThree()
        {
            return code == 16 || code == 18;
        }

        public bool ValidateRuleFour()
        {
            return code >= 13 && code <= 17;
        }

        public bool ValidateRuleFive()
        {
            return code == 16 || code == 18;
        }

        public bool ValidateRuleSix()
        {
            return code == 16 || code == 18;
        }

        public bool ValidateRuleSeven()
        {
            return code == 13 || code == 15 || code == 16 || code == 17;
        }

        public bool ValidateRuleEight()
        {
            return false;
        }

        public bool ValidateRuleNine()
        {
            return code >= 16 && code <= 18;
        }

        public bool ValidateRuleTen()
        {
            return code == 16;
        }

        public bool ValidateRuleEleven()
        {
            return code == 16 || code == 18;
        }

        public bool ValidateRuleTwelve()
        {
            return code == 16;
        }

        public bool ValidateRuleThirteen()
        {
            return code == 16;
        }

        public bool ValidateRuleFourteen()
        {
            return code == 16;
        }

        public bool ValidateRuleFifteen()
        {
            return code == 16 || code == 18;
        }

        public bool ValidateRuleSixteen()
        {
            return code >= 15 && code <= 18;
        }

        public bool ValidateRuleSeventeen()
        {
            return code == 14;
        }

        public bool ValidateRuleEighteen()
        {
            return code == 16;
        }

        public bool ValidateRuleNineteen()
        {
            return code >= 13 && code <= 17;
        }

        public bool ValidateRuleTwenty()
        {
            return code >= 16 && code <= 18;
        }

        public int GetCode()
        {
            return this.code;
        }

        public void SetCode(int code)
        {
            this.code = code;
        }

        public string BuildMessage()
        {
            // Codes 13 to 17 append sourceKey. A null key concatenates as nothing, so calling this
            // before ParseSource does not throw.
            switch (this.code)
            {
                case 13:
                    return "" + this.sourceKey;
                case 14:
                    return "" + this.sourceKey + "";
                case 15:
                    return "" + this.sourceKey + "";
                case 16:
                    return "" + this.sourceKey + "";
                case 17:
                    return "" + this.sourceKey + "";
                case 18:
                    return "";
                default:
                    return "";
            }
        }

        public string GetDescription()
        {
            switch (this.code)
            {
                case 13:
                    return "";
                case 14:
                    return "";
                case 15:
                    return "";
                case 16:
                    return "";
                case 17:
                    return "";
                case 18:
                    return "";
                default:
                    return "";
            }
        }

        public string GetSource()
        {
            return this.source;
        }

        public void ParseSource(string source)
        {
            // The source is stored before splitting, so a null argument is recorded and then
            // throws at Split.
            this.source = source;
            string[] array = source.Split(new char[]
            {
                '.'
            });
            // For "a.b.c" the key becomes "a_b", and later segments are dropped. For "abc" there
            // is only one segment, so the key is left as it was.
            if (array.Length > 1)
            {
                this.sourceKey = array[0] + "_" + array[1];
            }
        }
    }

}
