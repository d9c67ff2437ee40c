using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace SynoRo.Tests
{
    public class ReportTests : IClassFixture<Server>
    {
        readonly Server m_Server;
        public ReportTests(Server server) { m_Server = server; }

        /// <summary>
        /// NewDcrWithFirstCallVisited ends on the DCR list, so the first row is the new DCR.
        /// </summary>
        static void UploadDcrWithFirstCallVisited(Phone phone)
        {
            phone.NewDcrWithFirstCallVisited();
            phone.Do("tap lvGk/1");
            phone.Do("tap Upload");
            phone.Do("back");
        }

        [Fact]
        public void TheCardsShowTheServersFiguresAndRefreshOnATap()
        {
            using var phone = m_Server.Prepared();
            string main = phone.Do("show");
            foreach (string figure in new[] { "Label: 117000.00", "Label: 190000.00", "Label: 61.58", "Label: 79500.00", "Label: 36000.00", "Label: 15000.00", "Label: 0.00 %" })
                Assert.Contains(figure, main);

            UploadDcrWithFirstCallVisited(phone);
            // Tapping the card's Updated On label fetches the figures again after the upload.
            string refreshed = phone.Do("tap \"lvDashBoard/3/Updated On*\"");
            Assert.Contains("Label: 1.00", refreshed);
            Assert.Contains("Label: 33.33 %", refreshed);
            // the team is the post and those under it, on the card as in the report
            Assert.Contains("Label: 10.00 %", refreshed);
            Assert.Contains("lblHeadTeamCov: 10.00", phone.Do("tap lvDashBoard/3/Label#6"));
        }

        [Fact]
        public void SalesDetailGoesDownToTheDistributorsAndBackUp()
        {
            // the manager sells 5000 to Apollo Distributors himself, as Pune East does
            using var server = new Server(data => data["sales"].AsArray().Add(JsonNode.Parse(
                "{\"postrid\":\"P1\",\"mktgeoridpool\":\"PL1\",\"mktgeonamepool\":\"Pune East\",\"glrid\":\"G1\",\"glname\":\"Apollo Distributors\"," +
                "\"date\":{\"day\":1,\"month\":12,\"year\":2026},\"salesamount\":5000,\"retuamount\":0}")));
            using var phone = server.Prepared();
            // The card reads 117000.00 + 5000 = 122000.00 with the added sale.
            string posts = phone.Do("tap 122000.00");
            Assert.Contains("Label lblName: MR Pune East", posts);
            Assert.Contains("Label lblDetNSalesVal: 39000.00", posts);
            // his own distributor is a row of his, apart from Pune East's
            Assert.Matches(@"lblName: Apollo Distributors\s+Grid gridDtl(\s+Label lblDet\w+: [\w.]+){5}\s+Label lblDetNSalesVal: 5000\.00", posts);
            string gls = phone.Do("tap lvRepo/1");
            Assert.Contains("Label lblHeadName: Sales Of : MR Pune East", gls);
            Assert.Contains("Label lblName: Apollo Distributors", gls);
            Assert.Contains("Label lblDetNSalesVal: 48000.00", gls);
            // Back returns to the post level.
            Assert.Contains("Label lblHeadName: Sales Of : AM Pune", phone.Do("back"));
        }

        [Fact]
        public void OutstandingDetailSplitsAGlInTwoPools()
        {
            // Apollo Distributors, with 15000 outstanding and overdue in Pune East, owes 4000 in Pune West too
            using var server = new Server(data => data["invoices"].AsArray().Add(JsonNode.Parse(
                "{\"invno\":\"INV5\",\"postrid\":\"P12\",\"mktgeoridpool\":\"PL2\",\"mktgeonamepool\":\"Pune West\",\"glrid\":\"G1\",\"glname\":\"Apollo Distributors\"," +
                "\"date\":{\"day\":2,\"month\":12,\"year\":2026},\"duedate\":{\"day\":20,\"month\":1,\"year\":2027},\"amount\":4000}")));
            using var phone = server.Prepared();
            // The card reads 36000.00 + 4000 = 40000.00 with the added invoice.
            string posts = phone.Do("tap 40000.00");
            Assert.Matches(@"lblHeadOsAmount: 40000\.00\s+Label: Overdue\s+Label lblHeadOdAmount: 15000\.00", posts);
            // The pool figures add to the head: 21500 + 18500 = 40000 and 7500 + 7500 = 15000.
            Assert.Matches(@"lblOsAmount: 21500\.00\s+Label: Overdue\s+Label lblOdAmount: 7500\.00", posts);
            Assert.Matches(@"lblOsAmount: 18500\.00\s+Label: Overdue\s+Label lblOdAmount: 7500\.00", posts);
            string gls = phone.Do("tap lvRepo/1");
            Assert.Contains("Label lblName: Shree Agencies", gls);
        }

        [Fact]
        public void WorkDetailAndMissedDoctorsLeaveOutTheDoctorsMet()
        {
            // The rep's DCR is uploaded, and its phone disposed, before the manager's phone
            // starts.
            using (var rep = m_Server.Prepared("mr01", "mr123")) UploadDcrWithFirstCallVisited(rep);
            using var manager = m_Server.Prepared();
            string work = manager.Do("tap lvDashBoard/3/Label#6");
            Assert.Contains("Label lblDtlName: MR Pune East", work);
            // The text from "[1]" up to "[2]" holds the first row only.
            string eastRow = work.Substring(work.IndexOf("[1]"), work.IndexOf("[2]") - work.IndexOf("[1]"));
            foreach (string figure in new[] { "lblDtlSelfAvg: 1.00", "lblDtlSelfCov: 25.00", "lblDtlSelfMissed: 3" })
                Assert.Contains(figure, eastRow);
            string missed = manager.Do("tap lvRepo/1/lblDtlSelfMissed");
            Assert.Contains("Label lblDtlName: Dr. Vikram Rao", missed);
            // The doctor met on the uploaded call is not among the missed.
            Assert.DoesNotContain("Dr. Asha Joshi", missed);
        }
    }
}
