/*
 * Wraps two inner sliders, LowerSlider and UpperSlider, and keeps them ordered: each ValueChanged
 * handler pushes the other thumb so that lower stays at or below upper. LowerValue and UpperValue
 * default to 0 and 1 over a Minimum of 0 and a Maximum of 1. The event carries only the changed
 * thumb's new value, not both ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalbeLor
{
    /// <summary>
    /// Two thumbs over one range: LowerValue never passes UpperValue. Moving either thumb raises
    /// SigSetRangeValue with that thumb's value.
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        public delegate void SetRangeValue(double value);
        /// <summary>
        /// Subscribers get one double and cannot tell which thumb moved, since both handlers raise
        /// it.
        /// </summary>
        public event SetRangeValue SigSetRangeValue = delegate { };

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider), new PropertyMetadata(0d));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider), new PropertyMetadata(1d));
        /// <summary>
        /// BindsTwoWayByDefault lets a binding on LowerValue or UpperValue write back without
        /// setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }
        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        public RangeSlider()
        {
            InitializeComponent();
        }

        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Dragging lower past upper pulls upper along: lower 0.7 with upper 0.5 sets upper to
            // 0.7. That raises UpperSlider_ValueChanged, whose Min leaves lower unchanged, so the
            // handlers do not loop, but subscribers receive 0.7 twice.
            UpperSlider.Value = Math.Max(UpperSlider.Value, LowerSlider.Value);
            SigSetRangeValue?.Invoke(e.NewValue);
        }

        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The mirror case: upper 0.3 with lower 0.5 pulls lower down to 0.3; when nothing
            // crosses, the assignment keeps the same value.
            LowerSlider.Value = Math.Min(UpperSlider.Value, LowerSlider.Value);
            SigSetRangeValue?.Invoke(e.NewValue);
        }
    }
}
