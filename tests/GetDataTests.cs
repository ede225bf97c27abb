using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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

        // The headlines as the portal stand-in's page holds them.
        private static string[] Headlines()
        {
            string page = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/portal/news_list"));
            return Regex.Matches(page, "<a class=\"word-space-kll\"[^>]*>([^<]*)</a>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        }

        private static void AssertResultFiles(string resourcePath, string[] paths)
        {
            // The page counts 47 articles: 47 / 10 + 1 = 5 pages.
            Assert.Equal(Enumerable.Range(1, 5).Select(i => resourcePath + "Result" + i + ".txt"), paths);
            string[] headlines = Headlines();
            foreach (string path in paths)
                Assert.Equal(headlines, File.ReadAllLines(path));
        }

        [Fact]
        public void GetDataScrapesEachPageIntoAFileAndHandsThePathsToTheProcess()
        {
            string folder = NewFolder();
            AltaVelProcess p = new AltaVelProcess("Advanced_SendMail", "2P7wRkq4ZRcL1A7k4Dy0+gKemaLAqK88x0I8TS8h6Ok=", "49679e1e-9e7d-11eb-bf3f-47c7d5ddb1a4", false);
            using (T_GetData task = new T_GetData(p, "f42fed5e-993a-4734-bc15-85e12250432d", 2, false, "GetData", @"GetData\GetData.awx", false, "2.2.3.0", "", false, ""))
            {
                task.ResourcePath = Path.Combine(folder, ".Resource") + "/";
                task.TaskRun();
                AssertResultFiles(task.ResourcePath, p.strarr_Attachments);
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
                var error = run.StandardError.ReadToEndAsync();
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();

                int info = output.IndexOf("SendMail Task의 Input 변수를 설정해주세요.");
                int getData = output.IndexOf("[GetData]");
                int sendMail = output.IndexOf("[SendMail]");
                Assert.True(info >= 0 && info < getData && getData < sendMail, output);
                Assert.Contains("System.FormatException", await error);
                Assert.NotEqual(0, run.ExitCode);
                string resourcePath = Path.Combine(folder, ".Resource") + "/";
                AssertResultFiles(resourcePath, Directory.GetFiles(resourcePath).OrderBy(f => f).ToArray());
            }
        }
    }
}
