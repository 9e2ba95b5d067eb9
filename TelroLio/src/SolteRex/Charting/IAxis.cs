using System;
using System.ComponentModel;
using System.Windows;

namespace SolteRex.Charting
{
	/// <summary>Specifies on which side of the plot area the axis is displayed.</summary>
	public enum AxisPlacement
	{
		/// <summary>Left side of the plot area</summary>
		Left = 0,
		/// <summary>Right side of the plot area</summary>
		Right = 1,
		/// <summary>Top side of the plot area</summary>
		Top = 2,
		/// <summary>Bottom side of the plot area</summary>
		Bottom = 3,
	}

	public interface IAxis : IPlotterElement
	{
		AxisPlacement Placement { get; set; }

		/// <summary>
		/// Hidden from IntelliSense, yet still a public member every axis must implement.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		event EventHandler TicksChanged;

		[EditorBrowsable(EditorBrowsableState.Never)]
		double[] ScreenTicks { get; }

		/// <summary>
		/// Minor ticks carry extra data per tick, unlike plain ScreenTicks doubles.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		MinorTickInfo<double>[] MinorScreenTicks { get; }
	}
}
