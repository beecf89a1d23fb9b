/*
 * Sends internal log messages to a static FileLog, dropping those whose type is above the
 * configured level and stamping the rest with the local time.
 */
namespace SolriTia.Logger.Service
{
    using SolriTia.Logger.SDK;
    using System;

    static class InternalLog
    {
        static FileLog internalLog = null;
        static FileLogConfiguration config = null;

        public static void TraceLog(MessageType type, string strSource, string strMsg)
        {
            // While config is null, every message passes this filter.
            if (config != null && type > config.Level)
            {
                return;
            }

            internalLog.TraceLog(strSource, strMsg, type, 0, (DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
        }

        public static void Release()
        {
            internalLog.Release();
        }

    }


}
