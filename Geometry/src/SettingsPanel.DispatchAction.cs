namespace Geometry
{
	public partial class SettingsPanel
	{
		/// <summary>
		/// Work the panel queues on its dispatcher.
		/// </summary>
		public delegate void DispatchAction();
	}
}
