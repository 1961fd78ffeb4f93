/*
 * Code-behind for a yes/no dialog that asks whether to limit the view to the elements already
 * selected, with the answer returned through DialogResult. The dark colours are written into
 * Resources after InitializeComponent, so they replace whatever values the markup set for the same
 * keys.
 */
using System.Windows;
using System.Windows.Media;

namespace QuickSelectPlus.UI
{
    public partial class SelectionScopePrompt : Window
    {
        public SelectionScopePrompt(int selectedElementCount)
        {
            InitializeComponent();
            // N0 adds group separators and no decimals, and only a count of exactly 1 drops the
            // "s": 1 gives "1 element" and 1500 gives "1,500 elements".
            promptText.Text = $"You have {selectedElementCount:N0} element{(selectedElementCount == 1 ? string.Empty : "s")} currently selected. Only show these in Select+?";
            ApplyTheme();
        }

        private void ApplyTheme()
        {
            // In the light theme the markup's own brushes are left untouched.
            if (!RevitTheme.IsDark())
            {
                return;
            }

            Resources["RevitBgBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#102840"));
            Resources["RevitTextBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            Resources["RevitSecondaryBtnBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#163451"));
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult also closes it and makes
            // ShowDialog return that value.
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
