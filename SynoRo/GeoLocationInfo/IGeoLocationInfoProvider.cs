/*
 * Declares the platform location service: an enablement check, current and last-known GPS or
 * network fixes, provider names, and a listener that raises LocationUpdated once started.
 */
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
        bool StartLocationListener(out string eStr_Retu);
        void StopLocationListener();

        bool IsListenerStarted { get; }
        event System.Action<LocationInfo> LocationUpdated;
    }
}
