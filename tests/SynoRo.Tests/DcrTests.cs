using System;
using System.Data;
using System.Linq;
using Xunit;

namespace SynoRo.Tests
{
    public class DcrTests : IClassFixture<Server>
    {
        readonly Server m_Server;
        public DcrTests(Server server) { m_Server = server; }

        static string Rows(DataTable t) => string.Join(";", t.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray.Select(Convert.ToString))));

        /// <summary>Today's DCR from the plan (Pune, 3 calls) with Hinjewadi added as night halt and P11 joint working.</summary>
        static string NewDcr(Phone phone)
        {
            phone.Do("tap \"DCR Entry\"");
            phone.Do("tap \"New DCR\"");
            phone.Do("pick sfCmbDtWorkAt \"Out Station\"");
            phone.Do("tap +");
            phone.Do("tap lvDtCity/2/.....");
            phone.Do("tap Hinjewadi");
            phone.Do("toggle lvDtCity/2/Switch#2");
            phone.Do("tap .....#3");
            phone.Do("tap \"Ravi Kumar (MR Pune East)\"");
            phone.Do("type txtDtRemark \"first visit\"");
            return phone.Do("tap Save");
        }

        [Fact]
        public void ANewDcrComesFromThePlanAndIsSavedWithItsCities()
        {
            using var phone = m_Server.Prepared();
            string list = NewDcr(phone);
            Assert.Contains("lblGkWorking: ( FW, OS )", list);
            Assert.Contains("lblGkTotCalls: 3", list);
            Assert.Equal("P1,2,W1,P11,first visit,1", Rows(phone.Query("SELECT POSTRID, WORKAT, WTRID, POSTRIDJW1, REMARK, UPDTFLG FROM DCR")));
            Assert.Equal("C1,0,0;C3,1,0", Rows(phone.Query("SELECT CITYRID, NIGHTHOLT, NOTWORKED FROM DCRCITY ORDER BY DISPORD")));
            Assert.Equal("D2,0;D5,1;,0", Rows(phone.Query("SELECT DRRID, CALLIN FROM DCRCALL ORDER BY DISPORD")));
        }

        [Fact]
        public void ANewDcrIsRefusedOnTheSameDateOrWithoutAWorkType()
        {
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap \"New DCR\"");
            phone.Do("tap Save");
            Assert.Contains("=== ALERT === DCR Of Same Date Is Already Entered. [Ok]", phone.Output.ToString());

            phone.Do("tap Cancel");
            phone.Query("DELETE FROM WTMST WHERE WTCODE = 'FW'");
            phone.Do("tap \"New DCR\"");
            phone.Do("date dateDtDcrDate " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.Contains("=== entDcrDt ===", phone.Do("tap Save"));
            Assert.Contains("=== ALERT === Work Type Is Invalid. [Ok]", phone.Output.ToString());
            Assert.Equal(1, phone.Query("SELECT * FROM DCR").Rows.Count);
        }

        [Fact]
        public void EditChangesTheHeader()
        {
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap lvGk/1");
            phone.Do("tap Edit");
            phone.Do("type txtDtRemark \"second visit\"");
            phone.Do("tap lvDtCity/1/.....");
            phone.Do("tap Hadapsar");
            Assert.Contains("lblGkWorking: ( FW, OS )", phone.Do("tap Save"));
            Assert.Equal("second visit", phone.Query("SELECT REMARK FROM DCR").Rows[0][0]);
            Assert.Equal("C2;C3", Rows(phone.Query("SELECT CITYRID FROM DCRCITY ORDER BY DISPORD")));
        }

        [Fact]
        public void ADoctorCallIsAddedWithItsItemsAndPosition()
        {
            Environment.SetEnvironmentVariable("SYNORO_GPS", "18.52,73.85,9");
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap lvGk/1");
            phone.Do("tap Calls");
            phone.Do("tap Dr.");
            phone.Do("tap Save");
            Assert.Contains("=== ALERT === Doctor Is Not Selected. [Ok]", phone.Output.ToString());

            phone.Do("tap .....#1");
            phone.Do("tap \"Dr. Asha Joshi / Pune, Pune / General Physician, Class A\"");
            phone.Do("pick sfCmbDtCallIn \"Evening Call\"");
            phone.Do("tap .....#6");
            phone.Do("tap \"Synoro Cream Sample (Stock : 0)\"");
            phone.Do("type txtDtIRidSampleQty1 5");
            phone.Do("tap .....#10");
            phone.Do("tap \"Diary 2027 (Stock : 0)\"");
            phone.Do("type txtDtIRidInputQty1 2");
            string calls = phone.Do("tap Save");
            Assert.Contains("lblGkCall: Dr. Asha Joshi (Dr.) (EVE.)", calls);
            Assert.Equal("2,1,1,18.52,73.85,9,gps", Rows(phone.Query("SELECT CALLTYPE, VISITSTATUS, CALLIN, LATITUDE, LONGITUDE, GEOLOCACCURACY, GEOLOCPROVIDER FROM DCRCALL WHERE DRRID = 'D1'")));
            Assert.Equal("I5,5;I8,2", Rows(phone.Query("SELECT IRID, QTY FROM DCRCALLITEM I JOIN DCRCALL C ON C.GUID = I.DCRCALLGUID WHERE C.DRRID = 'D1' ORDER BY IRID")));
        }

        [Fact]
        public void AChemistCallWithoutAPositionFixIsMarkedSo()
        {
            Environment.SetEnvironmentVariable("SYNORO_GPS", null);
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap lvGk/1");
            phone.Do("tap Calls");
            phone.Do("tap Chem.");
            phone.Do("tap .....#1");
            phone.Do("tap ListView/2");
            phone.Do("tap .....#6");
            phone.Do("tap \"Pen Set (Stock : 0)\"");
            Assert.Contains("(Chem.) (MOR.)", phone.Do("tap Save"));
            Assert.Equal("1,1,0,500,500", Rows(phone.Query("SELECT CALLTYPE, VISITSTATUS, CALLIN, LATITUDE, LONGITUDE FROM DCRCALL WHERE CHEMRID = 'CH5'")));
            Assert.Equal("I9", phone.Query("SELECT IRID FROM DCRCALLITEM").Rows[0][0]);
        }

        [Fact]
        public void ACallIsDeletedAfterYes()
        {
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap lvGk/1");
            phone.Do("tap Calls");
            phone.Do("tap lvGkDcrCall/3/Del...");
            phone.Do("no");
            phone.Do("tap lvGkDcrCall/3/Del...");
            phone.Do("yes");
            Assert.Equal("D2;D5", Rows(phone.Query("SELECT DRRID FROM DCRCALL ORDER BY DISPORD")));
        }

        static void AddExpense(Phone phone, string type, string amount, string docNo)
        {
            phone.Do("tap Add");
            phone.Do("pick sfCmbDtExpType " + type);
            phone.Do("type txtDtAmount " + amount);
            phone.Do("type txtDtDocNo " + docNo);
            phone.Do("tap Save");
        }

        [Fact]
        public void ExpensesAreAddedAndEdited()
        {
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap lvGk/1");
            phone.Do("tap \"Expense Entry\"");
            AddExpense(phone, "Postage", "120.50", "R-17");
            AddExpense(phone, "Stationary", "80", "S-2");
            phone.Do("tap lvGk/2/Edit");
            phone.Do("type txtDtAmount 95");
            string list = phone.Do("tap Save");
            Assert.Contains("Exp. Type : Staionary / Doc. No. : S-2 Date : " + DateTime.Today.ToString("dd/MM/yy") + " Amount : 95.00", list);
            Assert.Equal("2,R-17,120.5;3,S-2,95", Rows(phone.Query("SELECT EXPTYPE, DOCNO, AMOUNT FROM DCREXP ORDER BY EXPTYPE")));
        }

        [Fact]
        public void AnExpenseIsDeletedAfterYes()
        {
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap lvGk/1");
            phone.Do("tap \"Expense Entry\"");
            AddExpense(phone, "Postage", "120.50", "R-17");
            phone.Do("tap lvGk/1/Del...");
            phone.Do("yes");
            Assert.Equal(0, phone.Query("SELECT * FROM DCREXP").Rows.Count);
        }

        [Fact]
        public void DeletingADcrRemovesItsCitiesCallsItemsAndExpenses()
        {
            using var phone = m_Server.Prepared();
            NewDcr(phone);
            phone.Do("tap lvGk/1");
            phone.Do("tap \"Expense Entry\"");
            AddExpense(phone, "Postage", "120.50", "R-17");
            phone.Do("back");
            phone.Do("tap lvGk/1");
            phone.Do("tap Delete...");
            Assert.DoesNotContain("lblGkAcDate", phone.Do("yes"));
            foreach (string table in new[] { "DCR", "DCRCITY", "DCRCALL", "DCRCALLITEM", "DCREXP" })
                Assert.Equal(0, phone.Query("SELECT * FROM " + table).Rows.Count);
        }
    }
}
