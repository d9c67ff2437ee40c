using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace SynoRo.Tests
{
    public class SyncTests : IClassFixture<Server>
    {
        readonly Server m_Server;
        public SyncTests(Server server) { m_Server = server; }

        /// <summary>
        /// Uploads land in a JSON file beside the data file, with every uploaded DCR kept under
        /// "dcrs".
        /// </summary>
        JsonArray UploadedDcrs() => JsonNode.Parse(File.ReadAllText(Path.ChangeExtension(m_Server.DataFile, ".uploads.json")))["dcrs"].AsArray();

        [Fact]
        public void UploadSendsTheDcrAndMarksItUploaded()
        {
            // The latitude asserted below comes from this variable.
            Environment.SetEnvironmentVariable("SYNORO_GPS", "18.52,73.85");
            using var phone = m_Server.Prepared();
            phone.NewDcrWithFirstCallVisited("Ravi Kumar (MR Pune East)");
            phone.Do("tap lvGk/1");
            phone.Do("tap Upload");
            // After a successful upload the flag holds 3.
            Assert.Equal(3L, phone.Query("SELECT UPDTFLG FROM DCR").Rows[0][0]);
            phone.Do("tap lvGk/1");
            // Once uploaded, the DCR no longer offers Upload.
            Assert.DoesNotContain("> Upload", phone.Do("show"));

            // The fixture is shared by every test here, so other tests' uploads sit in the same
            // file; filter by login and today's day.
            JsonNode dcr = UploadedDcrs().Single(d => (string)d["loginname"] == "am01" && (int)d["acdate"]["day"] == DateTime.Today.Day);
            Assert.Equal("C1", (string)dcr["lstdcrcity"][0]["cityrid"]);
            var call = dcr["lstdcrcall"].AsArray().Single();
            Assert.Equal(("D2", "P11", 18.52), ((string)call["drrid"], (string)call["postridjw1"], (double)call["latitude"]));
        }

        [Fact]
        public void SubmitChecksTheRulesThenLocksAndUploads()
        {
            using var phone = m_Server.Prepared();
            phone.NewDcrWithFirstCallVisited("Ravi Kumar (MR Pune East)");
            phone.Do("tap lvGk/1");
            phone.Do("tap Submit...");
            phone.Do("yes");
            // With only one visited call the rule blocks submission, and SUBMITDATE stays null.
            Assert.Contains("=== ALERT === No. Of Visted Dr. Calls Must Be Greater Than Or Equal To 2 [Ok]", phone.Output.ToString());
            Assert.Equal(DBNull.Value, phone.Query("SELECT SUBMITDATE FROM DCR").Rows[0][0]);

            phone.Do("tap lvGk/1");
            phone.Do("tap Calls");
            phone.Do("tap lvGkDcrCall/2/Edit");
            // Setting a call time on the second call lets the rule pass on the next submit.
            phone.Do("pick sfCmbDtCallIn \"Evening Call\"");
            phone.Do("tap Save");
            phone.Do("back");
            phone.Do("tap lvGk/1");
            phone.Do("tap Submit...");
            phone.Do("yes");
            var dcr = phone.Query("SELECT SUBMITDATE, UPDTFLG FROM DCR").Rows[0];
            Assert.NotEqual(DBNull.Value, dcr[0]);
            Assert.Equal(3L, dcr[1]);
            phone.Do("tap lvGk/1");
            // A submitted DCR is locked: Delete is the only action left.
            Assert.Equal("  > Delete...", phone.Do("show").Split('\n').Single(l => l.StartsWith("  > ")));
            Assert.Equal(2, UploadedDcrs().Single(d => (string)d["loginname"] == "am01")["lstdcrcall"].AsArray().Count);
        }

        [Fact]
        public void JointWorkingCallsOfTheManagerArePulledOnce()
        {
            using (var manager = m_Server.Prepared())
            {
                manager.NewDcrWithFirstCallVisited("Ravi Kumar (MR Pune East)");
                manager.Do("tap lvGk/1");
                manager.Do("tap Upload");
            }
            // the representative works with his manager: his call comes back with the manager's post
            using var rep = m_Server.Prepared("mr01", "mr123");
            rep.Do("tap \"DCR Entry\"");
            rep.Do("tap \"New DCR\"");
            rep.Do("tap +");
            rep.Do("tap lvDtCity/2/.....");
            rep.Do("tap Hadapsar");
            rep.Do("tap .....#3");
            rep.Do("tap \"Anil Mehta (AM Pune)\"");
            rep.Do("tap Save");
            rep.Do("tap lvGk/1");
            rep.Do("tap Calls");
            // pulled on a phone whose regional settings write a decimal comma
            using (new InCulture("de-DE"))
            {
                rep.Do("tap \"Add Call Of -->\"");
                // The second tap must not add the manager's call again; the count below checks for
                // exactly one copy.
                Assert.Matches(@"lblGkCall: Dr\. Vikram Rao \(Dr\.\) \(MOR\.\)\s+StackLayout slGkJWInfo\s+Label: JW\. :\s+Label lblGkJWInfo: Anil Mehta", rep.Do("tap \"Add Call Of -->\""));
            }
            Assert.Equal("1", Convert.ToString(rep.Query("SELECT COUNT(*) FROM DCRCALL WHERE DRRID = 'D2' AND VISITSTATUS = 1 AND POSTRIDJW1 = 'P1'").Rows[0][0]));
            Assert.Equal(4, rep.Query("SELECT * FROM DCRCALL").Rows.Count);

            // his own call with the manager offers only his doctors in the manager's list
            rep.Do("tap lvGkDcrCall/1/Del...");
            rep.Do("yes");
            rep.Do("tap Dr.");
            string doctors = rep.Do("tap .....#1");
            Assert.Contains("Dr. Asha Joshi /", doctors);
            Assert.DoesNotContain("Dr. Meena Shah /", doctors);
            rep.Do("tap \"Dr. Asha Joshi / Pune, Pune / General Physician, Class A\"");
            rep.Do("pick sfCmbDtCallIn \"Evening Call\"");
            rep.Do("tap Save");
            // The call made with the manager carries the manager's post.
            Assert.Equal("P1", rep.Query("SELECT POSTRIDJW1 FROM DCRCALL WHERE DRRID = 'D1'").Rows[0][0]);
        }
    }
}
