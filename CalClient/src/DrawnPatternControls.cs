using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ClientPlatform;

namespace CalClient
{
	/// <summary>
	/// A pattern control drawn in code: setting CurrentPattern draws it and sets its title.
	/// </summary>
	public abstract class DrawnPatternControl : UserControl, IPatternControl
	{
		private ISourcePattern _CurrentPattern;
		private string _PatternTitle;

		public event PropertyChangedEventHandler PropertyChanged;

		public ISourcePattern CurrentPattern
		{
			get { return _CurrentPattern; }
			set
			{
				_CurrentPattern = value;
				if (value != null)
				{
					Content = Draw(value);
				}
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentPattern"));
			}
		}

		public string PatternTitle
		{
			get { return _PatternTitle; }
			protected set
			{
				_PatternTitle = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PatternTitle"));
			}
		}

		protected abstract UIElement Draw(ISourcePattern pattern);

		protected static Rectangle Fill(byte red, byte green, byte blue)
		{
			return new Rectangle { Fill = new SolidColorBrush(Color.FromRgb(red, green, blue)) };
		}
	}

	/// <summary>
	/// Steps of colour from the start colour to the end colour, in Splits rows.
	/// </summary>
	public class GrayscaleRampPatternControl : DrawnPatternControl
	{
		protected override UIElement Draw(ISourcePattern pattern)
		{
			var gradient = (GradientPattern)pattern;
			int steps = Math.Max(gradient.Steps, 1), rows = Math.Max(gradient.Splits, 1);
			var grid = new UniformGrid { Rows = rows, Columns = steps, Background = Brushes.Black };
			for (int row = 0; row < rows; row++)
			{
				for (int step = 0; step < steps; step++)
				{
					double at = steps == 1 ? 0 : (double)step / (steps - 1);
					grid.Children.Add(Fill(Between(gradient.Start_Red, gradient.End_Red, at), Between(gradient.Start_Green, gradient.End_Green, at), Between(gradient.Start_Blue, gradient.End_Blue, at)));
				}
			}
			PatternTitle = "Gradient - " + steps + " steps";
			return grid;
		}

		private static byte Between(int start, int end, double at)
		{
			return (byte)Math.Round(start + (end - start) * at);
		}
	}

	/// <summary>
	/// A user or TG18 pattern (MetaCommand X_USER and its name): the image of that name in the
	/// Patterns folder beside the program, blank when there is none.
	/// </summary>
	public class ImagePattern : DrawnPatternControl
	{
		protected override UIElement Draw(ISourcePattern pattern)
		{
			string name = pattern.MetaCommand.Substring(pattern.MetaCommand.IndexOf("X_USER", StringComparison.Ordinal) + "X_USER".Length);
			string folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Patterns");
			string file = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*").FirstOrDefault() : null;
			PatternTitle = name;
			if (file == null)
			{
				return Fill(0, 0, 0);
			}
			return new Image { Source = new BitmapImage(new Uri(file)), Stretch = Stretch.Uniform };
		}
	}

	/// <summary>
	/// Sharpness: black and white line pairs one to four pixels wide on mid grey.
	/// </summary>
	public class SharpnessPattern : DrawnPatternControl
	{
		protected override UIElement Draw(ISourcePattern pattern)
		{
			var panel = new UniformGrid { Rows = 2, Columns = 2, Background = new SolidColorBrush(Color.FromRgb(128, 128, 128)) };
			for (int width = 1; width <= 4; width++)
			{
				var lines = new DrawingGroup();
				lines.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 2 * width, 1))));
				lines.Children.Add(new GeometryDrawing(Brushes.Black, null, new RectangleGeometry(new Rect(0, 0, width, 1))));
				var brush = new DrawingBrush(lines) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 2 * width, 1), ViewportUnits = BrushMappingMode.Absolute, Stretch = Stretch.None };
				RenderOptions.SetEdgeMode(brush, EdgeMode.Aliased);
				panel.Children.Add(new Rectangle { Fill = brush, Margin = new Thickness(40) });
			}
			PatternTitle = "Sharpness";
			return panel;
		}
	}
}
