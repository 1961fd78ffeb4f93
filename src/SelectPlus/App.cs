/*
 * Builds the add-in's ribbon at startup. It makes sure the tab exists, adds an About button only
 * when the About panel lacks one, and adds the selector button to a Selection panel. Each button
 * launches a command class named in full from this assembly. Icons come from embedded WPF
 * resources read through a pack URI, and a missing or unreadable icon yields null instead of
 * failing startup.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace SelectPlus;

public sealed class App : IExternalApplication
{
    public Result OnStartup(UIControlledApplication application)
    {
        try
        {
            // Only Revit's argument exception is caught here; any other failure still propagates
            // out of OnStartup.
            application.CreateRibbonTab("IxleLin");
        }
        catch (Autodesk.Revit.Exceptions.ArgumentException)
        {
            // Tab already exists.
        }

        // The panel and button are looked up by name, so the button is added once. If the panel
        // exists without the button, the button goes into that existing panel.
        RibbonPanel? aboutPanel = application.GetRibbonPanels("IxleLin").FirstOrDefault(existing => existing.Name == "About");
        bool hasAboutButton = aboutPanel is not null && aboutPanel.GetItems().Any(item => item.Name == "About");
        if (!hasAboutButton)
        {
            aboutPanel ??= application.CreateRibbonPanel("IxleLin", "About");

            PushButtonData aboutButtonData = new(
                "About",
                "About",
                Assembly.GetExecutingAssembly().Location,
                "SelreFen.Commands.ShowAboutCommand")
            {
                ToolTip = "About IxleLin",
                LargeImage = LoadImage("Assets/ixlelin-app-icon.ico"),
                Image = LoadImage("Assets/ixlelin-app-icon.ico")
            };

            aboutPanel.AddItem(aboutButtonData);
        }

        // The Selection panel is reused when present, but the selector button is added on every
        // startup without checking for an existing one.
        RibbonPanel selectionPanel = application.GetRibbonPanels("IxleLin").FirstOrDefault(existing => existing.Name == "Selection")
            ?? application.CreateRibbonPanel("IxleLin", "Selection");

        // The .ico resource is tried first, with the PNG as a fallback when it yields null.
        PushButtonData buttonData = new(
            "SelectPlusButton",
            "Select+",
            Assembly.GetExecutingAssembly().Location,
            "QuickSelectPlus.Commands.ShowSelectorCommand")
        {
            ToolTip = "Select elements by category/type and filter parameter values using AND or OR logic.",
            LargeImage = LoadImage("Icon Select+.ico") ?? LoadImage("Icon Select+.PNG"),
            Image = LoadImage("Icon Select+.ico") ?? LoadImage("Icon Select+.PNG")
        };

        selectionPanel.AddItem(buttonData);
        return Result.Succeeded;
    }

    public Result OnShutdown(UIControlledApplication application)
    {
        return Result.Succeeded;
    }

    private static ImageSource? LoadImage(string resourceName)
    {
        try
        {
            // If the assembly has no name, the literal here is used in the URI.
            string assemblyName = typeof(App).Assembly.GetName().Name ?? "SelectPlus";

            // Icon file names include a space. URI-encoded spaces can fail for
            // Application.GetResourceStream, so pass the raw filename here.
            string normalizedResourceName = resourceName.Replace("%20", " ");
            Uri uri = new($"pack://application:,,,/{assemblyName};component/{normalizedResourceName}", UriKind.Absolute);
            StreamResourceInfo? resource = System.Windows.Application.GetResourceStream(uri);

            if (resource is null)
            {
                Trace.TraceWarning($"Select+ ribbon icon resource '{normalizedResourceName}' was not found at '{uri}'.");
                return null;
            }

            // The stream is rewound before decoding; OnLoad caches the pixels so the stream is no
            // longer needed afterwards, and it is disposed on return.
            using Stream stream = resource.Stream;
            stream.Position = 0;
            BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            // Frames are chosen in this order: an exact 32×32 frame, else the first no larger than
            // 32 in both dimensions, else the first frame. With 48 and 16 pixel frames only, the
            // 16 pixel one is chosen.
            BitmapFrame? selectedFrame = decoder.Frames.FirstOrDefault(frame => frame.PixelWidth == 32 && frame.PixelHeight == 32)
                ?? decoder.Frames.FirstOrDefault(frame => frame.PixelWidth <= 32 && frame.PixelHeight <= 32)
                ?? decoder.Frames.First();

            Trace.TraceInformation($"Select+ ribbon icon '{normalizedResourceName}' loaded: {selectedFrame.PixelWidth}x{selectedFrame.PixelHeight}, {selectedFrame.Format}, {decoder.Frames.Count} frame(s).");
            // A frozen bitmap is immutable and can be used from threads other than the one that
            // created it.
            selectedFrame.Freeze();
            return selectedFrame;
        }
        catch (Exception ex)
        {
            // Any failure, including an undecodable stream, is logged and returns null, so the
            // button is created without that image.
            Trace.TraceWarning($"Select+ ribbon icon load failed for '{resourceName}': {ex.Message}");
            return null;
        }
    }
}
