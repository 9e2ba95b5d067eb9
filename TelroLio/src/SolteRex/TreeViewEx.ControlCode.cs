/*
 * Implements selection, mouse handling and tree editing for the control. In single mode it only
 * forwards the inner TreeView's selection change. In multi-select mode it also keeps its own set
 * of highlighted items next to the TreeView's single selection, recolouring each member, and uses
 * _multiLastSelected as the anchor for Shift ranges. Preview mouse handlers choose between Ctrl
 * toggling, Shift ranges and plain clicks; a plain click flows through the selection-changed
 * handler, which empties the set and adds the new item. Add, insert, delete and clear keep the set
 * and the anchor consistent with the items.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteRex {
    public partial class TreeViewEx {
        /// <summary>
        /// Items currently multi-selected. Every stored value is null, so the dictionary works as a
        /// set, and membership decides whether MultiSelect and MultiDeselect recolour anything.
        /// </summary>
        private Dictionary<TreeViewItemEx, string> _multiSelectedItems = new Dictionary<TreeViewItemEx, string>();

        private void RaiseEventSelChanged(TreeViewItemEx item) {
            if (OnSelChanged != null)
                OnSelChanged(item);
        }

        /// <summary>
        /// Passes the live dictionary rather than a copy, so subscribers also see later changes to
        /// it.
        /// </summary>
        private void RaiseEventMultipleSelChanged(Dictionary<TreeViewItemEx, string> multiSelectedItems) {
            if (OnMultiSelChanged != null)
                OnMultiSelChanged(multiSelectedItems);
        }

        public void RaiseEventContexMenu(TreeViewItemEx item) {
            if (OnContexMenu != null)
                OnContexMenu(item);
        }

        public TreeViewItemEx GetSelectedItem() {
            return PART_treeView.SelectedItem as TreeViewItemEx;
        }

        /// <summary>
        /// Does nothing for an item already in the set, so repeated range passes are harmless;
        /// Dictionary.Add would throw on a duplicate key.
        /// </summary>
        private void MultiSelect(TreeViewItemEx treeViewItem) {
            if (!_multiSelectedItems.ContainsKey(treeViewItem)) {
                treeViewItem.Background = Brushes.DodgerBlue;
                treeViewItem.Foreground = Brushes.White;
                _multiSelectedItems.Add(treeViewItem, null);
            }
        }

        /// <summary>
        /// Resets to a fixed white background and black text. Items not in the set keep their
        /// colours.
        /// </summary>
        private void MultiDeselect(TreeViewItemEx treeViewItem) {
            if (_multiSelectedItems.ContainsKey(treeViewItem)) {
                treeViewItem.Background = Brushes.White;
                treeViewItem.Foreground = Brushes.Black;
                _multiSelectedItems.Remove(treeViewItem);
            }
        }

        private void MultiSelectedFlip(TreeViewItemEx treeViewItem) {
            if (!_multiSelectedItems.ContainsKey(treeViewItem)) {
                MultiSelect(treeViewItem);
            }
            else {
                // Before removal, the item loses its TreeView selection but gets focus, so it
                // stays focused without showing as the TreeView's selected item.
                treeViewItem.IsSelected = false;
                treeViewItem.Focus();

                MultiDeselect(treeViewItem);
            }
        }

        /// <summary>
        /// Selects everything from the first root to the last item in depth-first order and makes
        /// the first root the new anchor. The TreeView's own selection is cleared first, so only
        /// the multi-select highlight remains.
        /// </summary>
        public void MultiSelectAll() {
            if (PART_treeView.Items.Count > 0) {
                TreeViewItemEx selectedItem = GetSelectedItem();
                if (selectedItem != null)
                    selectedItem.IsSelected = false;
                _multiLastSelected = PART_treeView.Items[0] as TreeViewItemEx;
                TreeViewItemEx lastItem = PART_treeView.Items[PART_treeView.Items.Count - 1] as TreeViewItemEx;
                // Follows last children down to the final item in pre-order. For example, roots A
                // and B, with B holding B1 and B2 and B2 holding B2x, gives B2x; collapsed nodes
                // count too.
                while (lastItem != null && lastItem.Items.Count > 0)
                    lastItem = lastItem.Items[lastItem.Items.Count - 1] as TreeViewItemEx;
                // If either end is not a TreeViewItemEx, no event is raised, although the anchor
                // has already been replaced.
                if (_multiLastSelected == null || lastItem == null) return;
                bool isStartFound = false;
                bool isEndFound = false;
                MultiRecursiveSelection(ref isStartFound, ref isEndFound, PART_treeView.Items, lastItem);
                RaiseEventMultipleSelChanged(_multiSelectedItems);
            }
        }

        /// <summary>
        /// Walks the items depth-first in pre-order, sharing the two flags across all recursion
        /// levels through ref. Items before the first of the two ends (item or _multiLastSelected)
        /// are deselected, items from that end through the other are selected, and later items are
        /// deselected. The set therefore becomes exactly the range, whichever end comes first.
        /// Example: order A, B, C, D with anchor D and item B: A is deselected, B starts the range,
        /// C is selected, and D is selected and ends it.
        /// </summary>
        private void MultiRecursiveSelection(ref bool isStartFound, ref bool isEndFound, ItemCollection items, TreeViewItemEx item) {
            foreach (TreeViewItemEx treeViewItem in items) {
                if (!isStartFound && !isEndFound) {
                    if (treeViewItem == item || treeViewItem == _multiLastSelected) {
                        isStartFound = true;
                        MultiSelect(treeViewItem);
                        // When both ends are the same item, the range is just that item and ends
                        // at once.
                        if (treeViewItem == item && treeViewItem == _multiLastSelected)
                            isEndFound = true;
                    } else {
                        MultiDeselect(treeViewItem);
                    }
                }
                else if (isStartFound && !isEndFound) {
                    if (treeViewItem == item || treeViewItem == _multiLastSelected)
                        isEndFound = true;
                    MultiSelect(treeViewItem);
                }
                else {
                    MultiDeselect(treeViewItem);
                }

                // Children are visited after their parent, which gives pre-order, including
                // children of collapsed nodes.
                MultiRecursiveSelection(ref isStartFound, ref isEndFound, treeViewItem.Items, item);
            }
        }

        /// <summary>
        /// The single-selection event fires on every change, even in multi mode and even when the
        /// selection became null.
        /// </summary>
        private void PART_treeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e) {
            var selectedItem = GetSelectedItem();
            RaiseEventSelChanged(selectedItem);

            if (IsMultiSelect) {
                // A null selection, such as one caused by the flip or a Ctrl-click clearing
                // IsSelected, changes nothing further.
                if (selectedItem == null) return;
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
                    !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) {
                    // The keys are copied first because MultiDeselect removes entries, and
                    // changing the dictionary while enumerating its keys would throw.
                    List<TreeViewItemEx> items = new List<TreeViewItemEx>();
                    foreach (TreeViewItemEx item in _multiSelectedItems.Keys) {
                        items.Add(item);
                    }
                    foreach (TreeViewItemEx treeViewItem in items) {
                        MultiDeselect(treeViewItem);
                    }
                }
                // After a plain selection the set is empty, so the flip adds the item. With Ctrl
                // or Shift held, for example during keyboard navigation, it toggles the item
                // within the existing set.
                MultiSelectedFlip(selectedItem);
                RaiseEventMultipleSelChanged(_multiSelectedItems);
            }
        }

        #region Events

        public void BringSelectedIntoView() {
            var selectedItem = GetSelectedItem();
            if (selectedItem != null) {
                // The rectangle is one pixel wide and 80% of the control's height, but at least
                // 30: ActualHeight 500 gives 400, and ActualHeight 20 gives 30. This asks for the
                // item plus space beneath it to be shown.
                selectedItem.BringIntoView(new System.Windows.Rect(0, 0, 1, ActualHeight > 30 ? ActualHeight * 8 / 10 : 30));
            }
        }

        /// <summary>
        /// Starts from the hit-tested element and climbs through Parent, or TemplatedParent when
        /// Parent is null. It stops at a TreeViewItem, the TreeView, null or a
        /// non-FrameworkElement, and returns the result only if it is a TreeViewItemEx. A click on
        /// empty tree space yields null.
        /// </summary>
        private TreeViewItemEx SearchItemByHit(object sender, MouseButtonEventArgs e) {
            TreeView tv = (TreeView)sender;
            System.Windows.IInputElement targetItem = tv.InputHitTest(e.GetPosition(tv));

            while (!(targetItem is TreeView) && (targetItem != null)) {
                if (targetItem is TreeViewItem || !(targetItem is System.Windows.FrameworkElement)) { break; }
                System.Windows.FrameworkElement targetFwElem = (System.Windows.FrameworkElement)targetItem;
                targetItem = (System.Windows.IInputElement)(targetFwElem.Parent ?? targetFwElem.TemplatedParent);
            }
            return targetItem as TreeViewItemEx;
        }

        private void PART_treeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            var targetedItem = SearchItemByHit(sender, e);

            if (targetedItem != null) {
                targetedItem.Focus();
                // Marking the event handled stops further routing of right-button presses on
                // items; presses off any item pass through.
                e.Handled = true;
            }
        }

        private void PART_treeView_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            var targetedItem = SearchItemByHit(sender, e);

            if (targetedItem != null) {
                e.Handled = true;
            }

            // Fires even when no item was hit, passing null, so subscribers must accept null.
            RaiseEventContexMenu(targetedItem);
        }

        private void PART_treeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (IsMultiSelect) {
                TreeViewItemEx targetedItem = SearchItemByHit(sender, e);
                if (targetedItem != null) {
                    TreeViewItemEx selectedItem = GetSelectedItem();

                    // Ctrl-click clears the TreeView's selection, makes the target the anchor and
                    // toggles it in the set. Handling the event keeps the TreeView from selecting
                    // it, and any IsSelected left on the target is cleared while its focus is
                    // kept.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                        if (selectedItem != null)
                            selectedItem.IsSelected = false;
                        _multiLastSelected = targetedItem;
                        MultiSelectedFlip(targetedItem);
                        if (targetedItem.IsSelected) {
                            targetedItem.IsSelected = false;
                            targetedItem.Focus();
                        }
                        e.Handled = true;
                        RaiseEventMultipleSelChanged(_multiSelectedItems);
                    }
                    else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                        // The anchor is the TreeView's selected item if there is one, otherwise
                        // the previous anchor, otherwise the target itself, which gives a one-item
                        // range.
                        if (selectedItem != null) {
                            selectedItem.IsSelected = false;
                            _multiLastSelected = selectedItem;
                        }
                        if (_multiLastSelected == null) { _multiLastSelected = targetedItem; }
                        bool isStartFound = false;
                        bool isEndFound = false;
                        MultiRecursiveSelection(ref isStartFound, ref isEndFound, PART_treeView.Items, targetedItem);
                        if (targetedItem.IsSelected) {
                            targetedItem.IsSelected = false;
                            targetedItem.Focus();
                        }
                        e.Handled = true;
                        RaiseEventMultipleSelChanged(_multiSelectedItems);
                    } else {
                        // A plain click forces selection only when nothing is selected. Otherwise
                        // the TreeView's default handling selects the item, and the selected-item
                        // handler rebuilds the set.
                        if(selectedItem == null)
                            targetedItem.IsSelected = true;
                    }
                }
            }
        }
        #endregion

        #region public
        /// <summary>
        /// Recurses depth-first, setting each child after its own subtree and the root last. The
        /// root is expanded or collapsed even when it has no children.
        /// </summary>
        private void ExpandAllNodes(TreeViewItem rootItem, bool expand) {
            foreach (TreeViewItem treeViewItem in rootItem.Items) {
                if (treeViewItem != null) {
                    ExpandAllNodes(treeViewItem, expand);
                    treeViewItem.IsExpanded = expand;
                }
            }
            rootItem.IsExpanded = expand;
        }

        /// <summary>
        /// TreeView içeisindeki tüm kayıtları kapayan komut.
        /// </summary>
        /// <remarks>Tüm kök elemanlarına ExpandAllNodes methodu uygular.</remarks>
        public void CollapseAll() {
            // Applies the recursive walk to each root, so nested nodes at every depth are
            // collapsed.
            foreach (TreeViewItem item in Items) {
                ExpandAllNodes(item, false);
            }
        }

        /// <summary>
        /// TreeView içeisindeki tüm kayıtları açan komut.
        /// </summary>
        public void ExpandAll() {
            foreach (TreeViewItem item in Items) {
                ExpandAllNodes(item, true);
            }
        }

        /// <summary>
        /// TreeView'i tamamen temizler.
        /// </summary>
        /// <remarks>Items.Clear metodunu çağırır.</remarks>
        public void ClearAll() {
            // The keys are copied before deselecting because MultiDeselect removes them, and items
            // are recoloured before they leave the tree. Dropping the anchor keeps a later
            // Shift-click from ranging toward a removed item.
            foreach (TreeViewItemEx treeViewItem in new List<TreeViewItemEx>(_multiSelectedItems.Keys))
                MultiDeselect(treeViewItem);
            _multiLastSelected = null;
            Items.Clear();
        }

        /// <summary>
        /// Removes the item and its whole subtree from the set and clears the anchor if it lies
        /// inside that subtree. Children that are not TreeViewItemEx are skipped.
        /// </summary>
        private void MultiForget(TreeViewItemEx treeViewItem) {
            MultiDeselect(treeViewItem);
            if (treeViewItem == _multiLastSelected)
                _multiLastSelected = null;
            foreach (object child in treeViewItem.Items) {
                TreeViewItemEx childItem = child as TreeViewItemEx;
                if (childItem != null)
                    MultiForget(childItem);
            }
        }

        /// <summary>
        /// Kök dizimine dosya ekleyen komut.
        /// </summary>
        /// <param name="item">Eklenecek olan TreeViewItemEx tipindeki dosya değişkeni.</param>
        public TreeViewItemEx AddItem(TreeViewItemEx item) {
            // Returns the same item, so a caller can add a node and keep using it in one
            // expression.
            Items.Add(item);
            return item;
        }

        /// <summary>
        /// Kök dizimine dosya ekleyen komut.
        /// </summary>
        /// <param name="insertIndex">Hangi sıraya dosyanın ekleneceğini belirler.</param>
        /// <param name="item">Eklenecek olan TreeViewItemEx tipindeki dosya değişkeni.</param>
        public TreeViewItemEx InsertItem(int insertIndex, TreeViewItemEx item) {
            Items.Insert(insertIndex, item);
            return item;
        }

        /// <summary>
        /// Kök dizininden dosya silen komut.
        /// </summary>
        /// <param name="item">Silinecek olan TreeViewItemEx tipindeki dosya değişkeni.</param>
        public void DeleteItem(TreeViewItemEx item) {
            if (item != null) {
                // The multi-select state is cleared only when the item is one of the roots.
                if (Items.Contains(item))
                    MultiForget(item);
                Items.Remove(item);
            }
        }
        #endregion
    }
}
