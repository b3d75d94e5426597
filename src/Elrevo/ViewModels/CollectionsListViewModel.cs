/*
 * Keeps the list of icon collections shown to the user, loads it from a local repository and keeps
 * it in step with a server sync service. The constructor resolves services, registers messenger
 * handlers, subscribes to license updates and starts LoadLocalCollections, which reads local
 * collections and then polls the server while signed in. Commands on a collection update the list
 * at once, then persist to the repository, and to the server when authenticated, on a background
 * task. The `_upload` task is shared: license updates replace it, and server loads await it before
 * comparing lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Mvvm;
using Velvotro.Core;
using Velvotro.Repository;
using Elrevo.Messages;
using Elrevo.Services;
using Collection = Velvotro.Core.Model.Collection;
using Icon = Velvotro.Icons.Common.Model.Icon;

namespace Elrevo.ViewModels
{
    public class CollectionsListViewModel : ViewModelBase
    {
        private readonly Velvotro.Core.Interfaces.ISyncService _syncService;
        private readonly NewUserRepository _repository;
        /// <summary>
        /// Starts completed so that LoadServerCollections can await it even when no upload has run
        /// yet.
        /// </summary>
        private Task _upload = Task.CompletedTask;

        #region properties

        public ObservableCollection<CollectionViewModel> Collections { get; } = new ObservableCollection<CollectionViewModel>();

        private CollectionViewModel _selectedCollection;
        public CollectionViewModel SelectedCollection
        {
            get => _selectedCollection;
            // An equal value returns early, so no message is sent. Otherwise the old item loses
            // its IsSelected flag, the new one gains it, item selection is cleared and the new
            // collection (or null) is broadcast.
            set
            {
                if (_selectedCollection == value)
                    return;

                if (_selectedCollection != null)
                    _selectedCollection.IsSelected = false;

                _selectedCollection = value;
                if (_selectedCollection != null)
                    _selectedCollection.IsSelected = true;

                RaisePropertyChanged();

                IoC.Get<ISelectionService>().ClearSelection();
                Messenger.Default.Send(new CollectionSelectedMessage(_selectedCollection?.Collection));
            }
        }

        public ICommand CreateCollectionCommand { get; }
        public ICommand SyncCollectionsCommand { get; }

        #endregion

        public CollectionsListViewModel()
        {
            _syncService = IoC.Get<Velvotro.Core.Interfaces.ISyncService>();
            _repository = IoC.Get<NewUserRepository>();

            CreateCollectionCommand = new RelayCommand(OnCreateCollectionCommand);
            SyncCollectionsCommand = new RelayCommand(OnSyncCollectionsCommand);

            // Switching platform deselects any collection; through the setter this also clears
            // item selection and broadcasts null.
            Messenger.Default.Register<PlatformSelectedMessage>(this, s =>
            {
                SelectedCollection = null;
            });

            Messenger.Default.Register<DeleteIconFromCollectionMessage>(this, OnDeleteIcon);
            
            Messenger.Default.Register<ColorChangedMessage>(this, OnColorChanged);

            Messenger.Default.Register<RequestUploadSvgMessage>(this, OnUploadSvgRequested);

            Messenger.Default.Register<AddIconToCollectionMessage>(this, OnAddIconToCollectionMessage);
            Messenger.Default.Register<AddUserIconsToCollectionMessage>(this, OnAddUserIconsToCollectionMessage);

            var licenseService = IoC.Get<ILicenseService>();
            // Each license update starts an upload of local collections that the server lacks.
            licenseService.Updated.SubscribeGlobal(OnUpdated);
            
            LoadLocalCollections();
        }

        private async void OnUpdated()
        {
            // The task is stored before it is awaited, so a server load started meanwhile waits
            // for this upload.
            await (_upload = UploadLocalCollections());
        }

        private void OnAddUserIconsToCollectionMessage(AddUserIconsToCollectionMessage obj)
        {
            // A message naming a collection that is not in the list is ignored.
            var col = Collections.FirstOrDefault(x => x.Collection == obj.Collection);
            if(col == null)
                return;

            col.AddIcons(obj.Files);
        }

        private void OnAddIconToCollectionMessage(AddIconToCollectionMessage msg)
        {
            // With no selected icons, nothing happens, not even the creation of a first
            // collection.
            var icons = IoC.Get<ISelectionService>().SelectedItems.Select(x => x.Icon).ToArray();
            if(icons.Length == 0)
                return;

            if (Collections.Count == 0)
            {
                // OnCreateCollectionCommand adds its view model before its first await, so
                // Collections[0] is the new collection here.
                OnCreateCollectionCommand();
                Collections[0].UploadIcons(icons);
                return;
            }
            
            // The index is checked even when the message names a collection. For example, with 3
            // collections an index of 3 drops the request.
            if(Collections.Count <= msg.CollectionIndex)
                return;

            if (msg.Collection == null)
            {
                Collections[msg.CollectionIndex].UploadIcons(icons);
                return;
            }
            
            msg.Collection.UploadIcons(icons);
        }

        private void OnUploadSvgRequested(RequestUploadSvgMessage obj)
        {
            SelectedCollection?.UploadSvgCommand?.Execute(null);
        }

        private void OnColorChanged(ColorChangedMessage obj)
        {
            foreach (var c in Collections)
            {
                c.UpdateColor();
            }
        }

        private async void LoadLocalCollections()
        {
            // The icons index is loaded before the collections, both off the UI thread.
            await Task.Run(() => IconsApp.UserRepo.LoadIconsIndex());
            var collections = await Task.Run(() => _repository.GetCollections());
            foreach (var c in collections)
            {
                var vm = CreateCollectionViewModel(c);
                vm.ShowIcons();
                Collections.Add(vm);
                // Hot keys follow list position: the first collection gets "Ctrl+1", the second
                // "Ctrl+2".
                vm.CtrlHotKey = $"Ctrl+{Collections.IndexOf(vm) + 1}";
            }

            // Polls for the life of the view model. Every 5 seconds it checks sign-in, and when
            // signed in it starts a server load and then waits 5 minutes plus 5 seconds.
            while (true)
            {
                if (Icons8Core.IsAuthentificated)
                {
                    // The call is async void, so the loop does not wait for the load to finish.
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
            // A null list leaves the local list untouched. An empty list, by contrast, would
            // remove every local collection in the second loop.
            if (receivedCollections == null)
                return;

            // This snapshot is taken before the loop, so collections added below are not checked
            // for removal.
            var existCollections = Collections.Select(ics => ics.Collection).ToArray();

            foreach (var collection in receivedCollections)
            {
                var existCollection = existCollections.FirstOrDefault(ec => ec.Id == collection.Id);
                // For a collection found only on the server, icons are fetched and the collection
                // is saved in the background, then shown.
                if (existCollection == null)
                {
                    await Task.Run(() =>
                    {
                        _syncService.LoadIconsFromCollection(collection);
                        _repository.SaveCollection(collection);
                    });

                    var vm = CreateCollectionViewModel(collection);
                    Collections.Add(vm);
                    vm.CtrlHotKey = $"Ctrl+{Collections.IndexOf(vm) + 1}";
                    continue;
                }

                // A local collection is refreshed when the server copy is newer or when it has no
                // icons. Name and Modified are then copied from the server copy.
                if (existCollection.Modified < collection.Modified ||
                    existCollection.Icons == null ||
                    existCollection.Icons.Count == 0)
                {
                    await Task.Run(() => _syncService.LoadIconsFromCollection(existCollection));
                    existCollection.Name = collection.Name;
                    existCollection.Modified = collection.Modified;
                    Collections.First(x => x.Collection.Id == existCollection.Id).ShowIcons();
                }
            }

            foreach (var existCollection in existCollections)
            {
                // Skips any collection whose Id the server list contains, so only collections
                // missing on the server are removed locally.
                if (!receivedCollections.All(c => c.Id != existCollection.Id))
                    continue;

                var ics = Collections.First(ics => ics.Collection.Id == existCollection.Id);
                Collections.Remove(ics);
                
                await Task.Run(() => _repository.RemoveCollection(existCollection));
            }

            // The icons index is saved once, after all changes.
            await Task.Run(() => _repository.SaveIconsIndex());
        }

        private void OnSyncCollectionsCommand()
        {
            if(Icons8Core.IsAuthentificated)
                LoadServerCollections();
        }

        /// <summary>
        /// Only non-default collections that the server's list lacks, such as those made while
        /// signed out, are uploaded. The pattern match also skips null collections.
        /// </summary>
        private async Task UploadLocalCollections()
        {
            // The server list is fetched fresh here rather than taken from a previous load.
            var serverCollections = await Task.Run(() => _syncService.LoadCollections());
            if (serverCollections == null)
                return;

            // The array snapshot keeps changes to Collections during the awaits from disturbing
            // the enumeration.
            foreach (var collection in Collections
                         .Select(x => x.Collection)
                         .Where(x => x is { IsDefault: false } && serverCollections.All(s => s.Id != x.Id))
                         .ToArray())
            {
                await Task.Run(() =>
                {
                    // Each collection is created on the server first and then given all of its
                    // icons in one call.
                    _syncService.CreateCollection(collection);
                    _syncService.AddIconsToCollection(collection.Icons.ToArray(), collection);
                });
            }
        }

        /// <summary>
        /// The view model is added synchronously before the await. Nothing runs after the await, so
        /// it need not resume on the UI thread.
        /// </summary>
        private async void OnCreateCollectionCommand()
        {
            var collection = CreateCollection();
            var icsVm = CreateCollectionViewModel(collection);
            Collections.Add(icsVm);
            icsVm.CtrlHotKey = $"Ctrl+{Collections.IndexOf(icsVm) + 1}";

            await Task.Run(() =>
            {
                _repository.SaveCollection(collection);
                if(Icons8Core.IsAuthentificated)
                    _syncService.CreateCollection(collection);
                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        private async void OnDeleteCollectionCommand(CollectionViewModel collection)
        {
            Collections.Remove(collection);
            // The first remaining collection is selected, or null when the list is now empty.
            SelectedCollection = Collections.FirstOrDefault();

            await Task.Run(() =>
            {
                // Repository and server work run after the view model is already gone from the
                // list.
                _repository.RemoveCollection(collection.Collection);

                if (Icons8Core.IsAuthentificated)
                    _syncService.RemoveCollection(collection.Collection);
                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        private async void OnRenameCollection(CollectionViewModel collection)
        {
            await Task.Run(() =>
            {
                // Rename only persists; the Collection object is assumed to already carry the new
                // name.
                _repository.SaveCollection(collection.Collection);
                if (Icons8Core.IsAuthentificated)
                    _syncService.EditCollection(collection.Collection);
                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        private async void OnDeleteIcon(DeleteIconFromCollectionMessage message)
        {
            // The icon is removed locally, then from the server when signed in, then the index is
            // saved.
            await Task.Run(() =>
            {
                _repository.RemoveIcon(message.Collection, message.Icon);
                if (Icons8Core.IsAuthentificated)
                    _syncService.RemoveIconFromCollection(message.Collection, message.Icon);
                _repository.SaveIconsIndex();
            });

            // The selected collection is refreshed and rebroadcast, whichever collection lost the
            // icon.
            if (SelectedCollection != null)
            {
                SelectedCollection.ShowIcons();
                Messenger.Default.Send(new CollectionSelectedMessage(SelectedCollection.Collection));
            }
        }

        private Collection CreateCollection()
        {
            // Each new collection gets a fresh GUID string as Id, a UTC creation time and revision
            // 1.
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
        /// Returns the lowest free "Collection N", starting at 0. For example, with "Collection 0"
        /// and "Collection 1" taken, it returns "Collection 2".
        /// </summary>
        private string GetNewName()
        {
            var i = 0;
            
            while (true)
            {
                var name = $"Collection {i}";
                if (Collections.All(c => c.Name != name))
                    return name;

                i++;
            }
        }

        /// <summary>
        /// The handlers passed in let each collection view model trigger create, sync, delete and
        /// rename on this list.
        /// </summary>
        private CollectionViewModel CreateCollectionViewModel(Collection c)
        {
            return new CollectionViewModel(c, 
                OnCreateCollectionCommand, 
                OnSyncCollectionsCommand,
                OnDeleteCollectionCommand, 
                OnRenameCollection, this);
        }
    }
}
