using System;
using System.ComponentModel;
using System.Windows;
using Coletor.MV;

namespace Coletor.Base
{
    /// <summary>
    /// Holds a window's view model and runs its work in the background, so the screen stays
    /// responsive while the server answers.
    /// </summary>
    public class BaseWindow
    {
        public ViewModelBase viewModel { get; set; }

        /// <summary>
        /// Runs inicio on the calling UI thread and metodo in the background while Executing is
        /// set; back on the UI thread it shows the innermost message of what metodo threw and runs
        /// fim.
        /// </summary>
        public void AssincronoMetodo(Action inicio, Action metodo, Action fim = null)
        {
            inicio();
            viewModel.Executing = true;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => metodo();
            worker.RunWorkerCompleted += (sender, e) =>
            {
                viewModel.Executing = false;
                if (e.Error != null)
                {
                    Exception ex = e.Error;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    MessageBox.Show(ex.Message, "Erro", MessageBoxButton.OK);
                }
                if (fim != null)
                    fim();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs inicio and then metodo in the background, leaving Executing alone.
        /// </summary>
        public void AssincronoMetodoSemLoad(Action inicio, Action metodo)
        {
            inicio();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => metodo();
            worker.RunWorkerAsync();
        }
    }
}
