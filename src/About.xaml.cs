using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using NGMasterPresenation;

namespace NGMasterPresenation
{
	public partial class About : Window
	{
		#region Constructors

		public About()
		{
			InitializeComponent();
			// Version and build labels are filled in the Loaded handler, so they are set only once
			// the window has loaded, not while it is being constructed.
			this.Loaded += new RoutedEventHandler(About_Loaded);
			this.SetOEMValues();
		}

		private void About_Loaded(object sender, RoutedEventArgs e)
		{
			NGApplicationManager.ApplicationManager appManager = NGApplicationManager.ApplicationManager.GetManager();
			lblVersionValue.Content = appManager.GetApplicationVersionNumber();

			lblBuildValue.Content = appManager.GetApplicationBuildNumber();
			// A beta build keeps its build number and gets " Beta" appended, so the label reads
			// the build text followed by that suffix.
			if(appManager.IsBeta())
			{
				lblBuildValue.Content += " Beta";
			}
		}

		private void SetOEMValues()
		{
			if(NGApplicationManager.ApplicationManager.GetManager().IsOEM)
			{
				imgSplashBackground.Source = NGApplicationManager.ApplicationManager.GetManager().GetVendorImage("SplashBackground");
				imgSplashProductLogo.Source = NGApplicationManager.ApplicationManager.GetManager().GetVendorImage("UtilityLogo");
				imgSplashCompanyLogo.Source = NGApplicationManager.ApplicationManager.GetManager().GetVendorImage("CompanySplashFooter");
				
				lblFooter.Content = NGApplicationManager.ApplicationManager.GetManager().GetVendorText("copyright");
			}
		}

		#endregion

		#region Event Handlers

		protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs args)
		{
			base.OnKeyDown(args);

			// Handled stays true only when Escape closes the window; any other key is reset to
			// unhandled below so it keeps routing to the controls.
			args.Handled = true;
			KeyGesture escapeKey = new KeyGesture(Key.Escape);
			// A KeyGesture built without modifiers matches plain Escape only; Escape pressed with
			// Ctrl, Shift or Alt held does not close the window.
			if (escapeKey.Matches(null, args))
			{
				this.Close();
				return;
			}

			args.Handled = false;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Exit_About(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		#endregion
	}
}
