/*
 * Keeps a menu in step with the navigator's collection list: a fixed "Create Collection" item
 * comes first, then a separator and one item per collection. Choosing a collection item exports
 * the current workspace selection into that collection through the export progress view. Each
 * collection item is also mirrored in IconsCollectionItems, and property handlers keep names and
 * icon counts current until the collection is removed.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using NewElrevo.Commands;
using NewElrevo.Export;
using Lunacy.Base;
using Lunacy.Mvvm;
using NewElrevo.ViewModels.Dialogs;

namespace NewElrevo.ViewModels.Assets;

public class IconsCollectionMenuItemsViewModel : NotifyItemCollectionViewModel<IconsCollectionViewModel, MenuItemViewModel>
{
    public ObservableCollection<MenuItemViewModel> IconsCollectionItems { get; set; } = new();
    
    private readonly MenuSeparatorViewModel _menuSeparator = new();

    public IconsCollectionMenuItemsViewModel(INotifyCollectionChanged iconsCollectionsViewModels) : base(iconsCollectionsViewModels)
    {
        Items.Add(new MenuItemViewModel
        {
                Header = "Create Collection",
                Command = Commands.Commands.CreateIconsCollections,
        });
        // Collection items begin after the Create item.
        InsertStartIndex = 1;
    }
    
    /// <summary>
    /// When the first collection appears, the separator goes in at index 1 and the start moves to
    /// 2, giving [Create, separator, collection]. When the last one goes, index 1 is dropped and
    /// the start returns to 1.
    /// </summary>
    protected override void OnNotifyCollectionChanged()
    {
        if (TupleList.Count == 1 && !Items.Contains(_menuSeparator))
        {
            Items.Insert(1, _menuSeparator);
            InsertStartIndex = 2;
        }
        else if (TupleList.Count == 0 && Items.Count > 1)
        {
            Items.RemoveAt(1);
            InsertStartIndex = 1;
        }
    }
    
    protected override MenuItemViewModel CreateItem(int index, IconsCollectionViewModel collectionItem)
    {
        // Subscribed so later renames and count changes update this item; OnRemove unsubscribes.
        collectionItem.PropertyChanged += IconsCollectionOnPropertyChanged;
        var menuItemViewModel = new MenuItemViewModel()
        {
                Header = collectionItem.Name,
                Command = new RelayCommand<IconsCollectionViewModel>(OnExportToCollection),
                CommandParameter = collectionItem,
                Tag = collectionItem.IconsCount,
        };
        // Uses the same index the base class gives, keeping the mirror list in the same order.
        IconsCollectionItems.Insert(index, menuItemViewModel);
        return menuItemViewModel;
    }

    protected override void OnRemove(IconsCollectionViewModel iconsCollectionViewModel, MenuItemViewModel menuItem)
    {
        iconsCollectionViewModel.PropertyChanged -= IconsCollectionOnPropertyChanged;
        IconsCollectionItems.Remove(menuItem);
    }

    private void IconsCollectionOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Ignores senders that no longer map to a menu item.
        if (sender is not IconsCollectionViewModel icon || GetItem(icon) is not { } item) return;
        if (e.PropertyName == nameof(icon.IconsCount))
        {
            item.Tag = icon.IconsCount;
        }
        else if (e.PropertyName == nameof(icon.Name))
        {
            item.Header = icon.Name;
        }
    }

    /// <summary>
    /// Async void: the export's result and errors are not passed back to the menu command.
    /// </summary>
    private async void OnExportToCollection(IconsCollectionViewModel collectionViewModel)
    {
        ISourceExport source = IoC.Get<IWorkspaceSelector>();
        var targetExport = new IconsCollectionsTargetExport(collectionViewModel);
        await IoC.Get<ExportProgressViewModel>().Run(source, targetExport);
    }
}
