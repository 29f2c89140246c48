/*
 * User control showing a title, progress value, success state and status text. Each change to
 * Status starts a timer. On every tick the timer eases the status box's scroll position toward its
 * bottom, stopping once the remaining gap is tiny.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ASX_Programming_Utility.Views
{
	/// <summary>
	/// Interaction logic for ProgressIndicator.xaml
	/// </summary>
	public partial class ProgressIndicator : UserControl
	{
		public static DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ProgressIndicator));
		public static DependencyProperty ProgressProperty = DependencyProperty.Register(nameof(Progress), typeof(double), typeof(ProgressIndicator));
		public static DependencyProperty SuccessProperty = DependencyProperty.Register(nameof(Success), typeof(bool?), typeof(ProgressIndicator));
		/// <summary>
		/// The change callback is what starts the auto-scroll timer.
		/// </summary>
		public static DependencyProperty StatusProperty = DependencyProperty.Register(nameof(Status), typeof(string), typeof(ProgressIndicator), new PropertyMetadata(OnStatusChanged));
		/// <summary>
		/// The 15 ms interval gives roughly 67 scroll steps per second.
		/// </summary>
		private readonly DispatcherTimer scrollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(15) };
		private float currentOffset;

		public ProgressIndicator()
		{
			InitializeComponent();
			scrollTimer.Tick += ScrollTimer_Tick;
		}

		/// <summary>
		/// Each tick covers 7.5% of the remaining distance; for a bottom at 200 from offset 0, the
		/// offset goes to 15, then 28.875, approaching the bottom geometrically.
		/// </summary>
		private void ScrollTimer_Tick(object sender, EventArgs e)
		{
			// The target is re-read on every tick, so text added mid-scroll extends the scroll.
			float targetOffset = (float)StatusBox.ScrollableHeight;
			float lastOffset = (float)StatusBox.VerticalOffset;
			currentOffset = lastOffset.Lerp(targetOffset);
			StatusBox.ScrollToVerticalOffset(currentOffset);
			// Scrolling ends only within 0.01 of the bottom; otherwise the timer keeps ticking.
			if (Math.Abs(targetOffset - currentOffset) <= 0.01f)
				scrollTimer.Stop();
		}

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
		public bool? Success { get => (bool?)GetValue(SuccessProperty); set => SetValue(SuccessProperty, value); }
		public string Status { get => (string)GetValue(StatusProperty); set => SetValue(StatusProperty, value); }

		private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as ProgressIndicator).scrollTimer.Start();
	}
}
