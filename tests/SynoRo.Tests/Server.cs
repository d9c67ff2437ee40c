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

        public Server()
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SfmData.json"))).AsObject();
            var plans = data["plans"].AsArray();
            foreach (var plan in plans.ToList())
            {
                if ((int)plan["acdate"]["day"] > DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)) { plans.Remove(plan); continue; }
                plan["acdate"]["month"] = DateTime.Today.Month;
                plan["acdate"]["year"] = DateTime.Today.Year;
            }
            File.WriteAllText(DataFile, data.ToJsonString());
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            m_App = SfmServer.SfmServer.Start(Url, DataFile);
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

        public void Dispose() { m_App.StopAsync().Wait(); }
    }
}
