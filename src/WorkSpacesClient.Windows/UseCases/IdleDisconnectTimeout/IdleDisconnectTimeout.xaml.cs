/*
 * Code-behind for the idle-disconnect warning control; it creates its own view model, binds it as
 * the DataContext and disposes it along with the control.
 */
using System;
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.IdleDisconnectTimeout
{
    public partial class IdleDisconnectTimeout : UserControl, IDisposable
    {
        private readonly IdleDisconnectTimeoutViewModel viewModel;
        private bool _disposed;

        public IdleDisconnectTimeout()
        {
            InitializeComponent();

            viewModel = new IdleDisconnectTimeoutViewModel();
            DataContext = viewModel;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls harmless, and the view model is released only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    viewModel?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
