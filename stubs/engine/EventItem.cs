// Stand-in for the RPA engine's event items that need no browser, and their base EventItem: only the
// members that src/ calls. An item logs "order. title" to the console, does its work and returns the result.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using ALTAVEL;

namespace EventItems
{
    public abstract class EventItem : IDisposable
    {
        public static object RetVal;
        public static int TotalCount;
        protected AwWorkerProcess Process;
        protected AwWorkerTask Task;
        protected string Title;
        private int order;
        private bool disable;
        private Action setProperties = () => { };

        public void Prepare(string objectId, int order, bool disable, Action setProperties)
        {
            this.order = order;
            this.disable = disable;
            this.setProperties = setProperties;
        }

        public void SetProcess(AwWorkerProcess process, bool flag)
        {
            Process = process;
        }

        public void SetProcessAndTask(AwWorkerProcess process, AwWorkerTask task, bool flag)
        {
            Process = process;
            Task = task;
        }

        public object Run()
        {
            return Execute(Work);
        }

        // Also sets the task's property of that name to the result; "" sets nothing.
        public object Run(string name)
        {
            object result = Run();
            if (name != "" && !disable)
                Task.GetType().GetProperty(name).SetValue(Task, result);
            return result;
        }

        protected object Execute(Func<object> work)
        {
            if (disable)
            {
                Console.WriteLine(order + ". (disabled, skipped)");
                return null;
            }
            setProperties();
            Console.WriteLine(order + ". " + Title);
            return work();
        }

        protected virtual object Work()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }

    public class WriteLog : EventItem
    {
        private string message;

        public void SetProperties(int order, string objectId, int option1, int option2, string title, string taskName, string processName, string message)
        {
            Title = title;
            this.message = message;
        }

        protected override object Work()
        {
            Console.WriteLine(Title + " " + message);
            return null;
        }
    }

    public class CodeExpression : EventItem
    {
        private Action run;

        public CodeExpression(int order, string objectId, string title, string taskName, string processName)
        {
            Prepare(objectId, order, false, () => { });
            Title = title;
        }

        public void SetRunAction(Action action)
        {
            run = action;
        }

        public object EventRun()
        {
            return Execute(() => { run(); return null; });
        }

        public void WriteLog(string text)
        {
            Console.WriteLine(Title + ": " + text);
        }
    }

    public class DataTableToString : EventItem
    {
        private DataTable table;
        private string separator;

        public void SetProperties(int order, string objectId, bool disable, int option1, int option2, string title, string taskName, string processName, DataTable table, string separator, bool flag)
        {
            Title = title;
            this.table = table;
            this.separator = separator;
        }

        protected override object Work()
        {
            return string.Join(Environment.NewLine, table.Rows.Cast<DataRow>().Select(row => string.Join(separator, row.ItemArray)));
        }
    }
}

namespace EventItems.Programming.Reassign
{
    public class Assign : EventItem
    {
        private object value;

        public void SetProperties(int order, string objectId, bool disable, string title, string taskName, string processName, object value)
        {
            Title = title;
            this.value = value;
        }

        public object Run<T>(Expression<Func<T>> variable, Action<T> set)
        {
            return Execute(() =>
            {
                T converted = (T)Convert.ChangeType(value, typeof(T));
                set(converted);
                Console.WriteLine(((MemberExpression)variable.Body).Member.Name + " = " + converted);
                return converted;
            });
        }
    }
}

namespace EventItems.Programming.String
{
    public class WriteFileFromString : EventItem
    {
        private string path;
        private string text;

        public void SetProperties(int order, string objectId, bool disable, int option1, int option2, string title, string taskName, string processName, string path, string text)
        {
            Title = title;
            this.path = path;
            this.text = text;
        }

        protected override object Work()
        {
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return null;
        }
    }
}
