using System.Collections.ObjectModel;

namespace SolteRex
{
    /// <summary>
    /// Узел дерева SharpTreeView: заголовок, отметка (для отмечаемых узлов) и дочерние узлы.
    /// </summary>
    public class SharpTreeNode : ModuleNotifyBase
    {
        private bool? _isChecked;
        private bool _isExpanded;

        public SharpTreeNode(string header)
        {
            Header = header;
            Children = new ObservableCollection<SharpTreeNode>();
        }

        public string Header { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// Показывать ли у узла флажок
        /// </summary>
        public bool IsCheckable { get; set; }

        /// <summary>
        /// Отметка узла. Отметка, поставленная или снятая на узле, переходит на все его
        /// отмечаемые дочерние узлы (тип устройства - на все его серийные номера).
        /// </summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                if (value.HasValue)
                {
                    foreach (SharpTreeNode child in Children)
                    {
                        if (child.IsCheckable) child.IsChecked = value;
                    }
                }
                OnPropertyChanged();
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Скрытый узел не показывается
        /// </summary>
        public bool IsHidden { get; set; }

        public ObservableCollection<SharpTreeNode> Children { get; private set; }
    }
}
