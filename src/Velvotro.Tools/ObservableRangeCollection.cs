using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Velvotro.Virtualizing {
	/// <summary>
	/// An ObservableCollection that takes many items at once: AddRange raises one Reset instead of
	/// one Add per item, so a bound list lays itself out once.
	/// </summary>
	public class ObservableRangeCollection<T> : ObservableCollection<T> {
		public ObservableRangeCollection() {
		}

		public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) {
		}

		public void AddRange(IEnumerable<T> collection) {
			CheckReentrancy();
			foreach (var item in collection)
				Items.Add(item);
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
