using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace GalbeLor.Client
{
    /// <summary>
    ///Will fint the respective ViewItem UI components when Surveillance or Matrix is active
    /// </summary>
    public class GalbeLorWorkSpaceViewItemManager : ViewItemManager
	{
        public GalbeLorWorkSpaceViewItemManager()
            : base("GalbeLorWorkSpaceViewItemManager")
		{
		}

		/// <summary>
		/// Find the ViewItemWpfUserControl
		/// </summary>
		/// <returns></returns>
		public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
		{
			// Returns a new control on every call, so no control instance is shared between calls.
			return new GalbeLorWorkSpaceViewItemWpfUserControl();
		}
	}
}
