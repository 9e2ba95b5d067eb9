/*
 * Hosts a TreeView part named PART_treeView and exposes its root items, an icon size and a
 * multi-select switch. Both settings are dependency properties registered once in the static
 * constructor. The private anchor field and the three events are shared with the selection logic
 * in the other part of this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolteRex {
    /// <summary>
    /// TreeViewEx.Control.xaml etkileşim mantığı
    /// </summary>
    public partial class TreeViewEx {
        private const int ICON_SIZE_DEFAULT = 32;
        /// <summary>
        /// Anchor item for Shift range selection. Ctrl-click, Shift-click and MultiSelectAll set
        /// it; ClearAll and item removal reset it to null.
        /// </summary>
        private TreeViewItemEx _multiLastSelected;
        public static readonly DependencyProperty IconSizeProperty;
        public static readonly DependencyProperty IsMultiSelectProperty;

        public ItemCollection Items => PART_treeView.Items;

        /// <summary>
        /// Always true; nothing here can switch it off.
        /// </summary>
        public bool IsShowLines => true;

        public int IconSize {
            get { return (int)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }

        public TreeViewItemEx SelectedItem {
            get { return GetSelectedItem();}
        }

        public bool IsMultiSelect {
            get { return (bool)GetValue(IsMultiSelectProperty); }
            set { SetValue(IsMultiSelectProperty, value); }
        }

        #region Events
        public event TreeViewSelectionChangedHandler OnSelChanged;
        public event TreeViewMultiSelectionChangedHandler OnMultiSelChanged;
        public event TreeViewContexMenu OnContexMenu;
        #endregion

        static TreeViewEx() {
            // IconSize defaults to 32 and IsMultiSelect to false.
            IconSizeProperty = DependencyProperty.Register("IconSize", typeof(int), typeof(TreeViewEx), new PropertyMetadata(ICON_SIZE_DEFAULT));
            IsMultiSelectProperty = DependencyProperty.Register("IsMultiSelect", typeof(bool), typeof(TreeViewEx), new PropertyMetadata(false));
        }

        public TreeViewEx() {
            InitializeComponent();
        }
    }
}
