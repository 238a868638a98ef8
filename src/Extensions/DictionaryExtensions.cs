/*
 * Lookup helpers that fall back to a caller-supplied default, plus two in-place dictionary
 * operations that work through a reference to the stored value. The generic lookup returns the
 * default both when the key is missing and when its value is null. The ViewData and TempData
 * overloads also try Convert.ChangeType and return the default if it throws. GetOrAdd and
 * TryUpdate each do a single lookup through CollectionsMarshal, then read or write the slot
 * through the returned ref.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Application.Common.Extensions;

public static class DictionaryExtensions
{
    /// <summary>
    /// A stored null is treated like a missing key, so the default comes back in both cases.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue) =>
        dict.TryGetValue(key, out var value) ? value ?? defaultValue : defaultValue;

    public static TValue GetValueOrDefault<TValue>(this ViewDataDictionary viewData, string key, TValue defaultValue)
    {
        if (viewData.TryGetValue(key, out var value))
        {
            if (value is TValue typedValue)
            {
                return typedValue;
            }
            
            // Try type conversion
            try
            {
                // Example: a stored string "42" read as int becomes 42. An unparsable string, or a
                // value that is not IConvertible, throws and lands in the catch.
                return (TValue)Convert.ChangeType(value, typeof(TValue)) ?? defaultValue;
            }
            catch 
            {
                // Conversion failed, return default
                return defaultValue;
            }
        }
        
        return defaultValue;
    }

    public static TValue GetValueOrDefault<TValue>(this ITempDataDictionary tempData, string key, TValue defaultValue)
    {
        if (tempData.TryGetValue(key, out var value))
        {
            if (value is TValue typedValue)
            {
                return typedValue;
            }
            
            // Try type conversion
            try
            {
                return (TValue)Convert.ChangeType(value, typeof(TValue)) ?? defaultValue;
            }
            catch 
            {
                // Conversion failed, return default
                return defaultValue;
            }
        }
        
        return defaultValue;
    }

    /// <remarks>
    /// This will insert the pair if the key does not exist.
    /// </remarks>
    public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
        where TKey : notnull
    {
        // Adds the key with default(TValue) when it is absent and returns a ref to its slot. The
        // dictionary must not be modified between this call and the write below, or the ref no
        // longer points at the entry.
        ref var refValue = ref CollectionsMarshal.GetValueRefOrAddDefault(dict, key, out var keyExists);

        if (keyExists)
        {
            return refValue;
        }

        // Writing through the ref replaces the placeholder default with the supplied value.
        refValue = value;

        return value;
    }

    public static bool TryUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value) where TKey : notnull
    {
        // Yields a null ref when the key is absent, so unlike GetOrAdd this never adds the key.
        ref var refValue = ref CollectionsMarshal.GetValueRefOrNullRef(dict, key);

        if (Unsafe.IsNullRef(ref refValue))
        {
            return false;
        }

        refValue = value;

        return true;
    }
}
