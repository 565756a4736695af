/*
 * Tracks two flags, a lock and a ready flag, plus an optional set of integer indices. Public
 * methods delegate one-to-one to private setters and checks, and IsActive reports true whenever
 * the lock is held and otherwise follows the ready flag. The index set is either computed from a
 * boolean mask, keeping the positions that are true, or taken directly from the caller, and
 * ContainsIndex searches it linearly. GetLicensePath builds a path to "licence.dat", and the
 * static helpers forward to WPF and Windows Forms members.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Controls;

namespace Geometry
{
	public class StateTracker
	{
		private bool locked;

		private bool ready;
		
		/// <summary>
		/// Stays null until BuildIndices or SetIndices is called; FindIndex treats null as an empty
		/// set.
		/// </summary>
		private int[] indices;
		
		public StateTracker()
		{
			locked = false;
			ready = false;
		}
		
		public void ReleaseLock()
		{
			ClearLock();
		}
		
		public void AcquireLock()
		{
			SetLock();
		}
		
		public void SignalReady()
		{
			SetReady();
		}
		
		public void ResetReady()
		{
			ClearReady();
		}
		
		public Boolean IsActive()
		{
			return CheckActive();
		}
		
		private void ClearLock()
		{
			locked = false;
		}
		
		private void SetLock()
		{
			locked = true;
		}
		
		public Boolean IsReady()
		{
			return (Boolean)ready;
		}
		
		private void SetReady()
		{
			ready = true;
		}
		
		private void ClearReady()
		{
			ready = false;
		}

		private Boolean CheckActive()
		{
			// Locked gives true whatever ready is; unlocked returns ready, so both flags false
			// yields false.
			if (!(locked))
                return ready;
            return true;
		}
		
		private void FillIndices(bool[] flags)
		{
			Int32 count = 0;
            // The first pass counts the true flags so the array is sized exactly; a null mask
            // throws here.
            for (Int32 i = 0; i<flags.Length; i++)
            {
                if (flags[i])
                    count++;
            }
            // adapt the size of the array
            this.indices = new Int32[count];
            Int32 next = 0;
            // Example: flags {false, true, true} yields indices {1, 2}.
            for (Int32 i = 0; i<flags.Length; i++)
            {
                if (flags[i])
                    this.indices[next++] = (Int32)(i);
            }
		}
		
		private Boolean FindIndex(int index)
		{
			if (this.indices == null) return false;
            for (int i = 0; i < this.indices.Length; i++)
            if (this.indices[i] == index)
                return true;
            return false;
		}
		
		public void BuildIndices(Boolean[] flags)
		{
			FillIndices(flags);
		}
		
		public void SetIndices(Int32[] values)
		{
			// Stores the caller's array reference, so later changes to that array affect
			// ContainsIndex.
			this.indices = values;
		}
		
		public Boolean ContainsIndex(Int32 index)
		{
			return FindIndex(index);
		}
		
		public string GetLicensePath()
		{
			var path = AppPaths.Ⴃ();
			
			FileHelper.Ⴄ(path);
			
			// Joins the directory from AppPaths.Ⴃ to the file name with a backslash, after passing
			// that directory to FileHelper.Ⴄ.
			return path + @"\" + "licence.dat";
		}
		
		internal static System.Windows.Forms.Control.ControlCollection GetControls(System.Windows.Forms.Control control, int key1, int key2)
		{
			return control.Controls;
		}
		
		internal static int AbsOrSign(int value, int key1, int key2)
		{
			// Example: key1 1 and key2 35 give 1 ^ 35 = 34, so the absolute value is returned; any
			// other pair returns -1, 0 or 1.
			if ((key2 ^ key1) == 34)
				return Math.Abs(value);
			return Math.Sign(value);
		}
		
		internal static bool IsReadOnly(System.Windows.Controls.Primitives.TextBoxBase textBox, int key1, int key2)
		{
			return textBox.IsReadOnly;
		}
		
		internal static void SetY(ref Point3D point, double y, int key1, int key2)
		{
			point.Y = y;
		}
		
		internal static void RemoveTickHandler(DispatcherTimer timer, EventHandler handler, int key1, int key2)
		{
			timer.Tick -= handler;
		}
	}
}
