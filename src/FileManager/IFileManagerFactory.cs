/*
 * Creates a file manager for a named bucket, with an optional region.
 */
namespace Dalrobex.Components.FileManager
{
    public interface IFileManagerFactory
    {
        IFileManager Create(string bucketName, string region = null);
    }
}
