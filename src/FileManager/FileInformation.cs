/*
 * Pairs a file name with its FileType.
 */
namespace Dalrobex.Components.FileManager
{
    public class FileInformation
    {
        public string Name { get; set; }
        public FileType Type { get; set; }
    }
}
