/*
 * Shows a report window with the package's items that still have a remaining quantity above zero,
 * sorted by Codigo. The caller assigns viewModel after construction, since the getter reads it
 * back from the BaseWindow created here. The viewer's Load handler builds the header and item data
 * sources once, points the viewer at the remaining-items report definition and refreshes it.
 */
using Coletor.Base;
using Coletor.MV;
using Microsoft.Reporting.WinForms;
using Proxy;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Coruja.Model;
using System;

namespace Coletor.View
{
    /// <summary>
    /// Interaction logic for PackingListRestante.xaml
    /// </summary>
    public partial class PackingListRestante : Window
    {
        public BaseWindow Win { get; set; }
        /// <summary>
        /// Keeps the data sources from being added twice if the viewer raises Load again.
        /// </summary>
        private bool _isReportViewerLoaded = false;

        public Coletor.MV.PacoteViewModel viewModel
        {
            // Explicit cast, so a view model of another type in Win throws here.
            get { return (Coletor.MV.PacoteViewModel)Win.viewModel; }
            set { Win.viewModel = value; }
        }

        public PackingListRestante()
        {
            Win = new BaseWindow();
            InitializeComponent();
            this.Title = "Itens faltantes";
            this.rpvPackingList.Load += new EventHandler(ReportViewer_Load);
        }

        void ReportViewer_Load(object sender, EventArgs e)
        {
            if (!_isReportViewerLoaded)
            {
                // The header data source needs a collection, hence a list holding just the one
                // package.
                List<PedidoModel> pacote = new List<PedidoModel>();
                pacote.Add(viewModel.Pacote);

                ReportDataSource pacoteDS = new ReportDataSource("PedidoDS", pacote);
                // Sorting happens before filtering, so the report rows come out in Codigo order;
                // items with remaining 0 are dropped, so remaining 3, 0 and 1 yield two rows.
                ReportDataSource itensDS = new ReportDataSource("PedidoItens", viewModel.Pacote.Itens.OrderBy(c => c.Codigo).Where(c => c.QtdeRestante > 0).ToList());

                this.rpvPackingList.LocalReport.DataSources.Add(pacoteDS);
                this.rpvPackingList.LocalReport.DataSources.Add(itensDS);
                // Relative to the working directory, like the packing list report path.
                this.rpvPackingList.LocalReport.ReportPath = "../Relatorios/PackingListRestante.rdlc";

                this.rpvPackingList.RefreshReport();


                _isReportViewerLoaded = true;
            }
        }
    }
}
