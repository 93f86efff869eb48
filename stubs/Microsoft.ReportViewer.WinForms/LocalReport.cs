// Part of the stand-in for Microsoft's report viewer (see ReportViewer.cs).
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        public LocalReport()
        {
            DataSources = new List<ReportDataSource>();
        }

        public List<ReportDataSource> DataSources { get; private set; }
        public string ReportPath { get; set; }
    }
}
