/*
 * Holds the export panel's state: the chosen output format, the pixel sizes offered for the
 * current platform, which sizes are locked without a license, and which are selected or, for ICO,
 * checked. Load subscribes to format, size, license and category messages on AppCore.Post. Each
 * handler updates the format and size items, persists the choice through ExportSettings, and
 * broadcasts an ExportChangedMessage naming the format and sizes to export. Switching format or
 * platform rebuilds Size0–Size5 through InitSizesLocksSelections, which reapplies locks, ICO
 * checkboxes, the selection and the CheckedChanged handlers. Load must run before any handler
 * fires, and Dispose removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Messages;
using Velvotro.Messages;
using Velvotro.Settings;
using Velvotro.ViewModels.ExportMenu.Base;
using SizeChangeArgs = Velvotro.ViewModels.ExportMenu.Base.SizeCheckedChangeEventArgs;

namespace Velvotro.ViewModels.ExportMenu
{
    /// <summary>
    /// Implements IDisposable to undo the message subscriptions and the SizeC handler added in
    /// Load.
    /// </summary>
    public class ExportViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// PNG starts selected until Load restores the saved format through SetFormat, which clears
        /// every format flag first.
        /// </summary>
        public FormatItemViewModel PngFormat { get; } = new FormatItemViewModel(FormatType.Png) { IsSelected = true };
        public FormatItemViewModel SvgFormat { get; } = new FormatItemViewModel(FormatType.Svg);
        public FormatItemViewModel PdfFormat { get; } = new FormatItemViewModel(FormatType.Pdf);
        public FormatItemViewModel EpsFormat { get; } = new FormatItemViewModel(FormatType.Eps);
        public FormatItemViewModel IcoFormat { get; } = new FormatItemViewModel(FormatType.Ico);
        public FormatItemViewModel XamlFormat { get; } = new FormatItemViewModel(FormatType.Xaml);

        /// <summary>
        /// These are the formats that open the buy panel in SetFormat when unlicensed;
        /// FormatChanged checks this list to skip saving and broadcasting a paid choice. PNG and
        /// ICO are not in it.
        /// </summary>
        public FormatItemViewModel[] LicenseFormats
        {
            get { return new[] { SvgFormat, PdfFormat, EpsFormat, XamlFormat }; }
        }
        /// <summary>
        /// A new array is built on each read; its order decides which format FirstOrDefault and
        /// SaveSettings pick up.
        /// </summary>
        public FormatItemViewModel[] Formats
        {
            get { return new[] { PngFormat, SvgFormat, PdfFormat, EpsFormat, XamlFormat, IcoFormat }; }
        }
        /// <summary>
        /// Lists the static slots Size0–Size5 followed by SizeC, skipping slots that are still null
        /// before the first size list is built. SizeChanged relies on SizeC coming last. A new
        /// array is built on each read.
        /// </summary>
        public ISizeItem[] Sizes
        {
            get
            {
                return new ISizeItem[] { Size0, Size1, Size2, Size3, Size4, Size5, SizeC }
                    .Where(s => s != null)
                    .ToArray();
            }
        }
        /// <summary>
        /// Holds the six platform or ICO sizes without SizeC; settings persistence and nearest-size
        /// matching use it.
        /// </summary>
        public SizeItemViewModel[] StaticSizes
        {
            get
            {
                return new[] { Size0, Size1, Size2, Size3, Size4, Size5 }
                    .Where(s => s != null)
                    .ToArray();
            }
        }
        /// <summary>
        /// This is an index into GetDisplayedSizes, which holds visible items only, not into Sizes;
        /// UpdateSelections uses it to reselect a size after the list is rebuilt.
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Hidden items are counted, so this can exceed the last displayed index, and
        /// SetSelectionIndex clamps it. With all seven items the value is 6; on iOS, where 25 is
        /// hidden, six items are displayed and index 6 clamps to 5, which is still SizeC.
        /// </summary>
        public int MaxSelectedIndex
        {
            get
            {
                return Sizes.Length - 1;
            }
        }
        public ExportSettings Settings { get; set; }

        /// <summary>
        /// Makes Load run only once, so repeated calls do not register every message handler again.
        /// </summary>
        private bool _IsInitialized;
        /// <summary>
        /// Order matters here. IsLicensed must be set before LoadSettings so that SetFormat knows
        /// whether to show the buy panel. LoadSettings must build the size list before
        /// SelectedIndex is read from it.
        /// </summary>
        public void Load()
        {
            if (_IsInitialized)
            {
                return;
            }
            AppCore.Post.Receive<FormatChangedMessage>(this, FormatChanged);
            AppCore.Post.Receive<SizeChangedMessage>(this, SizeChanged);
            // This is a second handler for the same message type; both run for each
            // SizeChangedMessage.
            AppCore.Post.Receive<SizeChangedMessage>(this, OfficeSizeChanged);
            AppCore.Post.Receive<LicenseEnabledMessage>(this, _ => LicenseChanged(true));
            AppCore.Post.Receive<LicenseDisabledMessage>(this, _ => LicenseChanged(false));
            AppCore.Post.Receive<CategoryChangedMessage>(this, PlatformChanged);
            SizeC.ChangedSize += SizeC_ChangedSize;
            IsLicensed = !AppCore.LicenseIsFree;
            LoadSettings();
            SelectedIndex = GetSelectedIndex();

            // Resets to the Any platform and the All category. ChangePlatform overwrites the
            // IsLicensed value set above using the category, rebuilds the sizes and broadcasts the
            // export state.
            ChangePlatform(PlatformType.Any, "All");
            SendExportChangedMessage();
            InitSizesLocksSelections();

            _IsInitialized = true;
        }

        /// <summary>
        /// Acts only on the Office platform. For each selected size among the first four slots, it
        /// sends a NeedToSwitchOfficeSize carrying that slot number, 0–3; Office hides Size4 and
        /// Size5.
        /// </summary>
        private void OfficeSizeChanged(SizeChangedMessage message)
        {
            if (Platform == PlatformType.Office)
            {
                if (Size3.IsSelected) AppCore.Post.Send(new NeedToSwitchOfficeSize(3));
                if (Size2.IsSelected) AppCore.Post.Send(new NeedToSwitchOfficeSize(2));
                if (Size1.IsSelected) AppCore.Post.Send(new NeedToSwitchOfficeSize(1));
                if (Size0.IsSelected) AppCore.Post.Send(new NeedToSwitchOfficeSize(0));
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in Load with one call per message type, and detaches the
        /// SizeC handler.
        /// </summary>
        public void Dispose()
        {
            AppCore.Post.NoReceive<FormatChangedMessage>(this);
            AppCore.Post.NoReceive<SizeChangedMessage>(this);
            AppCore.Post.NoReceive<LicenseEnabledMessage>(this);
            AppCore.Post.NoReceive<LicenseDisabledMessage>(this);
            AppCore.Post.NoReceive<CategoryChangedMessage>(this);
            SizeC.ChangedSize -= SizeC_ChangedSize;
        }

        /// <summary>
        /// Runs when the custom size value changes. Unlicensed users are limited to MaxFreeSize:
        /// with 100, a custom 120 is locked and no export message is sent, while 80 stays unlocked
        /// and is broadcast at once.
        /// </summary>
        private void SizeC_ChangedSize(int size)
        {
            SizeC.IsLocked = size > MaxFreeSize && !IsLicensed;
            if (!SizeC.IsLocked)
            {
                SendExportChangedMessage();
            }
        }
        /// <summary>
        /// Restores the format, the custom size and the nearest static size from stored settings.
        /// SetFormat runs first because it builds Size0–Size5 for the format; skipFUE keeps it from
        /// sending paid-feature messages during startup.
        /// </summary>
        private void LoadSettings()
        {
            Settings = SettingsBase.Load<ExportSettings>();
            SetFormat(Settings.GetFormatType(Settings.SelectedFormat), skipFUE: true);

            // Clears selection and checks on the freshly built list, so only the restored size
            // ends up selected.
            UnselectSizes();
            UncheckedSizes();
            SizeC.Size = Settings.CustomSize;
            foreach (var sizeViewModel in StaticSizes)
            {
                if (!sizeViewModel.IsVisible || sizeViewModel.IsLocked)
                {
                    return;
                }

                // A size is selected only when it is strictly closer to the saved size than every
                // other static size. With sizes 24, 48, 96, 144, 252, 512 and a saved 100, 96 is
                // off by 4 and the nearest other size, 144, is off by 44, so 96 is selected. When
                // two sizes are equally close, neither is selected.
                if (Math.Abs(sizeViewModel.Size - Settings.SelectedSize) < StaticSizes.Where(s => s.Size != sizeViewModel.Size).Min(s => Math.Abs(s.Size - Settings.SelectedSize)))
                {
                    sizeViewModel.IsSelected = true;
                }
            }
            SendExportChangedMessage();
        }

        /// <summary>
        /// Writes back to ExportSettings the first selected format's name, the last selected static
        /// size, the sizes checked for multi-size ICO and the custom size, then saves. If no static
        /// size is selected, as when SizeC is picked or ICO mode is on, SelectedSize keeps its
        /// previous value.
        /// </summary>
        private void SaveSettings()
        {
            foreach (var format in Formats)
            {
                if (format.IsSelected)
                {
                    Settings.SelectedFormat = format.Format.ToString();
                    break;
                }
            }

            var checkedSizes = new List<int>();
            foreach (var size in StaticSizes)
            {
                if (size.IsSelected)
                {
                    Settings.SelectedSize = size.Size;
                }
                if (size.IsChecked)
                {
                    checkedSizes.Add(size.Size);
                }
            }
            Settings.CheckedSizes = checkedSizes.ToArray();
            Settings.CustomSize = SizeC.Size;
            Settings.Save();
        }

        /// <summary>
        /// IsLicensed stays true in a free category even without a license. The buy panel is hidden
        /// only when a license arrives, but locks are recomputed in both cases.
        /// </summary>
        public void LicenseChanged(bool isLicensed)
        {
            IsLicensed = isLicensed || AppCore.IsFreeCategory(Category);

            if (isLicensed)
            {
                HideBuyFormatPanel();
            }
            UpdateLocks();
        }

        /// <summary>
        /// When unlicensed, every item above 110 is locked, SizeC included; for example 96 stays
        /// free and 128 is locked. A licensed user gets no locks.
        /// </summary>
        private void UpdateLocks()
        {
            foreach (var sizeViewModel in Sizes)
            {
                sizeViewModel.IsLocked = !IsLicensed && sizeViewModel.Size > 110;
            }
        }

        PlatformType _platform;
        public PlatformType Platform
        {
            get { return this._platform; }
            set { this._platform = value; RaisePropertyChanged(); }
        }

        private string _category = "All";
        public string Category
        {
            get { return this._category; }
            set { this._category = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Holds the upper-case name of the selected format, set by SetFormat;
        /// GetSeePricingAnalitycsParameters switches on this value.
        /// </summary>
        private string _selectedFormat = "SVG";
        public string SelectedFormat
        {
            get { return this._selectedFormat; }
            set { this._selectedFormat = value; RaisePropertyChanged(); }
        }

        SizeItemViewModel _size0;
        public SizeItemViewModel Size0
        {
            get { return _size0; }
            set
            {
                _size0 = value;
                RaisePropertyChanged();
            }
        }

        SizeItemViewModel _size1;
        public SizeItemViewModel Size1
        {
            get { return _size1; }
            set
            {
                _size1 = value;
                RaisePropertyChanged();
            }
        }

        SizeItemViewModel _size2;
        public SizeItemViewModel Size2
        {
            get { return _size2; }
            set
            {
                _size2 = value;
                RaisePropertyChanged();
            }
        }

        SizeItemViewModel _size3;
        public SizeItemViewModel Size3
        {
            get { return _size3; }
            set
            {
                _size3 = value;
                RaisePropertyChanged();
            }
        }

        SizeItemViewModel _size4;
        public SizeItemViewModel Size4
        {
            get { return _size4; }
            set
            {
                _size4 = value;
                RaisePropertyChanged();
            }
        }

        SizeItemViewModel _size5;
        public SizeItemViewModel Size5
        {
            get { return _size5; }
            set
            {
                _size5 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlike Size0–Size5, this item is kept across platform and format changes; only its
        /// visibility, abstract flag, lock and mode flags are updated.
        /// </summary>
        private CustomSizeItemViewModel _sizeC = new CustomSizeItemViewModel();
        public CustomSizeItemViewModel SizeC
        {
            get => _sizeC;
            set
            {
                _sizeC = value;
                RaisePropertyChanged();
            }
        }

        private int _customSize = 50;
        public int CustomSize
        {
            get { return this._customSize; }
            set { this._customSize = value; RaisePropertyChanged(); }
        }

        bool _isLicensed;
        public bool IsLicensed
        {
            get { return this._isLicensed; }
            set { this._isLicensed = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Drives the buy panel, and BuyFormat holds the upper-case format name the panel shows.
        /// </summary>
        bool _isNeedToBuyFormat;
        public bool IsNeedToBuyFormat
        {
            get { return this._isNeedToBuyFormat; }
            set { this._isNeedToBuyFormat = value; RaisePropertyChanged(); }
        }

        private string _buyFormat = "SVG";
        public string BuyFormat
        {
            get { return this._buyFormat; }
            set { this._buyFormat = value; RaisePropertyChanged(); }
        }


        /// <summary>
        /// True only while ICO is selected. The setter pushes the flag to every size item; before
        /// the first size list exists, Sizes holds only SizeC.
        /// </summary>
        bool _isMultisizeIco;
        public bool IsMultisizeIco
        {
            get { return this._isMultisizeIco; }
            set
            {
                this._isMultisizeIco = value; RaisePropertyChanged();

                UpdateCheckboxes();
            }
        }

        /// <summary>
        /// This limit applies to the custom size lock in SizeC_ChangedSize, while static sizes use
        /// the 110 threshold in UpdateLocks.
        /// </summary>
        public static int MaxFreeSize = 100;

        private void UpdateCheckboxes()
        {
            foreach (var sizeViewModel in Sizes)
            {
                sizeViewModel.IsMultisize = IsMultisizeIco;
            }
        }

        /// <summary>
        /// Handles the FormatChangedMessage sent by FormatItemViewModel. When unlicensed and a paid
        /// format is picked, SetFormat shows the buy panel and the method returns before saving or
        /// broadcasting. The stored format and the last export message therefore still reflect the
        /// previous choice.
        /// </summary>
        public void FormatChanged(FormatChangedMessage message)
        {
            SetFormat(message.Format);
            if (!IsLicensed)
            {
                if (LicenseFormats.Any(f => f.IsSelected)) return;
            }

            SaveSettings();
            SendExportChangedMessage();
        }

        /// <summary>
        /// Resets the buy panel, the format selection and ICO mode, then selects the requested
        /// format. A paid format reopens the buy panel when unlicensed, and ICO turns on multi-size
        /// mode. The size list is rebuilt at the end because ICO and the other formats use
        /// different sizes.
        /// </summary>
        private void SetFormat(FormatType format, bool skipFUE = false)
        {
            HideBuyFormatPanel();
            UnselectFormats();
            IsMultisizeIco = false;

            if (format == FormatType.Png) PngFormat.IsSelected = true;
            if (format == FormatType.Svg)
            {
                SvgFormat.IsSelected = true;
                if (!IsLicensed) ShowBuyFormatPanel(format, skipFUE);
            }
            if (format == FormatType.Pdf)
            {
                PdfFormat.IsSelected = true;
                if (!IsLicensed) ShowBuyFormatPanel(format, skipFUE);
            }
            if (format == FormatType.Eps)
            {
                EpsFormat.IsSelected = true;
                if (!IsLicensed) ShowBuyFormatPanel(format, skipFUE);
            }
            if (format == FormatType.Xaml)
            {
                XamlFormat.IsSelected = true;
                if (!IsLicensed) ShowBuyFormatPanel(format, skipFUE);
            }

            if (format == FormatType.Ico)
            {
                IcoFormat.IsSelected = true;
                IsMultisizeIco = true;
            }

            SelectedFormat = Formats.FirstOrDefault(f => f.IsSelected).Format.ToString().ToUpper();

            InitSizesLocksSelections();
        }

        private void HideBuyFormatPanel()
        {
            IsNeedToBuyFormat = false;
        }

        private void UnselectFormats()
        {
            foreach (var format in Formats)
            {
                format.IsSelected = false;
            }
        }

        /// <summary>
        /// skipFue suppresses only the two messages; the panel itself is still shown, which is how
        /// a restored paid format appears at startup.
        /// </summary>
        private void ShowBuyFormatPanel(FormatType format, bool skipFue)
        {
            BuyFormat = format.ToString().ToUpper();
            IsNeedToBuyFormat = true;
            if (!skipFue)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new PaidFeatureMessage(format));
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
            }
        }

        /// <summary>
        /// In ICO multi-size mode every selection is cleared and the checkboxes decide the export
        /// sizes. A custom pick selects SizeC and moves it to input mode. A static pick selects the
        /// matching size, updates SelectedIndex and returns SizeC from input mode to display mode.
        /// </summary>
        private void SizeChanged(SizeChangedMessage message)
        {
            UnselectSizes();

            if (!IsMultisizeIco)
            {
                if (message.IsCustom)
                {
                    SizeC.IsSelected = true;
                    // Pointing at the last index keeps SizeC selected after a rebuild, because
                    // SetSelectionIndex clamps past-the-end values to the last displayed item,
                    // which is SizeC.
                    SelectedIndex = MaxSelectedIndex;
                    if (SizeC.IsCustomMode || SizeC.IsDisplayMode)
                    {
                        SizeC.IsCustomMode = false;
                        SizeC.IsInputMode = true;
                        SizeC.IsDisplayMode = false;
                    }
                }
                else
                {
                    foreach (var sizeItem in Sizes)
                    {
                        // SizeC is last in Sizes, so the loop stops before it; UnselectSizes has
                        // already cleared its selection.
                        if (sizeItem is CustomSizeItemViewModel) break;
                        sizeItem.IsSelected = sizeItem.Size == message.Size;
                    }
                    SelectedIndex = GetSelectedIndex();

                    // A locked size can still be selected; the paid-feature prompt is sent, and
                    // SendExportChangedMessage then ignores the locked item.
                    if (Sizes.Any(s => s.IsSelected && s.IsLocked))
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new PaidFeatureMessage(Formats.FirstOrDefault(f => f.IsSelected)?.Format));
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
                    }

                    if (SizeC.IsInputMode)
                    {
                        SizeC.IsCustomMode = false;
                        SizeC.IsInputMode = false;
                        SizeC.IsDisplayMode = true;
                    }
                }
            }

            // The broadcast happens before saving, and both steps also run for custom picks and in
            // ICO mode.
            SendExportChangedMessage();
            SaveSettings();
        }

        private void UnselectSizes()
        {
            foreach (var sizeItem in Sizes)
            {
                sizeItem.IsSelected = false;
            }
        }

        private void UncheckedSizes()
        {
            foreach (var sizeViewModel in Sizes)
            {
                sizeViewModel.IsChecked = false;
            }
        }

        private void PlatformChanged(CategoryChangedMessage message)
        {
            ChangePlatform(message.SelectedPlatform, message.SelectedCategory);
        }

        private void ChangePlatform(PlatformType platform, string category)
        {
            Platform = platform;
            Category = category;
            IsLicensed = AppCore.LicenseIsFree ? AppCore.IsFreeCategory(Category) : true;
            InitSizesLocksSelections();

            SendExportChangedMessage();
        }

        private void InitIcoSizes()
        {
            Size0 = new SizeItemViewModel(16) { IsChecked = true };
            Size1 = new SizeItemViewModel(32) { IsChecked = true };
            Size2 = new SizeItemViewModel(48);
            Size3 = new SizeItemViewModel(64);
            Size4 = new SizeItemViewModel(128);
            Size5 = new SizeItemViewModel(256);
        }

        /// <summary>
        /// Rebuilds the static sizes for ICO or for the current platform, then reapplies locks,
        /// multi-size flags, the selection and the CheckedChanged handlers to the new instances.
        /// SizeC is hidden for ICO.
        /// </summary>
        private void InitSizesLocksSelections()
        {
            if (IcoFormat.IsSelected)
            {
                InitIcoSizes();
                SizeC.IsVisible = false;
            }
            else
            {
                InitPlatformSizes(Platform);
                SizeC.IsVisible = true;
            }

            UpdateLocks();

            UpdateCheckboxes();
            UpdateSelections();
            InitSizeHandles();
        }

        private void InitSizeHandles()
        {
            Size0.CheckedChanged += SizeCheckedChanged;
            Size1.CheckedChanged += SizeCheckedChanged;
            Size2.CheckedChanged += SizeCheckedChanged;
            Size3.CheckedChanged += SizeCheckedChanged;
            Size4.CheckedChanged += SizeCheckedChanged;
            Size5.CheckedChanged += SizeCheckedChanged;
        }

        /// <summary>
        /// In ICO mode, unchecking the last visible, unlocked, checked size re-checks the item that
        /// changed, so the checked set does not become empty.
        /// </summary>
        private void SizeCheckedChanged(ISizeItem sizeItem, SizeChangeArgs size)
        {
            if (IsMultisizeIco)
            {
                if (Sizes.Count(s => s.IsVisible && !s.IsLocked && s.IsChecked) == 0) sizeItem.IsChecked = true;
            }
            SaveSettings();
            SendExportChangedMessage();
        }

        /// <summary>
        /// ICO uses checkboxes, so no size stays selected; for other formats, SelectedIndex picks
        /// an item among the displayed sizes.
        /// </summary>
        private void UpdateSelections()
        {
            if (IsMultisizeIco)
            {
                UnselectSizes();
                return;
            }

            SetSelectionIndex(SelectedIndex);
        }

        /// <summary>
        /// Indexes visible items only, and an index past the end falls back to the last one. For
        /// example, Office shows 16, 30, 40, 80 and SizeC, so index 6 selects SizeC.
        /// </summary>
        private void SetSelectionIndex(int selectedIndex)
        {
            var sizes = GetDisplayedSizes();
            ISizeItem selected;
            if (selectedIndex < sizes.Length)
            {
                selected = sizes[selectedIndex];
            }
            else
            {
                selected = sizes[sizes.Length - 1];
            }
            selected.IsSelected = true;
        }

        /// <summary>
        /// Returns the position of the first selected visible item, or 0 when none is selected.
        /// </summary>
        private int GetSelectedIndex()
        {
            var sizes = GetDisplayedSizes();
            for (int i = 0; i < sizes.Length; i++)
            {
                if (sizes[i].IsSelected) return i;
            }

            return 0;
        }

        private ISizeItem[] GetDisplayedSizes()
        {
            return Sizes.Where(s => s.IsVisible).ToArray();
        }

        /// <summary>
        /// Fills Size0–Size5 with fresh items for the platform. Hidden slots stay in Sizes but are
        /// skipped by displayed-size lookups and by SendExportChangedMessage. Only the default
        /// branch marks sizes abstract.
        /// </summary>
        private void InitPlatformSizes(PlatformType platform)
        {
            switch (platform)
            {
                case PlatformType.IOS:
                    Size0 = new SizeItemViewModel(25) { IsVisible = false };
                    Size1 = new SizeItemViewModel(50);
                    Size2 = new SizeItemViewModel(100);
                    Size3 = new SizeItemViewModel(150);
                    Size4 = new SizeItemViewModel(200);
                    Size5 = new SizeItemViewModel(500);
                    SizeC.IsAbstract = false;
                    break;
                case PlatformType.Windows10:
                    Size0 = new SizeItemViewModel(32);
                    Size1 = new SizeItemViewModel(64);
                    Size2 = new SizeItemViewModel(96);
                    Size3 = new SizeItemViewModel(128);
                    Size4 = new SizeItemViewModel(256);
                    Size5 = new SizeItemViewModel(512);
                    SizeC.IsAbstract = false;
                    break;
                case PlatformType.Windows:
                    Size0 = new SizeItemViewModel(26);
                    Size1 = new SizeItemViewModel(52);
                    Size2 = new SizeItemViewModel(104);
                    Size3 = new SizeItemViewModel(130);
                    Size4 = new SizeItemViewModel(260);
                    Size5 = new SizeItemViewModel(520);
                    SizeC.IsAbstract = false;
                    break;
                case PlatformType.Color:
                    Size0 = new SizeItemViewModel(24) { IsVisible = false };
                    Size1 = new SizeItemViewModel(48);
                    Size2 = new SizeItemViewModel(96);
                    Size3 = new SizeItemViewModel(144);
                    Size4 = new SizeItemViewModel(252);
                    Size5 = new SizeItemViewModel(528);
                    SizeC.IsAbstract = false;
                    break;
                case PlatformType.Office:
                    Size0 = new SizeItemViewModel(16);
                    Size1 = new SizeItemViewModel(30);
                    Size2 = new SizeItemViewModel(40);
                    Size3 = new SizeItemViewModel(80);
                    Size4 = new SizeItemViewModel(240) { IsVisible = false };
                    Size5 = new SizeItemViewModel(520) { IsVisible = false };
                    SizeC.IsAbstract = false;
                    break;
                case PlatformType.Android_L:
                case PlatformType.Android:
                case PlatformType.MoreGlyphs:
                case PlatformType.Any:
                case PlatformType.iOS7:
                case PlatformType.iOS714:
                case PlatformType.macOS:
                    Size0 = new SizeItemViewModel(24);
                    Size1 = new SizeItemViewModel(48);
                    Size2 = new SizeItemViewModel(96);
                    Size3 = new SizeItemViewModel(144);
                    Size4 = new SizeItemViewModel(252);
                    Size5 = new SizeItemViewModel(512);
                    SizeC.IsAbstract = false;
                    break;
                default:
                    // Все остальные платформы
                    Size0 = new SizeItemViewModel(25) { IsAbstract = true };
                    Size1 = new SizeItemViewModel(50) { IsAbstract = true };
                    Size2 = new SizeItemViewModel(100) { IsAbstract = true };
                    Size3 = new SizeItemViewModel(150) { IsAbstract = true };
                    Size4 = new SizeItemViewModel(250) { IsAbstract = true };
                    Size5 = new SizeItemViewModel(500) { IsAbstract = true };
                    SizeC.IsAbstract = true;
                    break;
            }
        }

        /// <summary>
        /// Collects the visible, unlocked items that are checked in ICO mode or selected otherwise.
        /// If none qualifies, as when the selected size is locked, nothing is sent and
        /// CurrentFormat is left unchanged. Each ExportSize carries the pixel size, an abstract
        /// flag that is never set for SizeC, and whether it is the custom size.
        /// </summary>
        public void SendExportChangedMessage()
        {
            var format = Formats.FirstOrDefault(f => f.IsSelected).Format;
            var sizes = IsMultisizeIco
                ? Sizes.Where(s => s.IsVisible && !s.IsLocked && s.IsChecked).ToArray()
                : Sizes.Where(s => s.IsVisible && !s.IsLocked && s.IsSelected).ToArray();
            if (sizes.Length == 0) return;
            var exportSizes = new List<ExportSize>();
            foreach (var sizeItem in sizes)
            {
                bool isCustom = sizeItem is CustomSizeItemViewModel;
                var size = new ExportSize(sizeItem.Size, sizeItem.IsAbstract && !isCustom, sizeItem is CustomSizeItemViewModel);
                exportSizes.Add(size);
            }
            Common.Static.CurrentFormat = format;
            AppCore.Post.Send(new ExportChangedMessage(format, exportSizes.ToArray()));
        }

        /// <summary>
        /// This is a callback that turns an analytics event name into a parameter string; when it
        /// is null, SeePricing opens the pricing URL with nothing appended.
        /// </summary>
        public Func<string, string> GetAnalyticsParameters { get; set; }

        /// <summary>
        /// The string returned by the callback is appended to AppCore.Urls.Pricing as is.
        /// </summary>
        public void SeePricing()
        {
            var url = AppCore.Urls.Pricing;

            var parameters = "";
            if (GetAnalyticsParameters != null)
            {
                parameters = GetSeePricingAnalitycsParameters();
            }

            AppCore.NavigatePath(url + parameters);
        }

        /// <summary>
        /// Maps the upper-case SelectedFormat to its unlock event name; any other value falls back
        /// to "unlock" followed by the name as stored.
        /// </summary>
        private string GetSeePricingAnalitycsParameters()
        {
            switch (SelectedFormat)
            {
                case "PNG":
                    return GetAnalyticsParameters(AnalyticsEventType.unlockpng.ToString());
                case "SVG":
                    return GetAnalyticsParameters(AnalyticsEventType.unlocksvg.ToString());
                case "PDF":
                    return GetAnalyticsParameters(AnalyticsEventType.unlockpdf.ToString());
                case "EPS":
                    return GetAnalyticsParameters(AnalyticsEventType.unlockeps.ToString());
                case "ICO":
                    return GetAnalyticsParameters(AnalyticsEventType.unlockico.ToString());
                case "XAML":
                    return GetAnalyticsParameters(AnalyticsEventType.unlockxaml.ToString());
                default:
                    return GetAnalyticsParameters("unlock" + SelectedFormat);
            }
        }
    }
}
