/*
 * Keeps the list of icon collections and the currently shown icon grid in step with collection
 * changes announced over Messenger. It registers for create, add-icons, delete, delete-icon and
 * reload messages in its constructor. The collection list is owned by the navigator, so changes
 * made here appear wherever that list is bound. Handlers that touch the grid act only when the
 * affected collection is the one currently open.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.ViewModels.Subscriptions;

namespace NewElrevo.ViewModels.Assets
{
    public sealed class IconsCollectionsViewModel : EditableLoaderViewModel
    {
        /// <summary>
        /// Exposes the navigator's collection itself, so this view model and the navigator share
        /// one list.
        /// </summary>
        public ObservableCollection<IconsCollectionViewModel> IconsCollections => Navigation.IconsCollectionsViewModels;

        public IconsCollectionsNavigatorViewModel Navigation { get; }

        public IconsCollectionsViewModel(IconsCollectionsNavigatorViewModel navigation) : base(navigation, 
            IoC.Get<ElrevoSubscriptionsViewModel>(), false)
        {
            Navigation = navigation;

            Messenger.Default.Register<IconsCollectionsCreateMessage>(this, OnIconsCollectionsCreateMessage);
            Messenger.Default.Register<IconsCollectionsAddIconsMessage>(this, OnIconsCollectionsAddIconsMessage);
            Messenger.Default.Register<IconsCollectionsDeleteMessage>(this, OnIconsCollectionsDeleteMessage);
            Messenger.Default.Register<IconsCollectionsDeleteIconMessage>(this, OnIconsCollectionsDeleteIconMessage);
            Messenger.Default.Register<IconsCollectionsReloadMessage>(this, OnIconsCollectionsReloadMessage);
        }

        public void Clear()
        {
            // Does nothing when no collection is selected; otherwise it empties the grid and
            // deselects.
            if (Navigation.SelectedIconsCollection == null) return;
            Collection.Clear();
            Navigation.SelectedIconsCollection = null;
        }

        public override object TryGetNotification()
        {
            // The empty-collections notification is returned only when the status is Nothing.
            return Status == AssetStatus.Nothing ? new IconsCollectionEmptyNotificationMessage() : null;
        }

        private void OnIconsCollectionsReloadMessage(IconsCollectionsReloadMessage obj)
        {
            // Cleans up every preview and every grid item before the lists are cleared. Reloading
            // starts again only when the message reports a logged-in user.
            foreach (var viewModel in IconsCollections)
                foreach (var componentViewModel in viewModel.Previews.OfType<ViewModelBase>()) 
                    componentViewModel.CleanUp();

            foreach (var viewModelBase in Collection.OfType<ViewModelBase>())
                viewModelBase.CleanUp();

            Collection.Clear();
            Navigation.SelectedIconsCollection = null;
            IconsCollections.Clear();

            if (obj.IsLogged) ActivateForce();
        }

        private async void OnIconsCollectionsDeleteIconMessage(IconsCollectionsDeleteIconMessage obj)
        {
            var (collectionId, userIcon) = obj;
            var selectedCollection = IconsCollections.FirstOrDefault(p => p.Id == collectionId);
            if (selectedCollection == null) return;

            // The icon is removed from the grid only when that collection is the one on screen,
            // but the collection's previews and total are refreshed in every case.
            if (IsCurrentLoader(selectedCollection))
            {
                using (Loading.Block())
                    RemoveElement(userIcon);
            }

            await selectedCollection.Update();
        }

        private void OnIconsCollectionsDeleteMessage(IconsCollectionsDeleteMessage obj)
        {
            var selectedCollection = IconsCollections.FirstOrDefault(p => p.Id == obj.CollectionId);
            if (selectedCollection == null) 
                return;

            // The collection leaves the list in every case; the grid is cleaned up and cleared
            // only if it was the selected one.
            IconsCollections.Remove(selectedCollection);
            if (Navigation.SelectedIconsCollection != selectedCollection) 
                return;

            foreach (var viewModelBase in Collection.OfType<ViewModelBase>()) 
                viewModelBase.CleanUp();

            Collection.Clear();
            Navigation.SelectedIconsCollection = null;
        }

        private async void OnIconsCollectionsAddIconsMessage(IconsCollectionsAddIconsMessage obj)
        {
            var selectedCollection = IconsCollections.FirstOrDefault(p => p.Id == obj.CollectionId);

            if (selectedCollection == null) 
                return;

            // Icons are appended one at a time under the blocker, and only while the collection is
            // open; otherwise the message has no visible effect here.
            if (IsCurrentLoader(selectedCollection))
                using (Loading.Block()) 
                    foreach (var userIcon in obj.UserIcons)
                        await AddElement(userIcon);
        }

        private async void OnIconsCollectionsCreateMessage(IconsCollectionsCreateMessage obj)
        {
            // A new collection goes to the top of the list and then fetches its previews and
            // total.
            IconsCollections.Insert(0, obj.IconsCollection);
            await obj.IconsCollection.Update();
        }

        /// <summary>
        /// Compares the given collection with the workspace navigator's current loader element
        /// using Equals.
        /// </summary>
        private bool IsCurrentLoader(ILoaderElement loaderElement) => 
            Equals(IoC.Get<IWorkspaceNavigator>().CurrentLoaderElement, loaderElement);
    }
}
