using Autodesk.Revit.DB;

namespace SelectPlus.Tests;

/// <summary>
/// Builds the small stand-in models that the tests scan and filter.
/// </summary>
internal static class Model
{
    public static Element With(Element element, params Parameter[] parameters)
    {
        foreach (Parameter parameter in parameters)
        {
            element.Parameters.Add(parameter);
        }

        return element;
    }

    public static Parameter Text(string name, string value) => new(name, StorageType.String, value, value);
}
