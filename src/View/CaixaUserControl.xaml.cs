using Coletor.Base;
using System.Windows.Controls;

namespace Coletor.View
{
    /// <summary>
    /// Interaction logic for CaixaUserControl.xaml
    /// </summary>
    public partial class CaixaUserControl : UserControl
    {
        /// <summary>
        /// Hosts a DataGrid of box items.
        /// </summary>
        public CaixaUserControl()
        {
            InitializeComponent();
        }
    }
}
