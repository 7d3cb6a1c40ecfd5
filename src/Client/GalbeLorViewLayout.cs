using System;
using VideoOS.Platform.Client;

namespace GalbeLor.Client
{
	/// <summary>
	/// This class defines your ViewLayout. Things specific to the ViewItems in the View are handled in the 
	/// ViewItemManager class.
	///
	/// Extend the ViewLayout abstract class to provide information about your ViewLayout.
	/// </summary>
	public class GalbeLorViewLayout : ViewLayout
	{
		/// <summary>
		/// Define the presentation icon for the ViewLayout.<br/>
		/// The Image object will be disposed when the ViewLayout is closed.
		/// </summary>
		public override System.Drawing.Image Icon
		{
			get { return GalbeLorDefinition.TreeNodeImage; }
			// Assignments are ignored; the getter always returns the definition's image.
			set { }
		}
		
		/// <summary>
		/// Defines the rectangles for the individual ViewItems in your ViewLayout. ViewItem 0 has
		/// Rectangle[0], ViewItem 1 has Rectangle[1] etc. The rectangles are specified in the coordinate system where 0,0 is the upper left corner and 999,999 is the lower right corner.
		/// <br/>What ViewItemPlugin will be initiated in a given ViewItem position depends on user configuration.
		/// </summary>
		public override System.Drawing.Rectangle[] Rectangles
		{
			// Coordinates run 0–999. The top item spans the full width from y 0 to 499. The bottom
			// row splits at x 499 into two items 499 wide, ending at 998. Array order gives
			// ViewItem indexes 0, 1, 2.
			get { return new System.Drawing.Rectangle[] { new System.Drawing.Rectangle(0, 0, 999, 499), new System.Drawing.Rectangle(0, 499, 499, 499), new System.Drawing.Rectangle(499, 499, 499, 499) }; }
			set { }
		}
		
		/// <summary>
		/// The unique GUID of the ViewLayout.
		/// </summary>
		public override System.Guid Id
		{
			get { return GalbeLorDefinition.GalbeLorViewLayoutId; }
			// No-op setter, so Id always comes from GalbeLorDefinition.
			set { }
		}
		
		/// <summary>
		/// The value returned from this property will be shown on the presentation in Surveillance/Matrix for this
		/// view layout.<br/>
		/// </summary>
		public override string DisplayName
		{
			get { return "GalbeLor"; }
			set { }
		}
	}
}
