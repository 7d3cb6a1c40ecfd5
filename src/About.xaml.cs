namespace GalbeLor
{
	using System.Windows;

	/// <summary>
	/// Interaction logic for About.xaml
	/// </summary>
	public partial class About : Window
	{
		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="About"/> class.
		/// </summary>
		public About()
		{
			// Named elements such as Version and LicenseKey stay null until this runs.
			this.InitializeComponent();
		}

		#endregion Public Constructors
	}
}
