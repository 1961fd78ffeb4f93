// Stand-in for the Revit API (Autodesk.Revit.UI and its Attributes and Exceptions): the host's
// ribbon, documents and selection, kept in memory, so the add-in builds and runs without Revit.
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public sealed class ThemeChangedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public sealed class Selection
    {
        private List<ElementId> _ids = new();

        public ICollection<ElementId> GetElementIds() => _ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _ids = elementIds.ToList();
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed,
        Cancelled
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public sealed class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public sealed class UIDocument
    {
        public UIDocument(Document document, View activeView)
        {
            Document = document;
            ActiveView = activeView;
        }

        public Document Document { get; }

        public View ActiveView { get; }

        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new();
    }

    /// <summary>
    /// The running host: it has no main window of its own here, and its theme never changes.
    /// </summary>
    public sealed class UIApplication
    {
        public UIApplication(UIDocument? activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
        }

        public UIDocument? ActiveUIDocument { get; }

        public IntPtr MainWindowHandle => IntPtr.Zero;

        public event EventHandler<ThemeChangedEventArgs>? ThemeChanged;
    }

    public sealed class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new();

        public void CreateRibbonTab(string tabName)
        {
            if (!_tabs.TryAdd(tabName, new List<RibbonPanel>()))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The tab '{tabName}' already exists.");
            }
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _tabs.TryGetValue(tabName, out List<RibbonPanel>? panels)
            ? panels.ToList()
            : throw new Autodesk.Revit.Exceptions.ArgumentException($"There is no tab '{tabName}'.");

        /// <summary>
        /// An unknown tab gives KeyNotFoundException here and a repeated panel name is accepted,
        /// while Revit throws its ArgumentException in both cases.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonPanel panel = new(panelName);
            _tabs[tabName].Add(panel);
            return panel;
        }
    }

    public sealed class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IList<RibbonItem> GetItems() => _items.ToList();

        public RibbonItem AddItem(PushButtonData itemData)
        {
            if (_items.Any(item => item.Name == itemData.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The panel '{Name}' already holds an item named '{itemData.Name}'.");
            }

            PushButton button = new(itemData);
            _items.Add(button);
            return button;
        }
    }

    public class RibbonItem
    {
        internal RibbonItem(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data.Name)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }
    }

    public sealed class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Name { get; }

        public string Text { get; }

        public string AssemblyName { get; }

        public string ClassName { get; }

        public string? ToolTip { get; set; }

        public ImageSource? LargeImage { get; set; }

        public ImageSource? Image { get; set; }
    }
}
