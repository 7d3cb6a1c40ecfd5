using System.Windows;
using System.Windows.Controls;

namespace GalbeLor
{
    /// <summary>
    /// Interaction logic for ImportVideo.xaml
    /// </summary>
    public partial class ImportVideo : UserControl
    {
        public ImportVideo()
        {
            // Loads the layout from ImportVideo.xaml, which holds only an empty Grid.
            InitializeComponent();
        }
    }
}
