/*
 * Workspace toolbar entry whose title comes from its constructor. Init keeps the window it is
 * given, while Activate, the close handler and Close do nothing.
 */
using System;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.UI;

namespace GalbeLor.Client
{
	internal class GalbeLorWorkSpaceToolbarMenuInstance : WorkSpaceToolbarPluginInstance
	{

		private Item _window;
		public GalbeLorWorkSpaceToolbarMenuInstance(string title)
		{
			Title = title;
		}
		public override void Init(Item window)
		{
			_window = window;
		}

		public override void Activate()
		{
			
		}

		private void ProcessWindowClosed(object sender, EventArgs e)
		{
		}

		public override void Close()
		{
			
		}
	}
}
