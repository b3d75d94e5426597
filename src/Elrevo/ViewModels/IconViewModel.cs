/*
 * Wraps one Icon for the icon list: it builds the preview image lazily and runs the clipboard,
 * export, find-similar, collection and delete commands. Most of this depends on the owning
 * IconsListViewModel for the selected exporter, color, collection and icon lists. Reading
 * ImageSource starts a load, and CreateImageSource queues CreateImageSourceInternal, which
 * converts SVG text or the Icon into a drawing. It then raises ImageSource changed on the
 * dispatcher, so the binding reads back the cached image. While a load is queued or running,
 * _imageLoadingTokenSource is non-null and blocks a second load. Export, copy-image and
 * copy-shortcut are gated by IsExportable and otherwise send a paid-feature message.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Model;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Velvotro.Repository;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Common;
using Elrevo.Exporters;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Elrevo.Utils;

namespace Elrevo.ViewModels
{
    public class IconViewModel : ViewModelBase
    {
        /// <summary>
        /// Most commands dereference this directly, so they need a non-null owner; ShowPaidFUE is
        /// the only member that tolerates null here.
        /// </summary>
        private readonly IconsListViewModel _iconsListViewModel;

        public Icon Icon { get; }
        public long Rating { get; set; }

        /// <summary>
        /// Underscores become spaces, then invariant title casing is applied, so "arrow_left" shows
        /// as "Arrow Left". A null or empty name gives an empty string.
        /// </summary>
        public string Name => string.IsNullOrEmpty(Icon.Name) ? string.Empty : System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Icon.Name.Replace("_", " "));
        public IconStyleType Platform => Icon.Platform;

        private System.Windows.Media.ImageSource _imageSource;
        public System.Windows.Media.ImageSource ImageSource
        {
            // Reading this has a side effect: it queues an image build when none is cached. The
            // first read therefore returns null, and the bound view gets the image after the later
            // ImageSource change notification.
            get
            {
                // A canceled load source still held here suppresses both the result and a new load
                // request.
                if (_imageLoadingTokenSource != null && _imageLoadingTokenSource.IsCancellationRequested)
                {
                    return null;
                }

                LoadImage();

                return _imageSource;
            }
            set => _imageSource = value;
        }

        public bool _isExportable;
        public bool IsExportable
        {
            get => _isExportable;
            set
            {
                // The equality guard keeps repeated assignments from raising change notifications;
                // IsCollectionMode below has no such guard and always notifies.
                if(_isExportable == value)
                {
                    return;
                }

                _isExportable = value;

                RaisePropertyChanged(nameof(IsExportable));
            }
        }

        public bool _isCollectionMode;
        public bool IsCollectionMode
        {
            get => _isCollectionMode;
            set 
            { 
                _isCollectionMode = value;
                RaisePropertyChanged(nameof(IsCollectionMode));
            }
        }

        /// <summary>
        /// Find similar is shown only for the user's own icons and the web-link item only for
        /// other icons, so the two never appear together.
        /// </summary>
        public Visibility IsFindSimilarVisiblity => Platform == IconStyleType.PurchasedVelvotro
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// This is the exact complement of IsFindSimilarVisiblity: visible for every platform
        /// except PurchasedVelvotro.
        /// </summary>
        public Visibility IsCopyLinkToIcons8IconVisiblity => Platform != IconStyleType.PurchasedVelvotro
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// This depends on the global current format, which can change without this object knowing,
        /// so UpdateState must be called to re-evaluate it.
        /// </summary>
        public Visibility IsCopyLinkToCdnIconVisiblity => 
            Platform != IconStyleType.PurchasedVelvotro && Platform != IconStyleType.All && Icons8Core.CurrentFormat == FormatType.Png 
            ? Visibility.Visible
            : Visibility.Collapsed;


        /// <summary>
        /// Each read of these properties creates a new RelayCommand instance.
        /// </summary>
        public RelayCommand CopyShortcutCommand => new RelayCommand(OnCopyShortcutCommandExecute);
        public RelayCommand CopyImageCommand => new RelayCommand(OnCopyImageCommandExecute);
        public RelayCommand FindSimilarCommand => new RelayCommand(OnFindSimilarCommandExecute);
        public RelayCommand ExportIconCommand => new RelayCommand(OnExportIconCommandExecute);
        public RelayCommand DeleteIconCommand => new RelayCommand(OnDeleteIconCommandExecute);
        public RelayCommand CopyLinkToIcons8Command => new RelayCommand(OnCopyLinkToIcons8CommandExecute);
        public RelayCommand CopyLinkToCdnCommand => new RelayCommand(OnCopyLinkToCdnCommandExecute);
        public RelayCommand<CollectionViewModel> AddToCollectionCommand => new RelayCommand<CollectionViewModel>(OnAddToCollectionCommandExecute);

        public IconViewModel(IconsListViewModel iconsListViewModel, Icon icon, bool isExportable = false, bool isCollectionMode = false)
        {
            _iconsListViewModel = iconsListViewModel;
            Icon = icon;

            // Backing fields are set directly, so construction raises no change notifications.
            _isExportable = isExportable;
            _isCollectionMode = isCollectionMode;
        }

        void OnCopyLinkToCdnCommandExecute()
        {
            // The icon must be present in the owner's AllIcons, matched by Id; otherwise nothing
            // is copied.
            var icon = _iconsListViewModel.AllIcons.FirstOrDefault(i => i.Icon.Id == Icon.Id)?.Icon;
            if(icon == null)
            {
                return;
            }

            // The link is built from the lower-cased name with spaces as underscores, the platform
            // name and the global current size. A color segment follows only for single-color
            // icons.
            string iconName = icon.Name.ToLower().Replace(" ", "_");
            string platformName = icon.Platform.GetName();
            string size = Icons8Core.CurrentSize.ToString();

            string color = "";
            if(!Icon.IsMulticolor)
            {
                var currentColor = Icons8Core.CurrentColor;
                // Color.FromArgb never yields a named color, so ToHtml gives "#RRGGBB" with alpha
                // dropped. For example, ARGB 255,255,0,0 becomes "#FF0000", and the segment is
                // "/FF0000".
                color = $"/{System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(currentColor.A, currentColor.R, currentColor.G, currentColor.B)).TrimStart('#')}";
            }

            string iconLink = $"https://png.velvotro.com/{iconName}/{platformName}/{size}" + color;

            ClipboardHelper.SetText(iconLink);
        }

        void OnAddToCollectionCommandExecute(CollectionViewModel vm)
        {
            // The message carries only the target collection, not this icon.
            Messenger.Default.Send(new AddIconToCollectionMessage(vm));
        }

        void OnCopyShortcutCommandExecute()
        {
            if (!IsExportable)
            {
                ShowPaidFUE();
                return;
            }
            
            try
            {
                // The icon is written to a temp file, and its path is put on the clipboard as a
                // file drop list. Any failure is logged and swallowed.
                var tempFilePath = ExportToTempFile();
                Clipboard.SetFileDropList(new StringCollection { tempFilePath });
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public void ShowPaidFUE()
        {
            // UWP builds report the paid icon itself. Other builds report the selected exporter's
            // type, which is null when the owner or its exporter is missing.
            if (Icons8Core.IsUWP)
            {
                Messenger.Default.Send(new PaidIconMessage(this));
            }
            else
            {
                Messenger.Default.Send(new PaidFeatureMessage(_iconsListViewModel?.SelectedExporter?.Type));
            }
        }

        #region Commands

        void OnCopyImageCommandExecute()
        {
            if (!IsExportable)
            {
                ShowPaidFUE();
                return;
            }

            try
            {
                // PNG copies a bitmap rendered from ImageSource at the exporter's platform size.
                // Every other format puts the exporter's SVG bytes on the clipboard under its
                // MimeType.
                if (_iconsListViewModel.SelectedExporter.Type == FormatType.Png)
                {
                    var size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Platform);
                    ImageSource.CopyToClipboard(size, size);
                }
                else
                {
                    var size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Platform);
                    using (var vectorStream = new MemoryStream(_iconsListViewModel.SelectedExporter.GetIconSvgData(Icon, _iconsListViewModel.SelectedColor, size)))
                    {
                        Clipboard.SetData(_iconsListViewModel.SelectedExporter.MimeType, vectorStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        void OnFindSimilarCommandExecute()
        {
            // Find-similar is delegated entirely to the owner, which receives both this view model
            // and its icon.
            _iconsListViewModel.FindSimilarIcons(this, Icon);
        }

        void OnExportIconCommandExecute()
        {
            if(!IsExportable)
            {
                ShowPaidFUE();
                return;
            }

            try
            {
                // This overload passes no path; ExportToTempFile uses the path overload instead.
                _iconsListViewModel.SelectedExporter.ExportIcon(Icon, _iconsListViewModel.SelectedColor);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public void OnCopyLinkToIcons8CommandExecute()
        {
            // The lookup only checks presence: the link itself is built from this Icon's Id.
            var icon = _iconsListViewModel.AllIcons.FirstOrDefault(i => i.Icon.Id == Icon.Id)?.Icon;
            if(icon == null)
            {
                return;
            }

            ClipboardHelper.SetText("https://velvotro.com/icon/" + Icon.Id + "/icon");
        }

        public void OnDeleteIconCommandExecute()
        {
            // Deletion needs a selected collection; without one, nothing is sent or removed.
            var selectedCollection = _iconsListViewModel.SelectedCollection;
            if(selectedCollection == null)
            {
                return;
            }

            Messenger.Default.Send(new DeleteIconFromCollectionMessage(Icon, selectedCollection));

            // After the delete message, the first visible entry with the same Id is removed from
            // the owner's Icons. If none matches, only the message goes out.
            var existingIcon = _iconsListViewModel.Icons.FirstOrDefault(i => i.Icon.Id == Icon.Id);
            if (existingIcon == null)
            {
                return;
            }

            _iconsListViewModel.Icons.Remove(existingIcon);
        }
    
        #endregion
        public void UpdateColor()
        {
            // A rebuild happens only when an image is already cached, the icon is single-color and
            // no load is pending. With no cached image, the next lazy load builds it anyway.
            if (_imageSource == null || Icon.IsMulticolor || _imageLoadingTokenSource != null)
            {
                return;
            }

            CreateImageSource();
        }

        /// <summary>
        /// This is non-null from the moment a load is queued until its worker's finally block runs,
        /// so it serves as the "load pending" flag.
        /// </summary>
        private System.Threading.CancellationTokenSource _imageLoadingTokenSource;

        public void CreateImageSource()
        {
            // At most one load is queued at a time per view model.
            if(_imageLoadingTokenSource != null)
            {
                return;
            }

            _imageLoadingTokenSource = new System.Threading.CancellationTokenSource();
            // The token is captured here, so clearing or replacing the field later does not affect
            // a queued run, but canceling it does.
            var token = _imageLoadingTokenSource.Token;

            Lunacy.Threading.LifoPriorityScheduler.BelowNormal.AddAction(() =>
            {
                CreateImageSourceInternal(token);
            });
        }

        private void CreateImageSourceInternal(System.Threading.CancellationToken token)
        {
            try
            {
                if(token.IsCancellationRequested)
                {
                    return;
                }

                // With no PropertyChanged subscribers, nothing is bound to show the image, so the
                // build is skipped. _imageSource stays null, and the next getter read queues
                // again.
                if (!HasPropertyChangedSubscriptions)
                {
                    return;
                }

                // The SVG source is chosen in order: SvgS first, then Svg, then conversion
                // straight from the Icon when both are null.
                if (Icon.SvgS != null)
                {
                    _imageSource = SvgToDrawingConverter.GetDrawingImage(Icon.IsMulticolor, new StringReader(Icon.SvgS), token);
                }
                else if (Icon.Svg != null)
                {
                    _imageSource = SvgToDrawingConverter.GetDrawingImage(Icon.IsMulticolor, new StringReader(Icon.Svg), token);
                }
                else
                {
                    _imageSource = SvgToDrawingConverter.GetDrawingImage(Icon, token);
                }

                if (_imageSource != null)
                {
                    // The notification is posted to the UI dispatcher at Loaded priority. The
                    // binding then re-reads the getter, which returns the cached image without
                    // another load.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() => RaisePropertyChanged(nameof(ImageSource))), System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }
            catch (DatabaseCorruptedException)
            {
                // Only DatabaseCorruptedException is handled, and it is reported on the UI thread;
                // other exceptions leave this method.
                DispatcherHelper.RunAsync(() =>
                {
                    Messenger.Default.Send(new DatabaseCorruptedMessage());
                });
            }
            finally
            {
                // The field is cleared on every exit, including early returns, so later LoadImage
                // or UpdateColor calls can queue again.
                _imageLoadingTokenSource = null;
            }
        }

        public void UpdateState()
        {
            RaisePropertyChanged(nameof(IsCopyLinkToCdnIconVisiblity));
        }

        #region Size

        public void LoadImage()
        {
            // Once an image is cached this does nothing, so only ClearIconData or a rebuild
            // replaces it.
            if(_imageSource != null)
            {
                return;
            }

            CreateImageSource();
        }

        public void CancelIconLoad()
        {
            // The queued worker sees cancellation through its captured token. Clearing the field
            // lets a new load be queued at once.
            _imageLoadingTokenSource?.Cancel();
            _imageLoadingTokenSource = null;
        }

        /// <summary>
        /// Drops the built image. Except for the user's own icons, it drops the SVG text, so the
        /// next build converts from the Icon itself.
        /// </summary>
        public void ClearIconData()
        {
            _imageSource = null;

            if(Icon.Platform != IconStyleType.PurchasedVelvotro)
            {
                Icon.SvgS = Icon.Svg = null;
            }
        }

        /// <summary>
        /// The size comes only from the platform, not from the selected exporter.
        /// </summary>
        public int Size => Platform.GetRenderSize();

        #endregion

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// The name is a fixed prefix plus the icon name with spaces as underscores. Formats
        /// outside the listed set add "_{size}px" when size &gt; 0, and retries add "_n". E.g.
        /// "arrow left" at size 48 gives "velvotro_arrow_left_48px", then "velvotro_arrow_left_48px_1",
        /// each followed by the exporter's extension.
        /// </summary>
        public string ExportToTempFile()
        {
            string baseFolder = Path.GetTempPath();
            
            string existingFile;
            var attempts = 0;

            // Size is taken once and reused for every candidate name.
            var size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Icon.Platform);
            var name = Icon.Name.Replace(" ", "_");

            do
            {
                string fileName;

                // The listed formats never carry a size suffix, so an SVG of "arrow left" becomes
                // "velvotro_arrow_left" plus the extension.
                switch(_iconsListViewModel.SelectedExporter.Type)
                {
                    case FormatType.Android:
                    case FormatType.Bmp:
                    case FormatType.Ios:
                    case FormatType.Svg:
                    case FormatType.Windows:
                        fileName = $"{name}{(attempts == 0 ? string.Empty : "_" + attempts.ToString())}";
                        break;
                    default:
                        fileName = $"{name}{(size > 0 ? ($"_{size}px") : string.Empty)}{(attempts == 0 ? string.Empty : "_" + attempts.ToString())}";
                        break;
                }

                fileName = "velvotro_" + fileName;

                existingFile = Path.Combine(baseFolder, fileName + _iconsListViewModel.SelectedExporter.FileExtension);

                attempts++;

            }
            while (File.Exists(existingFile) && attempts < 10);

            // The exporter writes to the chosen path, and that same path is returned for the
            // clipboard.
            _iconsListViewModel.SelectedExporter.ExportIcon(Icon, _iconsListViewModel.SelectedColor, existingFile);
            return existingFile;
        }
    }
}
