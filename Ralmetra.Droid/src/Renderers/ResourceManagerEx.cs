/*
 * Maps a title to an integer constant by dropping its directory and extension, then reading the
 * public field with that exact name from the given type; when no field matches, the result is 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ralmetra.Droid.Renderers;

internal static class ResourceManagerEx
{
    internal static int IdFromTitle(string title, Type type)
    {
        string name = Path.GetFileNameWithoutExtension(title);
        return GetId(type, name);
    }

    private static int GetId(Type type, string propertyName)
    {
        var fields = type.GetFields();
        var field = fields
            .Select(p => p)
            .FirstOrDefault(p => p.Name == propertyName);
        return field != null ? (int)field.GetValue(type) : 0;
    }
}
