using System;
using System.IO;
using Xamarin.Forms;

namespace SynoRo.Droid
{
    // The app's start, as the Android project's MainActivity does it: Forms, the platform's services, then the app
    // with its database in the Personal folder; the console platform stands in for the phone's screen.
    public class MainActivity
    {
        public static void LoadApplication(ConsolePlatform Platform_1, string PersonalFolder_1)
        {
            Forms.Init();
            DependencyService.Register<ServiceStartStop.IServiceStartStop, ServiceStartStopClass>();
            DependencyService.Register<NetworkInfo.INetworkInfo, NetworkInfoClass>();
            DependencyService.Register<GeoLocationInfo.IGeoLocationInfoProvider, GeoLocationInfoProvider>();
            Platform_1.LoadApplication(new App(Path.Combine(PersonalFolder_1, "SynoRo.db3")));
        }

        static void Main()
        {
            ConsolePlatform platform = new ConsolePlatform(Console.Out);
            // the Personal folder: on Android the app's home, here $HOME
            LoadApplication(platform, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify));
            platform.Run(Console.In);
        }
    }
}
