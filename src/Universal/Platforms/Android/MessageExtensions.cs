/*
 * Treats a data value as a flag: true only when the key exists and its trimmed value is "y" or
 * "Y".
 */
using System;
using Firebase.Messaging;
using Java.Interop;

namespace Universal.Platforms.Android;

internal static class MessageExtensions
{
    public static bool GetDataAsBool(this RemoteMessage message, string key)
    {
        return message.Data.TryGetValue(key, out var value) && value.ToUpper().Trim() == "Y";
    }
}
