// Stand-in for the RPA engine's process, task and flow-control classes and its DataTable helper:
// only the members that src/ calls. They run the actions that src/ hands them and log to the console.
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ALTAVEL
{
    public class AwWorkerProcess
    {
        public static bool CONTINUE;
        public static bool BREAK;
        private Action run;

        public AwWorkerProcess(string processName, string processObjId, string processVersion, bool runWithView)
        {
        }

        public void SetRunAction(Action action)
        {
            run = action;
        }

        public void ProcessRun()
        {
            run();
        }
    }

    public class AwWorkerTask : IDisposable
    {
        public static int TotalCount;
        private readonly string name;
        private readonly bool disable;
        private Action run;

        public AwWorkerTask(AwWorkerProcess process, string objectId, int order, bool disable, string name, string checkImageDir, bool consoleViewFlag, string engineVersion, string clientCode, bool isRendering, string xml)
        {
            this.name = name;
            this.disable = disable;
        }

        public void SetRunAction(Action action)
        {
            run = action;
        }

        public void TaskRun()
        {
            Console.WriteLine("[" + name + "]" + (disable ? " skipped" : ""));
            if (!disable)
                run();
        }

        public void Dispose()
        {
        }
    }

    public class AwWorkerControl : IDisposable
    {
        private readonly string title;
        private readonly int order;
        private Action run;

        public AwWorkerControl(string kind, string title, string objectId, int order, bool disable, string processName, string taskName, string taskId)
        {
            this.title = title;
            this.order = order;
        }

        public void SetProcessAndTask(AwWorkerProcess process, AwWorkerTask task)
        {
        }

        public void SetRunAction(Action action)
        {
            run = action;
        }

        public void ControlRun()
        {
            Console.WriteLine(order + ". " + title);
            run();
        }

        public void Dispose()
        {
        }
    }

    public static class DataTableHelper
    {
        public static DataTable JsonToDataTable(string json)
        {
            DataTable table = new DataTable();
            JArray columns = (JArray)JObject.Parse(json)["Columns"];
            foreach (JToken c in columns)
            {
                DataColumn column = table.Columns.Add((string)c["ColumnName"], Type.GetType((string)c["ColumnDataType"]));
                column.MaxLength = (int)c["ColumnMaxLength"];
                column.AllowDBNull = (bool)c["ColumnAllowNull"];
                column.Unique = (bool)c["ColumnUniqueValue"];
                column.DefaultValue = c["ColumnDefaultValue"].ToObject(Type.GetType((string)c["ObjectDefaultValueType"]));
            }
            for (int i = 0; i < columns.Max(c => c["rows"].Count()); i++)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    JToken rows = columns[column.Ordinal]["rows"];
                    if (i < rows.Count())
                        row[column] = rows[i].ToObject(column.DataType);
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
