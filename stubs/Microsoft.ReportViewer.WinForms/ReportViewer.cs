// A stand-in for Microsoft's report viewer, which no registry here serves; a report renderer is
// not rebuilt. RefreshReport shows the report's path and each data source's rows as plain text.
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private readonly TextBox texto = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public ReportViewer()
        {
            LocalReport = new LocalReport();
            Controls.Add(texto);
        }

        public LocalReport LocalReport { get; private set; }

        public void RefreshReport()
        {
            StringBuilder relatorio = new StringBuilder();
            relatorio.AppendLine(LocalReport.ReportPath);
            foreach (ReportDataSource fonte in LocalReport.DataSources)
            {
                relatorio.AppendLine();
                relatorio.AppendLine(fonte.Name);
                foreach (object linha in (IEnumerable)fonte.Value)
                {
                    relatorio.AppendLine(string.Join("; ", linha.GetType().GetProperties()
                        .Where(c => c.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(c.PropertyType))
                        .Select(c => c.Name + ": " + c.GetValue(linha, null))));
                }
            }
            texto.Text = relatorio.ToString();
        }
    }
}
