/*
 * Swaps the main window's content to a new screen. It resolves the presenter and view model from
 * the container, finds and creates the mapped view, and links view model and presenter both ways.
 * It then publishes the navigation and starts the presenter's use case once the view loads. Only
 * one presenter is current at a time, and the one it replaces is disposed after the new screen is
 * in place.
 */
using System;
using System.Windows;
using Autofac;
using WorkSpacesClient.Common.Events;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure;

public class NavigationService : INavigationService
{
    private readonly ILifetimeScope               _lifetimeScope;
    private readonly IMainWindow                  _mainWindow;
    private readonly ViewToViewModelMapper        _viewToViewModelMapper;
    private readonly NavigatingEvent              _navigatingEvent;
    /// <summary>
    /// Presenter of the screen now shown; null until the first navigation.
    /// </summary>
    private          PresenterBase                _currentPresenter;

    public NavigationService(ILifetimeScope lifetimeScope, IMainWindow mainWindow,
                             ViewToViewModelMapper viewToViewModelMapper, NavigatingEvent navigatingEvent)
    {
        _lifetimeScope         = lifetimeScope;
        _mainWindow            = mainWindow;
        _viewToViewModelMapper = viewToViewModelMapper;
        _navigatingEvent       = navigatingEvent;
    }

    public void NavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>()
        where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
        where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
        where TPresenterInput : class, IPresenterInputBase
        where TPresenterOutput : class, IPresenterOutputBase
    {
        this.InternalNavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(null);
    }

    public void NavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(
        Action<TViewModel, TPresenter> action)
        where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
        where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
        where TPresenterInput : class, IPresenterInputBase
        where TPresenterOutput : class, IPresenterOutputBase
    {
        this.InternalNavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(action);
    }

    private void InternalNavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(
        Action<TViewModel, TPresenter> action)
        where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
        where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
        where TPresenterInput : class, IPresenterInputBase
        where TPresenterOutput : class, IPresenterOutputBase
    {
        var presenter       = _lifetimeScope.Resolve<TPresenter>();
        // Captured before any change, so it can be disposed at the end once the new screen is up.
        var previousPresenter = _currentPresenter;

        var viewModelType = typeof(TViewModel);
        var viewType      = _viewToViewModelMapper.GetPageTypeForViewModel(viewModelType);
        if (viewType == null)
        {
            throw new Exception($"Mapping type for {viewModelType} is not a usercontrol");
        }

        // For example, ReconnectPresenter gives the automation id ReconnectFrame; every occurrence
        // of Presenter in the name is removed.
        var automationName = typeof(TPresenter).Name.Replace("Presenter", "") + "Frame";

        // The mapped view type needs a public parameterless constructor and must derive from
        // UserControl; otherwise the cast yields null and setting DataContext throws.
        var view = Activator.CreateInstance(viewType) as System.Windows.Controls.UserControl;

        var viewModel = _lifetimeScope.Resolve<TViewModel>();
        view.DataContext = viewModel;
        view.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, automationName);

        _mainWindow.SetContent(view);
        viewModel.SetPresenter(presenter);
        // Both links exist before BeginUseCase runs, so the presenter can push output to the view
        // model as soon as it starts.
        presenter.SetInput(viewModel);
        Log.Info( $"Navigating to Use Case {presenter.GetType()}");
        _navigatingEvent.PublishNavigatingTo(presenter.GetType());
        _currentPresenter = presenter;
        // The caller's action runs after the wiring but before the view loads, so it can configure
        // the view model or presenter ahead of BeginUseCase.
        action?.Invoke(viewModel, presenter);
        // The use case starts from Loaded, raised once the view sits in the window's loaded visual
        // tree, and runs again each time Loaded is raised. ConfigureAwait(true) resumes on the UI
        // context.
        view.Loaded += async (sender, args) =>
        {
            try
            {
                await presenter.BeginUseCase().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                Log.Error($"Fatal Error caught in {GetType()} - BeginUseCase of Presenter {GetType()} . {e}");
                throw;
            }
        };

        previousPresenter?.Dispose();
    }
}
