/*
 * Holds message texts for lock recursion and mismatched-lock exceptions, and a helper that writes
 * a caught exception to the error trace log and returns its message for the caller to reuse.
 */
using System;
using SolriTia.Logger.SDK;

namespace QuareLia.Core.Scheduler
{
    internal class CommonFunctions
    {
        /// <summary>
        /// Each text is the constant name's suffix split into words, e.g. RecursiveReadNotAllowed
        /// gives "Recursive Read Not Allowed".
        /// </summary>
        public const string LockRecursionException_WriteAfterReadNotAllowed = "Write After Read Not Allowed";
        public const string LockRecursionException_RecursiveUpgradeNotAllowed = "Recursive Upgrade Not Allowed";
        public const string LockRecursionException_UpgradeAfterWriteNotAllowed = "Upgrade After Write Not Allowed";
        public const string LockRecursionException_UpgradeAfterReadNotAllowed = "Upgrade After Read Not Allowed";

        public const string SynchronizationLockException_MisMatchedWrite = "Mis Matched Write";

        public const string LockRecursionException_ReadAfterWriteNotAllowed = "Read After Write Not Allowed";
        public const string LockRecursionException_RecursiveReadNotAllowed = "Recursive Read Not Allowed";

        public const string SynchronizationLockException_MisMatchedUpgrade = "Mis Matched Upgrade";

        public const string LockRecursionException_RecursiveWriteNotAllowed = "Recursive Write Not Allowed";

        public const string SynchronizationLockException_MisMatchedRead = "Mis Matched Read";
        
        public const string SynchronizationLockException_IncorrectDispose = "Incorrect Dispose";

        /// <summary>
        /// Logs under the source "Class_Method", e.g. "Timer" and "Start" give "Timer_Start", then
        /// returns the message unchanged; a null exception throws before anything is logged.
        /// </summary>
        public static string GetExceptionMessage(Exception exException, string strClassName, string strMethodName)
        {
            IOLog.TraceLog(strClassName + "_" + strMethodName,
                "Error on executing the method: " + exException.Message, MessageType.Error);
            return exException.Message;
        }
    }
}
