/*
 * Saves one object of type T as indented JSON in a file named after the type, inside the device's
 * app data folder, and loads it back. A static semaphore lets only one load or save run at a time.
 * Because it is static in a generic class, it is shared by all providers of the same T.
 */
using Newtonsoft.Json;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.Services.Storage
{
    /// <summary>Keeps one entity as a JSON file, named after its type, in the app data folder.</summary>
    public class FileStorageProvider<T> : IPersistenceProvider<T> where T : class
    {
        private static readonly SemaphoreSlim FileLock = new SemaphoreSlim(1, 1);
        private readonly string _filePath;

        public FileStorageProvider(IDevice device)
        {
            // For a T named Settings, the file is Settings.json in that folder.
            _filePath = Path.Combine(device.AppDataFolder, typeof(T).Name + ".json");
        }

        public async Task<T> LoadAsync()
        {
            await FileLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!File.Exists(_filePath))
                {
                    return null;
                }
                var json = await File.ReadAllTextAsync(_filePath).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException ex)
            {
                Log.Error("Could not read {0}: {1}", _filePath, ex.Message);
                return null;
            }
            finally
            {
                FileLock.Release();
            }
        }

        public async Task SaveAsync(T entity)
        {
            await FileLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Creates the folder first, so the first save does not fail on a missing
                // directory.
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                await File.WriteAllTextAsync(_filePath, JsonConvert.SerializeObject(entity, Formatting.Indented)).ConfigureAwait(false);
            }
            finally
            {
                FileLock.Release();
            }
        }
    }
}
