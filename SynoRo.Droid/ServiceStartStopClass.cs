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
                Type type14 = Type.GetType(Service_Class_Name_1, false, true);
                if (type14 == null)
                {
                    return;
                }

                global::Android.Content.Intent intent5 = new Android.Content.Intent(global::Android.App.Application.Context, type14);

                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    global::Android.App.Application.Context.StartForegroundService(intent5);
                }
                else
                {
                    global::Android.App.Application.Context.StartService(intent5);
                }


            }
            catch (global::System.Exception ex)
            {
                ex = ex;
            }
        }
        void ServiceStartStop.IServiceStartStop.Stop(string Service_Class_Name_1)
        {
            try
            {
                Type type14 = Type.GetType(Service_Class_Name_1, false, true);
                if (type14 == null)
                {
                    return;
                }

                global::Android.Content.Intent intent5 = new Android.Content.Intent(global::Android.App.Application.Context, type14);

                global::Android.App.Application.Context.StopService(intent5);
            }
            catch (global::System.Exception ex)
            {
                ex = ex;
            }
        }
    }
}
