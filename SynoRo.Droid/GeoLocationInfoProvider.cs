using System;
using System.Collections.Generic;
using Android.Locations;
using GeoLocationInfo;

namespace SynoRo.Droid
{
    // The device's position for the call pages, from the GPS receiver.
    public class GeoLocationInfoProvider : IGeoLocationInfoProvider
    {
        readonly LocationManager m_LocationManager = (LocationManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.LocationService);

        public bool IsListenerStarted { get; private set; }

        public event Action<LocationInfo> LocationUpdated;

        public bool LocationServiceIsEnabled()
        {
            return m_LocationManager.IsProviderEnabled(LocationManager.GpsProvider);
        }

        public LocationInfo GetCurrentLocationInfo()
        {
            return GetLastKnownLocationGPS();
        }

        public LocationInfo GetLastKnownLocationGPS()
        {
            return ToLocationInfo(m_LocationManager.GetLastKnownLocation(LocationManager.GpsProvider));
        }

        public LocationInfo GetLastKnownLocationNetwork()
        {
            return ToLocationInfo(m_LocationManager.GetLastKnownLocation("network"));
        }

        public List<string> GetLocationProviderNames()
        {
            return new List<string> { LocationManager.GpsProvider };
        }

        public bool StartLocationListener(out string eStr_Retu)
        {
            eStr_Retu = "";
            IsListenerStarted = true;
            return true;
        }

        public void StopLocationListener()
        {
            IsListenerStarted = false;
        }

        static LocationInfo ToLocationInfo(Location Loc_1)
        {
            if (Loc_1 == null)
            {
                return new LocationInfo { ErrNo = 1, ErrStr = "Location Is Not Available." };
            }
            return new LocationInfo
            {
                ProviderName = Loc_1.Provider,
                Latitude = Loc_1.Latitude,
                Longitude = Loc_1.Longitude,
                HasAccuracy = Loc_1.HasAccuracy,
                Accuracy = Loc_1.Accuracy,
                Time = Loc_1.Time,
                CapturedDateTime = DateTimeOffset.FromUnixTimeMilliseconds(Loc_1.Time).LocalDateTime
            };
        }
    }
}
