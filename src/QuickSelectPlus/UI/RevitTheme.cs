/*
 * Reports whether Revit's UI theme is dark by reading the theme manager's CurrentTheme through
 * reflection. A missing type or property, a null theme or any exception counts as light.
 */
using System.Reflection;

namespace QuickSelectPlus.UI;

internal static class RevitTheme
{
    public static bool IsDark()
    {
        try
        {
            Type? themeManager = Type.GetType("Autodesk.Revit.UI.UIThemeManager, RevitAPIUI");
            object? theme = themeManager?.GetProperty("CurrentTheme", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
            return string.Equals(theme?.ToString(), "Dark", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }
}
