/*
 * Saving string content as a file at a given path.
 */
namespace WorkSpacesClient.Common.Services.Storage
{
    public interface IFile
    {
        void SaveFile(string path, string content);
    }
}
