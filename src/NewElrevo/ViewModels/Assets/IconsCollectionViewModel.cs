/*
 * Wraps one icon collection record in a view model: it builds preview loaders from the
 * collection's icon info and sends create, rename, share, delete and add-icon requests through the
 * collections client. Successful changes are announced with Messenger messages, which the
 * collections list view model uses to update the list and the open grid. Update reloads the
 * previews and the icon total. Both Update and AddIcons run while the Loading blocker is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Lunacy.Base;
using Lunacy.Events;
using Lunacy.Gdf.Abstract;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Lunacy.Services;
using Lunacy.Threading;
using Velvotro.Tools;
using Lunacy.DTO.Icons;
using Lunacy.Notifications;
using Lunacy.ViewModels;
using NewElrevo.Commands;
using NewElrevo.Export;
using SkiaSharp;
using NewElrevo.ViewModels.Exporters;
namespace NewElrevo.ViewModels.Assets
{
    public class IconsCollectionViewModel : ViewModelBase, ILoaderElement, ISourceExport, IDeletable, IColorElement, IRename
    {
        /// <summary>
        /// Resolved from IoC once, when the instance is constructed; the static Create resolves its
        /// own client instead.
        /// </summary>
        private readonly Lunacy.Services.IIConsCollectionsClient _client = IoC.Get<Lunacy.Services.IIConsCollectionsClient>();
        private readonly IconsCollectionsData _collectionsData;

        /// <summary>
        /// Per-collection icon cap; AddIcons and the static Create both trim their requests to it.
        /// </summary>
        public const int LimitCount = 1000;

        private ICommand _clickCommand;
        private ICommand _copyLinkCommand;
        private IRelayCommand _exportCommand;
        private ICommand _importCommand;

        public Blocker Loading { get; } = new Blocker();

        public ILoaderElement[] Previews { get; private set; }

        public string Id => _collectionsData.Id;

        public bool HasContent => _collectionsData.IconsTotal > 0;

        public string Name => _collectionsData.Name;

        /// <summary>
        /// Default or downloaded collections get no RenameViewModel and cannot be deleted.
        /// </summary>
        public bool IsFavoriteOrDownloaded => _collectionsData.IsDefault || _collectionsData.IsDownloaded;

        /// <summary>
        /// A total of zero is shown as the word "Empty" instead of "0".
        /// </summary>
        public string IconsCount => _collectionsData.IconsTotal > 0 ? _collectionsData.IconsTotal.ToString() : "Empty";

        public RenameViewModel RenameViewModel { get; }

        private IconsCollectionViewModel(string id, string name, string description, int iconsCount,
                bool isDefault, bool isDownloaded, IEnumerable<IconsCollectionsIconInfoResponse> iconInfoResponses)
        {
            _collectionsData = new IconsCollectionsData
            {
                Id = id, Name = name, Description = description, 
                IsDefault = isDefault, IsDownloaded = isDownloaded, IconsTotal = iconsCount
            };
            
            // Previews are built in reverse order of the response icons. Items that do not
            // implement ILoaderElement are dropped, so Previews can hold fewer entries than the
            // response.
            Previews = iconInfoResponses.Reverse().Select(p => UserIconViewModel.CreatePreview(p, Id)).OfType<ILoaderElement>().ToArray();
            RaisePropertyChanged(nameof(Previews), nameof(IconsCount));

            // Only user-owned collections are renamable; the rename view model reports the new
            // name back through UpdateName.
            RenameViewModel = IsFavoriteOrDownloaded ? null : new RenameViewModel(UpdateName) {NameValue = Name};
        }
        
        public static IconsCollectionViewModel Create(IconsCollectionsDocInfoResponse docInfoResponse)
        {
            // A server total of zero falls back to the number of returned icons, so a total of 0
            // with 3 icons gives a count of 3. Missing default or downloaded flags become false.
            return new IconsCollectionViewModel(docInfoResponse.Id, docInfoResponse.Name, 
                docInfoResponse.Description, 
                docInfoResponse.IconsTotal == 0 ? docInfoResponse.Icons.Length : docInfoResponse.IconsTotal,
                docInfoResponse.IsDefault.GetValueOrDefault(), 
                docInfoResponse.IsDownloaded.GetValueOrDefault(), docInfoResponse.Icons);
        }

        public Task UpdateContent(CancellationToken token)
        {
            return Task.WhenAll(Previews.Select(p => p.UpdateContent(token)));
        }

        public async Task<IEnumerable<IExportData>> GetExportData(IExportInfo exportInfo)
        {
            // Fetches the whole collection rather than using Previews, so the export covers every
            // icon and not just the preview set.
            var loader = new IconsCollectionsLoader(_collectionsData.Id);
            var userIconViewModels = (await loader.Fetch(CancellationToken.None)).OfType<UserIconViewModel>();

            return userIconViewModels.Select(GetExportData);
        }

        private IExportData GetExportData(UserIconViewModel userIcon)
        {
            // Runs the license check before IsFree and IsPurchased are read; the second argument
            // is true when the icon is free or already bought.
            userIcon.LicenseVerification();
            return new IconExportDataWithInfo(userIcon, userIcon.IsFree || userIcon.IsPurchased, userIcon.ExportSize);
        }

        public bool CanExport()
        {
            return HasContent;
        }

        /// <summary>
        /// Selects this collection in the navigator when it is clicked.
        /// </summary>
        public ICommand ClickCommand => _clickCommand ??= Make<IconsCollectionsNavigatorViewModel>(
            e => e.SelectedIconsCollection = this);

        public async Task Update()
        {
            try
            {
                using (Loading.Block())
                {
                    // This local holds the same object as _collectionsData, so the deconstruction
                    // below writes the fetched total straight into the shared data.
                    var collectionsData = _collectionsData;

                    (var previews, collectionsData.IconsTotal) = await IconsCollectionsLoader.FetchPreviews(Id);
                    Previews = previews;

                    // The export command's CanExecute goes through HasContent, which may have just
                    // changed with the new total.
                    ExportCommand.TryDispatchCanExecuteChanged();

                    RaisePropertyChanged(nameof(IconsCount), nameof(Previews));

                    // Preview content loads only after the new list has been published, and the
                    // blocker stays held until every preview finishes.
                    await Task.WhenAll(Previews.Select(p => p.UpdateContent(CancellationToken.None)));
                }
            }
            catch (HttpRequestException httpException)
            {
                // A 404 is logged only as a warning. Other HTTP failures with a non-OK status are
                // logged as errors, and any other exception is logged as well.
                if (httpException.StatusCode == HttpStatusCode.NotFound)
                {
                    Logger.Log($"Get a preview of the icon collection: {httpException.Message}", LogStatus.Warn);
                    return;
                }
                
                if (httpException.StatusCode != HttpStatusCode.OK)
                    Logger.Log($"Get a preview of the icon collection: {httpException.Message}", LogStatus.Error);

            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Runs as async void, the rename callback, so every exception is caught here. The local
        /// name changes only after the server confirms the update.
        /// </summary>
        private async void UpdateName(string name)
        {
            var updateRequest = new IconsCollectionsUpdateRequest(_collectionsData.Id, name);
            try
            {
                if (await _client.UpdateCollection(updateRequest, CancellationToken.None))
                {
                    _collectionsData.Name = name;
                    RaisePropertyChanged(nameof(Name));
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Update collection: {e}", LogStatus.Error);
            }
        }

        public bool CanDelete() => !IsFavoriteOrDownloaded;

        public ICommand CopyLinkCommand => _copyLinkCommand ??= Make(OnCopyLink);

        private async void OnCopyLink()
        {
            try
            {
                // The link goes to the clipboard and the toast appears only after the server
                // confirms the collection is shared.
                if (await _client.ShareCollection(_collectionsData.Id, CancellationToken.None))
                {
                    IoC.Get<IClipboardService>().SetText($"https://sharehub.example/collections/{_collectionsData.Id}");

                    IoC.Get<IToastService>().Show(new Toast(ToastIconType.Done, "Link Copied!", time: 7)
                    {
                        IsContinuable = false
                    });
                    
                    BasicAnalytics.Default.Custom("copy_icons_collection_link");
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Copy shared link of collection: {e}", LogStatus.Error);
            }
        }

        public async Task Delete()
        {
            try
            {
                if (await _client.DeleteCollection(Id, CancellationToken.None))
                {
                    // The delete message lets the list view model remove this entry and clear the
                    // grid if this collection was open.
                    Messenger.Default.Send(new IconsCollectionsDeleteMessage(Id));
                    BasicAnalytics.Default.Custom("delete_icons_collection");
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Delete collection: {e}", LogStatus.Error);
            }
        }

        public void UpdateColor(SKColor color)
        {
            // Only previews that implement IColorElement receive the new color.
            AssetsAssist.ColorElementsRefresh(Previews.OfType<IColorElement>(), color);
        }

        /// <summary>
        /// Export and its availability are delegated to the shared Export command, with this
        /// collection as the parameter.
        /// </summary>
        public IRelayCommand ExportCommand => _exportCommand ??= Make(() => Commands.Commands.Export.Execute(this), 
            () => Commands.Commands.Export.CanExecute(this));

        public ICommand ImportCommand => _importCommand ??= Make(() =>
            {
                // A fresh import target wrapping this collection is built for every Execute and
                // CanExecute call.
                Commands.Commands.Import.Execute(new IconsCollectionsTargetExport(this));
            }, 
            () => Commands.Commands.Import.CanExecute(new IconsCollectionsTargetExport(this)));

        public Task AddIcon(IconsCollectionsAddIconRequest addIconRequest)
        {
            return AddIcons(new [] { addIconRequest });
        }

        public async Task AddIcons(IconsCollectionsAddIconRequest[] addIconRequestArray)
        {
            try
            {
                using (Loading.Block())
                {
                    // Remaining capacity decides how many requests are sent; with 995 icons and 10
                    // requests, free is 5 and only the first 5 go out. A full collection throws,
                    // and the catch below logs that throw.
                    var free = LimitCount - _collectionsData.IconsTotal;
                    if (free == 0) throw new Exception("Failed to add icons into collection");

                    if (addIconRequestArray.Length > free)
                        addIconRequestArray = addIconRequestArray.Take(free).ToArray();
                    
                    var docResponse = await _client.AddIcons(Id, addIconRequestArray, CancellationToken.None);
                    if (docResponse != null)
                    {
                        // The total grows by the number of icons the server returned, not by the
                        // number requested.
                        _collectionsData.IconsTotal += docResponse.Length;
                        var userIcons = docResponse.Select(p => UserIconViewModel.Create(p, Id));
                        // Icons are handed on through the add message; the list view model appends
                        // them only if this collection is the one open.
                        Messenger.Default.Send(new IconsCollectionsAddIconsMessage(Id, userIcons));
                        
                        BasicAnalytics.Default.Custom("add_icons_to_collection");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Add icons: {e}", LogStatus.Error);
            }
        }

        public static IconsCollectionsAddIconRequest CreateAddIconRequest(IIconSvg iconSvg)
        {
            // This overload references an existing icon by id and sends no SVG markup.
            return new IconsCollectionsAddIconRequest(iconSvg.Title, iconSvg.Id, null);
        }

        public static IconsCollectionsAddIconRequest CreateAddIconRequest(string iconName, string iconSvg)
        {
            // This overload sends raw SVG markup and no icon id.
            return new IconsCollectionsAddIconRequest(iconName, null, iconSvg);
        }

        public static async Task Create(string name, IconsCollectionsAddIconRequest[] addIconRequests, string description = "")
        {
            try
            {
                // A new collection may start with at most LimitCount icons; any extra requests are
                // dropped.
                if (addIconRequests.Length > LimitCount)
                    addIconRequests = addIconRequests.Take(LimitCount).ToArray();
                
                
                // An empty request array is sent as null instead of an empty list.
                var createRequest = new IconsCollectionsCreateRequest(name, description, false, false, 
                    addIconRequests.Length != 0 ? addIconRequests : null);
                var docResponse = await IoC.Get<IIConsCollectionsClient>()
                    .CreateCollection(createRequest, CancellationToken.None);
                if (docResponse != null)
                {
                    // The collection view model is built from the server response, and the create
                    // message inserts it into the list.
                    var collectionViewModel = Create(docResponse);
                    Messenger.Default.Send(new IconsCollectionsCreateMessage(collectionViewModel));
                    
                    BasicAnalytics.Default.Custom("create_icons_collection");
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Create collection: {e}", LogStatus.Error);
            }
        }
    }
}
