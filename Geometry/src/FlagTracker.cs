namespace Geometry
{
	/// <summary>
	/// The licence state tracker under the names another version of the main window uses; the
	/// state and its checks are StateTracker's. Its ready check is the one the G-code cut-off
	/// asks, which in StateTracker is IsActive.
	/// </summary>
	public class FlagTracker : StateTracker
	{
		public new bool IsReady()
		{
			return this.IsActive();
		}

		public bool IsEnabled()
		{
			return base.IsReady();
		}

		/// <summary>
		/// The document may change only while the licence state is active.
		/// </summary>
		public bool ConfirmClose()
		{
			return this.IsActive();
		}

		public bool HasFeature(int index)
		{
			return this.ContainsIndex(index);
		}

		public void LoadFeatures(int[] values)
		{
			this.SetIndices(values);
		}

		/// <summary>
		/// Called for a licence code found on the device, as AcquireLock is in MainWindow4.
		/// </summary>
		public void Apply()
		{
			this.AcquireLock();
		}

		/// <summary>
		/// Called when the trial check passes, as SignalReady is in MainWindow4.
		/// </summary>
		public void Lock()
		{
			this.SignalReady();
		}
	}
}
