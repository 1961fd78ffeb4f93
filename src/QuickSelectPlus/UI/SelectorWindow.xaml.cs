/*
 * Builds a checkable tree of categories, parameters and parameter values from an element scan of
 * the Revit document. Users tick values to narrow which elements get selected. The window scans
 * once after it loads, and scans again whenever the view/project scope toggle changes. Check-state
 * changes restart a 150 ms timer; when it fires, the match count is recomputed and live narrowing
 * hides values that no longer overlap the current matches. A second 150 ms timer debounces the
 * search box. Presets are saved and loaded as JSON lists of path entries, and Apply or OK writes
 * the matching ids to the Revit selection.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using QuickSelectPlus.Core;
using WpfMessageBox = System.Windows.MessageBox;
using WpfMessageBoxImage = System.Windows.MessageBoxImage;
using WpfControls = System.Windows.Controls;
using WpfRoutedEventArgs = System.Windows.RoutedEventArgs;
using WpfButtons = System.Windows.MessageBoxButton;
using WpfSaveFileDialog = Microsoft.Win32.SaveFileDialog;
using WpfOpenFileDialog = Microsoft.Win32.OpenFileDialog;
using ComponentModel = System.ComponentModel;
using WpfDispatcherTimer = System.Windows.Threading.DispatcherTimer;

namespace QuickSelectPlus.UI
{
   public partial class SelectorWindow : Window
   {
      private readonly UIDocument _uidoc;
      private readonly Document _document;
      /// <summary>
      /// Passed to the scanner only on the first scan; rescans from the scope toggle pass null
      /// instead.
      /// </summary>
      private readonly ICollection<ElementId>? _initialSelection;
      /// <summary>
      /// Raw scan results behind Categories; cleared and refilled together with Categories on every
      /// rescan.
      /// </summary>
      private readonly List<ElementScanGroup> _groups = new();
      /// <summary>
      /// Debounce timer: each check change restarts it, so a burst of changes triggers one recount
      /// 150 ms after the last change.
      /// </summary>
      private readonly WpfDispatcherTimer _matchCountTimer;
      private readonly WpfDispatcherTimer _searchTimer;
      /// <summary>
      /// Expansion state of every node, keyed by node reference, captured when a search begins and
      /// put back when the query is cleared.
      /// </summary>
      private readonly Dictionary<TreeNode, bool> _searchExpansionState = new();
      /// <summary>
      /// True while a non-empty query is active, so typing more characters does not overwrite the
      /// pre-search expansion state.
      /// </summary>
      private bool _searchExpansionCaptured;

      public ObservableCollection<CategoryNode> Categories { get; } = new();
      /// <summary>
      /// Holds the ids last written to the Revit selection, so a caller can read them after the
      /// dialog closes.
      /// </summary>
      public List<ElementId> MatchingElementIds { get; private set; } = new();

      public System.Windows.Input.ICommand CheckAllCommand { get; }
      public System.Windows.Input.ICommand UncheckAllCommand { get; }
      public System.Windows.Input.ICommand InvertSelectionCommand { get; }
      public System.Windows.Input.ICommand SavePresetCommand { get; }
      public System.Windows.Input.ICommand LoadPresetCommand { get; }

      public SelectorWindow(UIDocument uidoc, ICollection<ElementId>? initialSelection = null)
      {
         InitializeComponent();
         // Runs right after InitializeComponent because it writes window resources and sets
         // HeaderLogo, which must already exist.
         ApplyRevitTheme();
         _uidoc = uidoc;
         _document = _uidoc.Document;
         _initialSelection = initialSelection;

         // These commands are built before DataContext is set to this window, so the bindings see
         // them from the start.
         CheckAllCommand = new RelayCommand(() => SetAllNodes(true));
         UncheckAllCommand = new RelayCommand(() => SetAllNodes(false));
         InvertSelectionCommand = new RelayCommand(InvertSelection);
         SavePresetCommand = new RelayCommand(SavePreset);
         LoadPresetCommand = new RelayCommand(LoadPreset);

         _matchCountTimer = new WpfDispatcherTimer
         {
            Interval = TimeSpan.FromMilliseconds(150)
         };
         _matchCountTimer.Tick += MatchCountTimer_Tick;

         _searchTimer = new WpfDispatcherTimer
         {
            Interval = TimeSpan.FromMilliseconds(150)
         };
         _searchTimer.Tick += SearchTimer_Tick;

         // The window is its own binding source for Categories and the commands.
         DataContext = this;
         Loaded += SelectorWindow_Loaded;
      }

      private void SelectorWindow_Loaded(object? sender, WpfRoutedEventArgs e)
      {
         // Unsubscribing makes the initial scan run only once, even if Loaded is raised again.
         Loaded -= SelectorWindow_Loaded;
         // Syncs the toggle label with whatever IsChecked state the markup gave it.
         viewProjectToggle.Content = viewProjectToggle.IsChecked == true ? "Project" : "View";

         // Queuing the scan at ContextIdle lets the window render its loading indicator before the
         // possibly slow scan blocks the UI thread.
         Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, () =>
         {
            // The toggle's checked state picks project-wide scanning over active-view scanning.
            _groups.AddRange(ElementScanner.Scan(_document, _uidoc.ActiveView.Id, _initialSelection, viewProjectToggle.IsChecked == true));
            BuildTree(isInitialLoad: true);

            loadingIndicator.Visibility = Visibility.Collapsed;
            selectorContent.Visibility = Visibility.Visible;
         });
      }

      /// <summary>
      /// Initial-load builder: unlike the HashSet overload, it does not set value check states
      /// explicitly and does not call RefreshFromChildren.
      /// </summary>
      private void BuildTree(bool isInitialLoad = false)
      {
         foreach (var group in _groups)
         {
            var categoryNode = new CategoryNode(group.CategoryName, group.ElementIds);
            foreach (var parameter in group.Parameters)
            {
               var groupNode = new ParameterGroupNode(parameter.Name);
               foreach (var parameterValue in parameter.Values)
                  groupNode.AddChild(new ParameterValueNode(parameterValue.Value, parameterValue.ElementIds));
               categoryNode.AddChild(groupNode);
            }
            Categories.Add(categoryNode);
            // Subscribes the whole new subtree so that any IsChecked change anywhere schedules a
            // recount.
            SubscribeToChanges(categoryNode);
         }

         if (isInitialLoad)
         {
            // Initial load: show the total count immediately
            var totalMatches = _groups.Sum(g => g.ElementIds.Count);
            // For example, 1 gives "1 element match" and 1234 gives "1,234 elements match"; the N0
            // grouping follows the current culture.
            matchCountText.Text = $"{totalMatches:N0} element{(totalMatches == 1 ? string.Empty : "s")} match";
         }
         else
         {
            // Any later build defers the count to the debounce timer instead.
            ScheduleMatchCountUpdate();
         }
      }

      private void SubscribeToChanges(TreeNode node)
      {
         node.PropertyChanged += Node_PropertyChanged;
         foreach (var child in node.Children)
            SubscribeToChanges(child);
      }

      /// <summary>
      /// Only IsChecked changes matter here; other notifications, such as MatchCount updated during
      /// narrowing, do not schedule another recount.
      /// </summary>
      private void Node_PropertyChanged(object? sender, ComponentModel.PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(CheckableNode.IsChecked))
            ScheduleMatchCountUpdate();
      }

      private void ViewProject_Click(object? sender, WpfRoutedEventArgs e)
      {
         viewProjectToggle.Content = viewProjectToggle.IsChecked == true ? "Project" : "View";
         RebuildTreePreservingSelection();
      }

      private void RebuildTreePreservingSelection()
      {
         // Check state is remembered by text path rather than by node, because the rescan creates
         // new node objects. Only checked value nodes are recorded.
         var checkedPaths = Categories
            .SelectMany(category => category.GetCheckableDescendants().OfType<ParameterValueNode>())
            .Where(node => node.IsChecked == true)
            .Select(GetPresetPath)
            .ToHashSet(StringComparer.Ordinal);

         Categories.Clear();
         _groups.Clear();
         // Passing null drops the initial selection, so a rescan sees the whole view or project
         // scope.
         var groups = ElementScanner.Scan(_document, _uidoc.ActiveView.Id, null, viewProjectToggle.IsChecked == true);
         _groups.AddRange(groups);
         // Picks the HashSet overload, so values whose path was checked before the rescan are
         // checked again and all others are unchecked.
         BuildTree(checkedPaths);
         ScheduleMatchCountUpdate();
      }

      /// <summary>
      /// When checkedPaths is null, every value starts checked. Otherwise a value is checked only
      /// if its path is in the set. Parent states are then derived once through RefreshFromChildren
      /// instead of bubbling up per value.
      /// </summary>
      private void BuildTree(HashSet<string>? checkedPaths = null)
      {
         bool restoreCheckedState = checkedPaths != null;
         foreach (var group in _groups)
         {
            var categoryNode = new CategoryNode(group.CategoryName, group.ElementIds);
            foreach (var parameter in group.Parameters)
            {
               var groupNode = new ParameterGroupNode(parameter.Name);
               foreach (var parameterValue in parameter.Values)
               {
                  var valueNode = new ParameterValueNode(parameterValue.Value, parameterValue.ElementIds);
                  string presetPath = GetPresetPath(categoryNode.Name, groupNode.Name, valueNode.Value);
                  if (restoreCheckedState)
                     valueNode.SetIsChecked(checkedPaths!.Contains(presetPath), updateChildren: false, updateParent: false);
                  else
                     valueNode.SetIsChecked(true, updateChildren: false, updateParent: false);

                  groupNode.AddChild(valueNode);
               }

               categoryNode.AddChild(groupNode);
            }

            Categories.Add(categoryNode);
            SubscribeToChanges(categoryNode);
         }

         foreach (var category in Categories)
            category.RefreshFromChildren();

         ScheduleMatchCountUpdate();
      }

      /// <summary>
      /// Rebuilds the path by walking up the Parent links; a missing group or category becomes an
      /// empty segment.
      /// </summary>
      private static string GetPresetPath(ParameterValueNode node)
      {
         var group = node.Parent as ParameterGroupNode;
         var category = group?.Parent as CategoryNode;
         return GetPresetPath(category?.Name, group?.Name, node.Value);
      }

      /// <summary>
      /// For example, ("Walls", "Mark", "A") gives "Walls &gt; Mark &gt; A", and an empty parameter
      /// gives "Walls &gt; A". These strings are compared ordinally against paths gathered before a
      /// rescan.
      /// </summary>
      private static string GetPresetPath(string? category, string? parameter, string value)
      {
         var path = category ?? string.Empty;
         if (!string.IsNullOrEmpty(parameter))
            path += " > " + parameter;
         path += " > " + value;
         return path;
      }

      private void ScheduleMatchCountUpdate()
      {
         // Changes raised while the tree is built before Loaded are ignored; the initial load
         // writes its count directly.
         if (!IsLoaded)
            return;

         // Stop then Start resets the interval, which is what turns repeated calls into a single
         // tick.
         _matchCountTimer.Stop();
         _matchCountTimer.Start();
      }

      private void MatchCountTimer_Tick(object? sender, EventArgs e)
      {
         // Stopping first makes the timer fire once per burst instead of repeating every 150 ms.
         _matchCountTimer.Stop();
         RefreshMatchCount();
      }

      private void RefreshMatchCount()
      {
         var matches = GetMatchingElementIdsFromIndex();
         matchCountText.Text = $"{matches.Count:N0} element{(matches.Count == 1 ? string.Empty : "s")} match";
         ApplyLiveNarrowing();
      }

      /// <summary>
      /// A category is in scope when it is fully checked (a null IsChecked does not count) or when
      /// at least one of its value nodes is checked.
      /// </summary>
      private List<CategoryNode> GetCategoriesInScope()
      {
         List<CategoryNode> scopedCategories = new();

         foreach (var category in Categories)
         {
            if (category.IsChecked == true)
            {
               scopedCategories.Add(category);
            }
            else if (category.GetCheckableDescendants().OfType<ParameterValueNode>().Any(value => value.IsChecked == true))
            {
               scopedCategories.Add(category);
            }
         }

         return scopedCategories;
      }

      private HashSet<ElementId> GetMatchingElementIdsFromIndex()
      {
         var selectedCategories = GetCategoriesInScope();

         // Union of the ids of every in-scope category; this is the base set the parameter
         // conditions filter.
         HashSet<ElementId> categoryIds = selectedCategories
            .SelectMany(category => category.ElementIds)
            .ToHashSet();

         // Builds one sequence per parameter group, holding one condition per checked value.
         // Groups with nothing checked still contribute an empty sequence. The logic toggle passes
         // the AND/OR choice to the filter.
         var checkedGroups = selectedCategories
            .SelectMany(category => category.Children.OfType<ParameterGroupNode>())
            .Select(group => group.Children.OfType<ParameterValueNode>()
               .Where(value => value.IsChecked == true)
               .Select(value => new IndexedParameterCondition { ElementIds = value.ElementIds }))
            .ToList();

         return ParameterFilter.FilterIndexedGrouped(
            categoryIds,
            checkedGroups,
            logicToggle.IsChecked == true);
      }

      /// <summary>
      /// Recomputes the matching set, then marks which value, group and category nodes stay
      /// visible. With narrowing off, every value is visible.
      /// </summary>
      private void ApplyLiveNarrowing()
      {
         bool narrowingEnabled = narrowingToggle.IsChecked == true;
         HashSet<ElementId> matchingIds = GetMatchingElementIdsFromIndex();

         foreach (var category in Categories)
         {
            foreach (var group in category.Children.OfType<ParameterGroupNode>())
            {
               bool groupVisible = false;
               foreach (var value in group.Children.OfType<ParameterValueNode>())
               {
                  // Counts only the value's ids that also belong to its category's id list.
                  value.MatchCount = value.ElementIds.Count(category.ElementIds.Contains);
                  // A checked value always stays visible, so the user can still untick it even
                  // when it overlaps nothing in the current match.
                  bool visible = !narrowingEnabled ||
                     value.IsChecked == true ||
                     value.ElementIds.Any(matchingIds.Contains);
                  value.SetNarrowingVisible(visible);
                  groupVisible |= visible;
               }

               // A group is kept visible when it is fully checked itself, even if every value
               // under it is hidden.
               group.SetNarrowingVisible(group.IsChecked == true || groupVisible);
            }

            bool categoryVisible = category.Children.OfType<ParameterGroupNode>().Any(group => group.IsNarrowingVisible);
            category.SetNarrowingVisible(category.IsChecked == true || categoryVisible);
         }
      }

      /// <summary>
      /// Ignores text changes before the window has loaded, and otherwise restarts the search
      /// debounce.
      /// </summary>
      private void SearchBox_TextChanged(object? sender, WpfControls.TextChangedEventArgs e)
      {
         if (!IsLoaded)
            return;

         _searchTimer.Stop();
         _searchTimer.Start();
      }

      private void SearchTimer_Tick(object? sender, EventArgs e)
      {
         _searchTimer.Stop();
         ApplySearch(searchBox.Text);
      }

      /// <summary>
      /// A blank or whitespace-only query ends the search and restores the tree; a non-empty one
      /// captures the expansion state once, then filters every category.
      /// </summary>
      private void ApplySearch(string searchText)
      {
         string query = searchText.Trim();
         if (query.Length == 0)
         {
            RestoreSearchState();
            return;
         }

         if (!_searchExpansionCaptured)
            CaptureSearchState();

         foreach (var category in Categories)
            ApplySearch(category, query);
      }

      /// <summary>
      /// Returns whether this node or any descendant matches. Each child is tested on its own, so a
      /// matching category still hides non-matching children; searching "Walls" shows the Walls row
      /// but not its unrelated values. Only ancestors of a match are force-expanded.
      /// </summary>
      private bool ApplySearch(TreeNode node, string query)
      {
         bool nodeMatches = GetSearchText(node).Contains(query, StringComparison.OrdinalIgnoreCase);
         bool descendantMatches = false;

         foreach (var child in node.Children)
            descendantMatches |= ApplySearch(child, query);

         bool visible = nodeMatches || descendantMatches;
         node.SetSearchVisible(visible);
         if (descendantMatches)
            node.IsExpanded = true;

         return visible;
      }

      private static string GetSearchText(TreeNode node)
      {
         // Value nodes are matched on their DisplayText, while categories and groups are matched
         // on their names.
         return node is ParameterValueNode valueNode
            ? valueNode.DisplayText
            : node.Name;
      }

      private void CaptureSearchState()
      {
         _searchExpansionState.Clear();
         foreach (var category in Categories)
            CaptureSearchState(category);
         _searchExpansionCaptured = true;
      }

      private void CaptureSearchState(TreeNode node)
      {
         _searchExpansionState[node] = node.IsExpanded;
         foreach (var child in node.Children)
            CaptureSearchState(child);
      }

      /// <summary>
      /// Makes every node search-visible again and restores the captured expansion, which undoes
      /// expansions the search forced open.
      /// </summary>
      private void RestoreSearchState()
      {
         foreach (var category in Categories)
            RestoreSearchState(category);

         _searchExpansionState.Clear();
         _searchExpansionCaptured = false;
      }

      private void RestoreSearchState(TreeNode node)
      {
         node.SetSearchVisible(true);
         // Nodes missing from the captured map, such as ones created by a rescan during the
         // search, keep their current expansion.
         if (_searchExpansionState.TryGetValue(node, out bool isExpanded))
            node.IsExpanded = isExpanded;

         foreach (var child in node.Children)
            RestoreSearchState(child);
      }

      /// <summary>
      /// Cascades down from each category; categories have no parent, so updateParent is false.
      /// </summary>
      private void SetAllNodes(bool value)
      {
         foreach (var category in Categories)
            category.SetIsChecked(value, updateChildren: true, updateParent: false);
      }

      /// <summary>
      /// Flips only the leaves, then derives the upper states. A leaf whose IsChecked is null
      /// counts as unchecked and becomes checked.
      /// </summary>
      private void InvertSelection()
      {
         foreach (var category in Categories)
         {
            InvertChildren(category);
            category.RefreshFromChildren();
         }
      }

      private static void InvertChildren(CheckableNode node)
      {
         if (node.Children.Count == 0)
         {
            node.SetIsChecked(!(node.IsChecked == true), updateChildren: false, updateParent: false);
            return;
         }

         foreach (CheckableNode child in node.Children)
            InvertChildren(child);
      }

      /// <summary>
      /// Writes one category entry followed by one entry per value, in tree order. The load logic
      /// relies on that order: the category entry sets all children first, then the value entries
      /// override them one by one. Type is never written, so saved entries always take the path
      /// LoadPreset treats as "All elements".
      /// </summary>
      private void SavePreset()
      {
         var dialog = new WpfSaveFileDialog
         {
            Title = "Save Select+ Preset",
            Filter = "Select+ preset (*.json)|*.json|JSON files (*.json)|*.json|All files (*.*)|*.*",
            DefaultExt = ".json",
            AddExtension = true
         };

         if (dialog.ShowDialog(this) != true)
            return;

         var presetFile = new PresetFile();
         foreach (var category in Categories)
         {
            presetFile.Entries.Add(new PresetEntry
            {
               Category = category.Name,
               IsChecked = category.IsChecked
            });

            foreach (var group in category.Children.OfType<ParameterGroupNode>())
            {
               foreach (var value in group.Children.OfType<ParameterValueNode>())
               {
                  presetFile.Entries.Add(new PresetEntry
                  {
                     Category = category.Name,
                     Parameter = group.Name,
                     Value = value.Value,
                     IsChecked = value.IsChecked
                  });
               }
            }
         }

         try
         {
            var options = new JsonSerializerOptions { WriteIndented = true };
            // Write errors such as access denied or an invalid path are reported in a message box
            // instead of propagating.
            System.IO.File.WriteAllText(dialog.FileName, JsonSerializer.Serialize(presetFile, options));
         }
         catch (Exception ex)
         {
            WpfMessageBox.Show(this, "Could not save the preset.\n\n" + ex.Message,
               "Select+", WpfButtons.OK, WpfMessageBoxImage.Error);
         }
      }

      /// <summary>
      /// Applies entries in file order, matching category names and value strings by exact ordinal
      /// comparison. Entries without a matching node, and entries with any Type other than empty or
      /// "All elements", are collected and reported together. Parent states are recomputed once at
      /// the end.
      /// </summary>
      private void LoadPreset()
      {
         var dialog = new WpfOpenFileDialog
         {
            Title = "Load Select+ Preset",
            Filter = "Select+ preset (*.json)|*.json|JSON files (*.json)|*.json|All files (*.*)|*.*",
            DefaultExt = ".json",
            CheckFileExists = true
         };

         if (dialog.ShowDialog(this) != true)
            return;

         try
         {
            // A file containing just JSON null deserializes to null and is treated as an empty
            // preset.
            PresetFile presetFile = JsonSerializer.Deserialize<PresetFile>(System.IO.File.ReadAllText(dialog.FileName))
               ?? new PresetFile();
            var missingEntries = new List<string>();
            // Duplicate category names would make ToDictionary throw, and that is reported through
            // the catch below.
            var categories = Categories.ToDictionary(category => category.Name, StringComparer.Ordinal);

            foreach (var entry in presetFile.Entries)
            {
               if (!categories.TryGetValue(entry.Category, out var category))
               {
                  missingEntries.Add(FormatPresetPath(entry));
                  continue;
               }

               if (string.IsNullOrEmpty(entry.Type) || entry.Type == "All elements")
               {
                  if (string.IsNullOrEmpty(entry.Parameter))
                  {
                     // A category-level entry cascades to all of its values; later value entries
                     // for the same category then override individual values.
                     category.SetIsChecked(entry.IsChecked, updateChildren: true, updateParent: false);
                     continue;
                  }

                  var group = category.Children.OfType<ParameterGroupNode>()
                     .FirstOrDefault(candidate => candidate.Name == entry.Parameter);
                  var value = group?.Children.OfType<ParameterValueNode>()
                     .FirstOrDefault(candidate => candidate.Value == entry.Value);
                  if (value == null)
                     missingEntries.Add(FormatPresetPath(entry));
                  else
                     value.SetIsChecked(entry.IsChecked, updateChildren: false, updateParent: false);
               }
               else
               {
                  missingEntries.Add(FormatPresetPath(entry));
               }
            }

            foreach (var category in Categories)
               category.RefreshFromChildren();

            if (missingEntries.Count > 0)
            {
               WpfMessageBox.Show(this,
                  "The following saved paths were not found in the current model:\n\n" + string.Join("\n", missingEntries),
                  "Select+", WpfButtons.OK, WpfMessageBoxImage.Information);
            }
            ScheduleMatchCountUpdate();
         }
         catch (Exception ex)
         {
            WpfMessageBox.Show(this, "Could not load the preset.\n\n" + ex.Message,
               "Select+", WpfButtons.OK, WpfMessageBoxImage.Error);
         }
      }

      /// <summary>
      /// Formats entries for the missing-path message, for example "Doors &gt; Fire Rating = 60".
      /// This uses " = " before the value, so it is not the same format as GetPresetPath.
      /// </summary>
      private static string FormatPresetPath(PresetEntry entry)
      {
         string path = entry.Category;
         if (!string.IsNullOrEmpty(entry.Type))
            path += " > " + entry.Type;

         if (!string.IsNullOrEmpty(entry.Parameter))
            path += " > " + entry.Parameter + " = " + entry.Value;

         return path;
      }

      private void LogicToggle_Click(object? sender, WpfRoutedEventArgs e)
      {
         // Checked means AND, so an element must satisfy every group; unchecked means OR.
         logicToggle.Content = logicToggle.IsChecked == true ? "All (AND)" : "Any (OR)";
         ScheduleMatchCountUpdate();
      }

      private void NarrowingToggle_Click(object? sender, WpfRoutedEventArgs e)
      {
         narrowingToggle.Content = narrowingToggle.IsChecked == true ? "ON" : "OFF";
         ScheduleMatchCountUpdate();
      }

      /// <summary>
      /// Converts the same index-based result that the count uses, so the selection applied agrees
      /// with the displayed count.
      /// </summary>
      private List<ElementId> GetMatchingElementIds()
      {
         return GetMatchingElementIdsFromIndex().ToList();
      }

      /// <summary>
      /// Reads UIThemeManager.CurrentTheme through reflection and treats a value whose text is
      /// "Dark" as the dark theme. Any failure leaves the light palette. Then fills the brush
      /// resources the markup looks up and picks the matching logo.
      /// </summary>
      private void ApplyRevitTheme()
      {
         bool isDark = false;
         try
         {
            Type? uiThemeManager = Type.GetType("Autodesk.Revit.UI.UIThemeManager, RevitAPIUI");
            object? currentTheme = uiThemeManager?.GetProperty("CurrentTheme", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)?.GetValue(null);
            isDark = string.Equals(currentTheme?.ToString(), "Dark", StringComparison.OrdinalIgnoreCase);
         }
         catch
         {
            // Keep the Revit light palette if the theme manager is unavailable.
         }

         Resources["RevitBgBrush"] = CreateBrush(isDark ? "#102840" : "#FAFAF9");
         Resources["RevitTextBrush"] = CreateBrush(isDark ? "#FFFFFF" : "#1D4063");
         Resources["RevitSecondaryBtnBrush"] = CreateBrush(isDark ? "#163451" : "#275280");
         // The hover brush is the same colour in both themes.
         Resources["RevitSecondaryBtnHoverBrush"] = CreateBrush("#1D4063");
         Resources["RevitBorderBrush"] = CreateBrush(isDark ? "#163451" : "#E3E7EB");
         Resources["RevitSelectedBrush"] = CreateBrush(isDark ? "#163451" : "#D8E8F7");
         Resources["RevitControlBgBrush"] = CreateBrush(isDark ? "#163451" : "#FFFFFF");
         ApplyHeaderLogo(isDark);
      }

      private void ApplyHeaderLogo(bool isDark = false)
      {
         try
         {
            // Loads the logo embedded in the SelectPlus assembly, choosing the file that matches
            // the theme.
            var logoUri = new Uri("pack://application:,,,/SelectPlus;component/" + (isDark ? "logo_dark.png" : "logo_light.png"), UriKind.Absolute);
            HeaderLogo.Source = new System.Windows.Media.Imaging.BitmapImage(logoUri);
         }
         catch
         {
            // Keep the XAML logo if the embedded resource is unavailable.
         }
      }

      private static System.Windows.Media.SolidColorBrush CreateBrush(string color)
      {
         // ConvertFromString throws on text it cannot parse; freezing makes the brush read-only,
         // so it can be shared.
         var brush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color));
         brush.Freeze();
         return brush;
      }

      /// <summary>
      /// Recomputes the matches from the current check state instead of reusing the last displayed
      /// count, then replaces the Revit selection with them.
      /// </summary>
      private void ApplySelection()
      {
         MatchingElementIds = GetMatchingElementIds();
         _uidoc.Selection.SetElementIds(MatchingElementIds);
      }

      /// <summary>
      /// Applies the selection but leaves the window open for further adjustment.
      /// </summary>
      private void ApplyButton_Click(object? sender, WpfRoutedEventArgs e)
      {
         ApplySelection();
      }

      private void OkButton_Click(object? sender, WpfRoutedEventArgs e)
      {
         ApplySelection();
         // Setting DialogResult closes a modally shown window and reports success to the caller.
         DialogResult = true;
      }

      private void CancelButton_Click(object? sender, WpfRoutedEventArgs e)
      {
         // Closes without touching the selection; whatever a previous Apply wrote stays selected.
         Close();
      }
   }
}
