/*
 * Shows a report window listing the items of the view model's package whose excess quantity is
 * above zero. The view model lives in the BaseWindow created by the constructor, so a caller must
 * assign viewModel after construction and before the report viewer loads. The viewer's Load
 * handler then builds the two report data sources once and renders the local report definition.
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
    /// Interaction logic for PackingList.xaml
    /// </summary>
    public partial class PackingList : Window
    {
        public BaseWindow Win { get; set; }
        /// <summary>
        /// Guards the Load handler so the data sources are added and the report refreshed only
        /// once.
        /// </summary>
        private bool _isReportViewerLoaded = false;

        public Coletor.MV.PacoteViewModel viewModel
        {
            // An explicit cast, so it throws if Win.viewModel holds a different view model type.
            get { return (Coletor.MV.PacoteViewModel)Win.viewModel; }
            set { Win.viewModel = value; }
        }

        public PackingList()
        {
            InitializeComponent();
            this.Title = "Packing list";
            Win = new BaseWindow();
            this.rpvPackingList.Load += new EventHandler(ReportViewer_Load);

        }

        void ReportViewer_Load(object sender, EventArgs e)
        {
            if (!_isReportViewerLoaded)
            {
                // The single package is wrapped in a one-element list because ReportDataSource
                // takes a collection; the names "PedidoDS" and "PedidoItens" must match the
                // dataset names in the report definition.
                List<PedidoModel> pedido = new List<PedidoModel>();
                pedido.Add(viewModel.Pacote);

                ReportDataSource pedidoDS = new ReportDataSource("PedidoDS", pedido);
                // Items with excess 0, 2 and 1 give two rows.
                ReportDataSource itensDS = new ReportDataSource("PedidoItens", viewModel.Pacote.Itens.Where(c => c.QtdeExcesso > 0).ToList());

                this.rpvPackingList.LocalReport.DataSources.Add(pedidoDS);
                this.rpvPackingList.LocalReport.DataSources.Add(itensDS);
                // A relative path, so it resolves against the process working directory.
                this.rpvPackingList.LocalReport.ReportPath = "../Relatorios/PackingList.rdlc";

                this.rpvPackingList.RefreshReport();


                _isReportViewerLoaded = true;
            }
        }
    }
}
