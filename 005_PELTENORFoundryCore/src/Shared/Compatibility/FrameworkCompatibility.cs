using System.Collections.Concurrent;

/// <summary>
/// Members of newer .NET that .NET Framework 4.8 lacks and Polyfill does not supply.
/// </summary>
internal static class FrameworkCompatibility
{
    extension(Task task)
    {
        public bool IsCompletedSuccessfully => task.Status == TaskStatus.RanToCompletion;
    }

    /// <summary>
    /// Removes the key only while it still maps to the given value.
    /// </summary>
    public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary,
        KeyValuePair<TKey, TValue> item) where TKey : notnull =>
        ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Remove(item);
}
