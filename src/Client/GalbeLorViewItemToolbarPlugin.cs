using System.Collections.Generic;
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace GalbeLor.Client
{
	/// <summary>
	/// Will create a Toolbar Plugin for the ViewItem Plugin
	/// </summary>
	internal class GalbeLorViewItemToolbarPlugin : ViewItemToolbarPlugin
	{
		/// <summary>
		/// Init the GUID
		/// </summary>
		public override System.Guid Id
		{
            get
			{
				return GalbeLorDefinition.GalbeLorViewItemToolbarPluginId;
			}
		}
		
		/// <summary>
		/// Init the Name
		/// </summary>
		public override string Name
		{
            get
			{
				return @"GalbeLor";
			}
		}
		
		public override VideoOS.Platform.Client.ToolbarPluginOverflowMode ToolbarPluginOverflowMode
		{
            get
			{
				// AlwaysOverflow puts this button in the view item's overflow menu, never directly
				// on the toolbar.
				return VideoOS.Platform.Client.ToolbarPluginOverflowMode.AlwaysOverflow;
			}
		}
		
		/// <summary>
		/// Set the place of the Toolbar
		/// </summary>
		public override void Init()
		{
			// Change this id to your own in the file GalbeLorDefinition.cs
			if (Id == new System.Guid("33333333-3333-3333-3333-333333333333"))
			{
				// Warns at startup when Id equals the fixed value tested above; loading continues
				// either way.
				MessageBox.Show("Default GUID has not been replaced for GalbeLorViewItemToolbarPluginId!");
			}
			
			// Set placement of toolbar
			ViewItemToolbarPlaceDefinition.ViewItemIds = new List<System.Guid>{ViewAndLayoutItem.CameraBuiltinId};
			// The button appears only on built-in camera view items, in Live, Playback and this
			// plugin's workspace, and only in Normal state.
			ViewItemToolbarPlaceDefinition.WorkSpaceIds = new List<System.Guid>{ClientControl.LiveBuildInWorkSpaceId, ClientControl.PlaybackBuildInWorkSpaceId, GalbeLorDefinition.GalbeLorWorkSpacePluginId};
			ViewItemToolbarPlaceDefinition.WorkSpaceStates = new List<WorkSpaceState>{WorkSpaceState.Normal};
		}


		
		/// <summary>
		/// Called when the System is closed down.
		/// </summary>
		public override void Close()
		{
		}
		public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
		{
			// Each call returns a separate instance; no state is shared between them.
			return new GalbeLorViewItemToolbarPluginInstance();
		}
	}
}
