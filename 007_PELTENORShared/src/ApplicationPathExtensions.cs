using System.IO;
using System;
using System.Security;

namespace PELTENOR.Shared
{
    public static class ApplicationPathExtensions
    {
        /// <summary>
        /// Returns the input unchanged whenever it is empty, invalid, cannot be normalized, or does
        /// not lie under the application's folder, so callers can store the result without
        /// checking.
        /// </summary>
        public static string ToRelativePath(this string path, string applicationPath)
        {
            if (string.IsNullOrEmpty(path) ||
                !path.IsValidFilePath() ||
                !applicationPath.IsValidFilePath())
            {
                return path;
            }

            // applicationPath is treated as a file: its directory is the base, so
            // "C:\App\tool.exe" gives base "C:\App".
            string basePath;
            string fullPath;

            // Normalize base path
            try
            {
                // GetDirectoryName handles file or directory; then normalize to full path
                basePath = Path.GetDirectoryName(Path.GetFullPath(applicationPath))
                           ?? Path.GetPathRoot(applicationPath)
                           ?? string.Empty;

                // Normalize target path: make it absolute if it's relative
                fullPath = Path.IsPathRooted(path)
                    ? Path.GetFullPath(path)
                    : Path.GetFullPath(Path.Combine(basePath, path));
            }
            catch (Exception ex) when (
                ex is ArgumentException ||
                ex is SecurityException ||
                ex is NotSupportedException ||
                ex is PathTooLongException)
            {
                return path;
            }

            // Only produce a relative path if fullPath lives under basePath; the separator keeps
            // a sibling such as "C:\AppData\x" out for base "C:\App".
            if (!fullPath.StartsWith(basePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
            {
                return path;
            }

            try
            {
                // Without the trailing separator Uri treats the last segment as a file and the
                // relative result would climb one level too high.
                Uri fromUri = new Uri(basePath.EndsWith("\\") ? basePath : basePath + "\\");
                Uri toUri = new Uri(fullPath);
                // MakeRelativeUri escapes spaces as %20 and uses '/', so both are undone to get a
                // file system path.
                return Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString().Replace('/', Path.DirectorySeparatorChar));
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// A ':' is allowed only in rooted paths, so "a:b" is rejected while "C:\a" passes.
        /// </summary>
        public static bool IsValidFilePath(this string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            // If it's an absolute path (rooted), it must have a valid drive/alt separator
            // If it's a relative path, ':' is not allowed
            if (path.Contains(":") && !Path.IsPathRooted(path)) return false;

            char[] invalidChars = Path.GetInvalidPathChars();
            return path.IndexOfAny(invalidChars) == -1; // -1 means no invalid chars were found
        }

        /// <summary>
        /// Unlike ToRelativePath this can throw UriFormatException when applicationPath is not an
        /// absolute URI; an absolute path argument replaces the base entirely.
        /// </summary>
        public static string ToAbsolutePath(this string path, string applicationPath)
        {
            if (string.IsNullOrEmpty(applicationPath)) return path;
            if (string.IsNullOrEmpty(path)) return path;

            Uri fromUri = new Uri(applicationPath);
            Uri toUri = new Uri(path, UriKind.RelativeOrAbsolute);
            Uri result = new Uri(fromUri, toUri);
            return result.LocalPath;
        }

        /// <summary>
        /// Touches the ".QWD" file (or ".QWD6") that corresponds to the specified application data file
        /// by updating the "LastWriteTimeUtc" of the ".QWD"/".QWD6" file.
        /// </summary>
        /// <param name="applicationFilePath">The application data file that was updated</param>
        public static void TouchApplicationDataFile(this string applicationFilePath)
        {
            if (string.IsNullOrWhiteSpace(applicationFilePath)) return;

            string extension = string.Empty;
            // Any extension ending in "6" maps to ".QWD6", so "data.ab6" touches "data.QWD6" and
            // "data.ab" touches "data.QWD".
            if (Path.GetExtension(applicationFilePath).EndsWith("6"))
            {
                extension = "6";
            }

            string qwdFilePath = Path.ChangeExtension(applicationFilePath, ".QWD" + extension);
            // A missing companion file is silently skipped; nothing is created.
            if (File.Exists(qwdFilePath))
            {
                File.SetLastWriteTimeUtc(qwdFilePath, DateTime.UtcNow);
            }
        }
    }
}
