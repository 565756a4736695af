namespace Geometry
{
	public partial class CalculatorWindow
	{
		/// <summary>
		/// Work the window queues on its dispatcher.
		/// </summary>
		public delegate void UiCallback();
	}
}
