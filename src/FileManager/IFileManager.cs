/*
 * Abstracts a file store addressed by string paths. Paths are built from folder names joined with
 * Delimiter, and the store can check existence, read, write, move, rename and delete files and
 * folders, and list children. Everything except path assembly, Delimiter and the health check is
 * asynchronous.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dalrobex.Components.FileManager
{
    /// <summary>
    /// Selects which entries a rename or listing targets; Both covers files and directories
    /// together.
    /// </summary>
    public enum FileType
    {
        File,
        Directory,
        Both
    }

    public interface IFileManager
    {
        (bool ServiceHealth, string ErrorMessage) CheckServiceHealth();

        string Delimiter { get; }

        string AssembleDirectoryPath(params string[] folders);

        string AssembleFilePath(string fileName, params string[] folders);

        Task DeleteFileAsync(string path);

        Task DeleteFolderAsync(string path);

        Task<Stream> GetStreamFromFileAsync(string path);

        Task<bool> VerifyFileExistsAsync(string path);

        Task<bool> VerifyDirectoryExistsAsync(string path);

        Task<long> GetContentLengthAsync(string path);

        Task CreateDirectoryAsync(string path);

        /// <summary>
        /// The type argument tells the implementation whether path names a file, a directory, or
        /// either.
        /// </summary>
        Task RenameAsync(string path, string newName, FileType type);

        Task MoveDirectoryAsync(string source, string destination);

        Task MoveFileAsync(string source, string destination);

        Task SaveFileContentAsync(string path, Stream content);

        /// <summary>
        /// The name says String, but the method returns a nullable DateTime.
        /// </summary>
        Task<System.DateTime?> GetLastModifiedTimeStringAsync(string path);

        Task<List<FileInformation>> GetChildFileNamesAsync(string path, FileType type);
    }
}
