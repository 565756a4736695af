using System;
using System.Windows;

namespace Geometry
{
	/// <summary>
	/// The names the machine settings pages and the motion solver call the device by, each
	/// handed on to the member that does the work.
	/// </summary>
	public partial class MotionDevice
	{
		public int GetXAxisCount()
		{
			return this.GetAxisCount();
		}

		public int GetYAxisCount()
		{
			return this.GetAxisCount();
		}

		public int GetChannelCount()
		{
			return this.GetInputPortCount();
		}

		public string GetManufacturer()
		{
			return this.GetManufacturerName();
		}

		public string GetModel()
		{
			return this.GetModelNumber();
		}

		public string ReadIdentifier()
		{
			return this.GetDeviceInfo();
		}

		public void SetLanguage(string country)
		{
			this.SetCountryCode(country);
		}

		public int GetParameterCount()
		{
			return this.GetPropertyCount();
		}

		public bool SetParameter(int index, object value)
		{
			return this.SetPropertyValue(index, value);
		}

		public object GetParameter(int index)
		{
			return this.GetPropertyObject(index);
		}

		public bool IsAbsolute()
		{
			return this.UsesAbsolutePositioning();
		}

		public bool MoveTo(int axisCount, int[] axes, int speed)
		{
			return this.MoveAxesTo(axisCount, axes, speed);
		}

		public void Flush()
		{
			this.FlushBuffers();
		}

		public int[] ReadCounters()
		{
			return this.ReadAxisPositions();
		}

		public void SetAxisPosition(int axis, int position)
		{
			this.WriteAxisPosition(axis, position);
		}

		public double ToPosition(int axis, int steps)
		{
			return this.ComputeTimeFromDistance(axis, steps);
		}

		public int UpdateInterval()
		{
			return this.PollIntervalMs;
		}

		public void ClearAxisPositions()
		{
			this.ResetAxisPositions();
		}

		public void RequestStop()
		{
			this.MarkStopping();
		}

		internal static string DescribeException(Exception ex, int key1, int key2)
		{
			return ex.Message;
		}

		internal static string ExceptionMessage(Exception ex, int key1, int key2)
		{
			return ex.Message;
		}

		internal static string GetMessage(Exception ex, int key1, int key2)
		{
			return ex.Message;
		}

		internal static string GetErrorMessage(Exception ex, int key1, int key2)
		{
			return ex.Message;
		}

		internal static double GetX(ref Point point, int key1, int key2)
		{
			return point.X;
		}

		internal static double ReadPointX(ref Point point, int key1, int key2)
		{
			return point.X;
		}

		internal static void Union(ref Rect bounds, Rect other, int key1, int key2)
		{
			bounds.Union(other);
		}

		internal static void UnionRect(ref Rect bounds, Rect other, int key1, int key2)
		{
			bounds.Union(other);
		}
	}
}
