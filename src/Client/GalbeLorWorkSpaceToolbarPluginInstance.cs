/*
 * Workspace toolbar entry that opens a ProcessConfig window through ShowDialog, built on the
 * StructProcessConfig it currently holds, which starts as the constructor's value. Each save event
 * from that window replaces the held value and sends it out as a message. The save and close
 * handlers are detached again when the window closes.
 */
using System;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.UI;

namespace GalbeLor.Client
{
	internal class GalbeLorWorkSpaceToolbarPluginInstance : WorkSpaceToolbarPluginInstance
	{
		private Item _window;
		private ProcessConfig processConfigObj; 

		private StructProcessConfig ProcessConfigStruct;

		public GalbeLorWorkSpaceToolbarPluginInstance(string title, StructProcessConfig _processConfigObj)
		{
			Title = title;
			ProcessConfigStruct = _processConfigObj;
		}
		public override void Init(Item window)
		{
			_window = window;
		}

		public override void Activate()
		{
			processConfigObj = new ProcessConfig(ProcessConfigStruct);
			processConfigObj.SigSaveConfigEvent += ProcessConfigObj_SigSaveConfigEvent;
			processConfigObj.Closed += ProcessWindowClosed;
			processConfigObj.ShowDialog();

		}

		private void ProcessWindowClosed(object sender, EventArgs e)
		{
			if (processConfigObj != null)
			{
				processConfigObj.SigSaveConfigEvent -= ProcessConfigObj_SigSaveConfigEvent;
				processConfigObj.Closed -= ProcessWindowClosed;
			}
		}

		private void ProcessConfigObj_SigSaveConfigEvent(StructProcessConfig value)
		{
			// Keeping the saved value here means the next Activate opens the window on it, not on
			// the constructor's value.
			ProcessConfigStruct = value;
			Message message = new Message(GalbeLorDefinition.GetItemProcessConfigStruct);
			message.Data = new StructProcessConfig(ProcessConfigStruct);
			EnvironmentManager.Instance.SendMessage(message);
		}

		public override void Close()
		{
		}
	}
}
