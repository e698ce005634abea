/*
 * Sets up the Xamarin.Forms application: it loads the XAML, starts device registration in the
 * background, makes the Android window resize for the soft keyboard, and shows MainPage. On resume
 * it asks the main page to reload itself, while start and sleep only log.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Resources;

namespace Pelvoza
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Registration is started on a thread-pool task that is not awaited, so building the
            // page does not wait for it.
            Task.Run(async () => await WebServices.RegisterDevice());

            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            MainPage = new MainPage();            
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            Console.WriteLine("Application OnStart");
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            Console.WriteLine("Application OnSleep");

        }

        protected override void OnResume()
        {
            Console.WriteLine("Application OnResume");

            // Handle when your app resumes
            if(MainPage is MainPage mainPage) {
                // The type check means a reload happens only while the root page is still a
                // MainPage.
                mainPage.ReloadMainPage();                
            }
        }
    }
}
