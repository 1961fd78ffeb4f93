/*
 * View-model tree for a WPF tree view. Nodes raise change notifications and are visible only while
 * both the search filter and the narrowing filter allow them. Setting IsChecked on a checkable
 * node pushes the value down to every checkable descendant, then recomputes each checkable
 * ancestor from its own descendants, so one click leaves the whole tree consistent. Category and
 * value nodes carry the element ids they stand for, and value nodes show a live match count. A
 * minimal ICommand wrapper is included for binding actions.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autodesk.Revit.DB;

namespace QuickSelectPlus.UI;

public abstract class TreeNode : INotifyPropertyChanged
{
    private bool _isExpanded;
    private bool _searchVisible = true;
    private bool _narrowingVisible = true;

    protected TreeNode(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public TreeNode? Parent { get; internal set; }

    public ObservableCollection<TreeNode> Children { get; } = new();

    /// <summary>
    /// IsVisible is computed and has no setter of its own, so both visibility setters raise its
    /// change notification themselves.
    /// </summary>
    public bool IsVisible => _searchVisible && _narrowingVisible;

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetField(ref _isExpanded, value);
    }

    public void SetSearchVisible(bool value)
    {
        // SetField raises IsSearchVisible, and IsVisible is raised only when the flag actually
        // changed.
        if (SetField(ref _searchVisible, value, nameof(IsSearchVisible)))
        {
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public void SetNarrowingVisible(bool value)
    {
        if (SetField(ref _narrowingVisible, value, nameof(IsNarrowingVisible)))
        {
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsSearchVisible => _searchVisible;

    public bool IsNarrowingVisible => _narrowingVisible;

    /// <summary>
    /// Parent must be set here, because SetIsChecked walks up through Parent. A node added to
    /// Children directly is never reached by that upward walk.
    /// </summary>
    public void AddChild(TreeNode child)
    {
        child.Parent = this;
        Children.Add(child);
    }

    /// <summary>
    /// Depth-first, pre-order walk over the whole subtree, not only the direct children.
    /// Non-checkable nodes are not returned, but their subtrees are still searched.
    /// </summary>
    public IEnumerable<CheckableNode> GetCheckableDescendants()
    {
        foreach (TreeNode child in Children)
        {
            if (child is CheckableNode checkable)
            {
                yield return checkable;
            }

            foreach (CheckableNode nested in child.GetCheckableDescendants())
            {
                yield return nested;
            }
        }
    }

    /// <summary>
    /// The base version only recurses. A refresh that starts anywhere therefore reaches the deepest
    /// nodes before an override recomputes its own state.
    /// </summary>
    public virtual void RefreshFromChildren()
    {
        foreach (TreeNode child in Children)
        {
            child.RefreshFromChildren();
        }
    }

    /// <summary>
    /// Returns true only when the value changed, so callers can chain further notifications. When
    /// no name is given, the calling member's name is used.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        RaisePropertyChanged(name);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

public abstract class CheckableNode : TreeNode
{
    private bool? _isChecked;

    protected CheckableNode(string name, bool? isChecked) : base(name)
    {
        _isChecked = isChecked;
    }

    public bool? IsChecked
    {
        get => _isChecked;
        set => SetIsChecked(value, updateChildren: true, updateParent: true);
    }

    /// <summary>
    /// The two flags stop the recursion from bouncing. Descendants are set without each of them
    /// walking back up, and a single upward pass follows at the end.
    /// </summary>
    public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
    {
        // A childless node cannot be indeterminate, so null is stored as false.
        if (Children.Count == 0 && value is null)
        {
            value = false;
        }

        SetField(ref _isChecked, value, nameof(IsChecked));

        if (updateChildren)
        {
            // Descendants get the same value, which includes null when a node with children is set
            // to indeterminate.
            foreach (CheckableNode child in GetCheckableDescendants())
            {
                child.SetIsChecked(value, updateChildren: true, updateParent: false);
            }
        }

        if (updateParent)
        {
            // The walk passes through non-checkable ancestors as well, refreshing each checkable
            // one, so a mixed state ripples up to the root.
            TreeNode? node = Parent;
            while (node is not null)
            {
                if (node is CheckableNode checkableAncestor)
                {
                    checkableAncestor.RefreshFromChildren();
                    node = checkableAncestor.Parent;
                    continue;
                }

                node = node.Parent;
            }
        }
    }

    /// <summary>
    /// State is derived from all checkable descendants, not only from direct children. For example,
    /// true and true give true, false and false give false, and true and false give null. With no
    /// checkable descendants the stored value is kept.
    /// </summary>
    public override void RefreshFromChildren()
    {
        base.RefreshFromChildren();
        List<CheckableNode> checkableChildren = GetCheckableDescendants().ToList();
        if (checkableChildren.Count == 0)
        {
            return;
        }

        bool allChecked = checkableChildren.All(node => node.IsChecked == true);
        bool noneChecked = checkableChildren.All(node => node.IsChecked == false);
        // The field is written directly rather than through IsChecked, so the refresh does not
        // trigger another push down or walk up.
        SetField(ref _isChecked, allChecked ? true : noneChecked ? false : null, nameof(IsChecked));
    }
}

public sealed class CategoryNode : CheckableNode
{
    /// <summary>
    /// The node starts checked, and the ids are copied into a new set, so duplicate ids collapse
    /// into one.
    /// </summary>
    public CategoryNode(string name, IEnumerable<ElementId> ids) : base(name, true)
    {
        ElementIds = new HashSet<ElementId>(ids);
    }

    public HashSet<ElementId> ElementIds { get; }
}

public sealed class ParameterGroupNode : CheckableNode
{
    public ParameterGroupNode(string name) : base(name, true)
    {
    }
}

public sealed class ParameterValueNode : CheckableNode
{
    private int _matchCount;

    /// <summary>
    /// MatchCount starts as the number of distinct ids, but later assignments can change it
    /// independently of ElementIds.
    /// </summary>
    public ParameterValueNode(string value, IEnumerable<ElementId> ids) : base(value, true)
    {
        Value = value;
        ElementIds = new HashSet<ElementId>(ids);
        MatchCount = ElementIds.Count;
    }

    public string Value { get; }

    public HashSet<ElementId> ElementIds { get; }

    public int MatchCount
    {
        get => _matchCount;
        set
        {
            // DisplayText is computed, so it is raised here whenever the count changes. For
            // example, a value "Wall" with a count of 1200 shows as "Wall (1,200)".
            if (SetField(ref _matchCount, value))
            {
                RaisePropertyChanged(nameof(DisplayText));
            }
        }
    }

    public string DisplayText => $"{Value} ({MatchCount:N0})";
}

/// <summary>
/// CanExecute is fixed at true, and CanExecuteChanged subscriptions are forwarded to WPF's
/// CommandManager.RequerySuggested.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action _execute;

    public RelayCommand(Action execute)
    {
        _execute = execute;
    }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => _execute();

    public event EventHandler? CanExecuteChanged
    {
        add => System.Windows.Input.CommandManager.RequerySuggested += value;
        remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
    }
}
