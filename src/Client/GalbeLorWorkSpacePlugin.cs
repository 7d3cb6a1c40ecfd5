using System;
using System.Collections.Generic;
using System.Drawing;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.UI;

namespace GalbeLor.Client
{
	/// <summary>
	///This is the main class of the plugin, which is the entry point for the plugin. 
	/// </summary>
	public class GalbeLorWorkSpacePlugin : WorkSpacePlugin
	{
		/// <summary>
		/// Holds the tokens from RegisterReceiver. Close hands each back to UnRegisterReceiver, so
		/// every registration must be added here.
		/// </summary>
		private List<object> _messageRegistrationObjects = new List<object>();
		private bool _workSpaceSelected;
		private bool _workSpaceViewSelected;

		public override System.Guid Id
		{
            get
			{
				return GalbeLorDefinition.GalbeLorWorkSpacePluginId;
			}
		}
		
		//The name of the plugin.
		public override string Name
		{
			get { return @"GalbeLor"; }
		}

        /// <summary>
        /// true lets this workspace enter Setup state.
        /// </summary>
        public override bool IsSetupStateSupported
        {
            get
            {
                return true;
            }
        }

        public override void Init()
		{
			//Loads the users settings for this plugins. Can be used when storing plugin spesific information on the specific user, 
			//for every session.
			LoadProperties(true);

			// Register for changes to SmartClient selection
			// Register for the initial SelectView/OutputViews pair after open a certain view
			_messageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(ShownWorkSpaceChangedReceiver, new MessageIdFilter(MessageId.SmartClient.ShownWorkSpaceChangedIndication)));
			// Register before change between Work spaces (Setup, Surveillance, Matrix etc.)
			// Also register here for SelectView/OutputViews pair event on every View change
			_messageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(WorkSpaceStateChangedReceiver, new MessageIdFilter(MessageId.SmartClient.WorkSpaceStateChangedIndication)));
			// Register for changes to SmartClient view selection
			// Register for the SelectView/OutputViews pair when Views change
			_messageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(SelectedViewChangedReceiver, new MessageIdFilter("SmartClient.SelectedViewChangedIndication")));

			// The default view layout
			// The rectangles are specified in the coordinate system where 0,0 is the upper left corner and 999,999 is
			// the lower right corner.
			List<Rectangle> rectangles = new List<Rectangle>();
			// One rectangle covering the whole area gives a single view item at index 0, which
			// InsertViewItemPlugin below fills.
			rectangles.Add(new Rectangle(0, 0, 1000, 1000));
			ViewAndLayoutItem.Layout = rectangles.ToArray();

			ViewAndLayoutItem.Name = this.Name; // The name of the ViewLayoutItem matches the Name of the workspace plugin.

			// Insert the ViewItemPlugin in the ViewItem
			ViewAndLayoutItem.InsertViewItemPlugin(0, new GalbeLorWorkSpaceViewItemPlugin(), new Dictionary<string, string>());
		}
		
		/// <summary>
		/// Called when the plugin is unloaded. Any UI used by the plugin should be removed from the system before
		/// this method is invoked.
		/// </summary>
		public override void Close()
		{
			// Unregister from all events
			foreach (object o in _messageRegistrationObjects)
			{
				// Every token is released, then the list is cleared, so a second Close does
				// nothing.
				EnvironmentManager.Instance.UnRegisterReceiver(o);
			}
			_messageRegistrationObjects.Clear();

		}

		public override void ViewItemConfigurationModified(int index)
		{
			base.ViewItemConfigurationModified(index);


			//Only special cameravideoview-viewitems stores the Guid in the configuration string, so in all other cases we don't have to do anything
			if (ViewAndLayoutItem.ViewItemId(index) == ViewAndLayoutItem.CameraBuiltinId)
			{
				//Remember the configuration, for next time this view is opened. This is a simple way to save viewitem info
				//without using a background plugin, but the information is bound to the workspace.
				SetProperty("Camera" + index, (ViewAndLayoutItem.ViewItemConfigurationString(index)));
				// The key is "Camera" plus the view index, e.g. "Camera0" for the first item.
				// SaveProperties(true) persists it at once so it is there next time the view
				// opens.
				SaveProperties(true);
			}
		}

		#region Private methods
		/// <summary>
		/// Received shortly before a new WorkSpace is activated, ie. Setup, Surveillance, Matrix or others, but also 
		/// every time a new View is opened either in new pane/window or in current pane
		/// </summary>
		/// <param name="message"></param>
		/// <param name="sender"></param>
		/// <param name="related"></param>
		/// <returns></returns>
		private object ShownWorkSpaceChangedReceiver(Message message, FQID sender, FQID related)
		{
			// Identify the GalbeLor Setup workspace by the Id
			if (message.Data is Item && ((Item)message.Data).FQID.ObjectId == this.Id)
			{
				// Reached only when Data is an Item whose ObjectId equals this plugin's Id.
				// Setting Notification to null removes any notification on this workspace once it
				// is shown.
				_workSpaceSelected = true;
				Notification = null;
			}
			else
			{
				// Any other workspace, or Data that is not an Item (null included), resets the
				// flag.
				_workSpaceSelected = false;					
			}
			// These receivers send no reply, so null is returned.
			return null;
		}

		/// <summary>
		/// Received when the state of a WorkSpace is about to change, ie. Normal->Setup, but also
		/// every time a new View is opened either in new pane/window or in current pane
		/// </summary>
		/// <param name="message"></param>
		/// <param name="sender"></param>
		/// <param name="related"></param>
		/// <returns></returns>
		private object WorkSpaceStateChangedReceiver(Message message, FQID sender, FQID related)
		{
			// Acts only while this workspace is shown, per the flag set in
			// ShownWorkSpaceChangedReceiver.
			if (_workSpaceSelected)
			{
				WorkSpaceState workSpaceState = (WorkSpaceState) message.Data;
			}
			return null;
		}

		/// <summary>
		/// Received when the Selected View changes
		/// </summary>
		/// <param name="message"></param>
		/// <param name="sender"></param>
		/// <param name="related"></param>
		/// <returns></returns>
		private object SelectedViewChangedReceiver(Message message, FQID sender, FQID related)
		{
			// Check if it is this workspace plugin who owns the ViewAndLayoutItem
			if (message.Data is Item && ((Item)message.Data).FQID.ObjectId == this.ViewAndLayoutItem.FQID.ObjectId)
			{
				// Compares against the ViewAndLayoutItem's ObjectId, not the plugin Id, so the
				// flag tracks this workspace's own view.
				_workSpaceViewSelected = true;
			}
			else
			{
				_workSpaceViewSelected = false;
			}
			return null;
		}


		#endregion

    }
}
