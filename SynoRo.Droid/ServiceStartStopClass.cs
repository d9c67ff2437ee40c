using System;
using Android.App;
using Android.Content;

using SynoRo.Droid;
using Android.Widget;
using Java.Lang;

namespace SynoRo.Droid
{
    public class ServiceStartStopClass : ServiceStartStop.IServiceStartStop
    {
        public ServiceStartStopClass()
        {
        }

        void ServiceStartStop.IServiceStartStop.Start(string Service_Class_Name_1)
        {
            try
            {
                Type serviceType = Type.GetType(Service_Class_Name_1, false, true);
                if (serviceType == null)
                {
                    return;
                }

                global::Android.Content.Intent intent = new Android.Content.Intent(global::Android.App.Application.Context, serviceType);

                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
                {
                    global::Android.App.Application.Context.StartForegroundService(intent);
                }
                else
                {
                    global::Android.App.Application.Context.StartService(intent);
                }


            }
            catch (global::System.Exception)
            {
            }
        }
        void ServiceStartStop.IServiceStartStop.Stop(string Service_Class_Name_1)
        {
            try
            {
                Type serviceType = Type.GetType(Service_Class_Name_1, false, true);
                if (serviceType == null)
                {
                    return;
                }

                global::Android.Content.Intent intent = new Android.Content.Intent(global::Android.App.Application.Context, serviceType);

                global::Android.App.Application.Context.StopService(intent);
            }
            catch (global::System.Exception)
            {
            }
        }
    }
}
