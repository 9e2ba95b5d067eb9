/*
 * Wraps a panel's child collection so that adding, removing and clearing children also raise
 * CollectionChanged, letting code outside the panel watch its children; each override changes the
 * base collection and then reports the change, with its index where it has one.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex.Charting
{
	/// <summary>
	/// Коллекция дочерних элементов панели, сообщающая о добавлении и удалении элементов.
	/// </summary>
	public class NotifyingUIElementCollection : UIElementCollection, INotifyCollectionChanged
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public NotifyingUIElementCollection(UIElement visualParent, FrameworkElement logicalParent)
			: base(visualParent, logicalParent)
		{
		}

		public override int Add(UIElement element)
		{
			int index = base.Add(element);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, element, index));
			return index;
		}

		public override void Remove(UIElement element)
		{
			// The index is taken before removal, because afterwards the element is no longer
			// found; -1 means it was absent, and then no event is raised.
			int index = IndexOf(element);
			base.Remove(element);
			if (index >= 0)
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, element, index));
		}

		public override void Clear()
		{
			base.Clear();
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (CollectionChanged != null) CollectionChanged(this, e);
		}
	}
}
