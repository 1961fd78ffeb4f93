/*
 * Tests the check tree that the selection window's nodes form: a category over parameter groups
 * over value leaves. A change in check state runs down to children and up to parents, unless
 * SetIsChecked turns either direction off. The tests also cover RefreshFromChildren, the two
 * visibility flags behind IsVisible, and the count shown in DisplayText.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using QuickSelectPlus.UI;
using Xunit;

namespace SelectPlus.Tests;

public class TreeNodeTests
{
    private readonly CategoryNode _walls = new("Walls", new[] { new ElementId(1), new ElementId(2) });
    private readonly ParameterGroupNode _mark = new("Mark");
    private readonly ParameterGroupNode _width = new("Width");
    private readonly ParameterValueNode _markA = new("A", new[] { new ElementId(1) });
    private readonly ParameterValueNode _markB = new("B", new[] { new ElementId(2) });
    private readonly ParameterValueNode _width150 = new("150 mm", new[] { new ElementId(1), new ElementId(2) });

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from this tree with all
    /// nodes checked, as the first test relies on.
    /// </summary>
    public TreeNodeTests()
    {
        _mark.AddChild(_markA);
        _mark.AddChild(_markB);
        _width.AddChild(_width150);
        _walls.AddChild(_mark);
        _walls.AddChild(_width);
    }

    [Fact]
    public void UncheckingOneValueLeavesItsAncestorsIndeterminate_AndCheckingItBackChecksThem()
    {
        // Mark then holds A false and B true, so it turns null, and Walls follows. Width is not
        // below Mark and stays true.
        _markA.IsChecked = false;

        Assert.Null(_mark.IsChecked);
        Assert.Null(_walls.IsChecked);
        Assert.True(_width.IsChecked);

        _markA.IsChecked = true;

        Assert.True(_mark.IsChecked);
        Assert.True(_walls.IsChecked);
    }

    [Fact]
    public void CheckingACategorySetsEveryDescendant()
    {
        _walls.IsChecked = false;

        Assert.All(_walls.GetCheckableDescendants(), node => Assert.False(node.IsChecked));
    }

    [Fact]
    public void OnlyALeafSetToNullBecomesFalse()
    {
        // A leaf has no children to be mixed, so null becomes false. A parent set with propagation
        // off keeps its null.
        _markA.IsChecked = null;
        _walls.SetIsChecked(null, updateChildren: false, updateParent: false);

        Assert.False(_markA.IsChecked);
        Assert.Null(_walls.IsChecked);
    }

    [Fact]
    public void RefreshFromChildrenDerivesEachParentFromItsDescendants()
    {
        _markA.SetIsChecked(false, updateChildren: false, updateParent: false);
        _markB.SetIsChecked(false, updateChildren: false, updateParent: false);

        // Both Mark values are false, so Mark becomes false. Width is still true, so Walls is
        // mixed and null.
        _walls.RefreshFromChildren();

        Assert.False(_mark.IsChecked);
        Assert.Null(_walls.IsChecked);

        _width150.SetIsChecked(false, updateChildren: false, updateParent: false);
        _walls.RefreshFromChildren();

        // Now every leaf is false, so the refresh turns Walls false.
        Assert.False(_walls.IsChecked);
    }

    [Fact]
    public void IsVisibleNeedsBothTheSearchAndTheNarrowingFlag_AndTellsEachChange()
    {
        List<string?> changes = new();
        _markA.PropertyChanged += (_, e) => changes.Add(e.PropertyName);

        _markA.SetSearchVisible(false);
        Assert.False(_markA.IsVisible);
        _markA.SetNarrowingVisible(false);
        _markA.SetSearchVisible(true);
        Assert.False(_markA.IsVisible);
        _markA.SetNarrowingVisible(true);
        Assert.True(_markA.IsVisible);

        // IsVisible changes value only at the first and last calls, yet four notifications come,
        // so at least two are raised without a change in value.
        Assert.Equal(4, changes.Count(name => name == nameof(TreeNode.IsVisible)));
    }

    [Fact]
    public void DisplayTextShowsTheCountWithGroupSeparators()
    {
        // The invariant culture fixes the group separator as a comma, giving 1,234.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        _markA.MatchCount = 1234;

        Assert.Equal("A (1,234)", _markA.DisplayText);
    }
}
