// Stand-in for HP.SSF.Common.FileNameValidator, a path check of an outside support framework that
// can't be had here.
using System.IO;

namespace HP.SSF.Common
{
    /// <summary>
    /// Checks paths before a file is started.
    /// </summary>
    public static class FileNameValidator
    {
        /// <summary>
        /// True for a rooted path whose file name holds no invalid file-name character.
        /// </summary>
        public static bool IsValidFileFormat(string path)
        {
            return Path.IsPathRooted(path) && Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
