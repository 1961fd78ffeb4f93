/*
 * Selects element ids by parameter conditions in two ways. Filter reads each element's parameters
 * and compares display strings. FilterIndexed and FilterIndexedGrouped work only on ids already
 * attached to each condition, using set intersection for match-all and union for match-any, and
 * their results never leave the candidate set. In every method an empty condition list keeps all
 * candidates.
 */
using Autodesk.Revit.DB;

namespace QuickSelectPlus.Core;

public sealed class ParameterCondition
{
    public string Name { get; init; } = string.Empty;
    public string Value { get; init; } = string.Empty;
}

/// <summary>
/// A condition already resolved to the ids that satisfy it; nothing here rereads parameters.
/// </summary>
public sealed class IndexedParameterCondition
{
    public IEnumerable<ElementId> ElementIds { get; init; } = Array.Empty<ElementId>();
}

public static class ParameterFilter
{
    public static List<ElementId> Filter(IEnumerable<Element> elements, IEnumerable<ParameterCondition> conditions, bool matchAll)
    {
        List<ParameterCondition> active = conditions.ToList();
        List<ElementId> matches = new();

        foreach (Element element in elements)
        {
            // With no conditions every element matches; otherwise matchAll picks All or Any over
            // Matches.
            bool result = active.Count == 0
                || (matchAll ? active.All(condition => Matches(element, condition)) : active.Any(condition => Matches(element, condition)));

            if (result)
            {
                matches.Add(element.Id);
            }
        }

        return matches;
    }

    public static HashSet<ElementId> FilterIndexed(IEnumerable<ElementId> candidateIds, IEnumerable<IndexedParameterCondition> conditions, bool matchAll)
    {
        HashSet<ElementId> candidates = new(candidateIds);
        List<IndexedParameterCondition> active = conditions.ToList();

        if (active.Count == 0)
        {
            return candidates;
        }

        HashSet<ElementId> matches = new();

        if (matchAll)
        {
            // Starting from all candidates and intersecting per condition keeps the result inside
            // the candidates. Candidates {1,2,3} with conditions {2,3} and {3,4} give {3}.
            matches.UnionWith(candidates);
            foreach (IndexedParameterCondition condition in active)
            {
                matches.IntersectWith(condition.ElementIds);
            }

            return matches;
        }

        // Match-any unions condition ids but keeps only candidates: the same inputs give {2,3},
        // and 4 is excluded.
        foreach (IndexedParameterCondition condition in active)
        {
            foreach (ElementId id in condition.ElementIds)
            {
                if (candidates.Contains(id))
                {
                    matches.Add(id);
                }
            }
        }

        return matches;
    }

    public static HashSet<ElementId> FilterIndexedGrouped(IEnumerable<ElementId> candidateIds, IEnumerable<IEnumerable<IndexedParameterCondition>> conditionGroups, bool matchAll)
    {
        HashSet<ElementId> candidates = new(candidateIds);
        // Empty groups are dropped first, so a list made only of empty groups behaves like no
        // conditions.
        List<List<IndexedParameterCondition>> groups = conditionGroups
            .Select(group => group.ToList())
            .Where(group => group.Count > 0)
            .ToList();

        if (groups.Count == 0)
        {
            return candidates;
        }

        if (matchAll)
        {
            // Conditions inside a group OR together and groups AND together. Candidates {1,2,3}
            // with groups [{1},{2}] and [{2,3}] give {1,2}∩{2,3} = {2}.
            foreach (List<IndexedParameterCondition> group in groups)
            {
                HashSet<ElementId> groupMatches = new();
                foreach (IndexedParameterCondition condition in group)
                {
                    groupMatches.UnionWith(condition.ElementIds);
                }

                candidates.IntersectWith(groupMatches);
            }

            return candidates;
        }

        HashSet<ElementId> matches = new();
        // Match-any ignores grouping: all condition ids are unioned, then trimmed to the
        // candidates.
        foreach (List<IndexedParameterCondition> group in groups)
        {
            foreach (IndexedParameterCondition condition in group)
            {
                matches.UnionWith(condition.ElementIds);
            }
        }

        matches.IntersectWith(candidates);
        return matches;
    }

    /// <summary>
    /// The first parameter whose name matches case-insensitively decides the result; if it has no
    /// value, the result is false even if a later same-named parameter would match. Only
    /// AsValueString is compared, with no raw-storage fallback, and a null string counts as empty.
    /// </summary>
    private static bool Matches(Element element, ParameterCondition condition)
    {
        foreach (Parameter parameter in element.Parameters)
        {
            if (!string.Equals(parameter.Definition.Name, condition.Name, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (!parameter.HasValue)
            {
                return false;
            }

            string value = parameter.AsValueString() ?? string.Empty;
            return string.Equals(value, condition.Value, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }
}
