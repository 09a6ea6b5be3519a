/*
 * Mutable record of one File table row: flags plus name string and hash blob tokens.
 */
namespace Seltavex.Metadata
{
    public class FileRow
    {
        public FileToken RowToken { get; set; }
        public FileAttributes Flags { get; set; }
        public StringToken Name { get; set; }
        public BlobToken HashValue { get; set; }
    }
}
