/*
 * A plain data holder for one position reading: coordinates, accuracy values with flags saying
 * whether each is set, timestamps and error details.
 */
using System;

namespace GeoLocationInfo
{
    // This object will hold location information
    public class LocationInfo
    {
        public string ProviderName;
        public double Latitude;
        public double Longitude;

        public bool HasAccuracy;
        public double Accuracy;

        public bool HasVerticalAccuracy;
        public double VerticalAccuracyMeter;
     
        public long Time;

        public DateTime CapturedDateTime;

        public int ErrNo;
        public string ErrStr = "";
    }
}
