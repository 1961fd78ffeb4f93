/*
 * Plain data shapes for a saved preset: a file holds a list of entries, and each entry records a
 * nullable check state plus four text fields.
 */
namespace QuickSelectPlus.UI;

public sealed class PresetFile
{
    public List<PresetEntry> Entries { get; set; } = new();
}

public sealed class PresetEntry
{
    public bool? IsChecked { get; set; }

    public string Category { get; set; } = string.Empty;

    public string Type { get; set; } = string.Empty;

    public string Parameter { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
