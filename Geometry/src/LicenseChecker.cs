namespace Geometry
{
	/// <summary>
	/// The licence state tracker under the names one version of the main window uses; the state
	/// and its checks are StateTracker's. The licensed check is the same one the G-code cut-off
	/// in PostGenerator asks (IsActive).
	/// </summary>
	public class LicenseChecker : StateTracker
	{
		public bool IsLicensed()
		{
			return this.IsActive();
		}

		public bool IsAvailable()
		{
			return this.IsReady();
		}

		/// <summary>
		/// Called when the trial check passes, as SignalReady is in MainWindow4.
		/// </summary>
		public void StartTrial()
		{
			this.SignalReady();
		}

		/// <summary>
		/// Called for a licence code found on the device, as AcquireLock is in MainWindow4.
		/// </summary>
		public void MarkRegistration()
		{
			this.AcquireLock();
		}

		public void SetIndexMap(int[] values)
		{
			this.SetIndices(values);
		}
	}
}
