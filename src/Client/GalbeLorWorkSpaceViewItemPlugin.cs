using System;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace GalbeLor.Client
{
    /// <summary>
    ///Will create a Setup Button to put your ViewItem component in when Setup is active
    ///and will connect the ViewItemManager to your ViewItem component
    /// </summary>
    public class GalbeLorWorkSpaceViewItemPlugin : ViewItemPlugin
	{
		/// <summary>
		/// Static, so all instances share one image; each constructor reloads it from the
		/// WorkSpaceIcon resource.
		/// </summary>
		private static System.Drawing.Image _treeNodeImage;

        public GalbeLorWorkSpaceViewItemPlugin()
		{
			_treeNodeImage = GalbeLor.Properties.Resources.WorkSpaceIcon;
		}

		/// <summary>
		/// The unique identification for the ViewItem
		/// </summary>
		public override System.Guid Id
		{
			get 
			{ 
				return GalbeLorDefinition.GalbeLorWorkSpaceViewItemPluginId;
			}
		}

        /// <summary>
        /// The image representing the ViewItem in Setup
        /// </summary>
        public override System.Drawing.Image Icon
		{
			get { return _treeNodeImage; }
		}
		
		/// <summary>
		/// The name of the ViewItem to be seen in Setup
		/// </summary>
		public override string Name
		{
			get { return "GalbeLor"; }
		}

		/// <summary>
		/// false keeps this view item listed in Setup.
		/// </summary>
		public override bool HideSetupItem => false;

		/// <summary>
		/// Call the ViewItemManager with the connection to the XAML user control
		/// </summary>
		/// <returns></returns>
		public override ViewItemManager GenerateViewItemManager()
		{
			// A new manager per call, each creating its own WPF control.
			return new GalbeLorWorkSpaceViewItemManager();
		}

		/// <summary>
		/// Used when a plugin first has been loaded, Place to initialize.
		/// More generic Init() than the Init(item) which should be handed initial settings from the configuration
		/// </summary>
		public override void Init()
		{
			
		}

		/// <summary>
		/// Used when the Viewitemplugin is being closed down.
		/// </summary>
		public override void Close()
		{

		}

	}
}
