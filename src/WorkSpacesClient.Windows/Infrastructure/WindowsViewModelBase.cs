/*
 * Base for Windows view models: observable properties, a presenter reference that
 * NavigationService sets, and one-shot disposal that clears that reference.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Windows.Infrastructure;

public class WindowsViewModelBase<TPresenterInput> : ObservableObject, IPresenterOutputBase, IDisposable where TPresenterInput : class
{
    protected TPresenterInput Presenter;

    private bool disposedValue;

    public virtual void SetPresenter(TPresenterInput input)
    {
        Presenter = input;
    }

    /// <summary>
    /// Returns true by default; subclasses may override it to answer false.
    /// </summary>
    public virtual bool WindowShouldClose()
    {
        return true;
    }

    public virtual void OnDispose()
    {
        if (Presenter != null)
        {
            Presenter = null;
        }
    }

    /// <inheritdoc />
    protected virtual void Dispose(bool disposing)
    {
        // disposedValue turns repeat Dispose calls into no-ops, so OnDispose runs at most once.
        if (!disposedValue)
        {
            if (disposing)
            {
                OnDispose();
            }

            disposedValue = true;
        }
    }


    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
