/*
 * Writes text to a path, replacing any existing file there.
 */
namespace WorkSpacesClient.Common.Services.Storage
{
    public class FileWorker : IFile
    {
        public void SaveFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }
    }
}
