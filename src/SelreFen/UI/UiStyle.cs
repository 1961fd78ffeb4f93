/*
 * Shared styling for the code-built windows. Apply turns a window into a borderless, transparent,
 * fixed-size surface and seeds its resources with light-theme brushes and a flat button style.
 * CreateWindowShell builds a rounded frame with a draggable title bar and a close button around a
 * body. RegisterThemeTracking recolours the brushes now, and again whenever Revit's theme changes,
 * until the window closes. Apply must run before anything reads the brush keys. The shell and the
 * controls capture brush objects when they are built, so theme changes reach them only because
 * UpdateBrush recolours those brushes in place.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SelreFen.UI;

internal static class UiStyle
{
    public static void Apply(Window window)
    {
        window.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
        window.FontSize = 12;

        // WPF allows AllowsTransparency only together with WindowStyle None, so both are set
        // together.
        window.WindowStyle = WindowStyle.None;
        window.AllowsTransparency = true;
        window.Background = System.Windows.Media.Brushes.Transparent;
        window.ResizeMode = ResizeMode.NoResize;
        window.ShowInTaskbar = true;

        var resources = window.Resources;
        // These are light-theme defaults. ApplyThemeColors later overwrites five of these keys,
        // and MakeBrush leaves the brushes unfrozen so they can be recoloured.
        resources["RevitBgBrush"] = MakeBrush("#FAFAF9");
        resources["RevitTextBrush"] = MakeBrush("#1D4063");
        resources["RevitBorderBrush"] = MakeBrush("#E3E7EB");
        resources["RevitSecondaryBtnBrush"] = MakeBrush("#275280");
        resources["RevitSecondaryBtnHoverBrush"] = MakeBrush("#1D4063");
        resources["RevitWhiteBrush"] = MakeBrush("#FFFFFF");
        resources["RevitLinkBrush"] = MakeBrush("#3480CC");
        resources["RevitHeaderBrush"] = MakeBrush("#EAF2FA");
        // Foreground holds the brush object, so it follows an in-place recolour but not a
        // replacement of the key.
        window.Foreground = (System.Windows.Media.Brush)resources["RevitTextBrush"];

        var buttonStyle = new System.Windows.Style(typeof(Button));
        // A DynamicResourceExtension in a setter keeps the lookup live, so a brush later replaced
        // under that key is picked up as well.
        buttonStyle.Setters.Add(new System.Windows.Setter(Button.BackgroundProperty, new DynamicResourceExtension("RevitSecondaryBtnBrush")));
        buttonStyle.Setters.Add(new System.Windows.Setter(Button.ForegroundProperty, new DynamicResourceExtension("RevitWhiteBrush")));
        buttonStyle.Setters.Add(new System.Windows.Setter(Button.BorderThicknessProperty, new Thickness(0)));
        buttonStyle.Setters.Add(new System.Windows.Setter(Button.PaddingProperty, new Thickness(15, 5, 15, 5)));

        // The custom template drops the default button chrome so the flat colours show. Only
        // Background and Padding are carried into the Border, so BorderThickness and BorderBrush
        // have no visible effect.
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.Name = "ButtonBorder";
        border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background")
        {
            RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent)
        });
        border.SetBinding(Border.PaddingProperty, new System.Windows.Data.Binding("Padding")
        {
            RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent)
        });
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
        border.AppendChild(content);
        template.VisualTree = border;

        // The trigger targets the named ButtonBorder inside the template, so hovering changes the
        // border's background without touching the button's own Background.
        var trigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        trigger.Setters.Add(new System.Windows.Setter(Border.BackgroundProperty, new DynamicResourceExtension("RevitSecondaryBtnHoverBrush"), "ButtonBorder"));
        template.Triggers.Add(trigger);
        buttonStyle.Setters.Add(new System.Windows.Setter(Button.TemplateProperty, template));
        resources["SecondaryButtonStyle"] = buttonStyle;
    }

    public static void RegisterThemeTracking(Window window, UIApplication uiApp)
    {
        EventHandler<ThemeChangedEventArgs>? handler = null;
        // Recolouring runs through the window's Dispatcher so it happens on the thread that owns
        // the window and its brushes.
        handler = (_, _) => window.Dispatcher.Invoke(() =>
        {
            ApplyThemeColors(window, IsRevitThemeDark());
        });
        uiApp.ThemeChanged += handler;
        // Unsubscribing on Closed stops Revit's event from keeping a reference to the closed
        // window and from recolouring it.
        window.Closed += (_, _) => uiApp.ThemeChanged -= handler;
        // The current theme is applied at once, because the defaults from Apply are always light.
        ApplyThemeColors(window, IsRevitThemeDark());
    }

    /// <summary>
    /// Only five keys follow the theme; the hover, white and link brushes stay the same in both
    /// themes.
    /// </summary>
    private static void ApplyThemeColors(Window window, bool isDark)
    {
        System.Windows.ResourceDictionary resources = window.Resources;
        UpdateBrush(resources, "RevitBgBrush", isDark ? "#102840" : "#FAFAF9");
        UpdateBrush(resources, "RevitTextBrush", isDark ? "#FFFFFF" : "#1D4063");
        UpdateBrush(resources, "RevitBorderBrush", isDark ? "#163451" : "#E3E7EB");
        UpdateBrush(resources, "RevitSecondaryBtnBrush", isDark ? "#163451" : "#275280");
        UpdateBrush(resources, "RevitHeaderBrush", isDark ? "#163451" : "#EAF2FA");
        // Foreground is reassigned from the resource in case UpdateBrush replaced that key's brush
        // instead of recolouring it.
        window.Foreground = (System.Windows.Media.Brush)resources["RevitTextBrush"];
    }

    private static bool IsRevitThemeDark()
    {
        try
        {
            // Reflection keeps this working when the theme manager type or property is missing. In
            // that case, or on any exception, the theme counts as light.
            System.Type? themeManager = System.Type.GetType("Autodesk.Revit.UI.UIThemeManager, RevitAPIUI");
            object? theme = themeManager?.GetProperty("CurrentTheme", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
            return string.Equals(theme?.ToString(), "Dark", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Recolouring the existing brush keeps every control that captured it in step. A frozen brush,
    /// a brush of another type or a missing key is replaced with a new brush instead, and only
    /// dynamic resource lookups see the replacement.
    /// </summary>
    private static void UpdateBrush(System.Windows.ResourceDictionary resources, string key, string hexColor)
    {
        var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hexColor);
        if (resources[key] is System.Windows.Media.SolidColorBrush brush && !brush.IsFrozen)
        {
            brush.Color = color;
        }
        else
        {
            resources[key] = new System.Windows.Media.SolidColorBrush(color);
        }
    }

    private static System.Windows.Media.SolidColorBrush MakeBrush(string hex)
    {
        var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
        return new System.Windows.Media.SolidColorBrush(color);
    }

    /// <summary>
    /// Builds a rounded border holding a two-row grid, with an auto-height header and a body that
    /// takes the rest. The brushes are read once here, so this depends on Apply having filled the
    /// owner's resources. The body's Grid.Row is set to 1, overwriting any value it already had.
    /// </summary>
    public static Border CreateWindowShell(string title, Window owner, FrameworkElement body)
    {
        var border = new Border
        {
            Background = (System.Windows.Media.Brush)owner.Resources["RevitBgBrush"],
            BorderBrush = (System.Windows.Media.Brush)owner.Resources["RevitBorderBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new System.Windows.CornerRadius(8),
            SnapsToDevicePixels = true,
        };

        var grid = new System.Windows.Controls.Grid();
        grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
        grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

        var header = new Border
        {
            Background = (System.Windows.Media.Brush)owner.Resources["RevitHeaderBrush"],
            BorderBrush = (System.Windows.Media.Brush)owner.Resources["RevitBorderBrush"],
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 10, 14, 10),
            CornerRadius = new System.Windows.CornerRadius(8, 8, 0, 0),
        };
        // With WindowStyle None there is no system title bar, so the header handles dragging.
        // DragMove needs the left button to still be down, which is why the button state is
        // checked first.
        header.MouseLeftButtonDown += (s, e) =>
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                owner.DragMove();
            }
        };

        var titleText = new TextBlock
        {
            Text = title,
            FontSize = 15,
            Foreground = (System.Windows.Media.Brush)owner.Resources["RevitTextBrush"],
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
        };

        // This button has no style set, so it keeps the default button template rather than
        // SecondaryButtonStyle.
        var closeButton = new Button
        {
            Content = "×",
            Width = 28,
            Height = 28,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Background = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Foreground = (System.Windows.Media.Brush)owner.Resources["RevitTextBrush"],
            FontSize = 18,
            FontWeight = System.Windows.FontWeights.Bold,
            Padding = new Thickness(0),
        };
        closeButton.Click += (_, _) => owner.Close();

        var headerGrid = new System.Windows.Controls.Grid();
        // The title takes all remaining width, and the close button takes only its own size,
        // pinned to the right.
        headerGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
        System.Windows.Controls.Grid.SetColumn(titleText, 0);
        System.Windows.Controls.Grid.SetColumn(closeButton, 1);
        headerGrid.Children.Add(titleText);
        headerGrid.Children.Add(closeButton);
        header.Child = headerGrid;

        grid.Children.Add(header);

        System.Windows.Controls.Grid.SetRow(body, 1);
        grid.Children.Add(body);

        border.Child = grid;
        return border;
    }
}
