/*
 * Tests ElementScanner.Scan, which gathers elements from a selection, a view or the whole project
 * and groups them by category, then by parameter name and value, each with the ids that carry it.
 * Each test builds a small document, scans it and compares the result as one line of text from
 * Describe. That text keeps the order of groups, parameters and values as the scan returns them,
 * so these tests also check the sorting.
 */
using Autodesk.Revit.DB;
using QuickSelectPlus.Core;
using Xunit;
using static SelectPlus.Tests.Model;

namespace SelectPlus.Tests;

public class ElementScannerTests
{
    private static readonly Category Walls = new("Walls");
    private static readonly Category Doors = new("Doors");

    [Fact]
    public void Scan_GroupsTheViewsElementsByCategoryParameterAndValue_Sorted()
    {
        // Wall 1 gets Width before Mark and wall 2 gets Mark first, yet the expected text lists
        // Mark before Width, so parameters come out sorted by name, not by the order they were
        // added.
        Element wall1 = With(new Element(1, Walls), new Parameter("Width", StorageType.Double, 0.5, "150 mm"), Text("Mark", "B"));
        Element wall2 = With(new Element(2, Walls), Text("Mark", "A"), new Parameter("Width", StorageType.Double, 0.5, "150 mm"));
        Element door = With(new Element(3, Doors), Text("Mark", "A"));
        // Wall 4 is missing from the view's shown ids, so its Mark C must not appear anywhere in
        // the result.
        Element hidden = With(new Element(4, Walls), Text("Mark", "C"));
        View view = new(10, new[] { wall1.Id, wall2.Id, door.Id });

        List<ElementScanGroup> groups = ElementScanner.Scan(new Document(wall1, wall2, door, hidden, view), view.Id, null);

        // Doors comes before Walls, and A before B. Width 150 mm gathers ids 1 and 2 into one
        // value, and Mark=A gives {3} under Doors but {2} under Walls, so values are grouped per
        // category.
        Assert.Equal("Doors[3] Mark=A{3} | Walls[1,2] Mark=A{2},B{1} Width=150 mm{1,2}", Describe(groups));
    }

    [Fact]
    public void Scan_ANonEmptySelectionWinsOverTheScope_AndAnEmptyOneFallsBackToTheViewOrTheProject()
    {
        Element wall1 = new(1, Walls);
        Element wall2 = new(2, Walls);
        Element door = new(3, Doors);
        View view = new(10, new[] { wall1.Id, door.Id });
        Document document = new(wall1, wall2, door, view);

        // Selection [2] is not empty, so it wins even over the project scope and gives only wall
        // 2.
        Assert.Equal("Walls[2]", Describe(ElementScanner.Scan(document, view.Id, new[] { wall2.Id }, useProjectScope: true)));
        // With an empty selection and the project scope, walls 1 and 2 and door 3 come back. View
        // 10 has no category, so it is dropped like any element with none.
        Assert.Equal("Doors[3] | Walls[1,2]", Describe(ElementScanner.Scan(document, view.Id, Array.Empty<ElementId>(), useProjectScope: true)));
        // Without the project scope, an empty selection falls back to the view, which shows only 1
        // and 3.
        Assert.Equal("Doors[3] | Walls[1]", Describe(ElementScanner.Scan(document, view.Id, Array.Empty<ElementId>())));
    }

    [Fact]
    public void Scan_LeavesOutElementTypesAndElementsWithNoCategory()
    {
        Element wall = With(new Element(1, Walls), Text("Mark", "A"));
        Element wallType = With(new ElementType(2, Walls), Text("Mark", "T"));
        Element loose = With(new Element(3), Text("Mark", "L"));

        // Id -1 names no view in this document. The project scope supplies the elements, and the
        // ElementType (2) and the uncategorized element (3) are both dropped.
        List<ElementScanGroup> groups = ElementScanner.Scan(new Document(wall, wallType, loose), new ElementId(-1), null, useProjectScope: true);

        Assert.Equal("Walls[1] Mark=A{1}", Describe(groups));
    }

    [Fact]
    public void Scan_GivesNoFacetForAParameterWithNoValueOrABlankOne()
    {
        // Comments has a null value but a formatted "stale", and the test expects no facet, so a
        // missing value counts for more than the formatted text. Mark is " " with "" formatted,
        // which counts as blank.
        Element wall = With(
            new Element(1, Walls),
            new Parameter("Comments", StorageType.String, null, "stale"),
            new Parameter("Mark", StorageType.String, " ", ""),
            Text("Type", "W1"));

        List<ElementScanGroup> groups = ElementScanner.Scan(new Document(wall), new ElementId(-1), new[] { wall.Id });

        Assert.Equal("Walls[1] Type=W1{1}", Describe(groups));
    }

    [Fact]
    public void Scan_FallsBackToTheRawValueOfItsStorageType_WhenThereIsNoFormattedOne()
    {
        // Count and Level have no formatted string, and Area's is empty, so each falls back to its
        // raw value: 3, 2.5, the id's number 7, and W1. Names then sort to Area, Count, Level,
        // Name.
        Element wall = With(
            new Element(1, Walls),
            new Parameter("Count", StorageType.Integer, 3),
            new Parameter("Area", StorageType.Double, 2.5, ""),
            new Parameter("Level", StorageType.ElementId, new ElementId(7)),
            new Parameter("Name", StorageType.String, "W1"));

        List<ElementScanGroup> groups = ElementScanner.Scan(new Document(wall), new ElementId(-1), new[] { wall.Id });

        Assert.Equal("Walls[1] Area=2.5{1} Count=3{1} Level=7{1} Name=W1{1}", Describe(groups));
    }

    /// <summary>
    /// Reads a scan as "Category[ids] Parameter=value{ids},value{ids} | ...", in the scan's order.
    /// </summary>
    private static string Describe(List<ElementScanGroup> groups)
    {
        // Ids are sorted numerically here, so the text never depends on the order in which the
        // scan stores them.
        static string Ids(IEnumerable<ElementId> ids) => string.Join(",", ids.Select(id => id.Value).Order());

        return string.Join(" | ", groups.Select(group => $"{group.CategoryName}[{Ids(group.ElementIds)}]" + string.Concat(group.Parameters.Select(parameter =>
            $" {parameter.Name}=" + string.Join(",", parameter.Values.Select(value => $"{value.Value}{{{Ids(value.ElementIds)}}}"))))));
    }
}
