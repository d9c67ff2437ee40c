using System;
using System.Data;
using System.Globalization;
using System.IO;
using SelnoFen;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SynoRo.Tests
{
    /// <summary>The program's threads in another culture (the phone's regional settings) until disposed.</summary>
    public sealed class InCulture : IDisposable
    {
        /// <summary>
        /// The culture is captured when the object is made, before the change.
        /// </summary>
        readonly CultureInfo m_Old = CultureInfo.CurrentCulture;
        /// <summary>
        /// The default thread culture is set too, so threads the program starts also use it.
        /// </summary>
        public InCulture(string name) { CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(name); }
        /// <summary>
        /// The default is reset to null, not to an earlier value.
        /// </summary>
        public void Dispose() { CultureInfo.CurrentCulture = m_Old; CultureInfo.DefaultThreadCurrentCulture = null; }
    }

    /// <summary>The program started as the head starts it, on a fresh Personal folder, driven by console commands.</summary>
    public sealed class Phone : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "synoro-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter Output = new StringWriter();
        public readonly ConsolePlatform Platform;

        readonly bool m_OwnHome;

        public Phone(string home = null, bool ownHome = false)
        {
            // Home is deleted on Dispose only when made here or handed over; a Phone on another's
            // Home leaves it.
            m_OwnHome = home == null || ownHome;
            Home = home ?? Home;
            Directory.CreateDirectory(Home);
            Platform = new ConsolePlatform(Output);
            Droid.MainActivity.LoadApplication(Platform, Home);
            // This prints the program's first screen.
            Platform.Execute("show");
        }

        public string DbPath => Path.Combine(Home, "SynoRo.db3");

        public string Do(string command) => Platform.Execute(command);

        /// <summary>Today's DCR as planned, with its first call visited (joint working with a post, if named);
        /// ends on the DCR list.</summary>
        public void NewDcrWithFirstCallVisited(string jointWorking = null)
        {
            Do("tap \"DCR Entry\"");
            Do("tap \"New DCR\"");
            Do("tap Save");
            Do("tap lvGk/1");
            Do("tap Calls");
            Do("tap lvGkDcrCall/1/Edit");
            Do("pick sfCmbDtCallIn \"Morning Call\"");
            if (jointWorking != null)
            {
                Do("tap .....#2");
                Do("tap \"" + jointWorking + "\"");
            }
            Do("tap Save");
            Do("back");
        }

        public static DataAccess Open(string dbPath)
        {
            var dAcc = new DataAccess(new SQLiteDataProviderPlugIn(), "SQLITE");
            Assert.True(dAcc.OpenConnection("Data Source=" + dbPath, out string eStr), eStr);
            return dAcc;
        }

        /// <summary>
        /// Each query opens its own connection and closes it, so the program's own connection keeps
        /// the file.
        /// </summary>
        public DataTable Query(string sql)
        {
            var dAcc = Open(DbPath);
            Assert.True(dAcc.GetDataTable(sql, out DataTable dTbl, out string eStr), eStr);
            dAcc.CloseConnection(out eStr);
            return dTbl;
        }

        public void Dispose()
        {
            // Pooled SQLite connections are cleared so the database file can be deleted.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            // A failed delete is ignored.
            if (m_OwnHome) try { Directory.Delete(Home, true); } catch { }
        }
    }
}
