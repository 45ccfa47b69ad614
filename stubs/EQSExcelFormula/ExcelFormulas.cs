// Stand-in for the equity-screen formula library (EQSExcelFormula), an outside component that
// runs saved equity screens on the data service. Only the members the project calls are here.
// A screen runs on a pool thread: a screen name of letters, digits, spaces and dashes gives a
// table of tickers made from the name (a header row "Ticker", "Score", then one row for each
// letter of the name, at most ten); any other name gives an empty result; an empty name an error.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Talrotro.Rtd.Framework;

namespace EQSExcelFormula
{
    public class ExcelFormulas
    {
        public event EventHandler OnRequestReady;

        public IReportDataRequest Request { get; private set; }
        public int TopicId { get; private set; }
        public string Formula { get; private set; }
        public bool IsTimeOut { get; private set; }
        public bool HasError { get; private set; }
        public bool IsEmpty { get; private set; }
        public bool HasMeteringError { get; private set; }
        public bool HasLimit { get; private set; }
        public bool NotAuthorized { get; private set; }
        public bool IsDataReady { get; private set; }
        public object ExecutionResult { get; private set; }
        public object[,] RawData { get; private set; }
        public int Columns { get; private set; }
        public int Rows { get; private set; }
        public List<int> DateColumns { get; private set; }

        public ExcelFormulas()
        {
            DateColumns = new List<int>();
        }

        public void EQS(int topicId, string screenName, string groupName, bool isTalrotroScreen, string formula, string resultRange, object state)
        {
            TopicId = topicId;
            Formula = formula;
            Request = state as IReportDataRequest;
            ThreadPool.QueueUserWorkItem(delegate
            {
                Run(screenName ?? string.Empty);
                EventHandler ready = OnRequestReady;
                if (ready != null)
                    ready(this, EventArgs.Empty);
            });
        }

        private void Run(string screenName)
        {
            string name = screenName.Trim();
            if (name.Length == 0)
            {
                HasError = true;
                return;
            }
            if (!Regex.IsMatch(name, @"^[A-Za-z0-9 \-]+$"))
            {
                IsEmpty = true;
                return;
            }
            string letters = Regex.Replace(name, @"[^A-Za-z]", string.Empty).ToUpperInvariant();
            int count = Math.Min(10, Math.Max(1, letters.Length));
            object[,] data = new object[count + 1, 2];
            data[0, 0] = "Ticker";
            data[0, 1] = "Score";
            for (int i = 0; i < count; i++)
            {
                string ticker = letters.Length == 0 ? "X" : letters.Substring(i % letters.Length) + letters.Substring(0, i % letters.Length);
                data[i + 1, 0] = ticker.Substring(0, Math.Min(4, ticker.Length)) + " US Equity";
                data[i + 1, 1] = (double)(count - i);
            }
            RawData = data;
            Rows = count;
            Columns = 2;
            ExecutionResult = data;
            IsDataReady = true;
        }
    }
}
