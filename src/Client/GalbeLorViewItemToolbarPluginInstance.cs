/*
 * Toolbar entry for a view item. Init keeps the view item and window it is handed and sets the
 * title and tooltip text. Activate runs on each click and shows a Windows Forms message box with a
 * hand icon.
 */
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace GalbeLor.Client
{
    internal class GalbeLorViewItemToolbarPluginInstance : VideoOS.Platform.Client.ViewItemToolbarPluginInstance
    {
        private Item _viewItemInstance;
        private Item _window;

        public override void Init(VideoOS.Platform.Item viewItemInstance, VideoOS.Platform.Item window)
        {
            _viewItemInstance = viewItemInstance;
            _window = window;

            Title = "GalbeLor";
            Tooltip = "GalbeLor tooltip";
        }

        public override void Activate()
        {
            MessageBox.Show("Clicked", "Clicked", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        public override void Close()
        {
        }
    }
}
