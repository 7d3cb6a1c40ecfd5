/*
 * Manages tracks: a list of saved selection objects shown row by row in tracks_table, buttons for
 * new, save, clear, undo and delete, and three linked checkboxes (blur, inverse, full screen) plus
 * a rectangle/circle choice. The control draws nothing itself; it raises events such as
 * SigNewTrack, SigSaveTrack and SigShowTrack for the host, and the host calls SaveTrack with the
 * drawn object. Each user action also reports a text label through SigAnalyticData with clear set
 * to false. DrawTrackEnabled marks drawing mode: New sets it, Reset clears it, and row clicks are
 * ignored while it is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for Tracking.xaml
    /// </summary>
    public partial class Tracking : UserControl
    {
        public bool DrawTrackEnabled { get; set; }
        /// <summary>
        /// Entry i matches row i of tracks_table; SaveTrack, ClearObjList and Delete_btn_Click
        /// change both together so the indexes stay aligned.
        /// </summary>
        public List<StructSelectObject> SelectedObjList { get; set; }

        public delegate void AnalyticsData(String data, bool clear);
        /// <summary>
        /// Each event starts with an empty delegate, so raising it works even with no subscribers.
        /// </summary>
        public event AnalyticsData SigAnalyticData = delegate { };
        public event EventHandler SigNewTrack = delegate { };
        public event EventHandler SigSaveTrack = delegate { };
        public event EventHandler SigClearTrack = delegate { };
        public event EventHandler SigUndoTrack = delegate { };
        public event EventHandler SigShowTrack = delegate { };
        public event EventHandler SigStopTracking = delegate { };
        
        public Tracking()
        {
            InitializeComponent();
            SelectedObjList = new List<StructSelectObject>();
            // Clear and undo are only shown while a track is being drawn.
            clear_btn.Visibility = Visibility.Hidden;
            undo_btn.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Leaves blur disabled; Reset re-enables it only while no track is saved and neither
        /// inverse nor full screen is checked.
        /// </summary>
        public void Init()
        {
            blur_current_track_check.IsChecked = false;
            inverse_track_check.IsChecked = false;
            blur_current_track_check.IsEnabled = false;
        }
        public void SaveTrack(StructSelectObject tmpObj)
        {
            // The name comes from the current count: with two saved tracks the new one is "Track :
            // 3".
            tmpObj.Itemname = "Track : " + (SelectedObjList.Count + 1);
            SelectedObjList.Add(new StructSelectObject(tmpObj));
            // The object is added before Reset, so Reset sees a non-zero count and does not
            // re-enable the inverse and blur options.
            Reset();
            tracks_table.Items.Add(SelectedObjList[SelectedObjList.Count - 1]);
        }
        private void Undo_btn_Click(object sender, RoutedEventArgs e)
        {
            // Only signals the host; the undo itself is done by the handler.
            SigUndoTrack?.Invoke(this, new EventArgs());
            SigAnalyticData?.Invoke("Track Undo",false);
        }
        private void Save_btn_Click(object sender, RoutedEventArgs e)
        {
            SigSaveTrack?.Invoke(this, new EventArgs());
            SigAnalyticData?.Invoke("Track Save", false);
        }
        /// <summary>
        /// Reset the track page to default
        /// </summary>
        public void Reset()
        {
            // The inverse and blur options are only made available again when no track is saved;
            // with saved tracks they keep whatever state New left them in.
            if (SelectedObjList.Count == 0)
            {
                inverse_track_check.IsEnabled = true;
                if (inverse_track_check.IsChecked == false && full_screen_track_check.IsChecked == false)
                    blur_current_track_check.IsEnabled = true;
            }
            new_btn.Visibility = Visibility.Visible;
            save_btn.Visibility = Visibility.Visible;
            delete_btn.Visibility = Visibility.Visible;
            clear_btn.Visibility = Visibility.Hidden;
            undo_btn.Visibility = Visibility.Hidden;
            track_widget.IsEnabled = true;
            circle_track_enable.IsEnabled = true;
            // Leaves drawing mode, and Save stays disabled until New is pressed again.
            DrawTrackEnabled = false;
            save_btn.IsEnabled = false;
        }
        public void ClearObjList()
        {
            // Both collections are emptied so they stay aligned, and Reset then sees a count of
            // zero.
            SelectedObjList.Clear();
            tracks_table.Items.Clear();
            Reset();
        }
        private void Blur_current_track_check_clicked(object sender, RoutedEventArgs e)
        {
            // Messages appear only while blur is enabled and inverse is off; with inverse on, blur
            // is forced checked and locked.
            if(blur_current_track_check.IsEnabled)
            {
                if (inverse_track_check.IsChecked == false)
                {
                    if (blur_current_track_check.IsChecked == false)
                    {
                        SigAnalyticData?.Invoke("Blur Track UnChecked",false);
                        MessageBox.Show("Current track will unblur the area", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        SigAnalyticData?.Invoke("Blur Track Checked",false);
                        MessageBox.Show("Current track will blur the area", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }
        private void Inverse_track_check_clicked(object sender, RoutedEventArgs e)
        {
            // Visibility is recomputed from both boxes, so unchecking inverse while full screen is
            // still checked keeps the blur box hidden.
            if (inverse_track_check.IsChecked == true || full_screen_track_check.IsChecked == true)
            {
                SigAnalyticData?.Invoke("Inverse Checked",false);
                blur_current_track_check.Visibility = Visibility.Collapsed;
            }
            else
            {
                SigAnalyticData?.Invoke("Inverse UnChecked", false);
                blur_current_track_check.Visibility = Visibility.Visible;
            }

            // Inverse and full screen exclude each other: inverse forces blur on and locks both
            // other boxes.
            if(inverse_track_check.IsChecked == true)
            {
                blur_current_track_check.IsChecked = true;
                blur_current_track_check.IsEnabled = false;
                full_screen_track_check.IsChecked = false;
                full_screen_track_check.IsEnabled = false;
                MessageBox.Show("Current track will be blur, remaining area will remain clear", "Information",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Unchecking inverse re-enables blur whatever the number of saved tracks.
                full_screen_track_check.IsEnabled = true;
                blur_current_track_check.IsChecked = false;
                blur_current_track_check.IsEnabled = true;
            }
        }
        private void New_btn_Click(object sender, RoutedEventArgs e)
        {
            // Reset restores the defaults first and the lines after override them for drawing
            // mode; SigClearTrack fires before SigNewTrack so the host clears any shown shape
            // before drawing starts.
            Reset();
            SigAnalyticData?.Invoke("Track New",false);
            SigClearTrack?.Invoke(this, new EventArgs());
            DrawTrackEnabled = true;
            new_btn.Visibility = Visibility.Hidden;
            delete_btn.Visibility = Visibility.Hidden;
            save_btn.IsEnabled = true;
            inverse_track_check.IsEnabled = false;
            clear_btn.Visibility = Visibility.Visible;
            undo_btn.Visibility = Visibility.Visible;
            circle_track_enable.IsEnabled = false;
            SigNewTrack?.Invoke(this, new EventArgs());
        }
        private void Clear_btn_Click(object sender, RoutedEventArgs e)
        {
            SigAnalyticData?.Invoke("Track Clear",false);
            if (SelectedObjList.Count == 0)
            {
                inverse_track_check.IsEnabled = true;
            }
            Reset();
            SigClearTrack?.Invoke(this, new EventArgs());
        }
        private void Delete_btn_Click(object sender, RoutedEventArgs e)
        {
            SigAnalyticData?.Invoke("Track Delete",false);
            // SelectedIndex is -1 when no row is selected, which skips the removal.
            int selectedRow = tracks_table.SelectedIndex;
            if (selectedRow > -1 && SelectedObjList.Count >= selectedRow)
            {
                SelectedObjList.RemoveAt(selectedRow);
                tracks_table.Items.RemoveAt(selectedRow);
                SigClearTrack?.Invoke(this, new EventArgs());
                Reset();
            }
            // Once the last track is gone, inverse becomes available again.
            if (SelectedObjList.Count == 0)
            {
                inverse_track_check.IsEnabled = true;
            }
        }
        private void Tracks_table_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reset and SigClearTrack run on any button release outside drawing mode, even a right
            // click or a click outside a row, so the shown track is cleared before the row checks.
            if (!DrawTrackEnabled)
            {
                Reset();
                SigClearTrack?.Invoke(this, new EventArgs());
                if (e.ChangedButton == MouseButton.Right)
                    return;
                
                // ContainerFromElement finds the row under the click; clicks on headers or empty
                // space stop here.
                if (!(ItemsControl.ContainerFromElement(sender as DataGrid, e.OriginalSource as DependencyObject) is DataGridRow)) return;
                int selectedRow = tracks_table.SelectedIndex;
                if (selectedRow > -1 && SelectedObjList.Count > selectedRow)
                {
                    // The track widget stays disabled while a saved track is shown; the next Reset
                    // enables it again.
                    track_widget.IsEnabled = false;
                    SigShowTrack?.Invoke(this, new EventArgs());
                }
            }
        }
        private void full_screen_track_check_Click(object sender, RoutedEventArgs e)
        {
            if (inverse_track_check.IsChecked == true || full_screen_track_check.IsChecked == true)
                blur_current_track_check.Visibility = Visibility.Collapsed;
            else
                blur_current_track_check.Visibility = Visibility.Visible;

            // Full screen unchecks blur and inverse and locks blur, but unlike inverse it leaves
            // the other box enabled.
            if (full_screen_track_check.IsChecked == true)
            {
                SigAnalyticData?.Invoke("Full Screen Checked", false);
                blur_current_track_check.IsChecked = false;
                inverse_track_check.IsChecked = false;
                blur_current_track_check.IsEnabled = false;
                MessageBox.Show("Current track will be clear, remaining area will remain blur", "Information",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                SigAnalyticData?.Invoke("Full Screen UnChecked", false);
                blur_current_track_check.IsChecked = false;
                // As in Reset, blur can only be changed while no track is saved.
                blur_current_track_check.IsEnabled = SelectedObjList.Count == 0;
            }
        }

        private void Btn_Stop_Track_Click(object sender, RoutedEventArgs e)
        {
            SigStopTracking?.Invoke(this, new EventArgs());
        }

        private void rect_track_enable_Click(object sender, RoutedEventArgs e)
        {
            // The circle options panel is hidden while rectangle mode is chosen.
            if (rect_track_enable.IsChecked == true)
            {
                SigAnalyticData?.Invoke("Track Rectangle", false);
                CircleTracksPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                SigAnalyticData?.Invoke("Track Circle", false);
                CircleTracksPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
