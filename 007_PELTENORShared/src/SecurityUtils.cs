using System;

namespace PELTENOR.Shared
{
    /// <summary>
    /// Provides utility methods for handling user identity and security-related operations,
    /// including generation of machine-qualified usernames.
    /// </summary>
    public static class SecurityUtils
    {
        /// <summary>
        /// Returns a fully qualified username in the format {MachineName}\{UserName}.
        /// </summary>
        /// <param name="machineName">Optional machine name. Defaults to local machine if not provided.</param>
        /// <param name="userName">Optional username. Defaults to current user if not provided.</param>
        /// <returns>
        /// A string representing the machine-qualified username, e.g. "PC01\\Admin".
        /// </returns>
        public static string GetQualifiedUserName(string machineName = null, string userName = null)
        {
            // Blank arguments, whitespace included, fall back to the local machine and current
            // user, so the result always has both parts.
            machineName = string.IsNullOrWhiteSpace(machineName) ? Environment.MachineName : machineName;
            userName    = string.IsNullOrWhiteSpace(userName)    ? Environment.UserName    : userName;

            // Neither part is checked for a backslash, so a value already containing one yields an
            // extra segment.
            return machineName + "\\" + userName;
        }
    }
}
