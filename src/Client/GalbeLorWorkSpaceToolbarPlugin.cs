using System.Collections.Generic;
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace GalbeLor.Client
{

    /// <summary>
    ///Will create a SmartClient toolbar button
    /// </summary>
    internal class GalbeLorWorkSpaceToolbarPlugin : WorkSpaceToolbarPlugin
	{
        /// <summary>
        /// v is kept in the Title field and passed to every instance made by
        /// GenerateWorkSpaceToolbarPluginInstance.
        /// </summary>
        public GalbeLorWorkSpaceToolbarPlugin(string v)
        {
			this.Title = v;
        }
        /// <summary>
        /// Set the id of the plugin
        /// </summary>
        public override System.Guid Id
		{
            get
			{
				return GalbeLorDefinition.GalbeLorWorkSpaceToolbarPluginId;
			}
		}
		
		/// <summary>
		/// Set the Name of the plugin
		/// </summary>
		public override string Name
		{
            get
			{
				return @"GalbeLor";
			}
		}

        /// <summary>
        /// Keeps the latest StructProcessConfig received on SentItemProcessConfigStruct. Messages
        /// whose Data is another type leave it unchanged.
        /// </summary>
        private object UpdateProcessConfigStructReceiver(Message message, FQID destination, FQID sender)
        {
            object data = message.Data;
			if (data is StructProcessConfig)
			{
				StructProcessConfig _structProcessConfig = ((StructProcessConfig)data);

                processConfigStruct = _structProcessConfig;
            }

			return null;
        }

		private StructProcessConfig processConfigStruct;
		readonly string Title;
		private object _messageRegistrationObjects;

		/// <summary>
		/// Set parameters where you like to place you SmartClient button and how it should work
		/// </summary>
		public override void Init()
		{
			// Change this id to your own in the file GalbeLorDefinition.cs
			if (Id == new System.Guid("22222222-2222-2222-2222-222222222222"))
			{
				MessageBox.Show("Default GUID has not been replaced for GalbeLorWorkSpaceToolbarPluginId!");
			}
			
			//Set the place to show the button
			WorkSpaceToolbarPlaceDefinition.WorkSpaceIds = new List<System.Guid>{GalbeLorDefinition.GalbeLorWorkSpacePluginId};
			
			// The button shows only in this plugin's workspace, and only in Normal state.
			WorkSpaceToolbarPlaceDefinition.WorkSpaceStates = new List<WorkSpaceState>{WorkSpaceState.Normal};

			// Starting value for instances generated before any config message arrives.
			processConfigStruct = new StructProcessConfig(0,0);

			_messageRegistrationObjects = new object();
			// The returned token is the only handle Close has for UnRegisterReceiver.
			_messageRegistrationObjects = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(UpdateProcessConfigStructReceiver),new MessageIdFilter(GalbeLorDefinition.SentItemProcessConfigStruct));

		}
		
		
		/// <summary>
		/// Called when the System is closed down.
		/// </summary>
		public override void Close()
		{
			EnvironmentManager.Instance.UnRegisterReceiver(_messageRegistrationObjects);
			_messageRegistrationObjects = null;
		}

		public override WorkSpaceToolbarPluginInstance GenerateWorkSpaceToolbarPluginInstance()
		{
			// Each new instance starts from the most recently received config, or from (0,0) if
			// none came.
			return new GalbeLorWorkSpaceToolbarPluginInstance(this.Title, processConfigStruct);
		}
	}
}
