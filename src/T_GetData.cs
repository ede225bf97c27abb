/*
 * Opens a news list page in a browser and reads the total article count. It then pages through the
 * list ten articles at a time, saving each page's scraped table as Result1.txt, Result2.txt and so
 * on in the resource folder. After the loop it rebuilds the same file paths, hands them to the
 * process in strarr_Attachments, and closes the browser window. Steps share state through this
 * task's properties: the name passed to a step's Run is the property it fills, and later steps
 * read those properties inside their SetProperties lambdas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALTAVEL;
using EventItems;
using System.Linq.Expressions;
using System.IO;

namespace ALTAVEL
{
    public class T_GetData : AwWorkerTask
    {
        /// <summary>
        /// The owning process. It is passed to every step and receives the attachment paths at the
        /// end.
        /// </summary>
        private AltaVelProcess p;
        /// <summary>
        /// A self-reference passed together with p to each step's SetProcessAndTask.
        /// </summary>
        private T_GetData t;
        public string ProcessPath = @"C:\Users\sampleuser\Desktop\샘플스크립트\완성\Advanced_SendMail";
        public AltaVel.Application.Window win_Portal { get; set; }
        public string str_TotalCount { get; set; }
        /// <summary>
        /// Holds the index of the last page, not a count of articles or pages. The loop runs one
        /// more time than this value.
        /// </summary>
        public int int_TotalCount { get; set; }
        public System.Data.DataTable dt_Result { get; set; }
        public string ResourcePath = @"C:\Users\sampleuser\Desktop\샘플스크립트\완성\Advanced_SendMail\.Resource\";
        public string str_Result { get; set; }
        public string str_Attachment { get; set; }
        public string str_FilePath { get; set; }
        /// <summary>
        /// The one-based number of the next page link to click. It is reassigned to i + 2 on each
        /// pass before the click step reads it.
        /// </summary>
        public int int_Cnt { get; set; }
        public T_GetData(AltaVelProcess p, string objectId, int order, bool disable, string name, string checkImageDir, bool consoleViewFlag, string engineVersion, string clientCode, bool isRendering, string xml) : base(p, objectId, order, disable, name, checkImageDir, consoleViewFlag, engineVersion, clientCode, isRendering, xml)
        {
            this.p = p; t = this;
            this.int_TotalCount = 0;
            this.int_Cnt = 0;
            // This is the same command-line override the process applies, so result files land in
            // the same resource folder the process sees.
            if (Environment.GetCommandLineArgs().Length > 2)
            {
                ProcessPath = Environment.GetCommandLineArgs()[2];
                ResourcePath = Path.Combine(ProcessPath, ".Resource") + "\\";
            }
            // Registers Run as the body this task executes.
            SetRunAction(Run);
        }

        /// <summary>
        /// Runs the steps strictly in order. Each step's properties are passed to Prepare as a
        /// lambda rather than computed here, so it can see values such as win_Portal and
        /// str_TotalCount that earlier steps have filled.
        /// </summary>
        private void Run()
        {
            using (OpenBrowser eventItem = new OpenBrowser())
            {
                eventItem.Prepare("a0425c2a-52b4-4246-ba1b-1ed8df42c4a5", 1, false, () => eventItem.SetProperties(1, "a0425c2a-52b4-4246-ba1b-1ed8df42c4a5", false, 500, 0, "altavel 포탈 오픈", "GetData", "Advanced_SendMail", 30000, "IE", @"https://portal.example/news_list"));
                eventItem.SetProcessAndTask(p, t, false);
                // The empty name means this step fills no property; the next step locates the
                // opened window itself.
                EventItem.RetVal = eventItem.Run("");
            }

            using (AttachWindow eventItem = new AttachWindow())
            {
                eventItem.Prepare("9a4f04aa-abd7-40cd-936d-d07c1dfd52c8", 2, false, () => eventItem.SetProperties(2, "9a4f04aa-abd7-40cd-936d-d07c1dfd52c8", false, 500, 0, "브라우저 인식", "GetData", "Advanced_SendMail", null, "PD94bWwgdmVyc2lvbj0nMS4wJyBlbmNvZGluZz0ndXRmLTgnPz48cm9vdD4NCiAgPGFwcCBkaXN0YW5jZT0iMCIgcHJvY2Vzc19uYW1lPSJpZXhwbG9yZS5leGUiIGNsYXNzX25hbWU9IklFRnJhbWUiIHRpdGxlX25hbWU9IkEuV09SS1MgLSBJbnRlcm5ldCBFeHBsb3JlciIgc2VsZWN0b3JfbW9kZT0iaWUiIHY9IjIuMCIgLz4NCjwvcm9vdD4=", 30000));
                eventItem.SetProcessAndTask(p, t, false);
                // Stores the matched browser window in win_Portal. The maximize step and the final
                // close step both target it.
                EventItem.RetVal = eventItem.Run("win_Portal");
            }

            using (MaximizeWindow eventItem = new MaximizeWindow())
            {
                eventItem.Prepare("8ce1fbdf-96ad-46de-b6ea-d154ada3fa12", 3, false, () => eventItem.SetProperties(3, "8ce1fbdf-96ad-46de-b6ea-d154ada3fa12", false, 500, 0, "브라우저 최대화", "GetData", "Advanced_SendMail", win_Portal));
                eventItem.SetProcessAndTask(p, t, false);
                EventItem.RetVal = eventItem.Run();
            }

            using (GetText eventItem = new GetText())
            {
                eventItem.Prepare("efc967f3-03dd-4141-ae1e-50d13e79adab", 4, false, () => eventItem.SetProperties(4, "efc967f3-03dd-4141-ae1e-50d13e79adab", false, 500, 0, "기사 개수 가져오기", "GetData", "Advanced_SendMail", 3000, "PD94bWwgdmVyc2lvbj0nMS4wJyBlbmNvZGluZz0ndXRmLTgnPz4KPHJvb3Q+PGFwcCBkaXN0YW5jZT0nNycgcHJvY2Vzc19uYW1lPSdpZXhwbG9yZS5leGUnIGNsYXNzX25hbWU9J0ludGVybmV0IEV4cGxvcmVyX1NlcnZlcicgdGl0bGVfbmFtZT0nQS5XT1JLUyAtIEludGVybmV0IEV4cGxvcmVyJyBzZWxlY3Rvcl9tb2RlPSdpZScgdj0nMi4wJy8+PHdlYmN0cmwgZGlzdGFuY2U9JzAnIHRhZz0nU1BBTicgaWQ9J3RvdGFsQ291bnQnLz48L3Jvb3Q+", null, "None"));
                eventItem.SetProcessAndTask(p, t, false);
                // The count is kept as text in str_TotalCount and converted only in the next step.
                EventItem.RetVal = eventItem.Run("str_TotalCount");
            }

            using (EventItems.Programming.Reassign.Assign eventItem = new EventItems.Programming.Reassign.Assign())
            {
                // The index of the last page of ten: 47 articles gives 4, 40 gives 3.
                // Convert.ToInt32 throws if the read text is not a plain number.
                eventItem.Prepare("cd0429bc-5170-4529-bc03-57111600b4b9", 5, false, () => eventItem.SetProperties(5, "cd0429bc-5170-4529-bc03-57111600b4b9", false, "루프 돌 횟수 assign", "GetData", "Advanced_SendMail", (Convert.ToInt32(str_TotalCount) - 1) / 10));
                eventItem.SetProcessAndTask(p, t, false);
                // Run receives a getter and a setter so the assigned value lands in this task's
                // int_TotalCount.
                EventItem.RetVal = eventItem.Run(() => this.int_TotalCount, o => this.int_TotalCount = o);
            }

            // ControlRun executes the For body. After each step the body checks the static
            // CONTINUE and BREAK flags. A set flag is cleared first so it cannot leak into later
            // steps, then it skips the rest of this page or ends the loop.
            using (AwWorkerControl flow = new AwWorkerControl("For", "가져온 개수 맞춰서 돌기", "146f2639-4fac-42da-bf94-fad5055f713b", 6, false, "Advanced_SendMail", "GetData", "f42fed5e-993a-4734-bc15-85e12250432d"))
            {
                flow.SetProcessAndTask(p, t);
                flow.SetRunAction(() =>
                {
                    // Runs int_TotalCount + 1 times, once a page; with 47 articles that is 5
                    // pages, i = 0 to 4.
                    for (int i = 0; i < int_TotalCount + 1; i++)
                    {
                        using (GrabTableData eventItem = new GrabTableData())
                        {
                            eventItem.Prepare("c517db53-e5d4-4258-9647-b5e9309e4223", 7, false, () => eventItem.SetProperties(7, "c517db53-e5d4-4258-9647-b5e9309e4223", false, 500, 0, "기사 scrap", "GetData", "Advanced_SendMail", 0, "None", "PD94bWwgdmVyc2lvbj0nMS4wJyBlbmNvZGluZz0ndXRmLTgnPz4KPHJvb3Q+PGFwcCBkaXN0YW5jZT0nNicgcHJvY2Vzc19uYW1lPSdpZXhwbG9yZS5leGUnIGNsYXNzX25hbWU9J0ludGVybmV0IEV4cGxvcmVyX1NlcnZlcicgdGl0bGVfbmFtZT0nQS5XT1JLUyAtIEludGVybmV0IEV4cGxvcmVyJyBzZWxlY3Rvcl9tb2RlPSdpZScgdj0nMi4wJy8+PHdlYmN0cmwgZGlzdGFuY2U9JzAnIHRhZz0nRElWJyBpZD0nbmV3c3Jvb21MaXN0Jy8+PC9yb290Pg==", "%3C%3Fxml%20version%3D%271.0%27%20encoding%3D%27utf-8%27%3F%3E%0A%3Croot%3E%3Ccolumn%20name%3D%27Column1%27%20name2%3D%27Column2%27%3E%3Cwebctrl%20tag%3D%27DIV%27%20class%3D%27d-flex%20border-top%20py-3%27%2F%3E%3Cwebctrl%20tag%3D%27DIV%27%20class%3D%27w-75%27%2F%3E%3Cwebctrl%20tag%3D%27DIV%27%20class%3D%27d-flex%20align-items-start%20flex-column%20ml-5%27%2F%3E%3Cwebctrl%20tag%3D%27DIV%27%2F%3E%3Cwebctrl%20tag%3D%27H4%27%20class%3D%27card-title%20news-link%20mb-3%20word-space-kll%27%2F%3E%3Cwebctrl%20tag%3D%27A%27%20class%3D%27word-space-kll%27%2F%3E%3C%2Fcolumn%3E%3C%2Froot%3E", "TEXT", 0, true, default(AltaVel.Selector)));
                            eventItem.SetProcessAndTask(p, t, false);
                            // Overwrites dt_Result with the current page's table on every pass.
                            // Earlier pages are kept only in their saved files.
                            EventItem.RetVal = eventItem.Run("dt_Result");
                        }
                        if (AwWorkerProcess.CONTINUE)
                        {
                            AwWorkerProcess.CONTINUE = false;
                            continue;
                        }
                        else if (AwWorkerProcess.BREAK)
                        {
                            AwWorkerProcess.BREAK = false;
                            break;
                        }

                        using (DataTableToString eventItem = new DataTableToString())
                        {
                            // Joins the table's cells with tab delimiters into str_Result,
                            // replacing the previous page's text.
                            eventItem.Prepare("ef773757-199f-4abc-ba54-8172789fa458", 8, false, () => eventItem.SetProperties(8, "ef773757-199f-4abc-ba54-8172789fa458", false, 500, 0, "dt 를 str로 변환", "GetData", "Advanced_SendMail", dt_Result, "\t", false));
                            eventItem.SetProcessAndTask(p, t, false);
                            EventItem.RetVal = eventItem.Run("str_Result");
                        }
                        if (AwWorkerProcess.CONTINUE)
                        {
                            AwWorkerProcess.CONTINUE = false;
                            continue;
                        }
                        else if (AwWorkerProcess.BREAK)
                        {
                            AwWorkerProcess.BREAK = false;
                            break;
                        }

                        using (EventItems.Programming.String.WriteFileFromString eventItem = new EventItems.Programming.String.WriteFileFromString())
                        {
                            // File names are one-based, so pass i writes Result(i+1).txt; with i =
                            // 0 to 4 the files are Result1.txt to Result5.txt. The path step below
                            // rebuilds the same pattern and must stay in step with it.
                            eventItem.Prepare("f86ce88f-06c1-481d-acb7-c2e9e65f8f9d", 9, false, () => eventItem.SetProperties(9, "f86ce88f-06c1-481d-acb7-c2e9e65f8f9d", false, 500, 0, "메모장으로 저장", "GetData", "Advanced_SendMail", ResourcePath + "Result" + (i+1) + ".txt", str_Result));
                            eventItem.SetProcessAndTask(p, t, false);
                            EventItem.RetVal = eventItem.Run("");
                        }
                        if (AwWorkerProcess.CONTINUE)
                        {
                            AwWorkerProcess.CONTINUE = false;
                            continue;
                        }
                        else if (AwWorkerProcess.BREAK)
                        {
                            AwWorkerProcess.BREAK = false;
                            break;
                        }

                        using (EventItems.Programming.Reassign.Assign eventItem = new EventItems.Programming.Reassign.Assign())
                        {
							// During pass i, page i + 1 is showing, so the next page is i + 2; on
							// pass 0, int_Cnt becomes 2.
							eventItem.Prepare("7552ab9f-cfb9-4a0c-9b44-8cfaf72721d4", 10, false, () => eventItem.SetProperties(10, "7552ab9f-cfb9-4a0c-9b44-8cfaf72721d4", false, "다음 페이지 클릭 변수 assign", "GetData", "Advanced_SendMail", i+2));
                            eventItem.SetProcessAndTask(p, t, false);
                            EventItem.RetVal = eventItem.Run(() => this.int_Cnt, o => this.int_Cnt = o);
                        }
                        if (AwWorkerProcess.CONTINUE)
                        {
                            AwWorkerProcess.CONTINUE = false;
                            continue;
                        }
                        else if (AwWorkerProcess.BREAK)
                        {
                            AwWorkerProcess.BREAK = false;
                            break;
                        }

                        using (InvisibleAreaClick eventItem = new InvisibleAreaClick())
                        {
                            // int_Cnt is spliced into the selector text when this lambda runs, so
                            // it must be assigned in the previous step. This step is disabled on
                            // the last page, which has no next page.
                            eventItem.Prepare("70ba3b3d-2320-4815-86a6-c62d05d2b9ce", 11, i == int_TotalCount, () => eventItem.SetProperties(11, "70ba3b3d-2320-4815-86a6-c62d05d2b9ce", i == int_TotalCount, "'PD94bWwgdmVyc2lvbj0nMS4wJyBlbmNvZGluZz0ndXRmLTgnPz48cm9vdD48YXBwIGRpc3RhbmNlPScxMScgcHJvY2Vzc19uYW1lPSdpZXhwbG9yZS5leGUnIGNsYXNzX25hbWU9J0ludGVybmV0IEV4cGxvcmVyX1NlcnZlcicgdGl0bGVfbmFtZT0nQS5XT1JLUyAtIEludGVybmV0IEV4cGxvcmVyJyBzZWxlY3Rvcl9tb2RlPSdpZScgdj0nMi4wJy8+PHdlYmN0cmwgZGlzdGFuY2U9JzAnIHRhZz0nQScgcGFyZW50X2lkPSdwYWdpbmcnIGFhX25hbWU9Jw=='$" + int_Cnt + "$'Jy8+PC9yb290Pg=='", 500, 0, "다음 페이지 클릭", "GetData", "Advanced_SendMail", 0, 0, 3000, null, "None"));
                            eventItem.SetProcessAndTask(p, t, false);
                            EventItem.RetVal = eventItem.Run();
                        }
                        if (AwWorkerProcess.CONTINUE)
                        {
                            AwWorkerProcess.CONTINUE = false;
                            continue;
                        }
                        else if (AwWorkerProcess.BREAK)
                        {
                            AwWorkerProcess.BREAK = false;
                            break;
                        }

                    }
                });
                // Runs the whole loop; the path step below starts only after it returns.
                flow.ControlRun();
            }

            // Rebuilds the list from int_TotalCount rather than from the files the loop wrote,
            // giving int_TotalCount + 1 paths. For 47 articles, int_TotalCount is 4 and the list
            // is Result1.txt to Result5.txt.
            using (CodeExpression eventItem = new CodeExpression(12, "60e0fb93-6e19-40f9-beb7-17d659351454", "첨부파일 경로 assign", "GetData", "Advanced_SendMail"))
			{
				eventItem.SetProcessAndTask(p, t, false);
				eventItem.SetRunAction(() =>
                {
                    List<string> list = new List<string>();
                    for (int i = 0; i < int_TotalCount + 1; i++)
                    {
                        // str_FilePath ends up holding only the last path; the complete list is
                        // what gets passed on.
                        str_FilePath = ResourcePath + "Result" + (i + 1) + ".txt";
                        list.Add(str_FilePath);
                    }
                    // The list is published on the shared process object because T_SendMail is a
                    // separate task object that cannot see this task's properties.
                    p.strarr_Attachments = list.ToArray();
                });
                EventItem.RetVal = eventItem.EventRun();
            }

            using (CloseWindow eventItem = new CloseWindow())
            {
                // Closes the window the attach step stored in win_Portal, after the file list has
                // been built.
                eventItem.Prepare("bf3e305d-89f4-4f68-bd57-ed1e58a115d9", 13, false, () => eventItem.SetProperties(13, "bf3e305d-89f4-4f68-bd57-ed1e58a115d9", false, 500, 0, "브라우저 닫기", "GetData", "Advanced_SendMail", win_Portal));
                eventItem.SetProcessAndTask(p, t, false);
                EventItem.RetVal = eventItem.Run();
            }

        }
    }
}
