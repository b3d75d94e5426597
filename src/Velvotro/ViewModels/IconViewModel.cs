/*
 * Wraps one Icon for display in a list owned by IconsListViewModel and carries that icon's
 * per-item actions: copying links, images or files to the clipboard, exporting, finding similar
 * icons and removing it from a collection. The rendered image is built lazily: reading ImageSource
 * starts a background task that loads the SVG text if needed, converts it to a drawing and then
 * raises a change notification so bindings read it again. The parent view model supplies shared
 * state used throughout: the selected exporter, colour and collection, and the Icons list that
 * this object may remove itself from.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Extensions;
using Velvotro.Core.Interfaces;
using Velvotro.Messages;
using Velvotro.Core.Model;
using Velvotro.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace Velvotro.ViewModels
{
    public class IconViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent list; its Icons collection, SelectedExporter, SelectedColor and
        /// SelectedCollection are read by most commands.
        /// </summary>
        private readonly IconsListViewModel _iconsListViewModel;
        private readonly Icon _icon;
        private bool _isExportable;
        private bool _isCollectionMode;
        /// <summary>
        /// Non-null while a background image build is running; it doubles as the "load in progress"
        /// flag that stops a second build from starting, and it is reset to null when the task
        /// ends.
        /// </summary>
        private CancellationTokenSource _imageLoadingTokenSource;
        public Icon GetIcon()
        {
            return _icon;
        }
        public string Name
        {
            get
            {
                // Underscores become spaces before title-casing, so "arrow_left" shows as "Arrow
                // Left"; words already all upper-case keep their case under ToTitleCase, so
                // "USB_cable" gives "USB Cable".
                var name = string.IsNullOrEmpty(_icon.Name) ? string.Empty : _icon.Name.Replace("_", " ");
                return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name);
            }
        }
        public PlatformType Platform
        {
            get { return _icon.Platform; }
        }
        private ImageSource _imageSource;
        public ImageSource ImageSource
        {
            get
            {
                // After ClearIconData cancels a running load, the getter returns null and does not
                // start another load until that task's finally block clears the token source.
                if ((_imageLoadingTokenSource != null) && (_imageLoadingTokenSource.IsCancellationRequested))
                {
                    return null;
                }
                // Starts a background build only when no image is cached; the first read therefore
                // usually returns null, and the bound view gets the image once the task raises the
                // ImageSource notification.
                LoadImage();
                return _imageSource;
            }
            set
            {
                _imageSource = value;
            }
        }
        public bool IsExportable
        {
            get
            {
                return _isExportable;
            }
            set
            {
                if (_isExportable == value)
                {
                    return;
                }
                _isExportable = value;
                RaisePropertyChanged();
                // Opacity is derived from IsExportable, so its binding must be notified here as
                // well.
                RaisePropertyChanged(() => Opacity);
            }
        }
        public bool IsCollectionMode
        {
            get
            {
                return _isCollectionMode;
            }
            set
            {
                // Unlike IsExportable, there is no equality check, so every assignment raises a
                // notification.
                _isCollectionMode = value;
                RaisePropertyChanged();
            }
        }
        public Visibility IsFindSimilarVisiblity
        {
            get
            {
                if (_icon.Platform == PlatformType.My)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility IsCopyLinkToIcons8IconVisiblity
        {
            get
            {
                if (_icon.Platform != PlatformType.My)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility IsCopyLinkToCdnIconVisiblity
        {
            get
            {
                if (_icon.Platform == PlatformType.My)
                {
                    return Visibility.Collapsed;
                }
                if (_icon.Platform == PlatformType.Color)
                {
                    return Visibility.Collapsed;
                }

                // Depends on the shared Static.CurrentFormat, which this object does not watch;
                // UpdateState re-raises this property when the format changes.
                if (Common.Static.CurrentFormat != FormatType.Png)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }
        public double Opacity
        {
            get
            {
                // Fully opaque when exportable, half-transparent otherwise.
                return IsExportable ? 1f : 0.5f;
            }
        }
        public RelayCommand CopyShortcutCommand
        {
            get
            {
                // Each read of a command property creates a new RelayCommand.
                return new RelayCommand(OnCopyShortcutCommandExecute);
            }
        }
        public RelayCommand CopyImageCommand
        {
            get
            {
                return new RelayCommand(OnCopyImageCommandExecute);
            }
        }
        public RelayCommand FindSimilarCommand
        {
            get
            {
                return new RelayCommand(OnFindSimilarCommandExecute);
            }
        }
        public RelayCommand ExportIconCommand
        {
            get
            {
                return new RelayCommand(OnExportIconCommadExecute);
            }
        }
        public RelayCommand DeleteIconCommand
        {
            get
            {
                return new RelayCommand(OnDeleteIconCommadExecute);
            }
        }
        public RelayCommand CopyLinkToIcons8Command
        {
            get
            {
                return new RelayCommand(OnCopyLinkToIcons8CommadExecute);
            }
        }
        public RelayCommand CopyLinkToCdnCommand
        {
            get
            {
                return new RelayCommand(OnCopyLinkToCdnCommadExecute);
            }
        }
        public IconViewModel(IconsListViewModel iconsListViewModel, Icon icon, bool isExportable, bool isCollectionMode)
        {
            _iconsListViewModel = iconsListViewModel;
            _icon = icon;
            // The field is set directly, so no notification is raised, while IsCollectionMode goes
            // through its setter and raises one.
            _isExportable = isExportable;
            IsCollectionMode = isCollectionMode;
        }
        private void OnCopyLinkToCdnCommadExecute()
        {
            // Looks the icon up by Id in the parent list; if this icon is no longer listed,
            // nothing is copied.
            var icon = _iconsListViewModel.Icons.FirstOrDefault(i => i.GetIcon().Id == _icon.Id)?.GetIcon();
            if (icon == null)
            {
                return;
            }
            var iconName = icon.Name.ToLower().Replace(" ", "_");
            var platform = icon.Platform.GetName<CdnNameAttribute>();
            var size = Static.CurrentSize.ToString();
            var color = "";
            // Only single-colour icons get a colour segment. FromArgb builds an unnamed colour, so
            // ToHtml yields "#RRGGBB" without alpha; for example R=0, G=128, B=255 gives
            // "/0080FF".
            if (!_icon.IsMulticolor)
            {
                var c = Static.CurrentColor;
                color = "/" + System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B)).TrimStart('#');
            }
            var link = "https://png.velvotro.com/" + iconName + "/" + platform + "/" + size + color;
            // The clipboard text is set through DispatcherHelper so it happens on the UI thread.
            DispatcherHelper.RunAsync(() => System.Windows.Forms.Clipboard.SetText(link));
        }
        private void OnCopyShortcutCommandExecute()
        {
            if (!IsExportable)
            {
                // Non-exportable icons do not copy; a PaidFeatureMessage carrying the current
                // exporter type, which may be null, is sent instead.
                Messenger.Default.Send(new PaidFeatureMessage(_iconsListViewModel?.SelectedExporter?.Type));
                return;
            }
            try
            {
                // Writes the icon to a new file in the temp folder and puts that file's path on
                // the clipboard as a file drop list. Failures are logged and not rethrown.
                var result = ExportToTempFile();
                var dropList = new StringCollection();
                dropList.Add(result);
                Clipboard.SetFileDropList(dropList);
            }
            catch (Exception exception)
            {
                AppCore.Log.Error(exception, "Failed to copy image file to clipboard");
            }
        }
        private void OnCopyImageCommandExecute()
        {
            if (!IsExportable)
            {
                Messenger.Default.Send(new PaidFeatureMessage(_iconsListViewModel?.SelectedExporter?.Type));
                return;
            }
            try
            {
                // PNG copies the rendered ImageSource at the exporter's platform size; every other
                // format asks the exporter for SVG data in the selected colour and puts it on the
                // clipboard under the exporter's MimeType.
                if (_iconsListViewModel.SelectedExporter.Type == FormatType.Png)
                {
                    var size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Platform);
                    ImageSource.CopyToClipboard(size, size);
                }
                else
                {
                    var size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Platform);
                    using (var ms = new MemoryStream(_iconsListViewModel.SelectedExporter.GetIconSvgData(_icon, _iconsListViewModel.SelectedColor, size)))
                    {
                        Clipboard.SetData(_iconsListViewModel.SelectedExporter.MimeType, ms);
                    }
                }
            }
            catch (Exception exception)
            {
                AppCore.Log.Error(exception, "Failed to copy image data to clipboard");
            }
        }
        private void OnFindSimilarCommandExecute()
        {
            _iconsListViewModel.FindSimilarIcons(this, _icon);
        }
        private void OnExportIconCommadExecute()
        {
            if (!IsExportable)
            {
                Messenger.Default.Send(new PaidFeatureMessage(_iconsListViewModel?.SelectedExporter?.Type));
                return;
            }
            try
            {
                // Passes null for the target path, unlike ExportToTempFile, which passes a full
                // file path.
                _iconsListViewModel.SelectedExporter.ExportIcon(_icon, _iconsListViewModel.SelectedColor, null);
            }
            catch (Exception exception)
            {
                AppCore.Log.Error(exception, "Failed to export image file");
            }
        }
        public void OnCopyLinkToIcons8CommadExecute()
        {
            var icon = _iconsListViewModel.Icons.FirstOrDefault(i => i.GetIcon().Id == _icon.Id)?.GetIcon();
            if (icon == null)
            {
                return;
            }
            var iconName = icon.Name.ToLower().Replace(" ", "-");
            // The name is lower-cased with spaces turned into hyphens, and the Id is placed ahead
            // of it in the link.
            var link = $"https://velvotro.com/web-app/{icon.Id}/{iconName}";
            DispatcherHelper.RunAsync(() => System.Windows.Forms.Clipboard.SetText(link));
        }
        public void OnDeleteIconCommadExecute()
        {
            // Removal only applies when a collection is selected.
            var selectedCollection = _iconsListViewModel.SelectedCollection;
            if (selectedCollection == null)
            {
                return;
            }
            // The delete message is sent before the list lookup, so it goes out even when this
            // icon is not present in Icons.
            Messenger.Default.Send(new DeleteIconFromCollectionMessage(_icon, selectedCollection));
            var vm = _iconsListViewModel.Icons.FirstOrDefault(i => i.GetIcon().Id == _icon.Id);
            if (vm == null)
            {
                return;
            }
            _iconsListViewModel.Icons.Remove(vm);
        }
        public void UpdateColor()
        {
            // Rebuilds only an image that already exists; multicolour icons are skipped, and so is
            // any icon whose build is still running.
            if (_imageSource == null || _icon.IsMulticolor || (_imageLoadingTokenSource != null))
            {
                return;
            }
            CreateImageSource();
        }
        public void CreateImageSource()
        {
            // A build is already in flight, so this call is ignored rather than queued.
            if (_imageLoadingTokenSource != null)
            {
                return;
            }
            _imageLoadingTokenSource = new CancellationTokenSource();
            var token = _imageLoadingTokenSource.Token;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Cancellation is checked before and after the possibly slow data load, and
                    // the token is also passed to the converter.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (!_icon.IsSvgDataLoaded)
                    {
                        LoadIconData();
                    }
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    // The SvgS variant is preferred when present; Svg is used otherwise.
                    string svg = _icon.SvgS ?? _icon.Svg;
                    if (svg == null)
                    {
                        // An icon without any SVG text cannot be shown, so it is removed from the
                        // parent list on the UI thread.
                        DispatcherHelper.RunAsync(() => _iconsListViewModel.Icons.Remove(this));
                        return;
                    }
                    if (_icon.Id == 59878)
                        Console.WriteLine();
                    _imageSource = SvgToDrawingConverter.GetDrawingImage(_icon.IsMulticolor, svg, token);
                    if (_imageSource != null)
                    {
                        // A notification is raised only when the conversion produced an image; a
                        // later ImageSource read returns this cached value because LoadImage sees
                        // it is non-null.
                        Dispatcher.CurrentDispatcher.Invoke(() => RaisePropertyChanged(nameof(ImageSource)), DispatcherPriority.Send);
                    }
                }
                finally
                {
                    // Runs on every exit path, including early returns and exceptions, so a later
                    // LoadImage or UpdateColor can start a new build.
                    _imageLoadingTokenSource = null;
                }
            }, CancellationToken.None, TaskCreationOptions.None, LifoPriorityTaskScheduler.BelowNormal);
        }
        private void LoadIconData()
        {
            // Collection icons are loaded through the user repository resolved from SimpleIoc; all
            // others come from IconsService.Repo.
            if (IsCollectionMode)
            {
                SimpleIoc.Default.GetInstance<IUserRepository>().GetIconData(_icon);
            }
            else
            {
                IconsService.Repo.GetIconData(_icon);
            }
            if (_icon.Platform == PlatformType.Office)
            {
                // Office icons then switch to the exporter's size index; GetRenderSize reads the
                // icon's SizeIndex for this platform.
                _icon.SwitchSize(_iconsListViewModel.SelectedExporter.SizeIndex);
            }
        }
        public void UpdateState()
        {
            // Re-reads the CDN link visibility after the shared format has changed.
            RaisePropertyChanged(() => IsCopyLinkToCdnIconVisiblity);
        }
        public void LoadImage()
        {
            if (_imageSource != null)
            {
                return;
            }
            CreateImageSource();
        }
        public void ClearIconData()
        {
            // Drops the cached image, so the next ImageSource read can rebuild it.
            ImageSource = null;
            // Only icons with an Id below this value have their SVG text fields cleared; the rest
            // keep them and need no reload.
            if (_icon.Id < 1073741823)
            {
                _icon.Svg = _icon.SvgS = _icon.SvgR16 = _icon.SvgR30 = _icon.SvgR40 = _icon.SvgR80 = null;
            }

            // Cancelling stops an in-flight build at its next token check.
            _imageLoadingTokenSource?.Cancel();
        }
        private int GetRenderSize()
        {
            // Maps each platform to a display size in pixels; any platform not listed falls back
            // to 28.
            switch (_icon.Platform)
            {
                case PlatformType.Windows10:
                    return 32;
                case PlatformType.Windows:
                    return 28;
                case PlatformType.IOS:
                    return 40;
                case PlatformType.Clouds:
                    return 40;
                case PlatformType.Bubbles:
                    return 40;
                case PlatformType.Plasticine:
                    return 40;
                case PlatformType.Android:
                case PlatformType.Android_L:
                case PlatformType.MaterialOutlined:
                case PlatformType.MaterialRounded:
                case PlatformType.MaterialTwoTone:
                case PlatformType.MaterialSharp:
                    return 24;
                case PlatformType.Color:
                    return 40;
                case PlatformType.Ultraviolet:
                    return 40;
                case PlatformType.Nolan:
                    return 32;
                case PlatformType.Iem:
                    return 16;
                case PlatformType.DottyDots:
                    return 40;
                case PlatformType.Dusk:
                    return 32;
                case PlatformType.Wired:
                    return 32;
                case PlatformType.Glyphs:
                    return 30;
                case PlatformType.Office:
                    // Office icons depend on their chosen size index: 0 gives 16, 1 gives 30 and
                    // any other index gives 40.
                    switch (_icon.SizeIndex)
                    {
                        case 0:
                            return 16;
                        case 1:
                            return 30;
                        default:
                            return 40;
                    }

                case PlatformType.Material:
                case PlatformType.MultimediaUi:
                case PlatformType.Family:
                case PlatformType.My:
                case PlatformType.Doodle:
                case PlatformType.PortableSolid:
                case PlatformType.Error404:
                case PlatformType.Shooting:
                case PlatformType.MultimediaIos:
                case PlatformType.Doodle3:
                    return 28;
                default:
                    return 28;
            }
        }
        public int Size { get { return GetRenderSize(); } }
        /// <summary>
        /// Picks the first unused name in the temp folder. PNG at platform size 48 for "arrow left"
        /// gives velvotro_arrow_left_48px, then velvotro_arrow_left_48px_1, _2 and so on. Vector
        /// formats leave out the size and give velvotro_arrow_left, then velvotro_arrow_left_1.
        /// </summary>
        public string ExportToTempFile()
        {
            var path = Path.GetTempPath();
            string fullPath;
            int i = 0;
            // Fetched once, outside the loop; each loop pass builds one candidate name, and i is
            // increased after it is built, so the first candidate has no numeric suffix.
            var platformSize = _iconsListViewModel.SelectedExporter.GetPlatformSize(_icon.Platform);
            do
            {
                string name;
                string iconName = _icon.Name.Replace(" ", "_");
                // These five formats leave the pixel size out of the file name.
                if (_iconsListViewModel.SelectedExporter.Type == FormatType.Ico
                    || _iconsListViewModel.SelectedExporter.Type == FormatType.Svg
                    || _iconsListViewModel.SelectedExporter.Type == FormatType.Pdf
                    || _iconsListViewModel.SelectedExporter.Type == FormatType.Xaml
                    || _iconsListViewModel.SelectedExporter.Type == FormatType.Eps)
                {
                    name = iconName + (i == 0 ? string.Empty : "_" + i);
                }
                else
                {
                    // A platform size of zero or less also leaves out the size part.
                    name = iconName + (platformSize > 0 ? "_" + platformSize + "px" : string.Empty) + (i == 0 ? string.Empty : "_" + i);
                }
                name = "velvotro_" + name;
                fullPath = Path.Combine(path, name + _iconsListViewModel.SelectedExporter.FileExtension);
                i++;
            }
            while (File.Exists(fullPath));
            // The file is written only after a free name is found; the caller receives the path
            // that was written.
            _iconsListViewModel.SelectedExporter.ExportIcon(_icon, _iconsListViewModel.SelectedColor, fullPath);
            return fullPath;
        }
    }
}
