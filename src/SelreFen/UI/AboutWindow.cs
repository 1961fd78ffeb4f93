/*
 * Builds the About dialog entirely in code. UiStyle.Apply sets up the borderless look and the
 * colour resources. The content is a centred stack of an optional logo, a name, a tagline, a web
 * link and a Close button, and UiStyle.CreateWindowShell wraps it in a titled, draggable frame.
 * When a Revit application is supplied, the window follows theme changes and is owned by Revit's
 * main window. Show opens the window modally.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace SelreFen.UI;

internal sealed class AboutWindow : Window
{
    public AboutWindow(UIApplication uiApp)
    {
        Title = "About";
        Width = 380;
        Height = 260;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;

        // This call must come before the controls below are built, because they read
        // RevitTextBrush, RevitLinkBrush and SecondaryButtonStyle from Resources, and Apply is
        // what adds those keys.
        UiStyle.Apply(this);

        var panel = new StackPanel
        {
            Margin = new Thickness(20),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        };

        // The logo is looked for next to the add-in assembly. If the file is absent, the image is
        // simply left out.
        var assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
        var markPath = Path.Combine(assemblyDir, "ixlelin-mark.png");
        if (File.Exists(markPath))
        {
            panel.Children.Add(new Image
            {
                Source = new BitmapImage(new Uri(markPath)),
                Height = 64,
                Margin = new Thickness(0, 0, 0, 12),
            });
        }

        // The brush object itself is captured here, not a resource reference. Theme changes still
        // reach this text because UpdateBrush recolours unfrozen brushes in place.
        panel.Children.Add(new TextBlock
        {
            Text = "IxleLin",
            FontSize = 20,
            FontWeight = System.Windows.FontWeights.Bold,
            Margin = new Thickness(0, 0, 0, 6),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Foreground = (System.Windows.Media.Brush)Resources["RevitTextBrush"],
        });

        panel.Children.Add(new TextBlock
        {
            Text = "From reality to BIM",
            FontStyle = System.Windows.FontStyles.Italic,
            FontSize = 13,
            Margin = new Thickness(0, 0, 0, 16),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Foreground = (System.Windows.Media.Brush)Resources["RevitTextBrush"],
        });

        var link = new TextBlock
        {
            Text = "ixlelin.com",
            FontSize = 12,
            Cursor = System.Windows.Input.Cursors.Hand,
            TextDecorations = System.Windows.TextDecorations.Underline,
            Margin = new Thickness(0, 0, 0, 16),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Foreground = (System.Windows.Media.Brush)Resources["RevitLinkBrush"],
        };
        // The link is opened through the shell so that the default handler takes it, and any
        // failure is ignored so the click does not throw out of the dialog.
        link.MouseLeftButtonUp += (_, _) =>
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://ixlelin.com") { UseShellExecute = true });
            }
            catch
            {
            }
        };
        panel.Children.Add(link);

        var closeButton = new Button
        {
            Content = "Close",
            Width = 90,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Style = (Style)Resources["SecondaryButtonStyle"],
        };
        closeButton.Click += (_, _) => Close();
        panel.Children.Add(closeButton);

        // The shell reads the background, border and header brushes at this point, so it has to
        // come after Apply.
        Content = UiStyle.CreateWindowShell("About", this, panel);

        // Without an application, neither theme tracking nor an owner is set up, and the window
        // keeps the light colours from Apply.
        if (uiApp is not null)
        {
            // This also applies the current theme right away.
            UiStyle.RegisterThemeTracking(this, uiApp);
            // The owner handle needs the native window to exist, which SourceInitialized
            // guarantees. If setting it fails, the window stays unowned and CenterOwner has no
            // owner to centre on.
            SourceInitialized += (_, _) =>
            {
                try
                {
                    var helper = new System.Windows.Interop.WindowInteropHelper(this);
                    helper.Owner = uiApp.MainWindowHandle;
                }
                catch
                {
                }
            };
        }
    }

    public static void Show(UIApplication uiApp)
    {
        var window = new AboutWindow(uiApp);
        window.ShowDialog();
    }
}
