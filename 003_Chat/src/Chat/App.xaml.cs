/*
 * Builds the app's root as a navigation stack around the main page, with a black bar and white bar
 * text; the lifecycle hooks do nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CustomRenderer.Controls;
using Xamarin.Essentials;

namespace chat
{
	public partial class App : Application
	{
		public App ()
		{
			InitializeComponent();

            var nav = new NavigationPage(new MainPage());
            nav.BarBackgroundColor = Color.Black;
            nav.BarTextColor = Color.White;

            // Assigning the navigation wrapper rather than the bare page is what gives the main
            // page its coloured title bar.
            MainPage = nav;
        }

		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
