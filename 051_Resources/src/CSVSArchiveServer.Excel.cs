using Resources.Drivers;

namespace Resources
{
    public partial class CSVSArchiveServer
    {
        /// <summary>The header layout chosen for Excel-friendly output (separator, columns and table layout).</summary>
        public FileManager.HeaderFormats ExcelHeaderFormat { get; set; }
    }
}
