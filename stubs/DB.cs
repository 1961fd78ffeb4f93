// Stand-in for the Revit API (Autodesk.Revit.DB): a small in-memory model, so the add-in builds and
// runs without Revit.
namespace Autodesk.Revit.DB;

public sealed class ElementId : IEquatable<ElementId>
{
    public ElementId(long value)
    {
        Value = value;
    }

    public long Value { get; }

    public bool Equals(ElementId? other) => other is not null && other.Value == Value;

    public override bool Equals(object? obj) => Equals(obj as ElementId);

    public override int GetHashCode() => Value.GetHashCode();
}

public class Element
{
    public Element(long id, Category? category = null)
    {
        Id = new ElementId(id);
        Category = category;
    }

    public ElementId Id { get; }

    public Category? Category { get; }

    public IList<Parameter> Parameters { get; } = new List<Parameter>();
}

public class ElementType : Element
{
    public ElementType(long id, Category? category = null) : base(id, category)
    {
    }
}

/// <summary>
/// A view shows the elements whose ids it was given.
/// </summary>
public class View : Element
{
    public View(long id, IEnumerable<ElementId> shownIds) : base(id)
    {
        ShownIds = new HashSet<ElementId>(shownIds);
    }

    internal HashSet<ElementId> ShownIds { get; }
}

public sealed class Category
{
    public Category(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public sealed class Definition
{
    internal Definition(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public enum StorageType
{
    None,
    Integer,
    Double,
    String,
    ElementId
}

/// <summary>
/// Answers from its own stored value; a null value means the parameter has no value.
/// </summary>
public sealed class Parameter
{
    private readonly object? _value;
    private readonly string? _valueString;

    public Parameter(string name, StorageType storageType, object? value, string? valueString = null)
    {
        Definition = new Definition(name);
        StorageType = storageType;
        _value = value;
        _valueString = valueString;
    }

    public Definition Definition { get; }

    public StorageType StorageType { get; }

    public bool HasValue => _value is not null;

    public string? AsValueString() => _valueString;

    public string? AsString() => StorageType == StorageType.String ? _value as string : null;

    public int AsInteger() => StorageType == StorageType.Integer && _value is int value ? value : 0;

    public double AsDouble() => StorageType == StorageType.Double && _value is double value ? value : 0;

    public ElementId AsElementId() => StorageType == StorageType.ElementId && _value is ElementId value ? value : new ElementId(-1);
}

public sealed class Document
{
    public Document(params Element[] elements)
    {
        Elements = elements.ToList();
    }

    internal List<Element> Elements { get; }
}

public sealed class FilteredElementCollector
{
    private IEnumerable<Element> _elements;

    public FilteredElementCollector(Document document)
    {
        _elements = document.Elements;
    }

    public FilteredElementCollector(Document document, ElementId viewId)
    {
        // A view id that matches no view makes First throw InvalidOperationException here, where
        // Revit throws its ArgumentException for an id that is not a view.
        View view = document.Elements.OfType<View>().First(candidate => candidate.Id.Equals(viewId));
        _elements = document.Elements.Where(element => view.ShownIds.Contains(element.Id));
    }

    public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
    {
        _elements = document.Elements.Where(element => elementIds.Contains(element.Id));
    }

    public FilteredElementCollector WhereElementIsNotElementType()
    {
        _elements = _elements.Where(element => element is not ElementType);
        return this;
    }

    /// <summary>
    /// This stub extracts without any filter applied, while Revit throws when a collector with no
    /// filter is iterated or extracted.
    /// </summary>
    public IList<Element> ToElements() => _elements.ToList();
}

public sealed class ElementSet
{
}
