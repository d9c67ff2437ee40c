using System.Diagnostics;
using System.IO;
using Xunit;

namespace SynoRo.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartMakesTheTablesAndReachesTheMainPage()
        {
            using var phone = new Phone();
            string screen = phone.Do("show");
            Assert.Contains("=== MainPage ===", screen);
            Assert.Contains("Button btnMenuDCR: DCR Entry", screen);
            // A start creates all 21 tables, the same count as the structure check.
            Assert.Equal(21, phone.Query("SELECT name FROM sqlite_master WHERE type = 'table'").Rows.Count);

            Assert.Contains("=== entDCRGk - DCR List ===", phone.Do("tap \"DCR Entry\""));
            Assert.Contains("=== MainPage ===", phone.Do("back"));

            // A second start on the same Home finds the tables already there.
            using var again = new Phone(phone.Home);
            Assert.Contains("=== MainPage ===", again.Do("show"));
        }

        [Fact]
        public void ADatabaseThatCannotBeOpenedShowsItsMessageAndCloseEndsTheProgram()
        {
            // The head runs as its own process, since Close ends the program.
            string head = typeof(Droid.MainActivity).Assembly.Location;
            var psi = new ProcessStartInfo("dotnet", "\"" + head + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // HOME points under a folder that is never created, so the database cannot be opened.
            psi.Environment["HOME"] = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "missing");
            using var p = Process.Start(psi);
            // The commands are written before the output is read to its end.
            p.StandardInput.WriteLine("tap Close");
            p.StandardInput.WriteLine("show");
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));

            Assert.Contains("Label lblMsg: unable to open database file", output);
            Assert.Contains("Button btnAction: Close", output);
            Assert.Equal(2, output.Split("=== InitializationPage ===").Length - 1);
        }
    }
}
