// Stand-in for HP.SSF.Common.FileNameValidator, a path check of an outside support framework that
// can't be had here.
using System;
using System.IO;

namespace HP.SSF.Common
{
    /// <summary>
    /// Checks paths before a file is started.
    /// </summary>
    public static class FileNameValidator
    {
        /// <summary>
        /// True for a rooted path whose file name is not empty and holds no invalid file-name character.
        /// </summary>
        public static bool IsValidFileFormat(string path)
        {
            try
            {
                var fileName = Path.GetFileName(path);
                return Path.IsPathRooted(path) && fileName.Length > 0
                    && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
