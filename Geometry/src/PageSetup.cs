using System;
using System.Globalization;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// A named print page: its paper size in millimetres, orientation, scale and place on the
	/// drawing, shown on the view as a paper frame once a buffer manager is given. It is the page
	/// of PrintSettings for the views that draw with a BufferManager.
	/// </summary>
	// ReadSettings and WriteSettings store the values in a fixed order without names: the names
	// the page's records use are not in the files.
	public partial class PageSetup
	{
		private string name;

		private PririTra.PrintPageOrientation orientation;

		private double originX;

		private double originY;

		private double paperWidth;

		private double paperHeight;

		private double scale;

		private BufferManager source;

		private PaperFrame frame;

		/// <summary>
		/// Starts as an A4 page, horizontal, at scale 1, as PrintSettings does.
		/// </summary>
		public PageSetup()
		{
			this.orientation = PririTra.PrintPageOrientation.Horizontal;
			this.pageType = PririTra.PrintPageType.A4;
			this.paperWidth = 210;
			this.paperHeight = 297;
			this.color = DocumentExporter.GetNamedColor(17, 60);
			this.scale = 1;
		}

		internal static int ParseInt(string text, NumberStyles styles, int key1, int key2)
		{
			return int.Parse(text, styles);
		}

		public string GetPageName()
		{
			return this.name;
		}

		public void SetPageName(string value)
		{
			this.name = value;
		}

		public double GetScale()
		{
			return this.scale;
		}

		public double GetOffsetX()
		{
			return this.originX;
		}

		public double GetOffsetY()
		{
			return this.originY;
		}

		public PririTra.PrintPageOrientation GetPaperOrientation()
		{
			return this.orientation;
		}

		/// <summary>
		/// The paper is stored with its short side as width, so the orientation alone decides
		/// which side runs across the page.
		/// </summary>
		public double GetPaperShortSide()
		{
			return this.paperWidth;
		}

		public double GetPaperLongSide()
		{
			return this.paperHeight;
		}

		public double GetWidth()
		{
			return this.orientation == PririTra.PrintPageOrientation.Horizontal ? this.paperWidth : this.paperHeight;
		}

		public double GetHeight()
		{
			return this.orientation == PririTra.PrintPageOrientation.Horizontal ? this.paperHeight : this.paperWidth;
		}

		/// <summary>
		/// Copies the page values; the copy shows no frame until it is given a buffer manager.
		/// </summary>
		public PageSetup Clone()
		{
			PageSetup copy = new PageSetup();
			copy.name = this.name;
			copy.CopyFrom(this);
			return copy;
		}

		/// <summary>
		/// Takes every value but the name; Refresh shows the change.
		/// </summary>
		public void CopyFrom(PageSetup other)
		{
			this.orientation = other.orientation;
			this.pageType = other.pageType;
			this.originX = other.originX;
			this.originY = other.originY;
			this.paperWidth = other.paperWidth;
			this.paperHeight = other.paperHeight;
			this.scale = other.scale;
			this.color = other.color;
		}

		/// <summary>
		/// Shows the frame with the buffer manager; the frame is built again only for a different
		/// one.
		/// </summary>
		public void SetSource(BufferManager value)
		{
			if (this.source != value)
			{
				this.source = value;
				this.Refresh();
			}
		}

		/// <summary>
		/// Builds the frame again from the current values.
		/// </summary>
		public void Refresh()
		{
			this.DisposeOverlay();
			if (this.source == null)
			{
				return;
			}
			this.frame = new PaperFrame(this.source);
			this.frame.Origin = new Point3D(this.originX, this.originY, 0);
			this.frame.Width = this.GetWidth();
			this.frame.Height = this.GetHeight();
			this.frame.Activate();
		}

		public void DisposeOverlay()
		{
			if (this.frame != null)
			{
				this.frame.Dispose();
				this.frame = null;
			}
		}

		/// <summary>
		/// Moves only the shown frame by the offset; the page keeps its place.
		/// </summary>
		public void SetOffset(double x, double y)
		{
			if (this.frame != null && this.frame.IsActive())
			{
				this.frame.Origin = new Point3D(this.originX + x, this.originY + y, 0);
			}
		}

		/// <summary>
		/// Puts the shown frame back on the page's place.
		/// </summary>
		public void ResetOverlay()
		{
			if (this.frame != null && this.frame.IsActive())
			{
				this.frame.Origin = new Point3D(this.originX, this.originY, 0);
				this.frame.ValidateBounds();
			}
		}

		public void ReadSettings(BinaryReader reader)
		{
			this.name = reader.ReadString();
			this.orientation = (PririTra.PrintPageOrientation)reader.ReadInt32();
			this.originX = reader.ReadDouble();
			this.originY = reader.ReadDouble();
			this.paperWidth = reader.ReadDouble();
			this.paperHeight = reader.ReadDouble();
			this.scale = reader.ReadDouble();
		}

		public void WriteSettings(BinaryWriter writer)
		{
			writer.Write(this.name ?? string.Empty);
			writer.Write((int)this.orientation);
			writer.Write(this.originX);
			writer.Write(this.originY);
			writer.Write(this.paperWidth);
			writer.Write(this.paperHeight);
			writer.Write(this.scale);
		}
	}
}
