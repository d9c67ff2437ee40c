// Stand-in for Xamarin.Android: Application.Context starts and stops services (one instance a service type,
// created on the first start), Build.VERSION.SdkInt, and the GPS receiver (LocationManager, from SYNORO_GPS). Namespaces the head imports exist.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.O; } }
        }
    }
}

namespace Android.Content
{
    public class ComponentName
    {
        public ComponentName(string className) { ClassName = className; }
        public string ClassName { get; }
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type) { Type = type; }
        internal Type Type { get; }
    }

    public class Context
    {
        public const string LocationService = "location";

        public object GetSystemService(string name)
        {
            return name == LocationService ? new Android.Locations.LocationManager() : null;
        }

        readonly Dictionary<Type, Android.App.Service> m_Running = new Dictionary<Type, Android.App.Service>();

        public ComponentName StartService(Intent service)
        {
            Android.App.Service s;
            lock (m_Running)
            {
                if (!m_Running.TryGetValue(service.Type, out s))
                {
                    s = (Android.App.Service)Activator.CreateInstance(service.Type);
                    s.Stopped = () => { lock (m_Running) m_Running.Remove(service.Type); };
                    m_Running[service.Type] = s;
                    s.OnCreate();
                }
            }
            s.OnStartCommand(service, Android.App.StartCommandFlags.None, 1);
            return new ComponentName(service.Type.FullName);
        }

        public ComponentName StartForegroundService(Intent service) { return StartService(service); }

        public bool StopService(Intent name)
        {
            Android.App.Service s;
            lock (m_Running)
            {
                if (!m_Running.TryGetValue(name.Type, out s)) return false;
                m_Running.Remove(name.Type);
            }
            s.OnDestroy();
            return true;
        }
    }
}

namespace Android.App
{
    [Flags] public enum StartCommandFlags { None = 0 }
    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public abstract class Service
    {
        internal Action Stopped;
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.NotSticky; }
        public virtual void OnDestroy() { }
        public void StopSelf() { Stopped?.Invoke(); OnDestroy(); }
    }
}

namespace Android.Locations
{
    public class Location
    {
        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public bool HasAccuracy { get { return true; } }
        public long Time { get; set; }
    }

    /// <summary>The GPS receiver: its position comes from the setting SYNORO_GPS=latitude,longitude[,accuracy];
    /// without it there is no fix.</summary>
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        public bool IsProviderEnabled(string provider) { return provider == GpsProvider; }

        public Location GetLastKnownLocation(string provider)
        {
            string[] gps = (Environment.GetEnvironmentVariable("SYNORO_GPS") ?? "").Split(',');
            if (provider != GpsProvider || gps.Length < 2) return null;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            return new Location
            {
                Provider = provider,
                Latitude = double.Parse(gps[0], inv),
                Longitude = double.Parse(gps[1], inv),
                Accuracy = gps.Length > 2 ? float.Parse(gps[2], inv) : 10,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }
    }
}

namespace Android.Widget
{
    public static class Toast { }
}

namespace Java.Lang
{
    public class JavaSystem { }
}
