/*
 * Sends one mail in a single code step registered as the task body. The step uses the fields the
 * process assigns before TaskRun and the attachment paths GetData left in p.strarr_Attachments.
 * The send result is written to the step log rather than thrown, so a failed delivery does not
 * stop the task.
 */
using System;
using System.Text;
using ALTAVEL;
using EventItems;
using System.Linq.Expressions;
using System.IO;

namespace ALTAVEL
{
    /// <summary>
    /// Builds one HTML mail from the sender, receiver, subject and body set by the process,
    /// attaches every path in strarr_Attachments and sends it over SMTP to smtp.gmail.com, or to
    /// the host in SMTP_HOST when that is set.
    /// </summary>
    public class T_SendMail : AwWorkerTask
    {
        private AltaVelProcess p;
        private T_SendMail t;
        public string ProcessPath = @"C:\Users\sampleuser\Desktop\샘플스크립트\완성\Advanced_SendMail";
        public string str_SenderID { get; set; }
        public string str_SenderPW { get; set; }
        public string str_ReceiverID { get; set; }
        public string str_MailSubject { get; set; }
        public string str_MailBody { get; set; }
        /// <summary>
        /// Filled in the constructor from fixed JSON: one string column named tt holding three
        /// rows.
        /// </summary>
        public System.Data.DataTable dt_test { get; set; }
        public AltaVel.Application.Window win_te { get; set; }
        public string ResourcePath = @"C:\Users\sampleuser\Desktop\샘플스크립트\완성\Advanced_SendMail\.Resource\";
        public T_SendMail(AltaVelProcess p, string objectId, int order, bool disable, string name, string checkImageDir, bool consoleViewFlag, string engineVersion, string clientCode, bool isRendering, string xml) : base(p, objectId, order, disable, name, checkImageDir, consoleViewFlag, engineVersion, clientCode, isRendering, xml)
        {
            this.p = p; t = this;
            this.dt_test = DataTableHelper.JsonToDataTable("{  \"Columns\": [    {      \"ColumnDataType\": \"System.String\",      \"ColumnMaxLength\": 100,      \"ColumnAllowNull\": true,      \"ColumnUniqueValue\": false,      \"ObjectDefaultValueType\": \"System.String\",      \"ColumnDefaultValue\": \"adf\",      \"ColumnName\": \"tt\",      \"rows\": [        \"adf\",        \"adf\",        \"adf\"      ]    }  ]}");
            if (Environment.GetCommandLineArgs().Length > 2)
            {
                ProcessPath = Environment.GetCommandLineArgs()[2];
                ResourcePath = Path.Combine(ProcessPath, ".Resource") + "\\";
            }
            SetRunAction(() =>
            {
                using (CodeExpression eventItem = new CodeExpression(1, "6a3ca68a-d546-4551-8bd5-aafae372837d", "메일 전송", "SendMail", "Advanced_SendMail"))
                {
                    eventItem.SetProcessAndTask(p, t, false);
                    eventItem.SetRunAction(() =>
                    {
                        System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
                        // MailAddress throws if the sender text is not a valid address. This
                        // happens before the try block, so that error does not reach the failure
                        // log below.
                        message.From = new System.Net.Mail.MailAddress(str_SenderID);     //보내는사람
                        message.To.Add(str_ReceiverID);    //받는사람
                        // Every subject gets a fixed prefix, so a subject of Weekly goes out as
                        // [RPA] Weekly.
                        message.Subject = "[RPA] " + str_MailSubject;   //제목
                        message.SubjectEncoding = Encoding.UTF8;   //제목 인코딩
                        message.IsBodyHtml = true;                  // 본문 HTML 설정
                        // The notice is appended directly after the body with no separator, so it
                        // follows the body's last HTML element on the same line.
                        message.Body = str_MailBody + "<b>**해당 메일은 RPA로 발송된 메일입니다**</b>"; //본문
                        message.BodyEncoding = Encoding.UTF8;      //본문 인코딩

                        // A null array, as when GetData has not run, yields zero attachments
                        // instead of a null reference.
                        for (int i = 0; i < (p.strarr_Attachments == null ? 0 : p.strarr_Attachments.Length); i++)
                        {
                            message.Attachments.Add(new System.Net.Mail.Attachment(p.strarr_Attachments[i]));
                        }

                        ////SmtpClient 설정   (gmail smtp 사용시  도메인에 smtp.gmail.com, 포트는 587 또는 465)
                        System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(Environment.GetEnvironmentVariable("SMTP_HOST") ?? "smtp.gmail.com", 587);
                        // The explicit credentials set below replace the Windows login. Port 587
                        // with EnableSsl upgrades the connection through STARTTLS.
                        client.UseDefaultCredentials = false;  
                        client.EnableSsl = true; // SSL을 사용한다.
                        client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                        client.Credentials = new System.Net.NetworkCredential(str_SenderID, str_SenderPW);

                        // send mail, dispose message
                        try
                        {
                            // Send blocks until the server accepts or rejects the message. Any
                            // exception is written to the step log with its message and is not
                            // rethrown.
                            client.Send(message);
                            eventItem.WriteLog("메일 전송 성공");
                        }
                        catch (Exception e)
                        {
                            eventItem.WriteLog("메일 전송 실패 : " + e.Message);
                        }
                        finally
                        {
                            // Sent or not, this releases the attachment file handles and the
                            // connection.
                            message.Dispose();
                            client.Dispose();
                        }
                    });
                    EventItem.RetVal = eventItem.EventRun();
                }
            });
        }
    }
}
