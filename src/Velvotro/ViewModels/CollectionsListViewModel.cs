/*
 * Keeps the list of icon collections shown in the view, first from the local repository and then
 * in step with the server while the user is authenticated. Messenger messages clear the selection,
 * delete icons, refresh colors, forward upload requests and start an upload after a license is
 * applied. Callbacks handed to each CollectionViewModel bring create, sync, delete and rename back
 * here. Each local change is saved to the repository, sent to the sync service when authenticated,
 * and then the icons index is saved. The shared _upload task lets a server load wait for a running
 * upload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Core.Model;
using Velvotro.Messages;

namespace Velvotro.ViewModels
{
    public class CollectionsListViewModel : ViewModelBase
    {
        private readonly ISyncService _syncService;
        private readonly IUserRepository _repository;
        /// <summary>
        /// Starts as a completed task, so a server load that runs before any license upload does
        /// not wait. OnLicenseApplied replaces it.
        /// </summary>
        private Task _upload = Task.CompletedTask;

        private CollectionViewModel _selectedCollection;
        public CollectionViewModel SelectedCollection
        {
            get
            {
                return _selectedCollection;
            }
            set
            {
                // Returning early for the same value keeps a repeated selection from sending
                // another message.
                if (_selectedCollection == value)
                {
                    return;
                }

                // The old item is cleared before the new one is set, so two items changed through
                // this setter are never both marked selected.
                if (_selectedCollection != null)
                {
                    _selectedCollection.IsSelected = false;
                }

                _selectedCollection = value;

                if (_selectedCollection != null)
                {
                    _selectedCollection.IsSelected = true;
                }

                RaisePropertyChanged(nameof(SelectedCollection));

                // Listeners get the model, or null when the selection is cleared, for example
                // after a PlatformSelectedMessage.
                Messenger.Default.Send(new Velvotro.Messages.CollectionSelectedMessage(_selectedCollection?.Collection));
            }
        }

        public ICommand CreateCollectionCommand { get; }
        public ICommand SyncCollectionsCommand { get; }

        /// <summary>
        /// Both services come from SimpleIoc, so they must be registered before this view model is
        /// built.
        /// </summary>
        public CollectionsListViewModel()
        {
            _syncService = SimpleIoc.Default.GetInstance<ISyncService>();
            _repository = SimpleIoc.Default.GetInstance<IUserRepository>();

            CreateCollectionCommand = new RelayCommand(OnCreateCollectionCommand);
            SyncCollectionsCommand = new RelayCommand(OnSyncCollectionsCommand);

            Messenger.Default.Register<Velvotro.Messages.PlatformSelectedMessage>(this, _ =>
            {
                SelectedCollection = null;
            });

            Messenger.Default.Register<Velvotro.Messages.DeleteIconFromCollectionMessage>(this, OnDeleteIcon);

            Messenger.Default.Register<Velvotro.Core.Messages.LicenseAppliedMessage>(
                this,
                OnLicenseApplied);

            Messenger.Default.Register<Velvotro.Messages.ColorChangedMessage>(this, OnColorChanged);

            Messenger.Default.Register<Velvotro.Messages.RequestUploadSvgMessage>(this, OnUploadSvgRequested);

            // Runs as async void and is not awaited, so the constructor returns before any
            // collection is loaded.
            LoadLocalCollections();
        }

        private void OnUploadSvgRequested(Velvotro.Messages.RequestUploadSvgMessage obj)
        {
            // Does nothing when no collection is selected or it has no upload command.
            SelectedCollection?.UploadSvgCommand?.Execute(null);
        }

        private void OnColorChanged(Velvotro.Messages.ColorChangedMessage obj)
        {
            foreach (var collectionViewModel in Collections)
            {
                collectionViewModel.UpdateColor();
            }
        }

        public ObservableCollection<CollectionViewModel> Collections { get; } = new ObservableCollection<CollectionViewModel>();

        private async void LoadLocalCollections()
        {
            // Local collections are read only after the app's index load has finished.
            await App.IndexLoadTask;

            var collections = await Task.Run(() => _repository.GetCollections());           
            foreach (var collection in collections)
            {
                var collectionVM = CreateCollectionViewModel(collection);
                collectionVM.ShowIcons();
                Collections.Add(collectionVM);
            } 

            // Checks authentication every 5 seconds. When authenticated it starts a server load
            // and waits 5 minutes plus 5 seconds before the next check. The loop never exits.
            while (true)
            {
                if (AppCore.IsAuthentificated)
                {
                    // The load is async void and is not awaited, so the delay starts while it is
                    // still running.
                    LoadServerCollections();

                    await Task.Delay(TimeSpan.FromMinutes(5));
                }

                await Task.Delay(TimeSpan.FromSeconds(5));
            }
        }

        private async void LoadServerCollections()
        {
            // An upload in progress is awaited first, so the collections it sends are not taken for
            // ones removed on the server.
            await _upload;
            var receivedCollections = await Task.Run(() => _syncService.LoadCollections());
            // A null result leaves everything as it is. An empty list, by contrast, reaches the
            // removal loop and removes every local collection.
            if (receivedCollections == null) return;
            // This snapshot is taken before any additions, so collections added below are never
            // checked for removal.
            var existCollections = Collections.Select(ics => ics.Collection).ToArray();
            foreach (var collection in receivedCollections)
            {
                var existCollection = existCollections.FirstOrDefault(ec => ec.Id == collection.Id);
                // For a collection that is new on the server, its icons are downloaded and it is
                // saved locally before its view model is added.
                if (existCollection == null)
                {
                    await Task.Run(() =>
                    {
                        _syncService.LoadIconsFromCollection(collection);
                        _repository.SaveCollection(collection);
                        _repository.SaveIcons(collection.Icons);
                    });

                    Collections.Add(CreateCollectionViewModel(collection));
                    continue;
                }

                // Icons are loaded again when the revision differs or no icons are held locally.
                // For example, local revision 2 and server revision 3 reload the icons and set the
                // local revision to 3.
                if (existCollection.Revision != collection.Revision || 
                    existCollection.Icons == null || existCollection.Icons.Count == 0) 
                {
                    await Task.Run(() =>
                    {
                        _syncService.LoadIconsFromCollection(existCollection);
                        _repository.SaveIcons(existCollection.Icons);
                    });

                    existCollection.Revision = collection.Revision;

                    Collections.First(x => x.Collection.Id == existCollection.Id).ShowIcons();
                }
            }

            // Any local collection whose Id is missing from the server list is removed from the
            // view and from the repository.
            foreach (var existCollection in existCollections)
            {
                if (receivedCollections.All(c => c.Id != existCollection.Id))
                {
                    //collection was removed
                    var collectionVm = Collections.First(ics => ics.Collection.Id == existCollection.Id);
                    Collections.Remove(collectionVm);

                    await Task.Run(() =>
                    {
                        _repository.RemoveCollection(existCollection);
                    });
                }                    
            }

            // The index is saved once, after all additions, updates and removals.
            await Task.Run(() =>
            {
                _repository.SaveIconsIndex();
            });
        }

        private void OnSyncCollectionsCommand()
        {
            // A manual sync does nothing until the user is authenticated.
            if (!AppCore.IsAuthentificated) return;
            
            LoadServerCollections();
        }

        private async void OnLicenseApplied(Velvotro.Core.Messages.LicenseAppliedMessage obj)
        {
            if (!obj.Saved)
            {
                // The task is stored in _upload before it is awaited, so a server load that starts
                // meanwhile waits for it.
                await (_upload = UploadLocalCollections());
            }
        }

        /// <summary>
        /// Sends the server only the non-default local collections whose Id it lacks, one after
        /// another: the collection is created first, then its icons are added. A null server list
        /// stops the upload.
        /// </summary>
        private async Task UploadLocalCollections()
        {
            var serverCollections = await Task.Run(() => _syncService.LoadCollections());
            if (serverCollections == null) return;
            var newCollections = Collections
                .Select(x => x.Collection)
                .Where(x => x != null && !x.IsDefault && serverCollections.All(s => s.Id != x.Id))
                .ToArray();
            foreach (var collection in newCollections)
            {
                await Task.Run(() =>
                {
                    _syncService.CreateCollection(collection);
                    _syncService.AddIconsToCollection(collection.Icons.ToArray(), collection);
                });
            }
        }

        private async void OnCreateCollectionCommand()
        {
            // The view model is added at once. Local saving and server creation then run in the
            // background.
            var collection = CreateCollection();
            Collections.Add(CreateCollectionViewModel(collection));

            await Task.Run(() =>
            {
                _repository.SaveCollection(collection);
                if (AppCore.IsAuthentificated)
                {
                    _syncService.CreateCollection(collection);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        private async void OnDeleteCollectionCommand(CollectionViewModel collection)
        {
            Collections.Remove(collection);
            // Selection moves to the first remaining collection, or to null when none are left.
            SelectedCollection = Collections.FirstOrDefault();
            await Task.Run(() =>
            {
                _repository.RemoveCollection(collection.Collection);
                if (AppCore.IsAuthentificated)
                {
                    _syncService.RemoveCollection(collection.Collection);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the collection's current state locally and, when authenticated, edits it on the
        /// server.
        /// </summary>
        private async void OnRenameCollection(CollectionViewModel collection)
        {
            await Task.Run(() =>
            {
                _repository.SaveCollection(collection.Collection);
                if (AppCore.IsAuthentificated)
                {
                    _syncService.EditCollection(collection.Collection);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        private async void OnDeleteIcon(Velvotro.Messages.DeleteIconFromCollectionMessage message)
        {
            // The icon is removed locally first, then from the server when authenticated.
            await Task.Run(() =>
            {                
                _repository.RemoveIcon(message.Collection, message.Icon);
                if (AppCore.IsAuthentificated)
                {
                    _syncService.RemoveIconFromCollection(message.Collection, message.Icon);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Each new collection gets a random GUID string as its Id, the UTC creation time and
        /// Revision 1.
        /// </summary>
        private Collection CreateCollection()
        {
            return new Collection
            {
                Id = Guid.NewGuid().ToString(),
                Created = DateTime.UtcNow,
                IsDefault = false,
                IsRecentlyDownloaded = false,
                Revision = 1,
                Name = GetNewName()
            };
        }

        /// <summary>
        /// Returns the lowest free number counting from 0. If "Collection 0" and "Collection 1"
        /// exist, it returns "Collection 2".
        /// </summary>
        private string GetNewName()
        {
            var i = 0;
            while (true)
            {
                var name = $"Collection {i}";
                if (Collections.All(c => c.Name != name))
                {
                    return name;
                }

                i++;
            }
        }

        private CollectionViewModel CreateCollectionViewModel(Collection c)
        {
            // Each item's create, sync, delete and rename actions call the handlers in this class.
            return new CollectionViewModel(c, OnCreateCollectionCommand, OnSyncCollectionsCommand, OnDeleteCollectionCommand, OnRenameCollection);
        }
    }
}
