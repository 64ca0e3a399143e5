/*
 * A presenter gets its output through SetInput, may run work in BeginUseCase, and drops the output
 * on Dispose; the non-generic base gives all presenters a common disposable type.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public abstract class PresenterBase : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public abstract class PresenterBase<TPresenterOutput> : PresenterBase
        where TPresenterOutput : class, IPresenterOutputBase
    {
        protected TPresenterOutput Output { get; private set; }

        /// <summary>
        /// Stores the given object as Output; overrides should call the base so Output is set.
        /// </summary>
        public virtual void SetInput(TPresenterOutput output)
        {
            Output = output;
        }

        public virtual Task BeginUseCase()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// After Dispose, Output is null until SetInput is called again.
        /// </summary>
        public override void Dispose()
        {
            Output = null;
        }
    }
}
