namespace WorkSpacesClient.Common.Services.Storage
{
    public interface IPersistenceProvider<T> where T : class
    {
        /// <summary>The saved entity, or null when none was saved.</summary>
        Task<T> LoadAsync();

        Task SaveAsync(T entity);
    }
}
