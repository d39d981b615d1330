/*
 * Models one node of a checkable, collapsible tree for Xamarin.Forms binding. ChangeExpandedState
 * walks a node's descendants to set IsVisible, then raises ExpandableNodeStateChanged. Assigning
 * IsChecked pushes the value down to every descendant, then walks up ParentNode, recomputing each
 * ancestor from its children as true, false or null for mixed. CheckedChangesFinished fires only
 * on the node whose setter was used.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using Xamarin.Forms;

#endregion

namespace Core.Helpers.GUI.TreesAndSearch
{
  public class TreeNodeVm : BaseViewModel
  {
    public readonly TreeNodeVm ParentNode;

    public TreeNodeVm(int level, TreeNodeVm parentNode)
    {
      Level = level;
      ParentNode = parentNode;
      ChangeExpandedStateCommand = new Command(ChangeExpandedState);
      ChildNodes = new List<TreeNodeVm>();
    }

    public bool IsVisible { get; protected set; }

    public string Text
    {
      get => NotifyPropertyGet(() => Text);
      set => NotifyPropertySet(() => Text, value);
    }

    public bool IsEven
    {
      get => NotifyPropertyGet(() => IsEven);
      set => NotifyPropertySet(() => IsEven, value);
    }

    public bool IsParentNode
    {
      get => NotifyPropertyGet(() => IsParentNode);
      set => NotifyPropertySet(() => IsParentNode, value);
    }

    public int Level { get; }
    public ICommand ChangeExpandedStateCommand { get; }

    public bool IsExpanded
    {
      get => NotifyPropertyGet(() => IsExpanded);
      set => NotifyPropertySet(() => IsExpanded, value);
    }

    public IList<TreeNodeVm> ChildNodes { get; }

    public event Action ExpandableNodeStateChanged;
    public event Action<TreeNodeVm> NeedFocusing;
    public event EventHandler<bool?> CheckedChangesFinished; // When change value from GUI

    public bool? IsChecked
    {
      get => NotifyPropertyGet(() => IsChecked);
      set
      {
        // Identical assignments return early, so CheckedChangesFinished is not raised when nothing
        // changes.
        if (IsChecked == value) return;
        SetCheckedState(value);
        CheckedChangesFinished?.Invoke(this, value);
      }
    }

    public bool IsExpandable
    {
      get => NotifyPropertyGet(() => IsExpandable);
      set => NotifyPropertySet(() => IsExpandable, value);
    }

    public static void ChangeExpandedState(object obj)
    {
      var node = obj as TreeNodeVm;
      if (node == null || !node.IsParentNode) return;

      if (node.IsExpanded)
      {
        HideChildsNodes(node);
        node.IsExpanded = false;
        node.ExpandableNodeStateChanged?.Invoke();
      }
      else
      {
        ShowChildNodes(node);
        node.IsExpanded = true;
        node.ExpandableNodeStateChanged?.Invoke();
      }
    }

    protected void RaiseNeedFocusing() => NeedFocusing?.Invoke(this);


    private static void ShowChildNodes(TreeNodeVm node)
    {
      foreach (var item in node.ChildNodes)
      {
        item.IsVisible = true;
        // Descendants under a collapsed child stay hidden; only expanded subtrees are revealed
        // again.
        if (item.IsExpanded)
          ShowChildNodes(item);
      }
    }

    private static void HideChildsNodes(TreeNodeVm node)
    {
      foreach (var item in node.ChildNodes)
      {
        item.IsVisible = false;
        // Recurses into every expandable child whatever its own IsExpanded, hiding the whole
        // subtree.
        if (item.IsExpandable)
          HideChildsNodes(item);
      }
    }

    private void SetCheckedState(bool? checkedState, bool updateParent = true)
    {
      NotifyPropertySet(() => IsChecked, checkedState);
      // Children get updateParent false, so ancestors are recomputed once after the whole subtree
      // is set rather than once per child.
      foreach (var child in ChildNodes) child.SetCheckedState(checkedState, false);

      if (!updateParent) return;

      ParentNode?.UpdateCheckedState();
    }

    private void UpdateCheckedState()
    {
      // Folds children starting from false: the result stays false only while every child is false
      // and becomes null on the first other value, so [false,false] gives false and [true,false]
      // gives null.
      bool? newCheckedState = false;
      var allChilds = true;
      foreach (var item in ChildNodes)
      {
        if (item.IsChecked != true) allChilds = false;

        newCheckedState = newCheckedState == item.IsChecked ? item.IsChecked : null;
      }

      // All-true needs this override because the fold turns null at the first true; [true,true]
      // ends true here, and a node with no children also becomes true.
      if (allChilds) newCheckedState = true;

      NotifyPropertySet(() => IsChecked, newCheckedState);
      ParentNode?.UpdateCheckedState();
    }
  }
}
