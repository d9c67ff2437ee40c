using System.Collections.Generic;

namespace GeoLocationInfo
{
    public interface IGeoLocationInfoProvider
    {
        bool LocationServiceIsEnabled();
        LocationInfo GetCurrentLocationInfo();
        LocationInfo GetLastKnownLocationGPS();
        LocationInfo GetLastKnownLocationNetwork();
        List<string> GetLocationProviderNames();
        bool StartLocationListner(out string eStr_Retu);
        void StopLocationListner();

        bool IsListnerStarted { get; }
        event System.Action<LocationInfo> LocationUpdated;
    }
}
