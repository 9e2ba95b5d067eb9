/*
 * Defines the node type used in the tree: a TreeViewItem with two bindable dependency properties,
 * an image Icon and a text AfterHeader, plus helpers that add and remove child nodes in its own
 * Items collection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolteRex {
    public class TreeViewItemEx : TreeViewItem {
        public static readonly DependencyProperty IconProperty;
        public static readonly DependencyProperty AfterHeaderProperty;

        public ImageSource Icon {
            get { return (ImageSource) GetValue(IconProperty);}
            set { SetValue(IconProperty, value); }
        }

        public string AfterHeader {
            get { return (string)GetValue(AfterHeaderProperty); }
            set { SetValue(AfterHeaderProperty, value); }
        }

        static TreeViewItemEx() {
            IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(TreeViewItemEx), new PropertyMetadata(null));
            // Icon defaults to null and AfterHeader to an empty string.
            AfterHeaderProperty = DependencyProperty.Register("AfterHeader", typeof(string), typeof(TreeViewItemEx), new PropertyMetadata(""));
        }

        
        public TreeViewItemEx(){ }

        /// <summary>
        /// Chains to the parameterless constructor, then uses the text as the Header.
        /// </summary>
        public TreeViewItemEx(string text) : this() { Header = text; }

        #region public
        /// <summary>
        /// Works only on this node's direct children, not on the tree's roots.
        /// </summary>
        public void AddItem(TreeViewItemEx item) {
            Items.Add(item);
        }

        public void DeleteItem(TreeViewItemEx item) {
            Items.Remove(item);
        }
        #endregion
    }
}
