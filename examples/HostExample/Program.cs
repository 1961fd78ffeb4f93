// Host example: does the part that Revit plays, on the Revit API stand-in in stubs/. It starts the
// add-in, prints its ribbon and presses one of its buttons. It runs on Windows only, where WPF runs.
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace HostExample;

internal static class Program
{
    /// <summary>
    /// Presses the button named on the command line, or the selector button when none is named.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        // Revit's own interface is WPF, so the host provides the WPF application that the add-in's
        // pack URIs and windows rely on; it stays up until the host ends.
        _ = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };

        UIControlledApplication ribbon = new();
        IExternalApplication addIn = new SelectPlus.App();
        addIn.OnStartup(ribbon);

        List<PushButton> buttons = new();
        foreach (RibbonPanel panel in ribbon.GetRibbonPanels("IxleLin"))
        {
            Console.WriteLine($"Panel {panel.Name}");
            foreach (PushButton button in panel.GetItems().OfType<PushButton>())
            {
                Console.WriteLine($"  {button.Name}: {button.ClassName}");
                buttons.Add(button);
            }
        }

        string buttonName = args.Length > 0 ? args[0] : "SelectPlusButton";
        PushButton pressed = buttons.First(button => button.Name == buttonName);
        Type commandType = Assembly.LoadFrom(pressed.AssemblyName).GetType(pressed.ClassName, throwOnError: true)!;
        IExternalCommand command = (IExternalCommand)Activator.CreateInstance(commandType)!;

        UIDocument uiDocument = CreateDocument();
        string message = string.Empty;
        Result result = command.Execute(new ExternalCommandData(new UIApplication(uiDocument)), ref message, new ElementSet());

        Console.WriteLine($"Result: {result}");
        Console.WriteLine("Selected: " + string.Join(", ", uiDocument.Selection.GetElementIds().Select(id => id.Value)));
        addIn.OnShutdown(ribbon);
        return result == Result.Succeeded ? 0 : 1;
    }

    /// <summary>
    /// Three walls, two doors and a window; the view shows all but wall 3, and wall 1 and door 4
    /// are selected.
    /// </summary>
    private static UIDocument CreateDocument()
    {
        Category walls = new("Walls");
        Category doors = new("Doors");
        Category windows = new("Windows");
        Element[] elements =
        {
            Make(1, walls, "W1", "Level 1", 200),
            Make(2, walls, "W2", "Level 1", 200),
            Make(3, walls, "W3", "Level 2", 300),
            Make(4, doors, "D1", "Level 1", 900),
            Make(5, doors, "D2", "Level 2", 900),
            Make(6, windows, "N1", "Level 1", 1200)
        };
        View view = new(100, new[] { 1, 2, 4, 5, 6 }.Select(id => new ElementId(id)));
        UIDocument uiDocument = new(new Document(elements.Append(view).ToArray()), view);
        uiDocument.Selection.SetElementIds(new[] { new ElementId(1), new ElementId(4) });
        return uiDocument;
    }

    private static Element Make(long id, Category category, string mark, string level, int widthMm)
    {
        Element element = new(id, category);
        element.Parameters.Add(new Parameter("Mark", StorageType.String, mark, mark));
        element.Parameters.Add(new Parameter("Level", StorageType.String, level, level));
        element.Parameters.Add(new Parameter("Width", StorageType.Double, widthMm / 304.8, $"{widthMm} mm"));
        return element;
    }
}
