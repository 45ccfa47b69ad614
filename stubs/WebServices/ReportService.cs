// Stand-in for the report service (version 3) behind the local HTTP proxy: fundamentals reports
// and the texts that describe a report's field. It knows two templates of its own (an income
// statement and a balance sheet); each value is worked out from the security, the field and the
// period, and a field made of others (gross profit, equity...) is computed from them, which the
// transparency answer shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Talrotro.Stubs.WebServices
{
    internal static class ReportService
    {
        public const string Namespace = "urn:talrotro.apiservices.ard";

        private sealed class Line
        {
            public string Mnemonic, Label, Description;
            // Parts of a computed line: mnemonics, each with a sign.
            public string[] Plus = new string[0], Minus = new string[0];
            public double Share = 1;
        }

        private static readonly Dictionary<int, Line[]> Templates = new Dictionary<int, Line[]>
        {
            { 1, new[] {
                new Line { Mnemonic = "SALES_REV_TURN", Label = "Revenue", Description = "Total revenue from the sale of goods and services." },
                new Line { Mnemonic = "IS_COGS_TO_FE_AND_PP_AND_G", Label = "Cost of Revenue", Description = "Costs directly attributable to the goods and services sold." },
                new Line { Mnemonic = "GROSS_PROFIT", Label = "Gross Profit", Description = "Revenue less cost of revenue.", Plus = new[] { "SALES_REV_TURN" }, Minus = new[] { "IS_COGS_TO_FE_AND_PP_AND_G" } },
                new Line { Mnemonic = "IS_OPERATING_EXPN", Label = "Operating Expenses", Description = "Selling, general, administrative and research expenses." },
                new Line { Mnemonic = "IS_OPER_INC", Label = "Operating Income", Description = "Gross profit less operating expenses.", Plus = new[] { "GROSS_PROFIT" }, Minus = new[] { "IS_OPERATING_EXPN" } },
                new Line { Mnemonic = "NET_INCOME", Label = "Net Income", Description = "Operating income after a 25% tax.", Plus = new[] { "IS_OPER_INC" }, Share = 0.75 } } },
            { 2, new[] {
                new Line { Mnemonic = "BS_TOT_ASSET", Label = "Total Assets", Description = "Everything the company owns." },
                new Line { Mnemonic = "BS_TOT_LIAB2", Label = "Total Liabilities", Description = "Everything the company owes." },
                new Line { Mnemonic = "TOTAL_EQUITY", Label = "Total Equity", Description = "Total assets less total liabilities.", Plus = new[] { "BS_TOT_ASSET" }, Minus = new[] { "BS_TOT_LIAB2" } } } },
        };

        public static string Answer(XmlElement call, int port)
        {
            switch (call.LocalName)
            {
                case "GetReportDataV2":
                    return "<GetReportDataV2Response xmlns=\"" + Namespace + "\"><GetReportDataV2Result>" + Report(call) + "</GetReportDataV2Result></GetReportDataV2Response>";
                case "GetReportGenData":
                    return "<GetReportGenDataResponse xmlns=\"" + Namespace + "\"><GetReportGenDataResult>" + GenData(call, port) + "</GetReportGenDataResult></GetReportGenDataResponse>";
                default:
                    throw new InvalidOperationException("Unknown operation " + call.LocalName);
            }
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlNode node = parent.GetElementsByTagName(name, Namespace).Item(0);
            return node == null ? "" : node.InnerText;
        }

        private static string Error(int code, string message)
        {
            return "<Header><ErrorCode>" + code + "</ErrorCode><Message>" + LocalWebServices.Escape(message) + "</Message></Header>";
        }

        /// <summary>The ticker of "IBM US Equity", or null when the text is no security with a market sector.</summary>
        private static string Ticker(string security)
        {
            string[] words = security.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
                return null;
            switch (words[words.Length - 1].ToUpperInvariant())
            {
                case "EQUITY": case "CORP": case "GOVT": case "INDEX": case "PFD": case "MUNI": case "MTGE": case "COMDTY": case "CURNCY": case "M-MKT":
                    return words[0].ToUpperInvariant();
                default:
                    return null;
            }
        }

        private static double Value(string ticker, Line[] template, string mnemonic, string period)
        {
            foreach (Line line in template)
            {
                if (line.Mnemonic != mnemonic)
                    continue;
                if (line.Plus.Length == 0)
                {
                    // A base figure between 100 and 10000 (millions), fixed for the security, field and period.
                    uint hash = 2166136261;
                    foreach (char c in ticker + "|" + mnemonic + "|" + period)
                        hash = (hash ^ c) * 16777619;
                    return 100 + hash % 990000 / 100.0;
                }
                double sum = 0;
                foreach (string part in line.Plus)
                    sum += Value(ticker, template, part, period);
                foreach (string part in line.Minus)
                    sum -= Value(ticker, template, part, period);
                return Math.Round(sum * line.Share, 2);
            }
            throw new ArgumentException("No line " + mnemonic);
        }

        /// <summary>The request's ticker and template, or the error header when either is unknown.</summary>
        private static string Find(XmlElement call, out string ticker, out Line[] template)
        {
            ticker = Ticker(Text(call, "Security"));
            template = null;
            if (ticker == null)
                return Error(101, "Unknown security " + Text(call, "Security"));
            if (!Templates.TryGetValue(int.Parse(Text(call, "TemplateId")), out template))
                return Error(102, "Unknown template " + Text(call, "TemplateId"));
            return null;
        }

        private static string Report(XmlElement call)
        {
            string ticker;
            Line[] template;
            string error = Find(call, out ticker, out template);
            if (error != null)
                return error;
            int perYear;
            switch (Text(call, "Periodicity"))
            {
                case "Annually": perYear = 1; break;
                case "SemiAnnually": perYear = 2; break;
                case "Quarterly": case "CumulativeQuarterly": perYear = 4; break;
                default: return Error(103, "Periodicity " + Text(call, "Periodicity") + " is not reported");
            }
            DateTime begin, end;
            if (!Date(Text(call, "BeginDate"), out begin) || !Date(Text(call, "EndDate"), out end) || end < begin)
                return Error(104, "Invalid date range");

            // Every fiscal period whose end falls in the range; fiscal years end in December.
            List<DateTime> periods = new List<DateTime>();
            for (int year = begin.Year; year <= end.Year; year++)
            {
                for (int i = 1; i <= perYear; i++)
                {
                    DateTime periodEnd = new DateTime(year, 12 / perYear * i, 1).AddMonths(1).AddDays(-1);
                    if (periodEnd >= begin && periodEnd <= end)
                        periods.Add(periodEnd);
                }
            }
            if (Text(call, "DisplayOrder") == "ReverseChronological")
                periods.Reverse();

            StringBuilder body = new StringBuilder("<Header />");
            body.Append("<Report><ReportLayout><CompanyName>" + ticker + " Corp</CompanyName><ColumnHeadings>");
            foreach (DateTime periodEnd in periods)
            {
                body.Append("<ColumnHeading><FiscalYear>" + periodEnd.Year + "</FiscalYear><FiscalPeriod>" + Period(periodEnd, perYear) + "</FiscalPeriod><Text>"
                    + periodEnd.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "</Text><FilingStatus>" + Text(call, "FilingStatus") + "</FilingStatus></ColumnHeading>");
            }
            body.Append("</ColumnHeadings><Rows>");
            for (int row = 0; row < template.Length; row++)
            {
                body.Append("<Row><FieldId>" + (row + 1) + "</FieldId><FieldMnemonic>" + template[row].Mnemonic + "</FieldMnemonic><FieldLabel>" + template[row].Label + "</FieldLabel>");
                foreach (DateTime periodEnd in periods)
                    body.Append("<Cell><Value>" + Value(ticker, template, template[row].Mnemonic, periodEnd.Year + Period(periodEnd, perYear)).ToString("0.00", CultureInfo.InvariantCulture) + "</Value></Cell>");
                body.Append("</Row>");
            }
            body.Append("</Rows></ReportLayout></Report>");
            return body.ToString();
        }

        private static string Period(DateTime periodEnd, int perYear)
        {
            switch (perYear)
            {
                case 1: return "FY";
                case 2: return "S" + (periodEnd.Month / 6);
                default: return "Q" + (periodEnd.Month / 3);
            }
        }

        /// <summary>A date as the API writes it (yyyyMMdd); empty is today.</summary>
        private static bool Date(string text, out DateTime date)
        {
            date = DateTime.Today;
            return text.Length == 0 || DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static string GenData(XmlElement call, int port)
        {
            string ticker;
            Line[] template;
            string error = Find(call, out ticker, out template);
            if (error != null)
                return error;
            int fieldId;
            if (!int.TryParse(Text(call, "FieldId"), out fieldId) || fieldId < 1 || fieldId > template.Length)
                return Error(105, "Unknown field " + Text(call, "FieldId"));
            Line line = template[fieldId - 1];

            StringBuilder body = new StringBuilder("<Header /><ReportGenReply>");
            if (Text(call, "RequestType") == "GetDisplayOptions")
            {
                body.Append("<BaseURL />");
                body.Append("<ResponseText><Text>" + line.Label + ":</Text></ResponseText>");
                body.Append("<ResponseText><Text>" + line.Description + "</Text></ResponseText>");
            }
            else
            {
                // How the value of the asked period is built: one text per part, then the result.
                string period = Text(call, "FiscalYear") + Text(call, "FiscalPeriod");
                body.Append("<BaseURL>http://127.0.0.1:" + port + "/webservices/ard/transparency/" + Text(call, "TemplateId") + "/" + fieldId + "</BaseURL>");
                List<string> parts = new List<string>();
                foreach (string part in line.Plus)
                    parts.Add("+" + part);
                foreach (string part in line.Minus)
                    parts.Add("-" + part);
                if (parts.Count == 0)
                    parts.Add("=" + line.Mnemonic);
                foreach (string part in parts)
                {
                    string mnemonic = part.Substring(1);
                    Line partLine = Array.Find(template, l => l.Mnemonic == mnemonic);
                    body.Append("<ResponseText><Text>" + Value(ticker, template, mnemonic, period).ToString("0.00", CultureInfo.InvariantCulture) + "</Text><FieldLabel>"
                        + partLine.Label + "</FieldLabel><Formula>" + part[0] + (line.Share != 1 ? " x " + line.Share.ToString(CultureInfo.InvariantCulture) : "") + "</Formula></ResponseText>");
                }
            }
            body.Append("</ReportGenReply>");
            return body.ToString();
        }
    }
}
