using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace SynoRo.Tests
{
    public class LocationTests : IClassFixture<Server>, IDisposable
    {
        readonly Server m_Server;

        public LocationTests(Server server)
        {
            m_Server = server;
            // A capture service left from an earlier test is stopped, so each test sees only the
            // capture its own start begins.
            StopService();
        }

        public void Dispose() { StopService(); }

        static void StopService()
        {
            Android.App.Application.Context.StopService(new Android.Content.Intent(null, typeof(Droid.CaptureGeoLocationService)));
        }

        /// <summary>
        /// A missing uploads file, or a missing name in it, gives an empty array.
        /// </summary>
        JsonArray Uploaded(string name) =>
            JsonNode.Parse(File.Exists(UploadsFile) ? File.ReadAllText(UploadsFile) : "{}")[name]?.AsArray() ?? new JsonArray();

        /// <summary>
        /// The server writes uploads next to its data file, under the same name with
        /// ".uploads.json".
        /// </summary>
        string UploadsFile => Path.ChangeExtension(m_Server.DataFile, ".uploads.json");

        static bool Within(int seconds, Func<bool> condition)
        {
            // This polls every 250 ms until the deadline and then checks once more.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
                if (condition()) return true;
            return condition();
        }

        /// <summary>mr01 captures from 0.01 to 23.59: a test that needs a capture and an upload a minute later waits out the minutes around midnight.</summary>
        static void WithinMr01sHours()
        {
            // At 23:58 this time of day is 00:02, which is 2 minutes, so the sleep is 3.2 minutes
            // and ends at 00:01:12.
            var sinceFourMinutesToMidnight = DateTime.Now.AddMinutes(4).TimeOfDay;
            if (sinceFourMinutesToMidnight < TimeSpan.FromMinutes(5.2)) Thread.Sleep(TimeSpan.FromMinutes(5.2) - sinceFourMinutesToMidnight);
        }

        [Fact]
        public void TheMainPageStartsTheCaptureWhichStoresAndUploadsThePosition()
        {
            WithinMr01sHours();
            // The fix is read as latitude, longitude and accuracy.
            Environment.SetEnvironmentVariable("SYNORO_GPS", "18.5204,73.8567,7");
            using var phone = m_Server.Prepared("mr01", "mr123");
            Assert.True(Within(10, () => phone.Query("SELECT * FROM LOCINFO").Rows.Count > 0));
            // The four columns after the first are latitude, longitude, accuracy and provider.
            Assert.Equal("18.5204,73.8567,7,gps", string.Join(",", phone.Query("SELECT * FROM LOCINFO").Rows[0].ItemArray.Skip(1).Take(4).Select(Convert.ToString)));

            Assert.True(Within(90, () => Uploaded("locinfo").Any(l => (string)l["loginname"] == "mr01" && (double)l["latitude"] == 18.5204)));
            // A capture made after the upload may leave one row.
            Assert.True(Within(10, () => phone.Query("SELECT * FROM LOCINFO").Rows.Count <= 1));
        }

        /// <summary>The rows stored when the program starts again on this phone's database, the capture stopped before.</summary>
        static int RowsAfterARestart(Phone phone)
        {
            StopService();
            phone.Query("DELETE FROM LOCINFO");
            using (var again = new Phone(phone.Home)) again.Do("show");
            // This gives the fresh start time to store a capture.
            Thread.Sleep(2000);
            return phone.Query("SELECT * FROM LOCINFO").Rows.Count;
        }

        [Fact]
        public void NothingIsStoredWithoutAFixOrOutsideTheHours()
        {
            WithinMr01sHours();
            Environment.SetEnvironmentVariable("SYNORO_GPS", "18.5204,73.8567,7");
            using var phone = m_Server.Prepared("mr01", "mr123");
            Assert.Equal(1, RowsAfterARestart(phone));
            // Under a decimal comma locale the hours are still read, so a row is stored.
            using (new InCulture("de-DE")) Assert.Equal(1, RowsAfterARestart(phone));
            Environment.SetEnvironmentVariable("SYNORO_GPS", null);
            // With no fix, nothing is stored.
            Assert.Equal(0, RowsAfterARestart(phone));

            Environment.SetEnvironmentVariable("SYNORO_GPS", "18.5204,73.8567,7");
            // Before noon the window is 20.00 to 21.00, otherwise 2.00 to 3.00, so now always
            // falls outside it.
            string window = DateTime.Now.Hour < 12 ? "20.00, LOCINFOULETIME = 21.00" : "2.00, LOCINFOULETIME = 3.00";
            phone.Query("UPDATE SETUP SET LOCINFOULSTIME = " + window);
            Assert.Equal(0, RowsAfterARestart(phone));

            // hours and minutes are read from hh.mm exactly
            phone.Query("UPDATE SETUP SET LOCINFOULSTIME = 9.30, LOCINFOULETIME = 2.30");
            Assert.True(WelbeNia.CaptureLocationTimeSetting.Get(out var setting, out string eStr), eStr);
            // 9.30 gives 9 × 60 + 30 = 570 and 2.30 gives 150; the end may fall before the start.
            Assert.Equal((570, 150), (setting.UlSTimeInMinute, setting.UlETimeInMinute));
        }

        [Fact]
        public void AnUploadOfAHundredRowsLosesNoneThatShareTheLastTime()
        {
            using var phone = m_Server.Prepared("mr01", "mr123");
            StopService();
            phone.Query("DELETE FROM LOCINFO");
            // Rows 100 and 101 both get 10:01:40, so a hundred-row batch ends on a time the next
            // row shares.
            for (int i = 1; i <= 101; i++)
                phone.Query("INSERT INTO LOCINFO (EDATETIME, LATITUDE, LONGITUDE, GEOLOCACCURACY, GEOLOCPROVIDER, GEOLOCDATETIME) VALUES ('"
                    + new DateTime(2026, 12, 1, 10, 0, 0).AddSeconds(Math.Min(i, 100)).ToString("yyyy-MM-dd HH:mm:ss") + "', 12.97, 77.59, 5, 'gps', '2026-12-01 10:00:00')");
            Assert.True(DataSync.UtilDataSync.GetDataSyncWorkEnv(RunTimeConfig.g_dAcc, out var env, out string eStr), eStr);
            Assert.Equal(0, new DataSync.UpLoadLocInfo().Upload(env, RunTimeConfig.g_dAcc).errcode);
            Assert.Equal(101, Uploaded("locinfo").Count(l => (double)l["latitude"] == 12.97));
            // Uploaded rows are deleted from the phone.
            Assert.Equal(0, phone.Query("SELECT * FROM LOCINFO").Rows.Count);
        }

        [Fact]
        public void AnInfoMessageIsUploaded()
        {
            using var phone = m_Server.Prepared("mr01", "mr123");
            Assert.True(DataSync.UtilDataSync.GetDataSyncWorkEnv(RunTimeConfig.g_dAcc, out var env, out string eStr), eStr);
            Assert.Equal(0, new DataSync.UpLoadInfoMessage().Upload(env, "DCR", "Submitted late").errcode);
            // Single requires exactly one message in this server's uploads.
            var message = Uploaded("infomessages").Single();
            Assert.Equal(("mr01", "DCR", "Submitted late"), ((string)message["loginname"], (string)message["activity"], (string)message["msg"]));
        }
    }
}
