using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SelnoFen;

namespace SynoRo
{
    public class App : Application
    {
        public class InitInfo
        {
            public volatile bool Completed;
            public volatile bool RequiredToCloseApp;
            public string Message = "";
        }

        public static InitInfo InitializationInfo = new InitInfo();
        public static string VersionName = "v" + typeof(App).Assembly.GetName().Version.ToString(3);

        public App(string DbPath_1)
        {
            InitializationInfo = new InitInfo();
            MainPage = new UI.InitializationPage();
            Task.Run(() => Initialize(DbPath_1));
        }

        // opens the database; the page waits for Completed
        static void Initialize(string DbPath_1)
        {
            try
            {
                string eStr;
                DataAccess dAcc = new DataAccess(new SQLiteDataProviderPlugIn(), "SQLITE");
                if (!dAcc.OpenConnection("Data Source=" + DbPath_1, out eStr))
                {
                    InitializationInfo.Message = eStr;
                    InitializationInfo.RequiredToCloseApp = true;
                    return;
                }
                RunTimeConfig.g_dAcc = dAcc;
                UI.UtilUi.DeleteOldDcr();
            }
            catch (Exception ex)
            {
                InitializationInfo.Message = ex.Message + " Error Occurred In App.Initialize().";
                InitializationInfo.RequiredToCloseApp = true;
            }
            finally
            {
                InitializationInfo.Completed = true;
            }
        }

        public static void StopApp()
        {
            Environment.Exit(0);
        }
    }
}
