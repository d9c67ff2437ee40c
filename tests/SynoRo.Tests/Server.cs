using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace SynoRo.Tests
{
    /// <summary>The server replacement on a port of its own, with the shipped data whose plans are moved to this month.</summary>
    public sealed class Server : IDisposable
    {
        public readonly string Url;
        public readonly string DataFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
        readonly WebApplication m_App;

        public Server() : this(null) { }

        /// <summary>The server with the shipped data changed first.</summary>
        internal Server(Action<JsonObject> change)
        {
            // SfmData.json is read from the test output folder.
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SfmData.json"))).AsObject();
            // The change is applied before the shift, so added dates move with the rest.
            change?.Invoke(data);
            // the data is dated around December 2026: moved to this month
            var plans = data["plans"].AsArray();
            // Plans with a day past this month's length are dropped, e.g. day 31 when this month
            // has 30.
            foreach (var plan in plans.Where(p => (int)p["acdate"]["day"] > DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)).ToList())
                plans.Remove(plan);
            // For March 2027 this is (2027 - 2026) × 12 + 3 - 12 = 3 months.
            Shift(data, (DateTime.Today.Year - 2026) * 12 + DateTime.Today.Month - 12);
            // each post's first plan is its plan for today too
            foreach (var first in plans.GroupBy(p => (string)p["postrid"]).Select(g => g.First()).ToList())
            {
                // A plan already on today's day is removed first, so each post keeps a single plan
                // for today.
                plans.Remove(plans.FirstOrDefault(p => (string)p["postrid"] == (string)first["postrid"] && (int)p["acdate"]["day"] == DateTime.Today.Day));
                var today = first.DeepClone();
                today["acdate"]["day"] = DateTime.Today.Day;
                plans.Add(today);
            }
            File.WriteAllText(DataFile, data.ToJsonString());
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // Port 0 lets the system pick a free port, and the listener is stopped so the server
            // can bind it.
            Url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            m_App = SfmServer.SfmServer.Start(Url, DataFile);
        }

        static void Shift(JsonNode node, int months)
        {
            if (node is JsonArray a) foreach (var n in a) Shift(n, months);
            if (!(node is JsonObject o)) return;
            if (o.ContainsKey("day") && o.ContainsKey("month") && o.ContainsKey("year"))
            {
                // The shift works from the 1st of the month and then clamps the day, so 31 January
                // moved one month becomes 28 or 29 February.
                var first = new DateTime((int)o["year"], (int)o["month"], 1).AddMonths(months);
                o["day"] = Math.Min((int)o["day"], DateTime.DaysInMonth(first.Year, first.Month));
                o["month"] = first.Month;
                o["year"] = first.Year;
                return;
            }
            foreach (var kv in o.ToList()) Shift(kv.Value, months);
        }

        /// <summary>Sets the program up for a login through its Setup page.</summary>
        public void SetUp(Phone phone, string login, string password)
        {
            phone.Do("tap Setup");
            phone.Do("type txtDtLogInName " + login);
            phone.Do("type txtDtLogInPwd " + password);
            phone.Do("type txtDtSFMUrl " + Url);
            phone.Do("tap Save");
        }

        /// <summary>
        /// This maps each login to a folder holding its downloaded database.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<string, string> m_Prepared = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>A program set up for the login with all masters downloaded (made once, then copied).</summary>
        public Phone Prepared(string login = "am01", string password = "am123")
        {
            if (!m_Prepared.TryGetValue(login, out string prepared))
            {
                using var phone = new Phone();
                SetUp(phone, login, password);
                phone.Do("tap \"Download Masters\"");
                phone.Do("tap Download");
                prepared = m_Prepared[login] = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(prepared);
                // Pools are cleared so the database file is not held open while it is copied.
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                File.Copy(phone.DbPath, Path.Combine(prepared, "SynoRo.db3"));
            }
            string home = Path.Combine(Path.GetTempPath(), "synoro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            File.Copy(Path.Combine(prepared, "SynoRo.db3"), Path.Combine(home, "SynoRo.db3"));
            // Each caller gets its own copy, deleted on Dispose.
            return new Phone(home, true);
        }

        /// <summary>
        /// StopAsync is waited on from a pool thread.
        /// </summary>
        public void Dispose() { System.Threading.Tasks.Task.Run(() => m_App.StopAsync()).Wait(); }
    }
}
