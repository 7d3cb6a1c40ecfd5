/*
 * Turns each change of the preview slider's value into a whole frame index, truncating the double,
 * and raises it through SigGetVideoFrame for whoever subscribes.
 */
using OpenCvSharp;
using System.Runtime;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace GalbeLor
{
    public partial class VideoTracksGUI : UserControl
    {
        public event GetFrameEvent SigGetVideoFrame = delegate { };
        public delegate void GetFrameEvent(int value);
        public VideoTracksGUI()
        {
            InitializeComponent();

        }
        private void Preview_sliderbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var x = sender as Slider;
            int valueIndex = (int)(x.Value);
            SigGetVideoFrame?.Invoke(valueIndex);
        }
    }
}
