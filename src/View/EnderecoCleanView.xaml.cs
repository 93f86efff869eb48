/*
 * Shows a list of address items and records the user's answer in the view model's Cleaned flag,
 * which one button sets to true and the other to false, before closing. Closing the window any
 * other way leaves Cleaned as it was.
 */
using System.Windows;
using System.Windows.Threading;
using Coletor.Base;
using Coletor.MV;

namespace Coletor.View
{
    public partial class EnderecoCleanView
    {
        public BaseWindow Win { get; set; }

        public EnderecoCleanViewModel viewModel
        {
            get
            {
                return (EnderecoCleanViewModel)Win.viewModel;
            }
            set
            {
                Win.viewModel = value;
            }
        }

        public EnderecoCleanView()
        {
            Win = new BaseWindow();
            InitializeComponent();
            viewModel = new EnderecoCleanViewModel();
            DataContext = viewModel;
        }

        public void alterDisplayMember()
        {
            // Filled here, since the caller sets Itens and Tipo after the window is built.
            cbxItens.ItemsSource = viewModel.ItensEnderecos;
            // Items of the reference type show their DescricaoReferencia text, and all other items
            // show DescricaoSKU.
            if (viewModel.isReferencia())
            {
                cbxItens.DisplayMemberPath = "DescricaoReferencia";
            }
            else
            {
                cbxItens.DisplayMemberPath = "DescricaoSKU";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Cleaned = true;
            this.Close();
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            viewModel.Cleaned = false;
            this.Close();
        }
    }

}
