using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ALTAVEL;
using Xunit;

namespace Advanced_SendMail.Tests
{
    // Run under stubs/with-stubs: the mail stand-in takes the account in SMTP_USER and SMTP_PASSWORD
    // and saves each message it accepts in MAIL_DIR.
    public class SendMailTests
    {
        /// <summary>
        /// Read once when the class is first used; both tests list this folder before and after
        /// sending.
        /// </summary>
        private static readonly string MailDir = Environment.GetEnvironmentVariable("MAIL_DIR");

        // Runs SendMail as the process does, with the process's strarr_Attachments; returns its log.
        private static string SendMail(string password, string[] attachments)
        {
            AltaVelProcess p = new AltaVelProcess("Advanced_SendMail", "2P7wRkq4ZRcL1A7k4Dy0+gKemaLAqK88x0I8TS8h6Ok=", "49679e1e-9e7d-11eb-bf3f-47c7d5ddb1a4", false);
            p.strarr_Attachments = attachments;
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Everything the task logs goes into log. The original writer is restored in finally
            // even if TaskRun throws, so later output still reaches the console.
            Console.SetOut(log);
            try
            {
                using (T_SendMail task = new T_SendMail(p, "521e1742-8fb1-4783-a0bd-8b3a088fdf7c", 3, false, "SendMail", @"SendMail\SendMail.awx", false, "2.2.3.0", "", false, ""))
                {
                    task.str_SenderID = Environment.GetEnvironmentVariable("SMTP_USER");
                    task.str_SenderPW = password;
                    task.str_ReceiverID = "receiver@mail.test";
                    task.str_MailSubject = "주간 뉴스";
                    task.str_MailBody = "<p>News of the week</p>";
                    task.TaskRun();
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        // The decoded text of each base64 part of the message, in order.
        private static string[] Parts(string eml)
        {
            // The header must be in lower case. Any further header lines are then skipped up to
            // the blank line, and the body is the run of base64 characters and line breaks that
            // follows. Convert.FromBase64String accepts the body with those breaks still in it,
            // and a leading byte order mark is dropped from the decoded text before comparing.
            return Regex.Matches(eml, @"content-transfer-encoding: base64\r?\n(?:[\w-]+: .*\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)")
                .Cast<Match>().Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)).TrimStart('\uFEFF')).ToArray();
        }

        [Fact]
        public void SendMailDeliversOneHtmlMailWithTheAttachments()
        {
            string folder = GetDataTests.NewFolder();
            string[] attachments = { Path.Combine(folder, "Result1.txt"), Path.Combine(folder, "Result2.txt") };
            File.WriteAllText(attachments[0], "첫 번째 기사\nFirst headline");
            File.WriteAllText(attachments[1], "Second headline");
            string[] before = Directory.GetFiles(MailDir);

            string log = SendMail(Environment.GetEnvironmentVariable("SMTP_PASSWORD"), attachments);

            Assert.Contains("메일 전송 성공", log);
            // Assert.Single both requires exactly one new message and returns its path.
            string eml = File.ReadAllText(Assert.Single(Directory.GetFiles(MailDir).Except(before)));
            // With (?m), $ matches only before \n, so \r? lets CRLF line endings pass.
            Assert.Matches("(?m)^From: " + Environment.GetEnvironmentVariable("SMTP_USER") + "\r?$", eml);
            Assert.Matches("(?m)^To: receiver@mail.test\r?$", eml);
            Assert.Contains("Subject: =?utf-8?Q?[RPA]=20=EC=A3=BC=EA=B0=84=20=EB=89=B4=EC=8A=A4?=", eml);
            Assert.Contains("content-type: text/html; charset=utf-8", eml);
            Assert.Matches("filename=Result1.txt[\\s\\S]*filename=Result2.txt", eml);
            // The body part comes first, with a bold line appended after the given HTML, then each
            // attachment in the order given.
            Assert.Equal(new[] { "<p>News of the week</p><b>**해당 메일은 RPA로 발송된 메일입니다**</b>", "첫 번째 기사\nFirst headline", "Second headline" }, Parts(eml));
        }

        [Fact]
        public void SendMailWithAWrongPasswordLogsTheFailureAndDeliversNothing()
        {
            string[] before = Directory.GetFiles(MailDir);

            // No attachments are passed, so the rejected login alone must produce the failure
            // line.
            string log = SendMail("wrong-password", null);

            Assert.Matches("메일 전송 실패 : .+", log);
            // An identical listing shows that the rejected send left no file in MAIL_DIR.
            Assert.Equal(before, Directory.GetFiles(MailDir));
        }
    }
}
