/*
 * Turns an integer id into a string: it XORs the id to get a slot index, returns the slot's cached
 * string if it has one, and otherwise decodes the slot's literal character by character against a
 * shared key array and caches the result. Two static arrays are shared across calls: thirdTokens
 * holds one cached result per slot and thirdDelimiters is the key. Both must be set before
 * decoding. While thirdTokens is null, every call returns a placeholder built from the id.
 * Decoding needs two helpers, ElementSearch.GetStringLength for the output length and
 * TrajectoryView.DecodeChar for each raw character, and both receive the same literal.
 */
namespace Geometry
{
    public partial class StringDecoder : CipherBase
    {
        /// <summary>
        /// Takes the external id rather than the slot index, because the id is still needed after
        /// the index is derived: it sets where in the key the XOR pass starts.
        /// </summary>
        internal static string DecodeString(int id)
        {
            // XOR is its own inverse, so a caller targeting slot n passes n ^ 1390533213. For
            // example, id 1390533213 gives index 0. Ids that set the sign bit give a negative
            // index, which the unsigned comparison below turns into a huge value and rejects.
            int index = id ^ 1390533213;
            // The tables' loader is a hidden resource that is not in the tree, and many callers pass ids
            // of other decoders' families: those calls get the stand-ins' opaque token, nothing decoded.
            if (thirdTokens == null || (uint)index >= (uint)thirdTokens.Length) return "_" + id;
            // A null slot means the string has not been decoded yet. A decoded empty string is
            // stored as "", which is non-null, so it is returned here on later calls without
            // running the loop again.
            string result = thirdTokens[index];
            if (result != null)
            {
                return result;
            }

            string encoded;
            // The case labels are sparse, so only the listed indices carry a literal. Every other
            // index falls through to the default branch.
            switch (index)
            {
                case 9: encoded = "⹚"; break;
                case 11: encoded = "ᩋ\u1F16᱆Ꮽᬂ"; break;
                case 13: encoded = "ᱯ"; break;
                case 14: encoded = "ᬊ"; break;
                case 15: encoded = "᭚"; break;
                case 16: encoded = "㻦ᨀὕ᱗"; break;
                case 17: encoded = "⸕㻤ᨎὙ᱆"; break;
                case 18: encoded = "Ὃ᱆Ꮷᬟ᭟⸔"; break;
                case 21: encoded = "ᱮ"; break;
                case 36: encoded = "Ꭹᭉ"; break;
                case 38: encoded = "ᬏ"; break;
                case 42: encoded = "Ἐ"; break;
                case 44: encoded = "\u139C"; break;
                case 45: encoded = "᱖Ᏼᬂ᭐"; break;
                case 48: encoded = "㻻"; break;
                case 49: encoded = "⸷㻧ᨕ"; break;
                case 51: encoded = "ᨑὑ"; break;
                case 52: encoded = "Ꮼ"; break;
                case 55: encoded = "ᬩ᭄"; break;
                case 56: encoded = "㻭ᨏ\u1F5C"; break;
                case 57: encoded = "⸒"; break;
                case 58: encoded = "ὐᰃ"; break;
                case 59: encoded = "ᨑἍ"; break;
                case 60: encoded = "Ᏹᬐ"; break;
                case 61: encoded = "᱂Ꭷ"; break;
                case 62: encoded = "᭗⸕"; break;
                case 69: encoded = "᱂Ꭴ"; break;
                case 70: encoded = "ᭃ⸐"; break;
                case 71: encoded = "ᬟ᭒"; break;
                case 72: encoded = "㻩ᨔ"; break;
                case 73: encoded = "⹃㺦ᩑἈ"; break;
                case 74: encoded = "\u1F5A᱖"; break;
                case 75: encoded = "ᨀἉ"; break;
                case 76: encoded = "Ꮩ᬴᭽⸬㻑"; break;
                case 79: encoded = "ᬄ"; break;
                case 80: encoded = "㺹"; break;
                case 81: encoded = "⹁"; break;
                case 83: encoded = "ᨀὋ᱗"; break;
                case 84: encoded = "Ꭿ"; break;
                case 85: encoded = "ᰒᎤ"; break;
                case 86: encoded = "᭒⸜㻽ᨏὌ"; break;
                case 88: encoded = "㺨ᩌἘ"; break;
                case 91: encoded = "ᨍὐ"; break;
                case 92: encoded = "Ꮵᬙ"; break;
                case 93: encoded = "ᱚᏡ"; break;
                case 96: encoded = "㻗ᨎ"; break;
                case 101: encoded = "ᱶᏇᬿ᭽⸿㻗"; break;
                case 102: encoded = "᭒⸜"; break;
                case 103: encoded = "ᬒᭅ"; break;
                case 104: encoded = "㻮ᨎ"; break;
                case 106: encoded = "Ὕ\u1C4A"; break;
                case 107: encoded = "ᨎὟ"; break;
                case 108: encoded = "Ᏻᬚ"; break;
                case 113: encoded = "⸨"; break;
                case 114: encoded = "ὥᰒᎸ᭖"; break;
                case 116: encoded = "Ꮶᬌ"; break;
                case 117: encoded = "ᱟᏰ"; break;
                case 118: encoded = "ᭂ⸀"; break;
                case 119: encoded = "ᬐ᭒"; break;
                case 120: encoded = "㻸ᨍ"; break;
                case 121: encoded = "⹖"; break;
                case 133: encoded = "᱂Ᏼ"; break;
                case 134: encoded = "᭗⸒"; break;
                case 135: encoded = "ᬅ᭄"; break;
                case 136: encoded = "㻻ᨂ"; break;
                case 138: encoded = "\u1F5Cᱝ"; break;
                case 139: encoded = "ᨒὁ"; break;
                case 140: encoded = "ᏸᬌ"; break;
                case 141: encoded = "᱆Ꮵ"; break;
                case 142: encoded = "᭒⸋"; break;
                case 143: encoded = "ᬒ"; break;
                case 146: encoded = "ὗ᱀ᏼᬑ᭘⸝"; break;
                case 148: encoded = "\u13F6ᬩ᭘⸝"; break;
                case 150: encoded = "᭞"; break;
                case 151: encoded = "ᬜ"; break;
                case 152: encoded = "㻺ᨄ\u1F5E"; break;
                case 153: encoded = "⸀㻼"; break;
                case 154: encoded = "Ὓ᱆"; break;
                case 155: encoded = "ᨉ\u1F5C"; break;
                case 167: encoded = "ᬹ᭣⸺㻏ᨨὶ"; break;
                case 172: encoded = "Ꮦᬩ᭾⸦㻜"; break;
                case 177: encoded = "⸐㻧ᨌ"; break;
                case 178: encoded = "ὧ᱖"; break;
                case 179: encoded = "ᨯό᱿Ꮠ"; break;
                case 181: encoded = "᱆ᏺᬒ"; break;
                case 182: encoded = "᭞⸅㻭"; break;
                case 183: encoded = "ᬐ᭘"; break;
                case 184: encoded = "㻼ᨀὐ"; break;
                case 185: encoded = "⸀㻼ᨌ"; break;
                case 189: encoded = "ᱴᏙᬷ᭥"; break;
                case 191: encoded = "ᬣ᭡"; break;
                case 203: encoded = "ᨂἉ"; break;
                case 204: encoded = "Ꮋᬒ᭐⸇"; break;
                case 205: encoded = "ᱭᏼ"; break;
                case 207: encoded = "ᬩ᭟"; break;
                case 208: encoded = "㻗ᨂ"; break;
                case 211: encoded = "ᨭὺ᱾Ꮚᬹ᭺"; break;
                case 214: encoded = "ᬑ⹉㺨"; break;
                case 229: encoded = "᱗ᏻ᭛᭄⸀"; break;
                case 232: encoded = "㻳ᩑὅ"; break;
                case 237: encoded = "ᱪᏅ"; break;
                case 240: encoded = "㻬ᨀὊ᱙"; break;
                case 246: encoded = "ᬑ⹜㺨"; break;
                case 261: encoded = "᱁ᏽᬎ"; break;
                case 262: encoded = "᭬⹓"; break;
                case 263: encoded = "᭞"; break;
                case 264: encoded = "㺹ᩑ"; break;
                case 265: encoded = "⹃㻋"; break;
                case 269: encoded = "ᰞᎥ᭚"; break;
                case 270: encoded = "ᬻ"; break;
                case 271: encoded = "᭖ᬑ"; break;
                case 274: encoded = "Ἀ"; break;
                case 275: encoded = "ᩕ"; break;
                case 276: encoded = "Ꭳ"; break;
                case 277: encoded = "ᰊ"; break;
                case 278: encoded = "᭡⸼㻁ᨯὬ"; break;
                case 280: encoded = "㻏ᩑἌ"; break;
                case 281: encoded = "⸾㻁"; break;
                case 282: encoded = "άᱠ"; break;
                case 283: encoded = "ᨭὨ"; break;
                case 284: encoded = "Ꮏ"; break;
                case 285: encoded = "ᱶᎤ"; break;
                case 287: encoded = "ᬦ᭾⸠㻜"; break;
                case 290: encoded = "\u1F4E᱓ᏹᬃ᭔"; break;
                case 292: encoded = "᎘᭼"; break;
                case 293: encoded = "᱓Ꮽᬓ᭮"; break;
                case 300: encoded = "Ꮢᭆ"; break;
                case 301: encoded = "ᱨ"; break;
                case 302: encoded = "ᬜ"; break;
                case 304: encoded = "㺨ᨻἅ"; break;
                case 313: encoded = "⹙㺦ᩋ"; break;
                case 315: encoded = "ᩏ"; break;
                case 326: encoded = "᭝⸜㻫ᨊὝ᱀"; break;
                case 333: encoded = "᱕Ᏺᬕ᭐⸗㺺"; break;
                case 343: encoded = "ᬪ᭢⸛㻸"; break;
                case 349: encoded = "ᰂᎻ"; break;
                case 353: encoded = "⹙㺦ᨆὟ"; break;
                case 355: encoded = "ᨢὌ᱀ᏹ᭝᭾"; break;
                case 373: encoded = "᱑ᏺᬃ᭟⸇㻺ᨘ"; break;
                case 375: encoded = "᭖ᬛ"; break;
                case 377: encoded = "⸃㻧ᨒὌ"; break;
                case 380: encoded = "Ꭵ᭘ᬁ"; break;
                case 381: encoded = "ᱠᏴᬏ᭞⸝"; break;
                case 386: encoded = "ἘᰏᎵ"; break;
                case 387: encoded = "ᨾὔ"; break;
                case 388: encoded = "Ᏸᬘ"; break;
                case 391: encoded = "ᬦ᭵"; break;
                case 393: encoded = "⸣㻝"; break;
                case 394: encoded = "Ὀ᱓Ꮱᬞ"; break;
                case 397: encoded = "᱔Ᏼᬕ᭔⸇"; break;
                case 401: encoded = "⸑㻭ᨕὙ"; break;
                case 402: encoded = "ὄ"; break;
                case 426: encoded = "ὡ"; break;
                case 439: encoded = "ᬣ᭥⸵㺥ᩙ"; break;
                case 441: encoded = "⸫"; break;
                case 442: encoded = "ὃ᱑Ꮷᬚ᭗⸎"; break;
                case 453: encoded = "ᰒᎰ"; break;
                case 459: encoded = "ᨂ"; break;
                case 460: encoded = "ᏸᬗ"; break;
                case 463: encoded = "ᬵ᭙⸒㻡ᨏ"; break;
                case 468: encoded = "Ꮱ"; break;
                case 469: encoded = "ᱛ"; break;
                case 470: encoded = "᭓"; break;
                case 471: encoded = "ᬟ᭟"; break;
                case 472: encoded = "㻡ᨒ"; break;
                case 473: encoded = "⹐"; break;
                case 475: encoded = "ᨄὖ᱖\u13F6"; break;
                case 477: encoded = "᱆Ᏸᬎᭅ"; break;
                case 479: encoded = "ᬩ᭘⹂"; break;
                case 482: encoded = "ὼ᱀Ᏼᬁ᭲⸆㻺"; break;
                case 510: encoded = "᭴⸼㻎"; break;
                case 511: encoded = "ᬃ᭟⸚㻼"; break;
                case 513: encoded = "⸃㺹ᩏὁ"; break;
                case 516: encoded = "Ꮭᬷ᭥⸰㻀"; break;
                case 518: encoded = "᭒⸜㻤ᨎὊ"; break;
                case 519: encoded = "ᬆᬃ⹝㻱"; break;
                case 524: encoded = "Ꮶᬂ᭐⸁㻼"; break;
                case 525: encoded = "᱂Ꭶ᭘ᭈ"; break;
                case 526: encoded = "ᭁ⹇㺦ᨛ"; break;
                case 527: encoded = "ᬐ᭝⸒㻯"; break;
                case 530: encoded = "\u1F16᱈"; break;
                case 531: encoded = "ᨕὁ᱂Ᏸ"; break;
                case 533: encoded = "᱙ᏻᬙᭅ⸀"; break;
                case 534: encoded = "᭮"; break;
                case 535: encoded = "ᬷ᭣⸰㺨ᩛἘ"; break;
                case 538: encoded = "ὐ᱗ᏼᬑ᭙⸇"; break;
                case 544: encoded = "㺪"; break;
                case 554: encoded = "\u1F5E᱗Ᏸᬒ"; break;
                default:
                    // An in-range index with no literal decodes from an empty literal. Null is
                    // chosen only for indices of 558 or more. Those indices pass the guard above
                    // only when thirdTokens has more than 558 slots.
                    encoded = index >= 0 && index < 558 ? "" : null;
                    break;
            }

            // The length comes from the helper rather than from encoded.Length, so the output need
            // not be as long as the literal. The two integer arguments are the same on every call,
            // and the per-character helper below gets its own fixed pair.
            int length = ElementSearch.GetStringLength(encoded, 290, 279);
            char[] array = new char[length];
            // Every call reads the same key array. Its length must be non-zero, or the modulo in
            // the loop throws DivideByZeroException.
            char[] key = thirdDelimiters;
            int keyLength = key.Length;
            for (int i = 0; i < length; i++)
            {
                // Each raw character is XORed with a key entry, and the key position is offset by
                // the id. With a key length of 4 and id 10, output characters 0, 1, 2 and 3 use
                // key entries 2, 3, 0 and 1. Once the guard has passed, the index is non-negative
                // and the XOR constant is positive, so the id is non-negative. That keeps the
                // remainder, and the key position, non-negative.
                array[i] = (char)(TrajectoryView.DecodeChar(encoded, i, 229, 191) ^ key[(i + id) % keyLength]);
            }
            result = new string(array);
            // Storing the result makes the cache check above return it on the next call with the
            // same id. No lock guards the write, so two threads decoding the same slot each run
            // the loop and each store their result.
            thirdTokens[index] = result;
            return result;
        }
    }
}
