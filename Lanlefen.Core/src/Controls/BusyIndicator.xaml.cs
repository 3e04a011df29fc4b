/*
 * Draws a ring of eight fading dots on the canvas and starts or stops a storyboard held in the
 * canvas resources to animate them. The dots are rebuilt on every canvas resize, so Show and Hide
 * only switch visibility and the animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace Lanlefen.Controls
{
	/// <summary>
	/// Interaction logic for BusyIndicator.xaml
	/// </summary>
	public partial class BusyIndicator : UserControl
	{
		public BusyIndicator()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The storyboard is looked up by key on each access, so it must exist in the canvas
		/// resources before Show or Hide runs.
		/// </summary>
		private Storyboard StoryBoard
		{
			get { return (Storyboard)canvas.Resources["storyBoard"]; }
		}

		/// <summary>
		/// Hides the BusyIndicator and stops all Animations
		/// </summary>
		public void Hide()
		{
			StoryBoard.Stop();
			this.Visibility = Visibility.Hidden;
		}


		/// <summary>
		/// Makes the BusyIndicator visible and starts the animation
		/// </summary>
		public void Show()
		{
			this.Visibility = Visibility.Visible;
			StoryBoard.Begin();
		}

		private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			double dotCount = 8;
			// Dot radius is a tenth of the width, so a 100-wide canvas gets dots of radius 10.
			double radius = e.NewSize.Width / 10;

			canvas.Children.Clear();
			for(int n = 0; n < dotCount; n++)
			{
				// Dot n sits at n eighths of a full turn. Its opacity falls from 1 for n=0 to
				// 0.125 for n=7. Each dot uses the Foreground brush current at resize time.
				double angle = n * Math.PI * 2 / dotCount;
				canvas.Children.Add(
					CreateEllipse(1 - (n / dotCount), 1 + Math.Cos(angle), 1 - Math.Sin(angle),radius, this.Foreground));
			}
		}

		private Ellipse CreateEllipse(double opacity, double x, double y, double circleRadius, Brush fill)
		{
			double diameter = circleRadius * 2;
			// This keeps dots inside the width. With width 100 and radius 10, arenaRadius is 40,
			// and dot 0 lands at left 80, top 40, spanning 80 to 100.
			double arenaRadius = (canvas.ActualWidth / 2) - circleRadius;
			x *= arenaRadius;
			y *= arenaRadius;

		
			Ellipse ellipse = new Ellipse
							  {
								  Opacity = opacity,
								  Width = diameter,
								  Height = diameter,
								  Stretch = Stretch.Fill,
								  Fill = fill
							  };

			Canvas.SetTop(ellipse, y);
			Canvas.SetLeft(ellipse, x);

			return ellipse;
		}
	}
}
