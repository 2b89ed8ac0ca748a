using System.Collections.Generic;

namespace CynoLix
{
    /// <summary>
    /// bin\UpdateFiles\Update.json: the files to recopy after an update, with paths relative to
    /// the install folder.
    /// </summary>
    public class UpdateFileData
    {
        public List<FileProperties> FileList { get; set; }
    }

    public class FileProperties
    {
        public string FileName { get; set; }

        public string SourceFilePath { get; set; }

        public string DestFilePath { get; set; }

        public string Md5Value { get; set; }
    }
}
