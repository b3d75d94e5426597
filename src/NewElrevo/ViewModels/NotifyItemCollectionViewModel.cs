/*
 * Mirrors a source INotifyCollectionChanged into Items, creating one item per model through
 * CreateItem and keeping the model–item pairs in TupleList in source order. For Add and Remove
 * only the first changed item is handled, Reset clears everything, and other actions only reach
 * OnNotifyCollectionChanged. InsertStartIndex offsets insertions, so Items can hold entries ahead
 * of the mirrored ones. CleanUp detaches the handler from the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Lunacy.Mvvm;

namespace NewElrevo.ViewModels;

/// <summary>
/// Maintains a collection of ViewModels based on <see cref="INotifyCollectionChanged"/>.
/// </summary>
/// <typeparam name="TModel">Source collection item type.</typeparam>
/// <typeparam name="TItem">The element type of the editable collection.</typeparam>
public abstract class NotifyItemCollectionViewModel<TModel, TItem> : ViewModelBase
{
	private readonly INotifyCollectionChanged _notifyCollectionChanged;
	protected int InsertStartIndex { get; set; }

	protected readonly List<(TModel Model, TItem Item)> TupleList = new List<(TModel Model, TItem Item)>();

	/// <summary>
	/// Items, this collection will be updated.
	/// </summary>
	public ObservableCollection<TItem> Items { get; } = new();

	protected NotifyItemCollectionViewModel(INotifyCollectionChanged notifyCollectionChanged)
	{
		_notifyCollectionChanged = notifyCollectionChanged;
		_notifyCollectionChanged.CollectionChanged += NotifyCollectionChangedOnCollectionChanged;
	}

	public override void CleanUp()
	{
		_notifyCollectionChanged.CollectionChanged -= NotifyCollectionChangedOnCollectionChanged;
	}

	protected TItem GetItem(TModel model)
	{
		// Gives default when the model is not tracked.
		return GetTupleValueByModel(model) is var (_, item) ? item : default;
	}

	private (TModel, TItem)? GetTupleValueByModel(TModel model)
	{
		// Important that this method always returns same item by model
		var index = TupleList.FindIndex(p => (object)p.Model == (object)model);
		return index < 0 ? null : TupleList[index];

	}

	private void NotifyCollectionChangedOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add:
				if (e.NewItems?[0] is TModel insertModel)
					Insert(e.NewStartingIndex, insertModel);
				break;
			case NotifyCollectionChangedAction.Remove:
				if (e.OldItems?[0] is TModel removeItem)
					Remove(removeItem);
				break;
			case NotifyCollectionChangedAction.Reset:
				Clear();
				break;
		}

		OnNotifyCollectionChanged();
	}

	private void Insert(int index, TModel model)
	{
		var item = CreateItem(index, model);
		// With InsertStartIndex 2, source index 0 lands at Items index 2, while TupleList keeps
		// the raw index to stay aligned with the source.
		Items.Insert(index + InsertStartIndex, item);
		TupleList.Insert(index, (model, item));
	}

	private void Remove(TModel model)
	{
		// A model that is not tracked is ignored.
		if (GetTupleValueByModel(model) is not var (foundModel, item))
			return;
		Items.Remove(item);
		TupleList.Remove((foundModel, item));
		OnRemove(foundModel, item);
	}

	private void Clear()
	{
		// Each item leaves Items and gets OnRemove before the pair list is emptied.
		foreach (var (model, item) in TupleList)
		{
			Items.Remove(item);
			OnRemove(model, item);
		}

		TupleList.Clear();
	}

	protected virtual void OnNotifyCollectionChanged()
	{
	}

	/// <summary>
	/// Gets the source index; the base returns default, so subclasses supply the real item.
	/// </summary>
	protected virtual TItem CreateItem(int index, TModel model)
	{
		return default;
	}

	protected virtual void OnRemove(TModel model, TItem item)
	{
	}
}
