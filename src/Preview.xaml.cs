/*
 * Turns the preview toolbar's clicks into events for its host: SigUpdateImage when the blur slider
 * moves or the full-body box is clicked, SigRefreshPreview for the refresh button, and
 * SigAnalyticData with a text label for logging. Blur and erase behave as a pair: checking either
 * unchecks the other and shows the radius panel, while unchecking hides it. The continuous-blur
 * toggle shows or hides the dynamic adjustment sliders. ResetBlurButtons puts the toolbar back to
 * blur on, with erase and continuous blur off. Each event starts with a no-op delegate, so raising
 * one with no subscribers does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for Preview.xaml
    /// </summary>
    public partial class Preview : UserControl
    {
        #region SignalSlot
        public event EventHandler SigUpdateImage = delegate { };
        public event EventHandler SigRefreshPreview = delegate { };
        //Used for datalogging
        public delegate void AnalyticsData(string data, bool clear);
        public event AnalyticsData SigAnalyticData = delegate(string e,bool t){ };
        #endregion
        public Preview()
        {
            InitializeComponent();
        }

        private void Preview_blur_btn_Click(object sender, RoutedEventArgs e)
        {
            if (this.preview_blur_btn.IsChecked.Value == true)
            {
                // Setting IsChecked from code does not raise Click, so the erase handler does not
                // run here and the radius panel stays visible for the blur tool.
                this.preview_erase_btn.IsChecked = false;
                this.RadiusPanel.Visibility = Visibility.Visible;

                if (SigAnalyticData != null)
                    SigAnalyticData("Preview Blur Check", false);
            }
            else
            {
                // Unchecking blur hides the radius panel even though neither tool is then active.
                this.RadiusPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void Preview_erase_btn_Click(object sender, RoutedEventArgs e)
        {
            if (this.preview_erase_btn.IsChecked.Value == true)
            {
                if (SigAnalyticData != null)
                    SigAnalyticData("Preview Erase Check", false);
                this.preview_blur_btn.IsChecked = false;
                this.RadiusPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.RadiusPanel.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Blur is the default tool, so the radius-related slider is shown and the dynamic
        /// adjustment sliders are hidden.
        /// </summary>
        public void ResetBlurButtons()
        {
            this.preview_continues_blur.IsChecked = false;
            this.dynamic_adjustment_slider_stack.Visibility = Visibility.Collapsed;
            this.preview_blur_btn.IsChecked = true;
            this.preview_erase_btn.IsChecked = false;
            this.preview_continues_blur.IsChecked = false;
            this.blur_size_slider.Visibility = Visibility.Visible;
        }
        private void preview_continues_blur_Checked(object sender, RoutedEventArgs e)
        {
            if (this.preview_continues_blur.IsChecked.Value == true)
            {
                if (SigAnalyticData != null)
                    SigAnalyticData("Dynamic Adjustment Check", false);
                this.dynamic_adjustment_slider_stack.Visibility = Visibility.Visible;
            }
            else
            {
                if (SigAnalyticData != null)
                    SigAnalyticData("Dynamic Adjustment UnCheck", false);
                this.dynamic_adjustment_slider_stack.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fires for every value change, so dragging the slider asks the host to redraw the image
        /// many times.
        /// </summary>
        private void degree_of_blur_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SigUpdateImage != null)
                SigUpdateImage(this, EventArgs.Empty);
        }

        /// <summary>
        /// The analytics label is sent before the refresh request, so logging sees the click before
        /// the host acts on it.
        /// </summary>
        private void Btn_preview_refresh_Click(object sender, RoutedEventArgs e)
        {
            if (SigAnalyticData != null)
                SigAnalyticData("Preview Reset Button", false);
            if (SigRefreshPreview != null)
                SigRefreshPreview(this, EventArgs.Empty);
        }

        private void full_body_check_Click(object sender, RoutedEventArgs e)
        {
            if (SigAnalyticData != null)
                SigAnalyticData("Full Body Check", false);
            if (SigUpdateImage != null)
                SigUpdateImage(this, EventArgs.Empty);
        }
    }
}
