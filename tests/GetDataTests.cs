using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ALTAVEL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Advanced_SendMail.Tests
{
    // Run under stubs/with-stubs: the portal and mail stand-ins are up and their settings exported.
    public class GetDataTests
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, ".Resource"));
            return folder;
        }

        // File k holds page k of the portal stand-in's list of count articles: ten headlines a page.
        private static void AssertResultFiles(string resourcePath, string[] paths, int count)
        {
            // Pages round up, so 47 articles give (47 + 9) / 10 = 5 files and 40 articles give
            // exactly 4.
            int pages = (count + 9) / 10;
            // The process must receive the paths in page order, named Result1.txt onward under the
            // resource path.
            Assert.Equal(Enumerable.Range(1, pages).Select(k => resourcePath + "Result" + k + ".txt"), paths);
            // Page k starts at article 10k - 9 and holds ten, or fewer on the last page: for 47,
            // page 5 starts at 41 and holds min(10, 47 - 50 + 10) = 7, so articles 41 to 47.
            for (int k = 1; k <= pages; k++)
                Assert.Equal(Enumerable.Range(k * 10 - 9, Math.Min(10, count - k * 10 + 10)).Select(n => "기사 " + n + ": R&D news " + n), File.ReadAllLines(paths[k - 1]));
        }

        // The portal stand-in lists count articles under /count/; 40 is a whole number of pages.
        [Theory]
        [InlineData("", 47)]
        [InlineData("/40", 40)]
        public void GetDataScrapesEachPageIntoAFileAndHandsThePathsToTheProcess(string list, int count)
        {
            string folder = NewFolder();
            string origin = Environment.GetEnvironmentVariable("BROWSER_ORIGIN");
            // Window.Load puts this value in front of each URL's path and query. Appending "/40"
            // sends every page load of the task to the 40-article list, while "" leaves the
            // exported origin as it is.
            Environment.SetEnvironmentVariable("BROWSER_ORIGIN", origin + list);
            AltaVelProcess p = new AltaVelProcess("Advanced_SendMail", "2P7wRkq4ZRcL1A7k4Dy0+gKemaLAqK88x0I8TS8h6Ok=", "49679e1e-9e7d-11eb-bf3f-47c7d5ddb1a4", false);
            using (T_GetData task = new T_GetData(p, "f42fed5e-993a-4734-bc15-85e12250432d", 2, false, "GetData", @"GetData\GetData.awx", false, "2.2.3.0", "", false, ""))
            {
                // The trailing slash matters because AssertResultFiles joins this path and the
                // file name by plain concatenation.
                task.ResourcePath = Path.Combine(folder, ".Resource") + "/";
                try
                {
                    task.TaskRun();
                }
                finally
                {
                    // Restored even when the task throws, so later tests reach the default list.
                    Environment.SetEnvironmentVariable("BROWSER_ORIGIN", origin);
                }
                AssertResultFiles(task.ResourcePath, p.strarr_Attachments, count);
                // Window.Close removes a window from Opened, so a portal window still listed here
                // means the task left it open.
                Assert.DoesNotContain(task.win_Portal, AltaVel.Application.Window.Opened);
            }
        }

        [Fact]
        public async Task MainLogsInfoThenScrapesThenStopsAtSendMailOnThePlaceholderSender()
        {
            string folder = NewFolder();
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Advanced_SendMail.exe") + "\" run \"" + folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process run = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to the
                // end. Reading one stream fully before the other could hang if the child filled
                // the other pipe first.
                var error = run.StandardError.ReadToEndAsync();
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();

                int info = output.IndexOf("SendMail Task의 Input 변수를 설정해주세요.");
                int getData = output.IndexOf("[GetData]");
                int sendMail = output.IndexOf("[SendMail]");
                // Each task writes "[name]" when it starts, so these indexes show the info line,
                // then GetData, then SendMail. A missing line gives -1, and any -1 fails one of
                // the three comparisons.
                Assert.True(info >= 0 && info < getData && getData < sendMail, output);
                Assert.Contains("System.FormatException", await error);
                Assert.NotEqual(0, run.ExitCode);
                string resourcePath = Path.Combine(folder, ".Resource") + "/";
                // The scrape must be complete despite the failed run: all five files for the
                // default 47-article list are in the folder.
                AssertResultFiles(resourcePath, Directory.GetFiles(resourcePath).OrderBy(f => f).ToArray(), 47);
            }
        }
    }
}
