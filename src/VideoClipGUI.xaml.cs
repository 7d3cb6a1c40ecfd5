/*
 * A WPF user control that keeps a slider's bounds (MinSlider, MaxSlider) and selected range
 * (StartSlider, EndSlider) as double dependency properties, and turns each slider range value it
 * receives into a frame request. SliderObj_SigSetRangeValue truncates the value to an int and
 * raises SigGetVideoFrame with it.
 */
using OpenCvSharp;
using System.Windows;
using System.Windows.Controls;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for VideoClipGUI.xaml
    /// </summary>
    public partial class VideoClipGUI : UserControl
    {
        public delegate void GetFrameEvent(int value);
        /// <summary>
        /// Initialized with an empty delegate, so raising the event works even when nothing has
        /// subscribed.
        /// </summary>
        public event GetFrameEvent SigGetVideoFrame = delegate { };

        public VideoClipGUI()
        {
            InitializeComponent();

        }

        private void SliderObj_SigSetRangeValue(double value)
        {
            // The cast drops the fractional part, so a slider value of 42.9 requests frame 42.
            SigGetVideoFrame?.Invoke((int)value);
        }

        // dependency properties for handling slider values inside the control xaml
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("MinSlider", typeof(double), typeof(VideoClipGUI), new PropertyMetadata(0d));
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("MaxSlider", typeof(double), typeof(VideoClipGUI), new PropertyMetadata(100d));
        /// <summary>
        /// Defaults select 20 to 85 inside the default bounds of 0 to 100; nothing here keeps Start
        /// at or below End or inside the bounds.
        /// </summary>
        public static readonly DependencyProperty StartProperty = DependencyProperty.Register("StartSlider", typeof(double), typeof(VideoClipGUI), new PropertyMetadata(20d));
        public static readonly DependencyProperty EndProperty = DependencyProperty.Register("EndSlider", typeof(double), typeof(VideoClipGUI), new PropertyMetadata(85d));

        /// <summary>
        /// These wrappers only call GetValue and SetValue; WPF bindings and XAML write the property
        /// store directly, so extra logic placed in a setter would be skipped.
        /// </summary>
        public double MaxSlider
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }
        public double MinSlider
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        public double StartSlider
        {
            get { return (double)GetValue(StartProperty); }
            set { SetValue(StartProperty, value); }
        }

        public double EndSlider
        {
            get { return (double)GetValue(EndProperty); }
            set { SetValue(EndProperty, value); }
        }
    }
}
