namespace Geometry
{
	/// <summary>
	/// The state the settings panel sets on whichever simulation the 3-D view shows (the motion
	/// simulation ModelView, or a stock simulation on ContentGrid): the loading flag a resize
	/// sets, the full-speed flag of the speed slider, and the colour scheme picked in the details
	/// window, which each simulation reads into its own colours and redraws with.
	/// </summary>
	public partial class ViewBase
	{
		private bool loading;

		private bool refreshing;

		private int colorScheme;

		public virtual bool IsLoading
		{
			get { return loading; }
			set { loading = value; }
		}

		public virtual bool IsRefreshing
		{
			get { return refreshing; }
			set { refreshing = value; }
		}

		public virtual int Priority
		{
			get { return colorScheme; }
			set { colorScheme = value; }
		}

		/// <summary>
		/// A simulation reads the colours of the picked scheme; a camera has none to read.
		/// </summary>
		public virtual void ApplyTheme()
		{
		}

		/// <summary>
		/// A simulation rebuilds its geometry in the colours it read; a camera has none.
		/// </summary>
		public virtual void UpdateLayoutState()
		{
		}
	}
}
