using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Element table: each matching key starts a nested reader that consumes its own pairs.
	/// </summary>
	public class ElementSection : LayoutSection
	{
		private List<DocumentReader> documents;
		/// <summary>
		/// Returns the live list rather than a copy, so changes made by callers affect this
		/// section.
		/// </summary>
		public new List<DocumentReader> Clone()
		{
			return this.documents;
		}
		public ElementSection(LayoutDocument document) : base(document)
		{
			this.documents = new List<DocumentReader>();
		}
		public override void ReadSection(StreamReader reader)
		{
			this.ReadValue(reader);
			while (this.rawValue != null && this.rawValue != StringDecoder.ResolveCachedString(1265196661))
			{
				DispatcherPump.DoEvents();
				string key = this.rawValue;
				if (PolylineVisual3D.StringEquals(key, StringDecoder.DecryptString3(871139726), 878, 772))
				{
					DocumentReader document = new DocumentReader(this.owner);
					document.ReadSection(reader);
					this.documents.Add(document);
				}
				this.ReadValue(reader);
			}
		}
		/// <summary>
		/// Linear search across all readers in file order; the first label match wins and null
		/// means not found.
		/// </summary>
		public LineRecord FindElement(string name)
		{
			foreach (DocumentReader document in this.documents)
			{
				foreach (LineRecord record in document.Clone())
				{
					if (PolylineVisual3D.StringEquals(record.GetLabel(), name, 482, 392))
					{
						return record;
					}
				}
			}
			return null;
		}
		internal static double ArcTangent(double value, int key1, int key2)
		{
			return Math.Atan(value);
		}
		internal static void SetY(ref Vector3D vector, double y, int key1, int key2)
		{
			vector.Y = y;
		}
	}
}
