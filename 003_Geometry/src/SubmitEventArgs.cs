using System;
using Microsoft.Scripting;

namespace Geometry
{
    // 包含事件的结构
    public class SubmitEventArgs : EventArgs
    {
        /// <summary>
        /// Listeners clear Accepted to keep the input open instead of showing a new prompt.
        /// </summary>
        public bool Accepted;
        public String Code;
        public String Banner;
        public bool Continued;
        public SyntaxErrorException SyntaxError;

        public SubmitEventArgs()
        {
            // Defaults to accepted, so a submit with no listeners still produces a fresh prompt.
            this.Accepted = true;
            this.Code = StringDecoder.DecodeString4(1467998781);
            this.Banner = StringDecoder.DecryptString2(687115555);
        }
    }
}
