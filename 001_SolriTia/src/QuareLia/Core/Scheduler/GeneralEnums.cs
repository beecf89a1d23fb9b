/*
 * Groups scheduler enums: timer kinds, including a non-removable one-shot, and whether a lock
 * permits recursive acquisition.
 */
using System;

namespace QuareLia.Core.Scheduler
{
    class GeneralEnums
    {
        [Serializable]
        [Flags]
        internal enum TimerType
        {
            Once = 0,
            Repetitive = 1,
            OnceNotRemovable = 2
        }
        internal enum LockRecursionPolicy
        {
            NoRecursion,
            SupportsRecursion
        }
    }
}
