using System;
using System.Data;
using System.Linq;
using Xunit;

namespace SynoRo.Tests
{
    /// <summary>
    /// Every test in this class shares one Server with the shipped data, and each test gets a fresh
    /// Phone.
    /// </summary>
    public class DownloadTests : IClassFixture<Server>
    {
        readonly Server m_Server;
        public DownloadTests(Server server) { m_Server = server; }

        /// <summary>
        /// This joins one column's values with commas, converted as text. An empty table gives an
        /// empty string.
        /// </summary>
        static string Column(DataTable t, string col) => string.Join(",", t.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[col])));

        [Fact]
        public void SetupIsSavedAndABlankLoginNameIsRefused()
        {
            using var phone = new Phone();
            phone.Do("tap Setup");
            phone.Do("tap Save");
            // A blank login name is refused before anything is saved, so the page stays on Setup.
            Assert.Contains("=== ALERT === Login Name Must No Be Blank. [Ok]", phone.Output.ToString());

            phone.Do("type txtDtLogInName mr01");
            phone.Do("type txtDtLogInPwd mr123");
            phone.Do("type txtDtSFMUrl " + m_Server.Url);
            Assert.Contains("=== MainPage ===", phone.Do("tap Save"));
            // The settings live in the single SETUP row with ID 1.
            var setup = phone.Query("SELECT * FROM SETUP WHERE ID = 1").Rows[0];
            Assert.Equal(("mr01", "mr123", m_Server.Url), ((string)setup["LOGINNAME"], (string)setup["LOGINPWD"], (string)setup["SFMURL"]));
        }

        [Fact]
        public void DownloadMastersFillsTheTablesWithTheUsersData()
        {
            using var phone = new Phone();
            m_Server.SetUp(phone, "mr01", "mr123");
            phone.Do("tap \"Download Masters\"");
            // This switches off one master in the list; the last check shows it was left out of
            // the download.
            phone.Do("toggle lvMasters/11/swMaster");
            Assert.DoesNotContain("=== Popup ===", phone.Do("tap Download"));

            Assert.Equal("D1,D2,D3,D4", Column(phone.Query("SELECT RID FROM DRMST ORDER BY RID"), "RID"));
            // Only P11 is marked ISSELF, so the login's own post is the only one flagged.
            Assert.Equal("P1:0,P11:1,P11L:0", Column(phone.Query("SELECT RID || ':' || ISSELF AS X FROM POSTMST ORDER BY RID"), "X"));
            Assert.Equal("C1", Column(phone.Query("SELECT RID FROM CITYMST WHERE ISHQCITY = 1"), "RID"));
            Assert.Equal("CH1,CH2", Column(phone.Query("SELECT RID FROM CHEMMST ORDER BY RID"), "RID"));
            Assert.Equal(9, phone.Query("SELECT * FROM IMST").Rows.Count);
            Assert.Equal(4, phone.Query("SELECT * FROM POSTDR WHERE POSTRID = 'P11'").Rows.Count);
            // the switched off SetUp master was not downloaded
            Assert.Equal(0, phone.Query("SELECT * FROM SETUP WHERE LOCINFOULMINUTE = 1").Rows.Count);
        }

        [Fact]
        public void UnderADecimalCommaLocaleTheNumbersGoInAsNumbers()
        {
            using var phone = new Phone();
            m_Server.SetUp(phone, "mr01", "mr123");
            // The culture is set only around the download and restored before the queries below.
            using (new InCulture("de-DE"))
            {
                phone.Do("tap \"Download Masters\"");
                phone.Do("tap Download");
            }
            // SQL concatenation shows the stored text, so a value written with the locale's
            // decimal comma would show as "0,01" instead of 0.01.
            Assert.Equal("1,0.01,23.59", Column(phone.Query("SELECT LOCINFOULMINUTE || ',' || LOCINFOULSTIME || ',' || LOCINFOULETIME AS X FROM SETUP WHERE ID = 1"), "X"));
            Assert.Equal(9, phone.Query("SELECT * FROM IMST").Rows.Count);
            Assert.NotEqual(0, phone.Query("SELECT * FROM MPCALL").Rows.Count);
        }

        [Fact]
        public void AWrongPasswordShowsTheLoginFailureAndAClose()
        {
            using var phone = new Phone();
            m_Server.SetUp(phone, "mr01", "wrong");
            phone.Do("tap \"Download Masters\"");
            string screen = phone.Do("tap Download");
            Assert.Contains("Login Failed At Server.", screen);
            Assert.Contains("Button: Close", screen);
            // Close only dismisses the failure; nothing is downloaded, so IMST stays empty.
            Assert.DoesNotContain("=== Popup ===", phone.Do("tap Close"));
            Assert.Equal(0, phone.Query("SELECT * FROM IMST").Rows.Count);
        }

        [Fact]
        public void TheMonthlyPlanComesForTheDaysAfterTheLatestDcr()
        {
            using var phone = new Phone();
            m_Server.SetUp(phone, "mr01", "mr123");
            var today = DateTime.Today;
            // With a DCR on the 2nd of this month, the plan starts from the 3rd.
            phone.Query($"INSERT INTO DCR (GUID, ACDATE) VALUES ('G1', '{today.Year}-{today.Month:00}-02 00:00:00')");
            phone.Do("tap \"Download Masters\"");
            phone.Do("tap Download");

            var days = phone.Query("SELECT ACDATE FROM MP ORDER BY ACDATE").Rows.Cast<DataRow>().Select(r => ((DateTime)r[0]).Day).ToList();
            // The expected count is P11's plans on day 3 or later, read from the data the server
            // actually serves.
            int expected = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(m_Server.DataFile))["plans"].AsArray()
                .Count(p => (string)p["postrid"] == "P11" && (int)p["acdate"]["day"] >= 3);
            Assert.True(days.First() >= 3);
            Assert.Equal(expected, days.Count);
            Assert.Equal(3, phone.Query("SELECT * FROM MPCALL C JOIN MP ON MP.GUID = C.MPGUID WHERE DATE(MP.ACDATE) = DATE('" + today.Year + "-" + today.Month.ToString("00") + "-03')").Rows.Count);
        }

        [Fact]
        public void TheNextStartDownloadsOnceADayUntilAPinchResetsIt()
        {
            using var phone = new Phone();
            m_Server.SetUp(phone, "mr01", "mr123");
            // A second start on the same Home, with the setup saved, downloads by itself and
            // records LASTDOWNLOAD.
            using (var second = new Phone(phone.Home)) second.Do("show");
            Assert.Equal(9, phone.Query("SELECT * FROM IMST").Rows.Count);
            Assert.Equal(1, phone.Query("SELECT * FROM KEYVALPAIR WHERE KEYID = 'LASTDOWNLOAD'").Rows.Count);

            phone.Query("DELETE FROM IMST");
            // A further start on the same day does not download again, so the emptied IMST stays
            // empty.
            using (var third = new Phone(phone.Home)) third.Do("show");
            Assert.Equal(0, phone.Query("SELECT * FROM IMST").Rows.Count);

            // Pinching the title and confirming deletes LASTDOWNLOAD, so the next start downloads
            // again.
            phone.Do("pinch \"Northwind Labs' SFM\"");
            phone.Do("yes");
            Assert.Equal(0, phone.Query("SELECT * FROM KEYVALPAIR WHERE KEYID = 'LASTDOWNLOAD'").Rows.Count);
            using (var fourth = new Phone(phone.Home)) fourth.Do("show");
            Assert.Equal(9, phone.Query("SELECT * FROM IMST").Rows.Count);
        }
    }
}
