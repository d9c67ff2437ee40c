using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using WelbeNia;

namespace SynoRo.Droid
{
    // The location capture service the main page starts within the capture hours (CaptureLocationTimeSetting):
    // every minute it stores the device's position in LOCINFO, and every UlMinute minutes it uploads the rows;
    // outside the hours it stops itself.
    public class CaptureGeoLocationService : Service
    {
        Timer m_Timer;
        int m_Minutes;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (m_Timer == null)
            {
                m_Timer = new Timer(Tick, null, 0, 60000);
            }
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            m_Timer?.Dispose();
            m_Timer = null;
        }

        void Tick(object State_1)
        {
            SelnoFen.DataAccess dAcc = null;
            try
            {
                if (!CaptureLocationTimeSetting.Get(out CaptureLocationTimeSetting setting, out string eStr) || !setting.CurrentTimeIsInRange())
                {
                    StopSelf();
                    return;
                }
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                var loc = DependencyService.Get<GeoLocationInfo.IGeoLocationInfoProvider>().GetCurrentLocationInfo();
                if (loc != null && loc.ErrNo == 0)
                {
                    dAcc.ExecuteQuery("INSERT INTO LOCINFO (EDATETIME, LATITUDE, LONGITUDE, GEOLOCACCURACY, GEOLOCPROVIDER, GEOLOCDATETIME) VALUES ('"
                        + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', " + loc.Latitude.ToString("0.000000", CultureInfo.InvariantCulture) + ", " + loc.Longitude.ToString("0.000000", CultureInfo.InvariantCulture) + ", "
                        + loc.Accuracy.ToString("0.00", CultureInfo.InvariantCulture) + ", " + Util.StringValue4Db(loc.ProviderName, true) + ", '" + loc.CapturedDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "')", out eStr);
                }
                if (m_Minutes >= setting.UlMinute && DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected()
                    && DataSync.UtilDataSync.GetDataSyncWorkEnv(dAcc, out DataSync.DataSyncWorkEnvironment dswEnv, out eStr))
                {
                    m_Minutes = 0;
                    new DataSync.UpLoadLocInfo().Upload(dswEnv, dAcc);
                }
                m_Minutes++;
            }
            catch (Exception)
            {
            }
            finally
            {
                UtildAcc.ClosedAcc(dAcc);
            }
        }
    }
}
