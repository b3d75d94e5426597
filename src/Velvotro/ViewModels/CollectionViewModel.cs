/*
 * Wraps one Collection for display, renders up to four preview images lazily, and turns drops,
 * file dialogs, renames, deletes and sharing into changes to that collection. The icon getters
 * start a background render through CreateBitmapSource, which stores the image through a setter
 * callback and then raises the property, so the binding reads the cached field again. New icons
 * flow from UploadSvg or HandleDrop into UploadIcons and CloneAndSelectIcons, are appended to
 * Collection.Icons, and are then saved, and synced when signed in, on a background task. Renames
 * wait in _newName until the item is deselected, and deletes and renames are passed to the owner's
 * callbacks.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Clipboard = System.Windows.Forms.Clipboard;

namespace Velvotro.ViewModels
{
    public class CollectionViewModel : ViewModelBase
    {
        private readonly IUserRepository _repository;
        private readonly ISyncService _syncService;
        /// <summary>
        /// Owner callback run by TryApplyRename, after Collection.Name already holds the new name
        /// and the pending edit has been cleared.
        /// </summary>
        private readonly Action<CollectionViewModel> _applyRename;
        private readonly Action<CollectionViewModel> _deleteCollection;
        /// <summary>
        /// Cached previews for the first four icons; a null field means not rendered yet, so the
        /// matching getter starts a render.
        /// </summary>
        private ImageSource _icon0;
        private ImageSource _icon1;
        private ImageSource _icon2;
        private ImageSource _icon3;
        private bool _isSelected;
        private string _newName;

        public Collection Collection { get; protected set; }

        public ImageSource Icon0
        {
            get
            {
                // The first read returns null and starts an asynchronous render; once it finishes,
                // the field is set and Icon0 is raised, so the next read returns the image.
                if (_icon0 == null && Collection.Icons.Count > 0)
                    CreateBitmapSource(Collection.Icons[0], x => _icon0 = x, nameof(Icon0));
                return _icon0;
            }
            set => _icon0 = value;
        }

        public ImageSource Icon1
        {
            get
            {
                if (_icon1 == null && Collection.Icons.Count > 1)
                    CreateBitmapSource(Collection.Icons[1], x => _icon1 = x, nameof(Icon1));
                return _icon1;
            }
            set => _icon1 = value;
        }

        public ImageSource Icon2
        {
            get
            {
                if (_icon2 == null && Collection.Icons.Count > 2)
                    CreateBitmapSource(Collection.Icons[2], x => _icon2 = x, nameof(Icon2));
                return _icon2;
            }
            set => _icon2 = value;
        }

        public ImageSource Icon3
        {
            get
            {
                if (_icon3 == null && Collection.Icons.Count > 3)
                    CreateBitmapSource(Collection.Icons[3], x => _icon3 = x, nameof(Icon3));
                return _icon3;
            }
            set => _icon3 = value;
        }



        public ICommand UploadSvgCommand { private set; get; }

        public ICommand SyncCollectionCommand { private set; get; }

        public ICommand ShareCommand { private set; get; }

        public ICommand DeleteCommand { private set; get; }

        public ICommand CreateCollectionCommand { private set; get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Losing selection commits any pending rename, so edits made through Name take
                // effect when the item is deselected.
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
                if (!_isSelected)
                {
                    TryApplyRename();
                }
            }
        }

        public string ShortName {
            get
            {
                if (Collection?.Name == null)
                {
                    return "Collection";
                }
                // A null name shows "Collection"; a 25-character name shows only its first 20
                // characters.
                return Collection.Name.Length > 20 ? Collection.Name.Substring(0, 20) : Collection.Name;
            }
        }

        public string Name
        {
            // Shows the pending edit until TryApplyRename commits it; the setter only stores
            // _newName and never touches Collection.Name.
            get { return _newName ?? Collection.Name ?? ""; }
            set
            {
                _newName = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// createCollection and syncCollections become commands as they are, while deleteCollection
        /// and applyRename are later called with this instance.
        /// </summary>
        public CollectionViewModel(Collection collection, Action createCollection, Action syncCollections, Action<CollectionViewModel> deleteCollection, Action<CollectionViewModel> applyRename)
        {
            Collection = collection;
            _applyRename = applyRename;
            _deleteCollection = deleteCollection;
            _repository = SimpleIoc.Default.GetInstance<IUserRepository>();
            _syncService = SimpleIoc.Default.GetInstance<ISyncService>();

            CreateCollectionCommand = new RelayCommand(createCollection);
            DeleteCommand = new RelayCommand(OnDeleteExecute);
            SyncCollectionCommand = new RelayCommand(syncCollections);

            ShareCommand = new RelayCommand(OnShareCommand);

            UploadSvgCommand = new RelayCommand(OnUploadSvgFilesCommand);
        }

        private void OnDeleteExecute()
        {
            _deleteCollection(this);
        }

        public override string ToString()
        {
            return Collection.ToString();
        }

        /// <summary>
        /// Raising the icon properties makes the bindings re-read the getters, which start a render
        /// for any cached field that is still null.
        /// </summary>
        public void ShowIcons()
        {
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => Icon0);
            RaisePropertyChanged(() => Icon1);
            RaisePropertyChanged(() => Icon2);
            RaisePropertyChanged(() => Icon3);
        }

        /// <summary>
        /// Re-renders only the single-colour icons among the first four and overwrites their cached
        /// images; multicolour previews keep their current image.
        /// </summary>
        public void UpdateColor()
        {

            var icons = Collection.Icons;
            if (icons.Count > 0 && !icons[0].IsMulticolor)
                CreateBitmapSource(icons[0], x => _icon0 = x, "Icon0");

            if (icons.Count > 1 && !icons[1].IsMulticolor)
                CreateBitmapSource(icons[1], x => _icon1 = x, "Icon1");

            if (icons.Count > 2 && !icons[2].IsMulticolor)
                CreateBitmapSource(icons[2], x => _icon2 = x, "Icon2");

            if (icons.Count > 3 && !icons[3].IsMulticolor)
                CreateBitmapSource(icons[3], x => _icon3 = x, "Icon3");
        }

        private async void CreateBitmapSource(Icon icon, Action<ImageSource> setter, string propName)
        {
            // The render runs on the below-normal LIFO scheduler, away from the caller's thread.
            await Task.Factory.StartNew(
                () =>
                {
                    if (!icon.IsSvgDataLoaded)
                    {
                        SimpleIoc.Default.GetInstance<IUserRepository>().GetIconData(icon);
                    }

                    // Blocks the worker thread, polling every 100 ms, while the magnitude of
                    // AppCore.ScaleFactor is under 0.1; rendering goes on only once it reaches
                    // 0.1.
                    while (Math.Abs(AppCore.ScaleFactor) < 0.1)
                    {
                        Thread.Sleep(100);
                    }

                    // Uses SvgS when it is non-null and falls back to Svg otherwise.
                    var source = SvgToDrawingConverter.GetDrawingImage(icon.IsMulticolor, icon.SvgS ?? icon.Svg,
                        CancellationToken.None);

                    setter(source);
                },
                CancellationToken.None, TaskCreationOptions.None, LifoPriorityTaskScheduler.BelowNormal).ConfigureAwait(false);
            // Because of ConfigureAwait(false), this can run on a thread-pool thread rather than
            // the thread that started the render.
            RaisePropertyChanged(propName);
        }

        public void HandleDrop(IDataObject data)
        {
            // The custom icon format is checked first; file paths come from FileDrop, or else from
            // "FileName". The store message below is sent whichever branch runs, and also when
            // neither does.
            var formats = data.GetFormats();
            if (formats.Contains("icons8svg"))
            {
                var iconsFromJs = data.GetData("icons8svg") as IconViewModel[];
                UploadIcons(iconsFromJs.Select(i => i.GetIcon()));
            }
            else if (formats.Contains(DataFormats.FileDrop) || formats.Contains("FileName"))
            {
                var fileNames = (data.GetData(DataFormats.FileDrop) ?? data.GetData("FileName")) as string[];
                UploadSvg(fileNames.Select(f => new FileInfo(f)));
            }
            Messenger.Default.Send(new RegisterToStoreInCloudMessage());
        }

        private void OnUploadSvgFilesCommand()
        {
            var files = FileSystemHelper.GetSvgFilesByDialog();
            UploadSvg(files);
        }

        private async void UploadSvg(IEnumerable<FileInfo> svgFiles)
        {
            if (svgFiles == null)
                return;
            try
            {
                // Select is lazy, so this task only builds the query; GetIconFromFile actually
                // runs later, when CloneAndSelectIcons enumerates it inside its own Task.Run.
                var markers = await Task.Run(() => svgFiles.Select(x => FileSystemHelper.GetIconFromFile(x.FullName, _repository)));

                UploadIcons(markers);
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private async void UploadIcons(IEnumerable<Icon> newIcons)
        {
            if (newIcons == null)
                return;
            try
            {
                // Cloning, de-duplication and the file reads deferred from UploadSvg all happen
                // here, off the calling thread; ref lets the helper replace the caller's sequence.
                var cleanIcons = await Task.Run(() => CloneAndSelectIcons(ref newIcons));

                Collection.Icons.AddRange(cleanIcons);
                // The save is not awaited, so ShowIcons runs before it finishes; icons go to the
                // sync service only when authenticated, and are then saved along with the index.
                Task.Run(() =>
                {
                    if (AppCore.IsAuthentificated)
                    {
                        _syncService.AddIconsToCollection(cleanIcons.ToArray(), Collection);
                    }
                    _repository.SaveIcons(cleanIcons);
                    _repository.SaveIconsIndex();
                });

                ShowIcons();
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Each icon is cloned with a fresh repository index, and clones whose Svg matches an icon
        /// already in the collection are dropped. For example, a collection holding Svg A and B
        /// that receives A and C returns only the clone of C.
        /// </summary>
        private List<Icon> CloneAndSelectIcons(ref IEnumerable<Icon> newIcons)
        {
            newIcons = newIcons.Select(CloneIconForCollection);
            if (Collection.Icons != null)
                newIcons = newIcons.Where(x => Collection.Icons.All(y => x.Svg != y.Svg));
            return newIcons.ToList();
        }

        private static Icon CloneIconForCollection(Icon icon)
        {
            var repository = SimpleIoc.Default.GetInstance<IUserRepository>();
            var result = icon.Clone(repository.GetNewIndex());
            // Office clones get SwitchSize, Platform set back to Office afterwards, their sized
            // SVG variants cleared and SizeIndex reset to 0.
            if (result.Platform == Velvotro.Core.Enums.PlatformType.Office)
            {
                result.SwitchSize();
                result.Platform = Velvotro.Core.Enums.PlatformType.Office;
                result.SvgR16 = null;
                result.SvgR30 = null;
                result.SvgR40 = null;
                result.SvgR80 = null;
                result.SizeIndex = 0;
            }
            return result;
        }

        private void TryApplyRename()
        {
            // Does nothing when there is no pending edit or the name is unchanged. _newName is
            // cleared before the callback, so Name then reads Collection.Name.
            if (_newName == null || _newName == Collection.Name)
                return;
            Collection.Name = _newName;
            _newName = null;
            _applyRename(this);
        }

        /// <summary>
        /// An existing link is copied at once; otherwise the sync service is asked for one on a
        /// background thread and it is stored only if non-null. The index is saved afterwards even
        /// when no link came back.
        /// </summary>
        private async void OnShareCommand()
        {
            if (Collection.Link != null)
            {
                Clipboard.SetText(Collection.Link);
                return;
            }
            await Task.Run(() =>
            {
                var link = _syncService.ShareCollection(Collection);
                if (link != null)
                {
                    Collection.Link = link;
                }
            });
            if (Collection.Link != null)
                Clipboard.SetText(Collection.Link);
            await Task.Run(() => _repository.SaveIconsIndex());
        }
    }
}
