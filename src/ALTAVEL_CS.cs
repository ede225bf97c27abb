/*
 * Runs the Advanced_SendMail process: it writes one log message, then runs the GetData task, then
 * the SendMail task. Main builds the process object and calls ProcessRun, and the constructor
 * registers this sequence with SetRunAction. GetData writes its result file paths into
 * strarr_Attachments on this shared process object, and SendMail reads them back, so GetData must
 * run first.
 */
using System;
using ALTAVEL;
using EventItems;
using System.Linq.Expressions;
using System.IO;

namespace ALTAVEL
{
    public class AltaVelProcess : AwWorkerProcess
    {
        public string ProcessPath = @"C:\Users\sampleuser\Desktop\샘플스크립트\완성\Advanced_SendMail";
        /// <summary>
        /// Set by T_GetData to one Result file path per scraped page, and read by T_SendMail as its
        /// attachment list. It is null until GetData's path step runs.
        /// </summary>
        public string[] strarr_Attachments { get; set; }
        public string ResourcePath = @"C:\Users\sampleuser\Desktop\샘플스크립트\완성\Advanced_SendMail\.Resource\";
        public AltaVelProcess(string processName, string processObjId, string processVersion, bool run_with_view) : base(processName, processObjId, processVersion, run_with_view)
        {
            // A third command-line argument (index 2, after the executable at index 0) replaces
            // the process folder. The resource folder is then rebuilt beneath it with a trailing
            // backslash, so file names can be appended directly.
            if (Environment.GetCommandLineArgs().Length > 2)
            {
                ProcessPath = Environment.GetCommandLineArgs()[2];
                ResourcePath = Path.Combine(ProcessPath, ".Resource") + "\\";
            }
            SetRunAction(() =>
            {
                using (WriteLog eventItem = new WriteLog())
                {
                    eventItem.Prepare("68d57de7-314c-4129-9b3a-d5c84faebb8b", 1, false, () => eventItem.SetProperties(1, "68d57de7-314c-4129-9b3a-d5c84faebb8b", 500, 0, "**Info**", "", "Advanced_SendMail", @"SendMail Task의 Input 변수를 설정해주세요. 샘플 스크립트는 gmail 용으로 작성이 되었으며 gmail > my account > security 에서 보안 수준이 낮은 앱의 액세스 허용을 체크하셔야 동작합니다."));
                    eventItem.SetProcess(this, false);
                    // Each step leaves its outcome in the static EventItem.RetVal, and the next
                    // step overwrites it.
                    EventItem.RetVal = eventItem.Run();
                }

                using (T_GetData task = new T_GetData(this, "f42fed5e-993a-4734-bc15-85e12250432d", 2, false, "GetData", @"GetData\GetData.awx", false, "2.2.3.0", "", false, ""))
                {
                    task.TaskRun();
                }

                using (T_SendMail task = new T_SendMail(this, "521e1742-8fb1-4783-a0bd-8b3a088fdf7c", 3, false, "SendMail", @"SendMail\SendMail.awx", false, "2.2.3.0", "", false, ""))
                {
                    // These inputs are set before TaskRun because the send step reads them only
                    // when it executes.
                    task.str_SenderID = @"송신인 메일 주소 (gmail만 가능)";
                    task.str_SenderPW = @"송신인 메일 비밀번호";
                    task.str_ReceiverID = @"수신인 메일 주소 (보안 수준 낮춰야 가능)";
                    task.str_MailSubject = @"메일 제목입니다.";
                    task.str_MailBody = @"메일 내용입니다.";
                    task.TaskRun();
                }
            });
        }
    }

// 시작하는 부분입니다.
    public class Program 
    {
        [STAThread]
        public static void Main(string[] args)
        {
            AwWorkerTask.TotalCount = 2;
            EventItem.TotalCount = 14;
            var processObj = new AltaVelProcess("Advanced_SendMail", "2P7wRkq4ZRcL1A7k4Dy0+gKemaLAqK88x0I8TS8h6Ok=", "49679e1e-9e7d-11eb-bf3f-47c7d5ddb1a4", false);
            processObj.ProcessRun();
        }
    }
}
