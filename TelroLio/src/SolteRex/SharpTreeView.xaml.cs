using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Дерево с флажками; корень показывается первым узлом.
    /// </summary>
    public partial class SharpTreeView : UserControl
    {
        private SharpTreeNode _root;

        public SharpTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Корень дерева; null - дерево пустое.
        /// </summary>
        public SharpTreeNode Root
        {
            get { return _root; }
            set
            {
                _root = value;
                PART_treeView.ItemsSource = value == null ? null : new[] { value };
            }
        }
    }
}
