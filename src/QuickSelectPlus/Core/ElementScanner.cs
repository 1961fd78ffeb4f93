/*
 * Builds a faceted index of the non-type elements in a chosen scope. Elements are grouped by
 * category name, and within each category every parameter name maps each of its display values to
 * the set of element ids that carry it. Scan fills private WorkingGroup dictionaries first, then
 * copies them into sorted ElementScanGroup, ParameterFacet and ParameterValueFacet lists. The id
 * sets in the result are the same HashSet instances built during the scan; the lists are new, but
 * the sets are not copies.
 */
using System.Globalization;
using Autodesk.Revit.DB;

namespace QuickSelectPlus.Core;

/// <summary>
/// One category's elements and their parameter facets, as returned by Scan.
/// </summary>
public sealed class ElementScanGroup
{
    public string CategoryName { get; init; } = string.Empty;
    public HashSet<ElementId> ElementIds { get; init; } = new();
    public List<ParameterFacet> Parameters { get; init; } = new();
}

/// <summary>
/// One parameter name with every distinct non-blank display value seen in a category.
/// </summary>
public sealed class ParameterFacet
{
    public string Name { get; init; } = string.Empty;
    public List<ParameterValueFacet> Values { get; init; } = new();
}

public sealed class ParameterValueFacet
{
    public string Value { get; init; } = string.Empty;
    public HashSet<ElementId> ElementIds { get; init; } = new();
}

public static class ElementScanner
{
    public static List<ElementScanGroup> Scan(Document document, ElementId activeViewId, ICollection<ElementId>? selectedElementIds, bool useProjectScope = false)
    {
        // Scope precedence: a non-empty selection wins over useProjectScope, which wins over the
        // active view, and a null or empty selection falls through. For example, three selected
        // ids with useProjectScope true still scans only those three elements.
        FilteredElementCollector collector = selectedElementIds?.Count > 0
            ? new FilteredElementCollector(document, selectedElementIds)
            : useProjectScope
                ? new FilteredElementCollector(document)
                : new FilteredElementCollector(document, activeViewId);

        Dictionary<string, WorkingGroup> groups = new();

        foreach (Element element in collector.WhereElementIsNotElementType().ToElements())
        {
            // Elements without a category are skipped entirely, so they appear in no group.
            if (element.Category is not Category category)
            {
                continue;
            }

            string categoryName = category.Name;
            if (!groups.TryGetValue(categoryName, out WorkingGroup? group))
            {
                group = new WorkingGroup(categoryName);
                groups.Add(categoryName, group);
            }

            // The element joins its category's id set even when none of its parameters contributes
            // a value.
            group.ElementIds.Add(element.Id);

            foreach (Parameter parameter in element.Parameters)
            {
                if (!parameter.HasValue)
                {
                    continue;
                }

                string value = GetDisplayValue(parameter);
                // Blank results are dropped after formatting, so a parameter that formats to
                // whitespace adds no facet value.
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                // Facets are keyed by definition name with ordinal comparison, so same-named
                // parameters across elements pool into one facet.
                string parameterName = parameter.Definition.Name;
                if (!group.ValuesByParameter.TryGetValue(parameterName, out Dictionary<string, HashSet<ElementId>>? values))
                {
                    values = new Dictionary<string, HashSet<ElementId>>(StringComparer.Ordinal);
                    group.ValuesByParameter.Add(parameterName, values);
                }

                if (!values.TryGetValue(value, out HashSet<ElementId>? ids))
                {
                    ids = new HashSet<ElementId>();
                    values.Add(value, ids);
                }

                ids.Add(element.Id);
            }
        }

        // Sorting uses the default culture-aware string order, not numeric order, so values "10"
        // and "9" list as "10" before "9".
        return groups.Values.OrderBy(group => group.CategoryName).Select(group => new ElementScanGroup
        {
            CategoryName = group.CategoryName,
            ElementIds = group.ElementIds,
            Parameters = group.ValuesByParameter.OrderBy(parameter => parameter.Key).Select(parameter => new ParameterFacet
            {
                Name = parameter.Key,
                Values = parameter.Value.OrderBy(value => value.Key).Select(value => new ParameterValueFacet
                {
                    Value = value.Key,
                    ElementIds = value.Value
                }).ToList()
            }).ToList()
        }).ToList();
    }

    /// <summary>
    /// Prefers Revit's formatted value string. Only when that is blank does it format the raw
    /// storage in invariant culture: an integer 3 becomes "3", and an element id becomes its
    /// numeric Value.
    /// </summary>
    private static string GetDisplayValue(Parameter parameter)
    {
        string? valueString = parameter.AsValueString();
        if (!string.IsNullOrWhiteSpace(valueString))
        {
            return valueString;
        }

        return parameter.StorageType switch
        {
            StorageType.String => parameter.AsString() ?? string.Empty,
            StorageType.Integer => parameter.AsInteger().ToString(CultureInfo.InvariantCulture),
            StorageType.Double => parameter.AsDouble().ToString("G", CultureInfo.InvariantCulture),
            StorageType.ElementId => parameter.AsElementId().Value.ToString(CultureInfo.InvariantCulture),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Mutable accumulator for one category while Scan runs; ValuesByParameter maps parameter name
    /// to value to ids.
    /// </summary>
    private sealed class WorkingGroup
    {
        public WorkingGroup(string categoryName)
        {
            CategoryName = categoryName;
        }

        public string CategoryName { get; }
        public HashSet<ElementId> ElementIds { get; } = new();
        public Dictionary<string, Dictionary<string, HashSet<ElementId>>> ValuesByParameter { get; } = new(StringComparer.Ordinal);
    }
}
