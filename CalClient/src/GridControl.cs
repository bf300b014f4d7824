using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalClient
{
	/// <summary>
	/// A Grid that draws its own lines between rows and columns, in GridLineBrush and
	/// GridLineThickness, while ShowCustomGridLines is set.
	/// </summary>
	public class GridControl : Grid
	{
		/// <summary>
		/// All three properties are registered with AffectsRender, so changing any of them makes
		/// WPF call OnRender again.
		/// </summary>
		public static readonly DependencyProperty GridLineBrushProperty = DependencyProperty.Register("GridLineBrush",
			typeof(Brush), typeof(GridControl), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty GridLineThicknessProperty = DependencyProperty.Register("GridLineThickness",
			typeof(double), typeof(GridControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty ShowCustomGridLinesProperty = DependencyProperty.Register("ShowCustomGridLines",
			typeof(bool), typeof(GridControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public Brush GridLineBrush
		{
			get { return (Brush)GetValue(GridLineBrushProperty); }
			set { SetValue(GridLineBrushProperty, value); }
		}

		public double GridLineThickness
		{
			get { return (double)GetValue(GridLineThicknessProperty); }
			set { SetValue(GridLineThicknessProperty, value); }
		}

		public bool ShowCustomGridLines
		{
			get { return (bool)GetValue(ShowCustomGridLinesProperty); }
			set { SetValue(ShowCustomGridLinesProperty, value); }
		}

		protected override void OnRender(DrawingContext dc)
		{
			// The base Grid draws its background first, so the lines end up on top of it.
			base.OnRender(dc);
			// With a zero or negative thickness nothing is drawn.
			if (!ShowCustomGridLines || GridLineThickness <= 0)
			{
				return;
			}
			var pen = new Pen(GridLineBrush, GridLineThickness);
			// The loop starts at 1 because row 0 has offset 0, so the grid's top edge gets no
			// line. Lines run the full ActualWidth, whatever the column sizes.
			for (int i = 1; i < RowDefinitions.Count; i++)
			{
				double y = RowDefinitions[i].Offset;
				dc.DrawLine(pen, new Point(0, y), new Point(ActualWidth, y));
			}
			// Column 0 is skipped in the same way, so there is no line along the left edge.
			for (int i = 1; i < ColumnDefinitions.Count; i++)
			{
				double x = ColumnDefinitions[i].Offset;
				dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight));
			}
		}
	}
}
