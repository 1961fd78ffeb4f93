/*
 * Tests ParameterFilter in two forms. Filter reads each element's parameters against name and
 * value conditions. FilterIndexed and FilterIndexedGrouped combine id sets that were worked out
 * beforehand, keeping only ids among the candidates. matchAll switches between intersection and
 * union; in the grouped form, conditions inside a group are united first.
 */
using Autodesk.Revit.DB;
using QuickSelectPlus.Core;
using Xunit;
using static SelectPlus.Tests.Model;

namespace SelectPlus.Tests;

public class ParameterFilterTests
{
    private static readonly ElementId One = new(1);
    private static readonly ElementId Two = new(2);
    private static readonly ElementId Three = new(3);
    private static readonly ElementId Four = new(4);
    /// <summary>
    /// Four is never a candidate, so a condition naming it can add nothing to any result below.
    /// </summary>
    private static readonly ElementId[] Candidates = { One, Two, Three };

    [Fact]
    public void Filter_MatchAllNeedsEveryCondition_AndAnyNeedsOne()
    {
        Element[] elements =
        {
            With(new Element(1), Text("Mark", "A"), Text("Level", "L1")),
            With(new Element(2), Text("Mark", "B"), Text("Level", "L1")),
            With(new Element(3), Text("Mark", "B"), Text("Level", "L2"))
        };
        ParameterCondition[] conditions = { Is("Mark", "A"), Is("Level", "L1") };

        // Only element 1 has both Mark A and Level L1. Under any-match, element 2 joins through
        // Level L1, while element 3 has neither value.
        Assert.Equal(new long[] { 1 }, Ids(ParameterFilter.Filter(elements, conditions, matchAll: true)));
        Assert.Equal(new long[] { 1, 2 }, Ids(ParameterFilter.Filter(elements, conditions, matchAll: false)));
    }

    [Fact]
    public void Filter_WithNoConditionsMatchesEveryElement()
    {
        // Even with matchAll false, where "any of none" could mean nothing, no conditions let
        // every element through.
        Assert.Equal(new long[] { 1, 2 }, Ids(ParameterFilter.Filter(new[] { new Element(1), new Element(2) }, Array.Empty<ParameterCondition>(), matchAll: false)));
    }

    [Fact]
    public void Filter_DecidesByTheFirstParameterOfTheNameIgnoringCase_AndOneWithNoValueFails()
    {
        Element[] elements =
        {
            With(new Element(1), Text("MARK", "a")),
            With(new Element(2), Text("Mark", "X"), Text("Mark", "A")),
            With(new Element(3), new Parameter("Mark", StorageType.String, null, "A"))
        };

        // Element 1 matches despite "MARK" and "a", so both the name and the value are compared
        // ignoring case. Element 2 fails because its first Mark is X. Element 3 fails because its
        // value is null, though its formatted text is A.
        Assert.Equal(new long[] { 1 }, Ids(ParameterFilter.Filter(elements, new[] { Is("Mark", "A") }, matchAll: true)));
    }

    [Fact]
    public void FilterIndexed_MatchAllIntersectsTheConditions_AndAnyUnitesThemWithinTheCandidates()
    {
        IndexedParameterCondition[] conditions = { Condition(One, Two, Four), Condition(Two, Three) };

        // Matching all: {1,2,4} ∩ {2,3} = {2}. Matching any: the union {1,2,3,4} limited to the
        // candidates gives 1, 2 and 3.
        Assert.Equal(new long[] { 2 }, Ids(ParameterFilter.FilterIndexed(Candidates, conditions, matchAll: true)));
        Assert.Equal(new long[] { 1, 2, 3 }, Ids(ParameterFilter.FilterIndexed(Candidates, conditions, matchAll: false)));
    }

    [Fact]
    public void FilterIndexed_NoConditionsGiveAllCandidates_AndUnderMatchAllOneEmptyConditionGivesNone()
    {
        Assert.Equal(new long[] { 1, 2, 3 }, Ids(ParameterFilter.FilterIndexed(Candidates, Array.Empty<IndexedParameterCondition>(), matchAll: false)));
        Assert.Equal(new long[] { 1, 2 }, Ids(ParameterFilter.FilterIndexed(Candidates, new[] { Condition(One, Two, Four) }, matchAll: true)));
        // An empty condition intersected with the others leaves nothing.
        Assert.Empty(ParameterFilter.FilterIndexed(Candidates, new[] { Condition(One, Two, Four), Condition() }, matchAll: true));
    }

    [Fact]
    public void FilterIndexedGrouped_OrsWithinAGroup_AndMatchAllAndsTheGroups()
    {
        IndexedParameterCondition[][] groups = { new[] { Condition(One, Four), Condition(Two) }, new[] { Condition(Two, Three) } };

        // Group one unites {1,4} and {2} into {1,2,4}. Intersected with group two's {2,3}, that
        // gives {2}; united with it and cut to the candidates, it gives {1,2,3}.
        Assert.Equal(new long[] { 2 }, Ids(ParameterFilter.FilterIndexedGrouped(Candidates, groups, matchAll: true)));
        Assert.Equal(new long[] { 1, 2, 3 }, Ids(ParameterFilter.FilterIndexedGrouped(Candidates, groups, matchAll: false)));
    }

    [Fact]
    public void FilterIndexedGrouped_DropsEmptyGroups_SoOnlyEmptyGroupsGiveAllCandidates()
    {
        IndexedParameterCondition[] empty = Array.Empty<IndexedParameterCondition>();

        Assert.Equal(new long[] { 1, 2, 3 }, Ids(ParameterFilter.FilterIndexedGrouped(Candidates, new[] { empty, empty }, matchAll: false)));
        // The empty group is dropped rather than intersected, so the result is {1,4} within the
        // candidates, {1}. An empty condition inside a group, as in the previous test, instead
        // empties an all-match.
        Assert.Equal(new long[] { 1 }, Ids(ParameterFilter.FilterIndexedGrouped(Candidates, new[] { new[] { Condition(One, Four) }, empty }, matchAll: true)));
    }

    private static ParameterCondition Is(string name, string value) => new() { Name = name, Value = value };

    private static IndexedParameterCondition Condition(params ElementId[] ids) => new() { ElementIds = ids };

    private static long[] Ids(IEnumerable<ElementId> ids) => ids.Select(id => id.Value).Order().ToArray();
}
