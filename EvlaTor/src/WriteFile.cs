using System.IO;

namespace EvlaTor
{
    /// <summary>
    /// Writes output files to Drive + Dir + fileName. Parts are joined by plain concatenation, so
    /// each must carry its own separators, as InitSettings says.
    /// </summary>
    public class WriteFile
    {
        public string Drive { get; set; }
        public string Dir { get; set; }
        public string ArchiveDirectory { get; set; }

        /// <summary>
        /// Writes the file anew and keeps a copy under Drive + ArchiveDirectory.
        /// </summary>
        public void WriteToFile(string text, string fileName)
        {
            File.WriteAllText(Drive + Dir + fileName, text);
            File.WriteAllText(Drive + ArchiveDirectory + fileName, text);
        }

        public void AppendToFile(string text, string fileName)
        {
            File.AppendAllText(Drive + Dir + fileName, text);
        }
    }
}
