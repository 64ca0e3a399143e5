using WorkSpacesClient.Common.Services.Storage;
using Xunit;

namespace WorkSpacesClient.Tests.Infrastructure
{
    public class FileStorageProviderTests
    {
        public class Settings
        {
            public string Name { get; set; }
            public List<int> Values { get; set; }
        }

        [Fact]
        public async Task SavedEntityIsLoadedBackAndAMissingFileGivesNull()
        {
            using var device = new TestDevice();
            var provider = new FileStorageProvider<Settings>(device);

            Assert.Null(await provider.LoadAsync());

            await provider.SaveAsync(new Settings { Name = "first", Values = new List<int> { 1, 2 } });
            var loaded = await new FileStorageProvider<Settings>(device).LoadAsync();

            Assert.Equal("first", loaded.Name);
            Assert.Equal(new[] { 1, 2 }, loaded.Values);
            Assert.True(File.Exists(Path.Combine(device.AppDataFolder, "Settings.json")));
        }
    }
}
