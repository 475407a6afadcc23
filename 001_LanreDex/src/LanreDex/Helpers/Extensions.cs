/*
 * Dictionary add-if-absent helpers and a helper that reads a stream into a byte array.
 */
using System.Collections.Generic;
using System.IO;

namespace LanreDex.Helpers
{
    public static class Extensions
    {
        public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // An existing key is left untouched and false is returned, so the first value added
            // wins.
            if (dictionary.ContainsKey(key))
            {
                return false;
            }

            dictionary.Add(key, value);

            return true;
        }

        public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> value)
        {
            return TryAdd(dictionary, value.Key, value.Value);
        }

        public static byte[] ToByteArray(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Copies from the stream's current position to its end. Only the in-memory buffer
                // is disposed; the source stream stays open.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
