/*
 * Reads a text file one line at a time and hands each line to overridable hooks, so subclasses
 * supply the parsing. Before the loop, the offset and zoom fields are reset and OnReset runs.
 * Changed is raised after each line, and OnLoadCompleted runs once reading ends without an
 * exception. BuildSummaries converts the Pages list into Polygon2 values.
 */
using TORVITRO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class PageLoader
	{
		protected List<Point3D> Points;

		protected List<Outline2> Pages;

		protected bool IsReady = true;

		protected double OffsetX;

		protected double OffsetY;

		protected int Zoom;

		public event EventHandler Changed;

		public GraphicsUnit MeasureUnit { get; protected set; }

		public int LineCount { get; protected set; }

		public int PageCount { get; protected set; }

		public PageLoader()
		{
			Points = new List<Point3D>();
			MeasureUnit = GraphicsUnit.Millimeter;
			Pages = new List<Outline2>();
		}

		public bool TryLoad(string path)
		{
			if (!ViewportController.FileExists(path, 869, 823))
			{
				return true;
			}
			OffsetX = 0.0;
			OffsetY = 0.0;
			Zoom = 1;
			this.OnReset();
			ProgressState.SetCancelled(false);
			// The line total is taken from a separate read before streaming starts, so it is
			// already set when the first hook or Changed handler runs.
			LineCount = SpiralPlotter.ReadLines(path, 510, 486).Length;
			PageCount = 0;
			StreamReader streamReader = new StreamReader(path);
			try
			{
				try
				{
					int lastTick = PathShape.GetRandomSeed(744, 767);
					string text = VectorExtensions.ReadNextLine(streamReader, 347, 330);
					// The cancel flag is cleared just before this loop, so an earlier cancellation
					// does not stop this load.
					while (text != null && !ProgressState.IsCancelled())
					{
						this.OnLineRead(text);
						text = VectorExtensions.ReadNextLine(streamReader, 382, 367);
						// This counts lines handed to OnLineRead, not pages.
						PageCount++;
						this.OnChanged();
						// After more than 250 between readings, ControlHelpers.Initialize runs and
						// the baseline is taken again.
						if (PathShape.GetRandomSeed(133, 146) - lastTick > 250)
						{
							lastTick = PathShape.GetRandomSeed(599, 576);
							ControlHelpers.Initialize();
						}
					}
					this.OnLoadCompleted();
				}
				catch (Exception ex)
				{
					FileLogger.Acknowledge(ex.Message);
					return false;
				}
			}
			finally
			{
				streamReader.Close();
				ProgressState.SetRunning(false);
			}
			return true;
		}

		protected virtual void OnPathSet(string value)
		{
		}

		protected virtual void OnLineRead(string line)
		{
		}

		protected virtual void OnLoadCompleted()
		{
		}

		protected virtual void OnReset()
		{
		}

		protected void OnChanged()
		{
			// Copying the delegate to a local keeps a handler removed after the null check from
			// causing a null call.
			EventHandler eventHandler = Changed;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns one entry per Outline2 in Pages, in the same order, or an empty list if Pages is
		/// empty.
		/// </summary>
		public List<Polygon2> BuildSummaries()
		{
			List<Polygon2> list = new List<Polygon2>();
			foreach (Outline2 current in Pages)
			{
				list.Add(current.ToSegmentList());
			}
			return list;
		}
	}
}
