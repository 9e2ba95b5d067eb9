using System;

namespace SolteRex.Charting
{
	/// <summary>
	/// Internal, so it is visible only inside the SolteRex assembly.
	/// </summary>
	interface INotifyingPanel
	{
		NotifyingUIElementCollection NotifyingChildren { get; }
		event EventHandler ChildrenCreated;
	}
}
