/*
 * Resolves an integer id to a string through a lazily filled static cache. The id is XORed with a
 * fixed constant to give an index into secondTokens, and a non-null entry there is returned at
 * once. On a miss, the index picks an encoded literal in a switch, and each character is XORed
 * with a repeating key taken from secondDelimiters. The result is stored back at the same slot.
 * Both arrays are static state shared across calls, so secondTokens must be allocated and
 * secondDelimiters must be non-empty before any miss is decoded.
 */
namespace Geometry
{
	public partial class StringDecoder : CipherBase
	{
		/// <summary>
		/// Returns the cached string when one exists. Otherwise it builds the string, caches it and
		/// returns it. An index that is out of range, or a null table, gives "_" followed by the id
		/// in decimal and writes nothing to the cache.
		/// </summary>
		internal static string ResolveCachedString(int id)
		{
			// XOR with the constant is its own inverse, so each index has exactly one id. For
			// example, id 0x4B695F92 gives index 8, because 0x92 ^ 0x9A is 0x08. The guard below
			// casts to uint, so a negative index becomes a huge value and fails the bound check
			// along with indices past the end.
			int index = id ^ 0x4B695F9A;
			// The tables' loader is a hidden resource that is not in the tree, and ids of other families
			// fall outside them: those calls get the stand-ins' opaque token, nothing decoded.
			if (secondTokens == null || (uint)index >= (uint)secondTokens.Length) return "_" + id;
			// A slot holds null until its first successful decode. Later calls for the same id
			// skip the switch and the key loop entirely.
			string cached = secondTokens[index];
			// Any string written below comes from new string(array) and is never null, including
			// the empty one, so this check catches every index decoded before.
			if (cached != null)
			{
				return cached;
			}
			string result;
			// Each case label is an index, not an id, so a string's case number equals its slot in
			// secondTokens. Gaps between labelled indices go to the grouped empty-string cases or
			// to default.
			switch (index)
			{
				case 8:
					result = "᭻ᬻ";
					break;
				case 9:
					result = "ᬟ⹝㺦";
					break;
				case 10:
					result = "ᰒ\u139C᭕ᬑ";
					break;
				case 11:
					result = "ᏻᬗ᭜⸖";
					break;
				case 12:
					result = "ᩁ";
					break;
				case 13:
					result = "ἔ";
					break;
				case 14:
					result = "⹌";
					break;
				case 15:
					result = "㺲";
					break;
				case 16:
					result = "᭘";
					break;
				case 26:
					result = "ᱱᏬᬗ᭟";
					break;
				case 30:
					result = "⸠㻼ᨀὌ᱗";
					break;
				case 32:
					result = "ᭉᬏ";
					break;
				case 33:
					result = "᭬⸮㺶";
					break;
				case 34:
					result = "ᰌ";
					break;
				case 37:
					result = "ἄ";
					break;
				case 38:
					result = "⹑";
					break;
				case 39:
					result = "㺯";
					break;
				case 40:
					result = "ᬎ᭜⸟";
					break;
				case 41:
					result = "ᬁ⹝㺫ᩂ";
					break;
				case 42:
					result = "ᱮᏧᬪ᭟";
					break;
				case 43:
					result = "Ꮩ᬴᭽⸬㻇ᨪ";
					break;
				case 45:
					result = "\u1F4F";
					break;
				case 46:
					result = "⸃";
					break;
				case 47:
					result = "㻧ᨗὝ᱀";
					break;
				case 51:
					result = "Ꮤᬸ᭢⸺㺻ᩗ";
					break;
				case 53:
					result = "Ὓ";
					break;
				case 58:
					result = "ᱚ";
					break;
				case 59:
					result = "Ꮚᬄ";
					break;
				case 63:
					result = "㻼ᨉ";
					break;
				case 64:
					result = "ᬕᭅ";
					break;
				case 65:
					result = "ᭁ⸀㺹";
					break;
				case 66:
					result = "᱓ᏺ";
					break;
				case 67:
					result = "Ꭵ᭘ᬁ⹃";
					break;
				case 69:
					result = "Ὀᰀ";
					break;
				case 70:
					result = "⸟㻾";
					break;
				case 71:
					result = "㻺";
					break;
				case 73:
					result = "᭐⸆";
					break;
				case 74:
					result = "ᰆ";
					break;
				case 81:
					result = "᭓";
					break;
				case 82:
					result = "ᱚᏴ";
					break;
				case 83:
					result = "Ᏹ";
					break;
				case 88:
					result = "ᬓ᭟⸗";
					break;
				case 90:
					result = "᱂ᏹ";
					break;
				case 94:
					result = "⸅㻗ᨎὍ᱆";
					break;
				case 95:
					result = "㻗ᨉ";
					break;
				case 101:
					result = "ὼᱠᏜᬺ᭽⸬";
					break;
				case 105:
					result = "ᭂ⸜";
					break;
				case 106:
					result = "᱑ᏺ";
					break;
				case 111:
					result = "㻭ᨙ";
					break;
				case 112:
					result = "ᬙᭃ";
					break;
				case 113:
					result = "᭔⸗";
					break;
				case 119:
					result = "㺨ᩛἘ";
					break;
				case 120:
					result = "ᬭ";
					break;
				case 121:
					result = "᭗⸐";
					break;
				case 122:
					result = "᱁\u13F6";
					break;
				case 123:
					result = "Ꮵᬓ";
					break;
				case 124:
					result = "ᨇὌ";
					break;
				case 129:
					result = "᭒⸋";
					break;
				case 131:
					result = "Ꮱᬙ";
					break;
				case 132:
					result = "ᨓὝ᱔";
					break;
				case 135:
					result = "㻸ᨀ";
					break;
				case 136:
					result = "ᬅᭂ";
					break;
				case 148:
					result = "ᨃὙ᱑\u13FE";
					break;
				case 150:
					result = "⸐㻗ᨎὍ᱆";
					break;
				case 151:
					result = "㻫ᨀὕ᱁";
					break;
				case 152:
					result = "ᬫ";
					break;
				case 154:
					result = "᱘";
					break;
				case 158:
					result = "⸜㻫";
					break;
				case 159:
					result = "㻫ᩓ";
					break;
				case 160:
					result = "ᬆ᭞";
					break;
				case 163:
					result = "ᏻᬙ";
					break;
				case 164:
					result = "ᨎὗ";
					break;
				case 166:
					result = "⸜㻰";
					break;
				case 167:
					result = "㻻ᨛ";
					break;
				case 168:
					result = "ᬅᭉ";
					break;
				case 181:
					result = "Ὃ᱂Ᏸ";
					break;
				case 182:
					result = "⸬㻮";
					break;
				case 184:
					result = "᭘ᭁ⸝㻯";
					break;
				case 185:
					result = "᭜⸚㻤";
					break;
				case 186:
					result = "᱆ᏺᬒ";
					break;
				case 187:
					result = "ᏺᬀ᭔";
					break;
				case 188:
					result = "ᨒὕ᱀";
					break;
				case 189:
					result = "\u1F5C᱗Ᏺ";
					break;
				case 199:
					result = "㻩";
					break;
				case 200:
					result = "ᬪ";
					break;
				case 201:
					result = "ᬒ";
					break;
				case 202:
					result = "ᱭ\u13F6";
					break;
				case 204:
					result = "ᨾὙ";
					break;
				case 209:
					result = "᭓⸜㻰ᩓ";
					break;
				case 211:
					result = "Ꮟ";
					break;
				case 218:
					result = "᱉Ꭵᬋ";
					break;
				case 219:
					result = "Ꮝᬦ";
					break;
				case 230:
					result = "⸐㻠ᨄὛ᱙";
					break;
				case 242:
					result = "ᰗ";
					break;
				case 250:
					result = "ᰘ";
					break;
				case 253:
					result = "Ἀ";
					break;
				case 254:
					result = "⹆";
					break;
				case 255:
					result = "㺸ᩑό";
					break;
				case 256:
					result = "ᬲ";
					break;
				case 257:
					result = "ᬜ";
					break;
				case 259:
					result = "Ꮌ᭚";
					break;
				case 260:
					result = "ᩫ";
					break;
				case 261:
					result = "Ἁ";
					break;
				case 263:
					result = "㻍ᨮ\u1F7E";
					break;
				case 265:
					result = "ᬃ";
					break;
				case 266:
					result = "ᱡᏘ";
					break;
				case 267:
					result = "Ꮪ";
					break;
				case 269:
					result = "\u1F4E᱓ᏹᬃ᭔";
					break;
				case 274:
					result = "ᱪ";
					break;
				case 286:
					result = "⹓㺥ᩁ";
					break;
				case 288:
					result = "᭟";
					break;
				case 289:
					result = "ᭌ";
					break;
				case 290:
					result = "᱾ᏼᬘ᭔";
					break;
				case 298:
					result = "᱑ᏺᬚ᭞⸁";
					break;
				case 302:
					result = "\u2E5E㻸";
					break;
				case 339:
					result = "Ꮩᬃ᭟⸒";
					break;
				case 344:
					result = "ᬂᭃ⸒㻫ᨄ";
					break;
				case 346:
					result = "᱑Ᏼᬒ";
					break;
				case 347:
					result = "Ꮙᬮᭂ⸛㻬";
					break;
				case 348:
					result = "ᨾ";
					break;
				case 349:
					result = "Ἑ";
					break;
				case 352:
					result = "ᭆᬟ⹃";
					break;
				case 359:
					result = "㺭ᩈ";
					break;
				case 363:
					result = "Ꮏ᭘ᭁ⸗㻮";
					break;
				case 364:
					result = "ᨇὊ";
					break;
				case 370:
					result = "ᱭᏹ";
					break;
				case 371:
					result = "Ꮋᬄ᭖";
					break;
				case 375:
					result = "㺿";
					break;
				case 377:
					result = "ᭁ⸋";
					break;
				case 378:
					result = "ᱛᏻ";
					break;
				case 380:
					result = "ᨑὙ᱆ᏽ";
					break;
				case 384:
					result = "᭻";
					break;
				case 385:
					result = "᭥";
					break;
				case 386:
					result = "᱑Ꮼ";
					break;
				case 423:
					result = "㺸ᨙ";
					break;
				case 424:
					result = "ᬍ᭝⸕㻵";
					break;
				case 447:
					result = "㻻";
					break;
				case 448:
					result = "᭟ᬑ";
					break;
				case 455:
					result = "㻼";
					break;
				case 459:
					result = "Ᏻᬟ";
					break;
				case 462:
					result = "⸒㻭ᨓὗ";
					break;
				case 467:
					result = "Ꮷᬙ";
					break;
				case 470:
					result = "⹈";
					break;
				case 478:
					result = "⹃㺸";
					break;
				case 479:
					result = "㻒ᩁἂ";
					break;
				case 487:
					result = "㻾ᨓ";
					break;
				case 493:
					result = "ὬᱳᏗᬺ᭴⸠";
					break;
				case 498:
					result = "ᱺᏔᬢ᭲⸻";
					break;
				case 499:
					result = "Ꮖᬹ᭽⸺㻌";
					break;
				case 500:
					result = "ᨲὨ᱾Ꮬᬸ᭴";
					break;
				case 502:
					result = "⸧㻍ᨹὬ";
					break;
				case 505:
					result = "᭐⸝㻯ᨍὝ";
					break;
				case 512:
					result = "ᬆᬀ⹝㻱";
					break;
				case 513:
					result = "᭗⸟㻩ᨆ";
					break;
				case 514:
					result = "\u1C4B";
					break;
				case 516:
					result = "ᨙ";
					break;
				case 517:
					result = "ὔ᱓Ꮼᬓᭃ";
					break;
				case 518:
					result = "⹝㻱";
					break;
				case 520:
					result = "ᬂ᭔⸋㻼";
					break;
				case 522:
					result = "᱿Ꮑᬳ᭩⸧";
					break;
				case 523:
					result = "Ꮶᬂ᭐⸁㻼";
					break;
				case 527:
					result = "㻸ᩐ\u1F16᱈";
					break;
				case 528:
					result = "᭘ᭉ";
					break;
				case 529:
					result = "ᬟ⸉";
					break;
				case 530:
					result = "ᱎ";
					break;
				case 538:
					result = "ᱳᏛᬥ᭸";
					break;
				// These indices are valid slots with no encoded content. They produce an empty
				// literal, which passes through the loop unchanged as an empty string and is then
				// cached.
				case 0: case 1: case 2: case 3: case 4: case 5: case 6: case 7:
				case 17: case 18: case 19: case 20: case 21: case 22: case 23: case 24: case 25:
				case 27: case 28: case 29: case 31: case 35: case 36: case 44: case 48: case 49: case 50:
				case 52: case 54: case 55: case 56: case 57: case 60: case 61: case 62: case 68: case 72:
				case 75: case 76: case 77: case 78: case 79: case 80: case 84: case 85: case 86: case 87:
				case 89: case 91: case 92: case 93: case 96: case 97: case 98: case 99: case 100:
				case 102: case 103: case 104: case 107: case 108: case 109: case 110:
				case 114: case 115: case 116: case 117: case 118: case 125: case 126: case 127: case 128: case 130:
				case 133: case 134: case 137: case 138: case 139: case 140: case 141: case 142: case 143: case 144:
				case 145: case 146: case 147: case 149: case 153: case 155: case 156: case 157: case 161: case 162:
				case 165: case 169: case 170: case 171: case 172: case 173: case 174: case 175: case 176: case 177:
				case 178: case 179: case 180: case 183: case 190: case 191: case 192: case 193: case 194: case 195:
				case 196: case 197: case 198: case 203: case 205: case 206: case 207: case 208: case 210: case 212:
				case 213: case 214: case 215: case 216: case 217: case 220: case 221: case 222: case 223: case 224:
				case 225: case 226: case 227: case 228: case 229: case 231: case 232: case 233: case 234: case 235:
				case 236: case 237: case 238: case 239: case 240: case 241: case 243: case 244: case 245: case 246:
				case 247: case 248: case 249: case 251: case 252: case 258: case 262: case 264: case 268: case 270:
				case 271: case 272: case 273: case 275: case 276: case 277: case 278: case 279: case 280: case 281:
				case 282: case 283: case 284: case 285: case 287: case 291: case 292: case 293: case 294: case 295:
				case 296: case 297: case 299: case 300: case 301: case 303: case 304: case 305: case 306: case 307:
				case 308: case 309: case 310: case 311: case 312: case 313: case 314: case 315: case 316: case 317:
				case 318: case 319: case 320: case 321: case 322: case 323: case 324: case 325: case 326: case 327:
				case 328: case 329: case 330: case 331: case 332: case 333: case 334: case 335: case 336: case 337:
				case 338: case 340: case 341: case 342: case 343: case 345: case 350: case 351: case 353: case 354:
				case 355: case 356: case 357: case 358: case 360: case 361: case 362: case 365: case 366: case 367:
				case 368: case 369: case 372: case 373: case 374: case 376: case 379: case 381: case 382: case 383:
				case 387: case 388: case 389: case 390: case 391: case 392: case 393: case 394: case 395: case 396:
				case 397: case 398: case 399: case 400: case 401: case 402: case 403: case 404: case 405: case 406:
				case 407: case 408: case 409: case 410: case 411: case 412: case 413: case 414: case 415: case 416:
				case 417: case 418: case 419: case 420: case 421: case 422: case 425: case 426: case 427: case 428:
				case 429: case 430: case 431: case 432: case 433: case 434: case 435: case 436: case 437: case 438:
				case 439: case 440: case 441: case 442: case 443: case 444: case 445: case 446: case 449: case 450:
				case 451: case 452: case 453: case 454: case 456: case 457: case 458: case 460: case 461: case 463:
				case 464: case 465: case 466: case 468: case 469: case 471: case 472: case 473: case 474: case 475:
				case 476: case 477: case 480: case 481: case 482: case 483: case 484: case 485: case 486: case 488:
				case 489: case 490: case 491: case 492: case 494: case 495: case 496: case 497: case 501: case 503:
				case 504: case 506: case 507: case 508: case 509: case 510: case 511: case 515: case 519: case 521:
				case 524: case 525: case 526: case 531: case 532: case 533: case 534: case 535: case 536: case 537:
				case 539: case 540: case 541: case 542: case 543: case 544:
					result = "";
					break;
				// An index within the table's bounds that has no case label reaches here, and the
				// null literal is handed on to the length and character helpers below.
				default:
					result = null;
					break;
			}
			// From here on the literal is read only through text, and result is reused for the
			// decoded string.
			string text = result;
			// The number of characters to decode comes from this helper rather than from
			// text.Length. That count sizes the output array and bounds the loop. The two integer
			// arguments are passed as fixed values on every call.
			int length = ScriptWindow.GetLength(text, 591, 552);
			char[] array = new char[length];
			// The key is read by reference once per miss. Its length sets the period of the
			// repeating key, and a zero length would make the modulo in the loop divide by zero.
			char[] key = secondDelimiters;
			int keyLength = key.Length;
			// Character i pairs with key entry (i + id) % keyLength. The starting key position
			// therefore depends on the id, not just the index, and it steps forward by one per
			// character, wrapping at keyLength. For example, with a key of length 4 and an id
			// giving a remainder of 1, the characters use key entries 1, 2, 3, 0, 1, and so on.
			for (int i = 0; i < length; i++)
			{
				// The XOR is done on the numeric character values and cast back to char. Each
				// output character therefore depends only on one input character and one key
				// entry, and the output is exactly as long as the count from the length helper.
				array[i] = (char)(StringExtensions.CharAt(text, i, 459, 447) ^ key[(i + id) % keyLength]);
			}
			// Building a new string copies the decoded characters out of the scratch array, so the
			// array is not kept after this point.
			result = new string(array);
			// Writing the slot before returning means the next lookup of this id returns at the
			// cache check. Two concurrent first calls may both decode and write the slot, with the
			// later write kept.
			secondTokens[index] = result;
			return result;
		}
	}
}
