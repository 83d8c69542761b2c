using System;
using System.IO;

namespace Common.view
{
    public static class ViewServices
    {
        /// <summary>
        /// A path in the user's documents folder named after the prefix and the current time,
        /// e.g. "2026-12-14_10-30-05.json"; a number is added when that file exists already.
        /// </summary>
        public static string getRecordingFile(string prefix, string extension)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string name = prefix + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            string path = Path.Combine(folder, name + "." + extension);
            for (int i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, name + "_" + i + "." + extension);
            }
            return path;
        }

        /// <summary>
        /// Creates the file, or replaces it, with the given text.
        /// </summary>
        public static void startupFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
