/*
 * Parses one block of a text stream made of paired lines, an integer code line followed by a value
 * line, into a string-keyed dictionary and a list of child SettingsStore entries. Each Read…Block
 * method pulls pairs through ReadGroup into the shared Version and LineText fields, stores the
 * codes it knows under keys from StringDecoder, passes over the others, and stops at a terminating
 * code, 0 in all but the inner loops. It returns the text of that last pair, so the caller holds
 * the label of the next block without reading again. SetName seeds name-dependent defaults through
 * convert, and Clone rebuilds a copy with the same name, values and cloned children.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
	public class ProfileRecord
	{
		/// <summary>
		/// Integer code of the pair most recently read by ReadGroup; every read loop branches on
		/// it, so it is overwritten on each read.
		/// </summary>
		protected int Version;
		/// <summary>
		/// Value line of the pair most recently read; it stays current until the next ReadGroup
		/// call.
		/// </summary>
		protected String LineText;
		/// <summary>
		/// Record name, set only through SetName so that convert runs on every change.
		/// </summary>
		String str;
		// メンバ変数
		Dictionary<String, Object> data;
		/// <summary>
		/// Child entries built by ReadScriptBlock and ReadPhysicsBlock; the other readers write
		/// only to the dictionary.
		/// </summary>
		List<SettingsStore> children;

		public String GetName()
		{
			return this.str;
		}
		/// <summary>
		/// convert runs on every call and overwrites the matching keys, so naming a record after it
		/// has been read replaces any values the read stored under those keys.
		/// </summary>
		public void SetName( String s )
		{
			this.str = s;
			convert();
		}
		/// <summary>
		/// Returns the live dictionary rather than a copy, so callers that write through it change
		/// this record directly; Clone relies on this to fill the new record.
		/// </summary>
		public Dictionary<String, Object> GetValues()
		{
			return this.data;
		}
		/// <summary>
		/// Returns the live child list, so additions made by a caller become part of this record
		/// and are cloned by Clone.
		/// </summary>
		public List<SettingsStore> GetEntries()
		{
			return this.children;
		}
		// コンストラクタ
		//-----------------------------------------
		public ProfileRecord ()
		{
			// Every record starts with these two entries, and each Read…Block method can overwrite
			// a key only when it sees the matching code.
			data = new Dictionary<String, Object>();
			data[ StringDecoder.DecryptString( 1890623844 ) ] = StringDecoder.DecodeString6( 224054055 );
			GetValues()[ StringDecoder.DecodeString2( 1906432877 ) ] = StringDecoder.Decrypt( 957506102 );
			children = new List<SettingsStore>();
		}
		/// <summary>
		/// Builds the copy in a fixed order: the constructor seeds its defaults, SetName lets
		/// convert write its name defaults, and then every source entry is written over them. A key
		/// that convert sets but the source lacks keeps the convert value in the copy. Version and
		/// LineText are not carried over.
		/// </summary>
		public ProfileRecord Clone()
		{
			ProfileRecord dst = new ProfileRecord();
			dst.SetName( this.str );
			// Entries are assigned by indexer, so keys that are already present from the
			// constructor or convert are overwritten rather than added twice.
			foreach ( String key in data.Keys ) {  
				dst.GetValues()[ key ] = data[ key ];
			}
			if ( children.Count > 0 ) {
				foreach ( SettingsStore t1 in children ) {
					// Each child is copied through its own Clone, so the two records do not share
					// child objects.
					dst.children.Add( t1.Clone() );
				}
			}
			return dst;
		}
		/// <summary>
		/// Checks the name against several StringDecoder strings through ArcSegment.StringsEqual
		/// and writes default values for each match. The checks are separate ifs rather than an
		/// else chain, so if more than one of them matches, a key written by more than one branch
		/// keeps the value from the later branch.
		/// </summary>
		void convert()
		{
			if ( ArcSegment.StringsEqual( str, StringDecoder.DecodeString6( 224053811 ), 62, 76 ) ||
				ArcSegment.StringsEqual( str, StringDecoder.DecodeString3( 1540053032 ), 574, 588 ) ) {
				data[ StringDecoder.DecodeString2( 1906432876 ) ] = 0u;
				data[ StringDecoder.DecodeString3( 1540053033 ) ] = 1d;
				data[ StringDecoder.DecodeString3( 1540053034 ) ] = 0d;
				data[ StringDecoder.DecodeString3( 1540053035 ) ] = 0;
				data[ StringDecoder.DecodeString6( 224053810 ) ] = 0;
			}
			if ( ArcSegment.StringsEqual( str, StringDecoder.DecodeString4( 1467999168 ), 969, 955 ) ) {
				data[ StringDecoder.DecodeString6( 224053809 ) ] = 1d;
				data[ StringDecoder.DecodeString6( 224053808 ) ] = 0d;
			}
			if ( ArcSegment.StringsEqual( str, StringDecoder.DecodeString6( 224053807 ), 518, 628 ) ) {
				data[ StringDecoder.DecodeString3( 1540053028 ) ] = 1d;
				data[ StringDecoder.DecodeString3( 1540053029 ) ] = 1d;
				data[ StringDecoder.DecodeString3( 1540053030 ) ] = 1d;
				data[ StringDecoder.DecodeString3( 1540053034 ) ] = 0d;
			}
			if ( ArcSegment.StringsEqual( str, StringDecoder.DecodeString3( 1540053031 ), 229, 151 ) ) {
				data[ StringDecoder.DecodeString2( 1906432879 ) ] = 0d;
				// This value is 2π written out to double precision.
				data[ StringDecoder.DecodeString2( 1906432795 ) ] = 6.283185307179586;
			}
		}

		// DXFファイルオブジェクトの読み込み
		//-------------------------------------
		//コードの取得
		void ReadGroup( StreamReader st )
		{
			// Reads two lines per call: the first is turned into the integer code, and the second
			// is stored unchanged as the value text. Every read loop below depends on this
			// pairing, so skipping a line would shift codes and values out of step for the rest of
			// the stream.
			this.Version = NumberConverter.ToInt32( Gauge.ReadNextLine( st, 684, 708 ), 0 );	//コード
			// StreamReader.ReadLine returns null once the stream is exhausted, and a null value
			// text then reaches whatever parses it.
			this.LineText = st.ReadLine();							//テキストを取得
		}

		/// <summary>
		/// Reads pairs until a code 0 pair and writes known codes to fixed keys. Text codes 5, 6
		/// and 8 are stored as they are, code 62 goes through StatusIndicator.ParseInt, and the
		/// remaining numeric codes are converted to doubles. Unknown codes are read and dropped.
		/// The code 0 pair is consumed, and its text is returned to the caller.
		/// </summary>
		public String ReadLayerBlock( StreamReader st )
		{
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString5( 1434660737 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString3( 1540053442 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.ResolveString( 1017064813 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString( 540081618 ) ] = Numeric.ParseDouble( LineText, 370, 319 );
						break;
					case 11:
						data[ StringDecoder.DecodeString5( 1434660738 ) ] = Numeric.ParseDouble( LineText, 168, 229 );
						break;
					case 20:
						data[ StringDecoder.DecodeString2( 1906432878 ) ] = Numeric.ParseDouble( LineText, 351, 274 );
						break;
					case 21:
						data[ StringDecoder.Decrypt( 957505572 ) ] = Numeric.ParseDouble( LineText, 726, 667 );
						break;
					case 30:
						data[ StringDecoder.DecryptString2( 687115484 ) ] = Numeric.ParseDouble( LineText, 874, 807 );
						break;
					case 31:
						// Unlike the other numeric codes, this one uses double.Parse, which
						// follows the current culture and throws FormatException on text it cannot
						// read.
						data[ StringDecoder.DecryptString( 1890623842 ) ] = double.Parse( LineText );
						break;
					case 39:
						data[ StringDecoder.DecryptString( 1890623845 ) ] = Numeric.ParseDouble( LineText, 52, 121 );
						break;
					case 48:
						data[ StringDecoder.DecodeString4( 1467998271 ) ] = Numeric.ParseDouble( LineText, 865, 812 );
						break;
					case 62:
						data[ StringDecoder.Decrypt( 957505573 ) ] = StatusIndicator.ParseInt( LineText, 430, 441 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Same pair loop as ReadLayerBlock, with a smaller set of codes: one point, 10 through 30,
		/// plus 39, 48 and 62, under a different set of keys. Code 30 goes through double.Parse. It
		/// returns the text of the code 0 pair that ends the loop.
		/// </summary>
		public String ReadSpriteBlock( StreamReader st )
		{
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString2( 1906432877 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString5( 1434660739 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecryptString2( 687115487 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecryptString( 1890623843 ) ] = Numeric.ParseDouble( LineText, 310, 379 );
						break;
					case 20:
						data[ StringDecoder.DecodeString( 540081617 ) ] = Numeric.ParseDouble( LineText, 456, 389 );
						break;
					case 30:
						data[ StringDecoder.DecryptString2( 687115484 ) ] = double.Parse( LineText );
						break;
					case 39:
						data[ StringDecoder.ResolveString( 1017064812 ) ] = Numeric.ParseDouble( LineText, 887, 826 );
						break;
					case 48:
						data[ StringDecoder.Decrypt( 957505575 ) ] = Numeric.ParseDouble( LineText, 228, 169 );
						break;
					case 62:
						data[ StringDecoder.DecodeString6( 224053817 ) ] = StatusIndicator.ParseInt( LineText, 295, 304 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Same loop shape as ReadSpriteBlock, with three text codes and an extra code 40 read
		/// through double.Parse. The point codes 10, 20 and 30 are written to keys of their own,
		/// and code 30 goes through Numeric.ParseDouble here.
		/// </summary>
		public String ReadMeshBlock( StreamReader st )
		{
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString2( 1906432877 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString5( 1434660739 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecryptString2( 687115487 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString3( 1540053024 ) ] = Numeric.ParseDouble( LineText, 3, 78 );
						break;
					case 20:
						data[ StringDecoder.DecodeString4( 1467998270 ) ] = Numeric.ParseDouble( LineText, 936, 997 );
						break;
					case 30:
						data[ StringDecoder.DecodeString2( 1906432873 ) ] = Numeric.ParseDouble( LineText, 456, 389 );
						break;
					case 39:
						data[ StringDecoder.ResolveString( 1017064812 ) ] = Numeric.ParseDouble( LineText, 892, 817 );
						break;
					case 40:
						data[ StringDecoder.DecodeString6( 224053806 ) ] = double.Parse( LineText );
						break;
					case 48:
						data[ StringDecoder.Decrypt( 957505575 ) ] = Numeric.ParseDouble( LineText, 271, 322 );
						break;
					case 62:
						data[ StringDecoder.DecodeString6( 224053817 ) ] = StatusIndicator.ParseInt( LineText, 261, 274 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Reads two points (10/20/30 and 11/21/31) and the numeric codes 39 to 42 and 48 until
		/// code 0. Codes 41 and 42 go through double.Parse while the rest use Numeric.ParseDouble,
		/// so the two groups can react differently to the same malformed text.
		/// </summary>
		public String ReadTextureBlock( StreamReader st )
		{
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString5( 1434660737 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString3( 1540053442 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.ResolveString( 1017064813 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString( 540081616 ) ] = Numeric.ParseDouble( LineText, 348, 273 );
						break;
					case 11:
						data[ StringDecoder.DecodeString6( 224053805 ) ] = Numeric.ParseDouble( LineText, 965, 904 );
						break;
					case 20:
						data[ StringDecoder.DecodeString2( 1906432872 ) ] = Numeric.ParseDouble( LineText, 416, 493 );
						break;
					case 21:
						data[ StringDecoder.DecodeString5( 1434659964 ) ] = Numeric.ParseDouble( LineText, 588, 513 );
						break;
					case 30:
						data[ StringDecoder.DecryptString2( 687115486 ) ] = Numeric.ParseDouble( LineText, 754, 703 );
						break;
					case 31:
						data[ StringDecoder.ResolveString( 1017064815 ) ] = Numeric.ParseDouble( LineText, 20, 89 );
						break;
					case 39:
						data[ StringDecoder.DecryptString( 1890623845 ) ] = Numeric.ParseDouble( LineText, 432, 509 );
						break;
					case 40:
						data[ StringDecoder.DecodeString3( 1540053025 ) ] = Numeric.ParseDouble( LineText, 471, 410 );
						break;
					case 41:
						data[ StringDecoder.DecodeString4( 1467998269 ) ] = double.Parse( LineText );
						break;
					case 42:
						data[ StringDecoder.DecodeString2( 1906432795 ) ] = double.Parse( LineText );
						break;
					case 48:
						data[ StringDecoder.DecodeString4( 1467998271 ) ] = Numeric.ParseDouble( LineText, 247, 186 );
						break;
					case 62:
						data[ StringDecoder.Decrypt( 957505573 ) ] = StatusIndicator.ParseInt( LineText, 433, 422 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// The first pair is read before the default is written, but the loop has not handled that
		/// pair yet, so a code 7 appearing first still overwrites the default. Code 1 is stored as
		/// text here, and codes 72 and 73 are stored as integers.
		/// </summary>
		public String ReadMaterialBlock( StreamReader st )
		{
			ReadGroup( st );
			// This key is the one case 7 writes, so it keeps this default only when the block has
			// no code 7.
			data[ StringDecoder.DecryptString2( 687115473 ) ] = StringDecoder.DecodeString3( 1540053026 );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 1:
						data[ StringDecoder.DecryptString( 1890623841 ) ] = LineText;
						break;
					case 5:
						data[ StringDecoder.Decrypt( 957506534 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString4( 1467998268 ) ] = LineText;
						break;
					case 7:
						data[ StringDecoder.DecryptString2( 687115473 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString3( 1540053027 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString6( 224053804 ) ] = Numeric.ParseDouble( LineText, 516, 585 );
						break;
					case 11:
						data[ StringDecoder.DecryptString( 1890623840 ) ] = Numeric.ParseDouble( LineText, 16, 93 );
						break;
					case 20:
						data[ StringDecoder.ResolveString( 1017064814 ) ] = Numeric.ParseDouble( LineText, 137, 196 );
						break;
					case 21:
						data[ StringDecoder.DecodeString4( 1467998267 ) ] = Numeric.ParseDouble( LineText, 234, 167 );
						break;
					case 30:
						data[ StringDecoder.DecodeString5( 1434659965 ) ] = Numeric.ParseDouble( LineText, 786, 863 );
						break;
					case 31:
						data[ StringDecoder.DecodeString( 540081630 ) ] = Numeric.ParseDouble( LineText, 20, 89 );
						break;
					case 39:
						data[ StringDecoder.DecodeString( 540081631 ) ] = Numeric.ParseDouble( LineText, 727, 666 );
						break;
					case 40:
						data[ StringDecoder.DecryptString2( 687115472 ) ] = Numeric.ParseDouble( LineText, 3, 78 );
						break;
					case 41:
						data[ StringDecoder.DecodeString5( 1434659966 ) ] = double.Parse( LineText );
						break;
					case 48:
						data[ StringDecoder.DecodeString2( 1906432875 ) ] = Numeric.ParseDouble( LineText, 470, 411 );
						break;
					case 50:
						data[ StringDecoder.Decrypt( 957505569 ) ] = double.Parse( LineText );
						break;
					case 62:
						data[ StringDecoder.DecryptString( 1890623541 ) ] = StatusIndicator.ParseInt( LineText, 792, 783 );
						break;
					case 72:
						data[ StringDecoder.Decrypt( 957505574 ) ] = StatusIndicator.ParseInt( LineText, 651, 668 );
						break;
					case 73:
						data[ StringDecoder.DecodeString3( 1540053052 ) ] = StatusIndicator.ParseInt( LineText, 636, 619 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Like ReadMaterialBlock, with additional integer codes 71 to 73 and numeric codes 41 and
		/// 44. Codes 1 and 3 share one branch that appends text to a string the record already
		/// holds.
		/// </summary>
		public String ReadLightBlock( StreamReader st )
		{
			ReadGroup( st );
			data[ StringDecoder.ResolveString( 1017064785 ) ] = StringDecoder.DecodeString( 540082149 );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 1:
					case 3:
						// The stored value is read by indexer and cast to String, so the read
						// throws KeyNotFoundException when the key is absent and
						// InvalidCastException when its value is not a string. Each code 1 or 3
						// line extends the result in stream order.
						data[ StringDecoder.DecodeString4( 1467999022 ) ] = (String)data[ StringDecoder.DecryptString2( 687115274 ) ] + LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString4( 1467998268 ) ] = LineText;
						break;
					case 7:
						data[ StringDecoder.DecryptString2( 687115473 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString3( 1540053027 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString6( 224053803 ) ] = Numeric.ParseDouble( LineText, 1018, 951 );
						break;
					case 11:
						data[ StringDecoder.DecodeString4( 1467998266 ) ] = Numeric.ParseDouble( LineText, 570, 631 );
						break;
					case 20:
						data[ StringDecoder.DecodeString5( 1434659967 ) ] = Numeric.ParseDouble( LineText, 815, 866 );
						break;
					case 21:
						data[ StringDecoder.DecodeString( 540081629 ) ] = Numeric.ParseDouble( LineText, 32, 109 );
						break;
					case 30:
						data[ StringDecoder.ResolveString( 1017064784 ) ] = Numeric.ParseDouble( LineText, 98, 47 );
						break;
					case 31:
						data[ StringDecoder.DecodeString2( 1906432874 ) ] = Numeric.ParseDouble( LineText, 61, 112 );
						break;
					case 39:
						data[ StringDecoder.DecodeString( 540081631 ) ] = Numeric.ParseDouble( LineText, 120, 53 );
						break;
					case 40:
						data[ StringDecoder.DecryptString2( 687115472 ) ] = Numeric.ParseDouble( LineText, 820, 889 );
						break;
					case 41:
						data[ StringDecoder.DecodeString6( 224053802 ) ] = Numeric.ParseDouble( LineText, 251, 182 );
						break;
					case 44:
						data[ StringDecoder.ResolveString( 1017064787 ) ] = double.Parse( LineText );
						break;
					case 48:
						data[ StringDecoder.DecodeString2( 1906432875 ) ] = Numeric.ParseDouble( LineText, 934, 1003 );
						break;
					case 50:
						data[ StringDecoder.DecodeString3( 1540053034 ) ] = double.Parse( LineText );
						break;
					case 62:
						data[ StringDecoder.DecryptString( 1890623541 ) ] = StatusIndicator.ParseInt( LineText, 630, 609 );
						break;
					case 71:
						data[ StringDecoder.Decrypt( 957505568 ) ] = StatusIndicator.ParseInt( LineText, 605, 586 );
						break;
					case 72:
						data[ StringDecoder.DecodeString3( 1540053053 ) ] = StatusIndicator.ParseInt( LineText, 300, 315 );
						break;
					case 73:
						data[ StringDecoder.DecryptString( 1890624158 ) ] = StatusIndicator.ParseInt( LineText, 815, 824 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Same pair loop as ReadLayerBlock, holding one point (10/20/30) plus codes 39, 40, 48,
		/// 50, 51 and 62; code 51 goes through double.Parse.
		/// </summary>
		public String ReadCameraBlock( StreamReader st )
		{
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString5( 1434660737 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString3( 1540053442 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.ResolveString( 1017064813 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString( 540081616 ) ] = Numeric.ParseDouble( LineText, 640, 717 );
						break;
					case 20:
						data[ StringDecoder.DecodeString2( 1906432872 ) ] = Numeric.ParseDouble( LineText, 410, 471 );
						break;
					case 30:
						data[ StringDecoder.DecryptString2( 687115486 ) ] = Numeric.ParseDouble( LineText, 285, 336 );
						break;
					case 39:
						data[ StringDecoder.DecryptString( 1890623845 ) ] = Numeric.ParseDouble( LineText, 728, 661 );
						break;
					case 40:
						data[ StringDecoder.DecodeString5( 1434659960 ) ] = Numeric.ParseDouble( LineText, 147, 222 );
						break;
					case 48:
						data[ StringDecoder.DecodeString4( 1467998271 ) ] = Numeric.ParseDouble( LineText, 449, 396 );
						break;
					case 50:
						data[ StringDecoder.Decrypt( 957505571 ) ] = Numeric.ParseDouble( LineText, 254, 179 );
						break;
					case 51:
						data[ StringDecoder.DecryptString( 1890623733 ) ] = double.Parse( LineText );
						break;
					case 62:
						data[ StringDecoder.Decrypt( 957505573 ) ] = StatusIndicator.ParseInt( LineText, 183, 160 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Reads four numeric triples, codes 10 to 13, 20 to 23 and 30 to 33, each to its own key,
		/// along with the text codes and codes 39, 48 and 62, until code 0.
		/// </summary>
		public String ReadAudioBlock( StreamReader st )
		{
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.Decrypt( 957506534 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString4( 1467998268 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString3( 1540053027 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecryptString2( 687115475 ) ] = Numeric.ParseDouble( LineText, 817, 892 );
						break;
					case 11:
						data[ StringDecoder.ResolveString( 1017064786 ) ] = Numeric.ParseDouble( LineText, 240, 189 );
						break;
					case 12:
						data[ StringDecoder.DecryptString( 1890624159 ) ] = Numeric.ParseDouble( LineText, 702, 755 );
						break;
					case 13:
						data[ StringDecoder.DecryptString2( 687115474 ) ] = double.Parse( LineText );
						break;
					case 20:
						data[ StringDecoder.DecodeString6( 224053801 ) ] = Numeric.ParseDouble( LineText, 693, 760 );
						break;
					case 21:
						data[ StringDecoder.Decrypt( 957505570 ) ] = Numeric.ParseDouble( LineText, 658, 735 );
						break;
					case 22:
						data[ StringDecoder.DecodeString4( 1467998265 ) ] = Numeric.ParseDouble( LineText, 435, 510 );
						break;
					case 23:
						data[ StringDecoder.DecodeString5( 1434659962 ) ] = double.Parse( LineText );
						break;
					case 30:
						data[ StringDecoder.DecodeString5( 1434659961 ) ] = Numeric.ParseDouble( LineText, 124, 49 );
						break;
					case 31:
						data[ StringDecoder.DecodeString3( 1540053054 ) ] = Numeric.ParseDouble( LineText, 1010, 959 );
						break;
					case 32:
						data[ StringDecoder.DecodeString( 540081628 ) ] = Numeric.ParseDouble( LineText, 429, 480 );
						break;
					case 33:
						data[ StringDecoder.Decrypt( 957505565 ) ] = double.Parse( LineText );
						break;
					case 39:
						data[ StringDecoder.DecodeString( 540081631 ) ] = Numeric.ParseDouble( LineText, 159, 210 );
						break;
					case 48:
						data[ StringDecoder.DecodeString2( 1906432875 ) ] = Numeric.ParseDouble( LineText, 781, 832 );
						break;
					case 62:
						data[ StringDecoder.DecryptString( 1890623541 ) ] = StatusIndicator.ParseInt( LineText, 526, 537 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Seven keys receive 0 or 1 before the loop, so they are always present after the read
		/// even when their codes are missing. Of these, the stream overwrites only the one that
		/// code 43 targets.
		/// </summary>
		public String ReadAnimationBlock( StreamReader st )
		{
			ReadGroup( st );
			data[ StringDecoder.DecodeString5( 1434659963 ) ] = 0d;
			data[ StringDecoder.DecodeString5( 1434659965 ) ] = 0d;
			data[ StringDecoder.DecodeString5( 1434659961 ) ] = 0d;
			data[ StringDecoder.DecodeString5( 1434659956 ) ] = 1d;
			data[ StringDecoder.DecodeString5( 1434659957 ) ] = 1d;
			data[ StringDecoder.DecodeString5( 1434659958 ) ] = 1d;
			data[ StringDecoder.DecodeString5( 1434659959 ) ] = 0d;
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 2:
						data[ StringDecoder.DecryptString2( 687115477 ) ] = LineText;
						break;
					case 5:
						data[ StringDecoder.DecodeString( 540081627 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString5( 1434660739 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString2( 1906432855 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString3( 1540053055 ) ] = Numeric.ParseDouble( LineText, 421, 488 );
						break;
					case 20:
						data[ StringDecoder.DecryptString( 1890624156 ) ] = Numeric.ParseDouble( LineText, 963, 910 );
						break;
					case 30:
						data[ StringDecoder.DecodeString4( 1467998264 ) ] = Numeric.ParseDouble( LineText, 867, 814 );
						break;
					case 39:
						data[ StringDecoder.ResolveString( 1017064812 ) ] = Numeric.ParseDouble( LineText, 126, 51 );
						break;
					case 41:
						data[ StringDecoder.DecodeString( 540081626 ) ] = Numeric.ParseDouble( LineText, 1007, 930 );
						break;
					case 42:
						data[ StringDecoder.DecryptString2( 687115476 ) ] = Numeric.ParseDouble( LineText, 744, 677 );
						break;
					case 43:
						// This key was defaulted to 1 above; a code 43 pair replaces that default
						// with the parsed value.
						data[ StringDecoder.DecodeString5( 1434659958 ) ] = double.Parse( LineText );
						break;
					case 48:
						data[ StringDecoder.Decrypt( 957505575 ) ] = Numeric.ParseDouble( LineText, 438, 507 );
						break;
					case 50:
						data[ StringDecoder.Decrypt( 957505569 ) ] = double.Parse( LineText );
						break;
					case 62:
						data[ StringDecoder.DecodeString6( 224053817 ) ] = StatusIndicator.ParseInt( LineText, 825, 814 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// First reads header pairs until code 0. Then, while that code 0 pair carries the text
		/// compared at the outer loop, it reads one child record per pass into a new SettingsStore,
		/// until the next code 0. The final code 0 text, which fails that comparison, is returned.
		/// </summary>
		public String ReadScriptBlock( StreamReader st )
		{
			data[ StringDecoder.Decrypt( 957505564 ) ] = 0;
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString6( 224053818 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString3( 1540053442 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString5( 1434660747 ) ] = LineText;
						break;
					case 39:
						data[ StringDecoder.DecodeString4( 1467998263 ) ] = Numeric.ParseDouble( LineText, 222, 147 );
						break;
					case 48:
						data[ StringDecoder.DecodeString2( 1906432875 ) ] = Numeric.ParseDouble( LineText, 695, 762 );
						break;
					case 62:
						data[ StringDecoder.ResolveString( 1017064888 ) ] = StatusIndicator.ParseInt( LineText, 680, 703 );
						break;
					case 70:
						data[ StringDecoder.DecodeString6( 224053800 ) ] = StatusIndicator.ParseInt( LineText, 409, 398 );
						break;
				}
				ReadGroup( st );
			}
			// Starts at -1 and is incremented for every code 10 seen in any child record, so count
			// + 1 equals the number of code 10 pairs. With three children holding one code 10
			// each, it ends at 2 and 3 is stored; with no children, 0 is stored.
			int count = -1;
			// On entry, Version is already 0 from the header loop. The child loop runs again only
			// when the code 0 that ended the previous child has the same text.
			while ( this.Version == 0 && LineText == StringDecoder.DecodeString6( 224053798 ) ) {
				// This read consumes the first pair of the child record, so the inner loop below
				// starts on it rather than on the code 0 pair.
				ReadGroup( st );
				SettingsStore vertex = new SettingsStore();
				// The child gets an initial value before its own pairs are read, and a code 5
				// inside the child then replaces it.
				if ( data.ContainsKey( StringDecoder.DecodeString6( 224053818 ) ) ) {
					vertex.Values()[ StringDecoder.DecodeString3( 1540053010 ) ] = data[ StringDecoder.DecodeString( 540081627 ) ];
				} else {
					vertex.Values()[ StringDecoder.DecodeString4( 1467998262 ) ] = StringDecoder.DecodeString5( 1434660460 );
				}
				// The child is added to the list before its pairs are read, so it is present even
				// if a parse throws while it is being filled.
				children.Add( vertex );
				while ( this.Version != 0 ) {
					switch ( this.Version ) {
						case 5:
							vertex.Values()[ StringDecoder.DecodeString3( 1540053010 ) ] = LineText;
							break;
						case 10:
							count++;
							vertex.Values()[ StringDecoder.DecodeString2( 1906432869 ) ] = Numeric.ParseDouble( LineText, 719, 642 );
							break;
						case 20:
							vertex.Values()[ StringDecoder.DecodeString6( 224053799 ) ] = Numeric.ParseDouble( LineText, 535, 602 );
							break;
						case 30:
							vertex.Values()[ StringDecoder.ResolveString( 1017064789 ) ] = Numeric.ParseDouble( LineText, 977, 924 );
							break;
						case 42:
							vertex.Values()[ StringDecoder.DecodeString4( 1467999169 ) ] = Numeric.ParseDouble( LineText, 947, 1022 );
							break;
					}
					ReadGroup( st );
				}
			}
			data[ StringDecoder.Decrypt( 957506145 ) ] = count + 1;
			return LineText;
		}

		/// <summary>
		/// The header loop ends on the first code 10 rather than code 0, and that pair is left
		/// unhandled so the coordinate loop below starts on it. Unlike most of the other header
		/// loops, this one has no code 0 exit.
		/// </summary>
		public String ReadPhysicsBlock( StreamReader st )
		{
			data[ StringDecoder.DecodeString4( 1467998261 ) ] = 0;
			ReadGroup( st );
			while ( this.Version != 10 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString5( 1434660737 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString3( 1540053442 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.ResolveString( 1017064813 ) ] = LineText;
						break;
					case 39:
						data[ StringDecoder.DecryptString( 1890623845 ) ] = Numeric.ParseDouble( LineText, 400, 477 );
						break;
					case 48:
						data[ StringDecoder.DecodeString( 540081625 ) ] = Numeric.ParseDouble( LineText, 848, 797 );
						break;
					case 62:
						data[ StringDecoder.Decrypt( 957505573 ) ] = StatusIndicator.ParseInt( LineText, 187, 172 );
						break;
					case 70:
						data[ StringDecoder.DecryptString2( 687115480 ) ] = StatusIndicator.ParseInt( LineText, 758, 737 );
						break;
					case 90:
						data[ StringDecoder.DecodeString5( 1434659952 ) ] = StatusIndicator.ParseInt( LineText, 879, 888 );
						break;
				}
				ReadGroup( st );
			}
			// x, y and bulge hold the vertex being collected. y is never reset, so a vertex with
			// no code 20 inherits the previous y.
			double x = 0d;
			double y = 0d;
			double bulge = 0d;
			SettingsStore point = null;
			// Each code 10 decrements pending. The first code 10 only starts a vertex; every later
			// code 10 flushes the vertex collected so far. For example, with the codes
			// 10,20,42,10,20,10,20, the points stored are (x1,y1,b1), (x2,y2,0) and finally
			// (x3,y3,0) after the loop.
			int pending = 2;
			do {
				switch ( this.Version ) {
					case 10:
						pending--;
						// The point is built from the values gathered before this pair, and x is
						// only overwritten afterwards, so the order of these steps matters. bulge
						// returns to 0 because a bulge only applies to the vertex that carried it.
						if ( pending == 0 ) {
							point = new SettingsStore();
							point.Values()[ StringDecoder.DecodeString6( 224053797 ) ] = x;
							point.Values()[ StringDecoder.DecodeString4( 1467998260 ) ] = y;
							point.Values()[ StringDecoder.ResolveString( 1017064788 ) ] = bulge;
							// The dictionary indexer throws KeyNotFoundException here if the
							// header had no code 5, because nothing else in this method sets that
							// key.
							point.Values()[ StringDecoder.DecodeString2( 1906432877 ) ] = data[ StringDecoder.DecodeString5( 1434660737 ) ];
							children.Add( point );
							pending = 1;
							bulge = 0d;
						}
						x = Numeric.ParseDouble( LineText, 376, 309 );
						break;
					case 20:
						y = Numeric.ParseDouble( LineText, 618, 551 );
						break;
					case 42:
						bulge = Numeric.ParseDouble( LineText, 774, 843 );
						break;
				}
				ReadGroup( st );
			} while ( this.Version == 10 || this.Version == 20 || this.Version == 42 );
			// The last vertex is never flushed by a following code 10, so it is added here, which
			// means at least one point is always added even if the block has only one code 10.
			point = new SettingsStore();
			point.Values()[ StringDecoder.DecryptString( 1890624157 ) ] = x;
			point.Values()[ StringDecoder.DecodeString5( 1434659953 ) ] = y;
			point.Values()[ StringDecoder.DecodeString( 540081624 ) ] = bulge;
			point.Values()[ StringDecoder.Decrypt( 957506534 ) ] = data[ StringDecoder.DecodeString4( 1467998262 ) ];
			children.Add( point );
			// The remaining pairs up to code 0 are read and dropped so that the caller receives
			// the text of the code 0 pair.
			while ( this.Version != 0 ) {
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Reads header pairs until code 93, whose value gives how many indexed pairs follow. It
		/// then reads exactly two pairs per index, skips any further pairs up to code 0, and
		/// returns that pair's text.
		/// </summary>
		public String ReadEffectBlock( StreamReader st )
		{
			ReadGroup( st );
			data[ StringDecoder.DecodeString6( 224053800 ) ] = 0;
			int count = 0;
			// This loop has no code 0 exit, so it keeps reading until a code 93 pair arrives.
			while ( this.Version != 93 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecodeString3( 1540053010 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString( 540081607 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecryptString( 1890623844 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString( 540081606 ) ] = Numeric.ParseDouble( LineText, 390, 459 );
						break;
					case 20:
						data[ StringDecoder.DecryptString2( 687115479 ) ] = Numeric.ParseDouble( LineText, 449, 396 );
						break;
					case 30:
						data[ StringDecoder.DecodeString5( 1434659955 ) ] = Numeric.ParseDouble( LineText, 56, 117 );
						break;
					case 39:
						data[ StringDecoder.DecodeString2( 1906432868 ) ] = Numeric.ParseDouble( LineText, 1021, 944 );
						break;
					case 41:
						data[ StringDecoder.DecryptString( 1890624154 ) ] = StatusIndicator.ParseInt( LineText, 649, 670 );
						break;
					case 48:
						data[ StringDecoder.DecryptString2( 687115438 ) ] = Numeric.ParseDouble( LineText, 428, 481 );
						break;
					case 52:
						data[ StringDecoder.DecodeString3( 1540053048 ) ] = StatusIndicator.ParseInt( LineText, 354, 373 );
						break;
					case 62:
						data[ StringDecoder.DecodeString4( 1467998761 ) ] = StatusIndicator.ParseInt( LineText, 237, 250 );
						break;
					case 70:
						data[ StringDecoder.DecodeString6( 224053800 ) ] = StatusIndicator.ParseInt( LineText, 480, 503 );
						break;
					case 71:
						data[ StringDecoder.DecodeString5( 1434659954 ) ] = StatusIndicator.ParseInt( LineText, 60, 43 );
						break;
					case 75:
						data[ StringDecoder.ResolveString( 1017064791 ) ] = StatusIndicator.ParseInt( LineText, 156, 139 );
						break;
					case 76:
						data[ StringDecoder.Decrypt( 957505567 ) ] = StatusIndicator.ParseInt( LineText, 583, 592 );
						break;
				}
				ReadGroup( st );
			}
			// The count is stored and also drives the loop; a count of 0 or less skips straight to
			// the trailing skip.
			data[ StringDecoder.DecodeString( 540081605 ) ] = ( count = StatusIndicator.ParseInt( LineText, 290, 309 ) );
			for ( int i = 0; i < count; i++ ) {
				// Each index reads exactly two pairs. The switch acts on whichever pair is current
				// when it runs, beginning with the code 93 pair that held the count, and each
				// value is written under a key built from the index i at that moment.
				for ( int remaining = 2; remaining > 0; remaining-- ) {
					switch ( this.Version ) {
						case 10:
							data[ SplineShape.SelectString( StringDecoder.ResolveString( 1017064668 ), i.ToString(), StringDecoder.DecodeString2( 1906432871 ), 27, 96 ) ] = Numeric.ParseDouble( LineText, 700, 753 );
							break;
						case 20:
							data[ StringDecoder.DecryptString( 1890623648 ) + i.ToString() + StringDecoder.DecodeString5( 1434659948 ) ] = double.Parse( LineText );
							break;
					}
					ReadGroup( st );
				}
			}
			// Any pairs left after the counted ones are read and dropped, up to the code 0 that
			// ends the block.
			while ( this.Version != 0 ) {
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Reads header pairs until the first code 10, using code 76 to set how many indexed
		/// triples follow. The triples are then read, the remaining pairs up to code 0 are skipped,
		/// and that pair's text is returned.
		/// </summary>
		public String ReadTerrainBlock( StreamReader st )
		{
			ReadGroup( st );
			int count = 0;
			data[ StringDecoder.DecryptString2( 687115478 ) ] = 0;
			// Like the header loop in ReadPhysicsBlock, this one stops on code 10 and does not
			// stop on code 0.
			while ( this.Version != 10 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecryptString2( 687115503 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.ResolveString( 1017064790 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString6( 224053796 ) ] = LineText;
						break;
					case 39:
						data[ StringDecoder.Decrypt( 957505566 ) ] = Numeric.ParseDouble( LineText, 302, 355 );
						break;
					case 48:
						data[ StringDecoder.DecryptString( 1890624155 ) ] = Numeric.ParseDouble( LineText, 427, 486 );
						break;
					case 62:
						data[ StringDecoder.DecodeString5( 1434659949 ) ] = StatusIndicator.ParseInt( LineText, 566, 545 );
						break;
					case 72:
						data[ StringDecoder.DecodeString( 540081604 ) ] = StatusIndicator.ParseInt( LineText, 597, 578 );
						break;
					case 76:
						// The count is stored and also drives the triple loop. Without a code 76
						// the count stays 0, so no triple is read and every pair up to code 0 is
						// dropped. With a count of 2, six pairs are read, starting with the code
						// 10 pair that ended the header loop.
						data[ StringDecoder.DecryptString2( 687116073 ) ] = ( count = StatusIndicator.ParseInt( LineText, 303, 312 ) );
						break;
				}
				ReadGroup( st );
			}
			// Each index consumes exactly three groups, read as 10/20/30 triples with keys formed from
			// the index. Groups beyond three per index fall to the trailing skip or the next index.
			for ( int i = 0; i < count; i++ ) {
				for ( int remaining = 3; remaining > 0; remaining-- ) {
					switch ( this.Version ) {
						case 10:
							data[ SplineShape.SelectString( StringDecoder.DecodeString5( 1434660398 ), i.ToString(), StringDecoder.DecodeString( 540081603 ), 488, 403 ) ] = Numeric.ParseDouble( LineText, 372, 313 );
							break;
						case 20:
							data[ SplineShape.SelectString( StringDecoder.DecodeString3( 1540053049 ), i.ToString(), StringDecoder.DecodeString6( 224053795 ), 97, 26 ) ] = Numeric.ParseDouble( LineText, 158, 211 );
							break;
						case 30:
							data[ SplineShape.SelectString( StringDecoder.DecodeString( 540081717 ), i.ToString(), StringDecoder.Decrypt( 957505561 ), 170, 209 ) ] = double.Parse( LineText );
							break;
					}
					ReadGroup( st );
				}
			}
			// Reads and drops the pairs after the counted triples, so the returned text is always
			// that of a code 0 pair.
			while ( this.Version != 0 ) {
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// A flat pair loop ending at code 0 that stores three text codes (1 to 3), three more text
		/// codes (5, 6 and 8) and pairs of numeric codes: 10, 13 and 14; 20, 23 and 24; 30, 33 and
		/// 34. Code 53 goes through double.Parse.
		/// </summary>
		public String ReadShaderBlock( StreamReader st )
		{
			ReadGroup( st );
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 1:
						data[ StringDecoder.DecodeString6( 224053793 ) ] = LineText;
						break;
					case 2:
						data[ StringDecoder.ResolveString( 1017064792 ) ] = LineText;
						break;
					case 3:
						data[ StringDecoder.DecodeString2( 1906432865 ) ] = LineText;
						break;
					case 5:
						data[ StringDecoder.DecodeString6( 224053818 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.Decrypt( 957505560 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString5( 1434660747 ) ] = LineText;
						break;
					case 10:
						data[ StringDecoder.DecodeString4( 1467998259 ) ] = Numeric.ParseDouble( LineText, 877, 800 );
						break;
					case 13:
						data[ StringDecoder.DecryptString2( 687116072 ) ] = Numeric.ParseDouble( LineText, 449, 396 );
						break;
					case 14:
						data[ StringDecoder.ResolveString( 1017064793 ) ] = Numeric.ParseDouble( LineText, 183, 250 );
						break;
					case 20:
						data[ StringDecoder.DecodeString( 540081617 ) ] = Numeric.ParseDouble( LineText, 700, 753 );
						break;
					case 23:
						data[ StringDecoder.DecodeString6( 224053794 ) ] = Numeric.ParseDouble( LineText, 532, 601 );
						break;
					case 24:
						data[ StringDecoder.Decrypt( 957505563 ) ] = Numeric.ParseDouble( LineText, 965, 904 );
						break;
					case 30:
						data[ StringDecoder.DecodeString2( 1906432870 ) ] = Numeric.ParseDouble( LineText, 573, 624 );
						break;
					case 33:
						data[ StringDecoder.DecodeString5( 1434659950 ) ] = Numeric.ParseDouble( LineText, 688, 765 );
						break;
					case 34:
						data[ StringDecoder.DecodeString3( 1540053051 ) ] = Numeric.ParseDouble( LineText, 439, 506 );
						break;
					case 39:
						data[ StringDecoder.DecodeString3( 1540053050 ) ] = Numeric.ParseDouble( LineText, 471, 410 );
						break;
					case 48:
						data[ StringDecoder.DecryptString( 1890624155 ) ] = Numeric.ParseDouble( LineText, 609, 556 );
						break;
					case 53:
						data[ StringDecoder.DecodeString4( 1467998732 ) ] = double.Parse( LineText );
						break;
					case 62:
						data[ StringDecoder.ResolveString( 1017064888 ) ] = StatusIndicator.ParseInt( LineText, 316, 299 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}

		/// <summary>
		/// Collects any number of 10/20/30 triples under keys indexed by i, alongside single-valued
		/// codes, until code 0. Each triple shares the value of i that is current when its pairs
		/// arrive.
		/// </summary>
		public String ReadParticleBlock( StreamReader st )
		{
			ReadGroup( st );
			int i = 0;
			while ( this.Version != 0 ) {
				switch ( this.Version ) {
					case 5:
						data[ StringDecoder.DecryptString( 1890624152 ) ] = LineText;
						break;
					case 6:
						data[ StringDecoder.DecodeString2( 1906432641 ) ] = LineText;
						break;
					case 8:
						data[ StringDecoder.DecodeString4( 1467998258 ) ] = LineText;
						break;
					case 10:
						data[ SplineShape.SelectString( StringDecoder.DecryptString2( 687115633 ), i.ToString(), StringDecoder.DecryptString( 1890624150 ), 724, 687 ) ] = Numeric.ParseDouble( LineText, 281, 340 );
						break;
					case 20:
						data[ StringDecoder.ResolveString( 1017064668 ) + i.ToString() + StringDecoder.DecodeString2( 1906432867 ) ] = double.Parse( LineText );
						break;
					case 30:
						data[ StringDecoder.DecryptString( 1890623648 ) + i.ToString() + StringDecoder.DecodeString5( 1434659951 ) ] = double.Parse( LineText );
						// i advances only after a code 30, so the sequence 10,20,30,10,20,30
						// writes index 0 and then index 1. A triple without code 30 leaves i
						// unchanged, and the next triple's values overwrite the same keys.
						i++;
						break;
					case 39:
						data[ StringDecoder.DecryptString2( 687116075 ) ] = Numeric.ParseDouble( LineText, 683, 742 );
						break;
					case 42:
						data[ StringDecoder.DecodeString4( 1467998257 ) ] = Numeric.ParseDouble( LineText, 921, 980 );
						break;
					case 43:
						data[ StringDecoder.DecodeString( 540081602 ) ] = Numeric.ParseDouble( LineText, 657, 732 );
						break;
					case 44:
						data[ StringDecoder.DecodeString2( 1906432864 ) ] = Numeric.ParseDouble( LineText, 159, 210 );
						break;
					case 48:
						data[ StringDecoder.DecodeString6( 224053809 ) ] = Numeric.ParseDouble( LineText, 524, 577 );
						break;
					case 62:
						data[ StringDecoder.DecodeString( 540081857 ) ] = StatusIndicator.ParseInt( LineText, 526, 537 );
						break;
					case 70:
						data[ StringDecoder.DecodeString5( 1434660740 ) ] = StatusIndicator.ParseInt( LineText, 662, 641 );
						break;
					case 71:
						data[ StringDecoder.ResolveString( 1017064795 ) ] = StatusIndicator.ParseInt( LineText, 340, 323 );
						break;
					case 72:
						data[ StringDecoder.Decrypt( 957505562 ) ] = StatusIndicator.ParseInt( LineText, 783, 792 );
						break;
					case 73:
						data[ StringDecoder.DecodeString3( 1540053044 ) ] = StatusIndicator.ParseInt( LineText, 328, 351 );
						break;
					case 74:
						data[ StringDecoder.DecryptString( 1890624153 ) ] = StatusIndicator.ParseInt( LineText, 86, 65 );
						break;
				}
				ReadGroup( st );
			}
			return LineText;
		}
	}
}
