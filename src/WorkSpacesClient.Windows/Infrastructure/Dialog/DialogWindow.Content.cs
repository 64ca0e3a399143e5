namespace WorkSpacesClient.Windows.Infrastructure.Dialog
{
    public partial class DialogWindow
    {
        /// <summary>Shows the view mapped to the view model, with the view model's title and close rule.</summary>
        public void SetContentControl<TPresenterInput>(DialogViewModelBase<TPresenterInput> viewModel)
            where TPresenterInput : class
        {
            // The mapper throws KeyNotFoundException for an unmapped view model type. The mapped
            // view needs a public parameterless constructor and must derive from FrameworkElement,
            // or the cast throws.
            var viewType = new ViewToViewModelMapper().GetPageTypeForViewModel(viewModel.GetType());
            var view = (System.Windows.FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = viewModel;
            DataContext = viewModel;
            MainFrame.Content = view;
            SetTitle(viewModel.DialogTitle);
            SetWindowShouldCloseCallBack(viewModel.WindowShouldClose);
        }
    }
}
