using System.IO;
using System;
using System.Security;

namespace PELTENOR.Shared
{
    public static class PathUtils
    {
        /// <summary>
        /// Returns false rather than throwing when either the temp path or filePath cannot be
        /// resolved.
        /// </summary>
        public static bool IsFileInTempFolder(string filePath)
        {
            if (!TryGetFullPath(Path.GetTempPath(), out string tempFullPath))
                return false;

            if (!TryGetFullPath(filePath, out string fileFullPath))
                return false;

            // Ensure tempFullPath ends with exactly one directory separator
            if (!tempFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                tempFullPath += Path.DirectorySeparatorChar;

            // Comparison ignores case, matching Windows path behaviour.
            return fileFullPath.StartsWith(tempFullPath, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Attempts to safely resolve an input path to its full path.
        /// </summary>
        /// <param name="inputPath">The raw input path string.</param>
        /// <param name="fullPath">The resolved full path if successful; otherwise null.</param>
        /// <returns>True if the path is valid and resolvable; otherwise false.</returns>
        public static bool TryGetFullPath(string inputPath, out string fullPath)
        {
            // fullPath is null on every false return.
            fullPath = null;

            if (string.IsNullOrWhiteSpace(inputPath))
                return false;

            // Avoid characters that are almost certainly invalid contents
            if (inputPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;

            try
            {
                fullPath = Path.GetFullPath(inputPath);
                return true;
            }
            catch (ArgumentException)
            {
                // Invalid path characters or illegal format
                return false;
            }
            catch (NotSupportedException)
            {
                // Path format not supported on this platform/context
                return false;
            }
            catch (PathTooLongException)
            {
                // Exceeds OS/file system path limits
                return false;
            }
            catch (SecurityException)
            {
                // Not allowed to know/unknown path characteristics
                return false;
            }
        }

        /// <summary>
        /// Only the drive type of the root is checked; a local drive never counts as network, and
        /// any DriveInfo failure yields false.
        /// </summary>
        public static bool IsNetworkPath(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
                return false;

            // UNC paths
            if (fullPath.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
                return true;

            // Mapped network drives
            try
            {
                var root = Path.GetPathRoot(fullPath);
                if (!string.IsNullOrWhiteSpace(root))
                {
                    var drive = new DriveInfo(root);
                    if (drive.DriveType == DriveType.Network)
                        return true;
                }
            }
            catch
            {
                // Ignore drive detection failures
            }

            return false;
        }
    }
}
