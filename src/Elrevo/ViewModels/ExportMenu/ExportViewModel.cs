/*
 * Holds the export options: six format items, six fixed size slots and one custom size slot. It
 * reacts to format, size and category messages and to license updates. Load must run before use,
 * because it wires the messenger and license subscriptions, restores saved settings and builds the
 * size slots; Dispose removes those subscriptions. Most changes rebuild the size slots, recompute
 * locks from the license state and broadcast an ExportChangedMessage with the chosen format and
 * sizes. User choices are also saved to ExportSettings. ICO switches to a multi-size mode, in
 * which checked sizes are exported instead of the single selected size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Icons.Common.Enums;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Logging;
using Lunacy.Mvvm;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Elrevo.Settings;
using Elrevo.ViewModels.ExportMenu.Base;

namespace Elrevo.ViewModels.ExportMenu;

public class ExportViewModel: ViewModelBase, IDisposable
{
    /// <summary>
    /// Makes Load a one-time setup for this instance.
    /// </summary>
    bool _IsInitialized;
    private ILicenseService _licenseService;
    private IconStyleType _platform;

    /// <summary>
    /// When the user is unlicensed and any of these formats is selected, UpdateLocks locks every
    /// size. SetFormat raises paid-feature prompts for the same four formats.
    /// </summary>
    public FormatItemViewModel[] LicenseFormats
    {
        get
        {
            return new[]
            {
                SvgFormat,
                PdfFormat,
                EpsFormat,
                XamlFormat,
            };
        }
    }
    /// <summary>
    /// Returns a new array on each read. The order matters, because SaveSettings and
    /// SendExportChangedMessage use the first selected item.
    /// </summary>
    public FormatItemViewModel[] Formats
    {
        get
        {
            return new[]
            {
                PngFormat,
                SvgFormat,
                PdfFormat,
                EpsFormat,
                XamlFormat,
                IcoFormat
            };
        }
    }

    /// <summary>
    /// Lists all slots in a fixed order with SizeC last and skips nulls. The six fixed slots stay
    /// null until the first InitSizesLocksSelections. SelectedIndex stores positions in this array.
    /// </summary>
    public ISizeItem[] Sizes
    {
        get { return new ISizeItem[] {Size0, Size1, Size2, Size3, Size4, Size5, SizeC}.Where(s => s != null).ToArray(); }
    }
    public SizeItemViewModel[] StaticSizes
    {
        get { return new[] {Size0, Size1, Size2, Size3, Size4, Size5}.Where(s => s != null).ToArray(); }
    }

    /// <summary>
    /// Position in Sizes of the single selected size. It survives slot rebuilds, so
    /// UpdateSelections can reselect the same position on the new objects.
    /// </summary>
    public int SelectedIndex { get; set; }

    /// <summary>
    /// Index of the last entry in Sizes, which is SizeC once all slots exist. For example, six
    /// fixed slots plus SizeC gives 6.
    /// </summary>
    public int MaxSelectedIndex { get { return Sizes.Length - 1; } }

    public ExportSettings Settings { get; set; }

    /// <summary>
    /// Order matters here. LoadSettings restores the saved format and size index first.
    /// ChangePlatform then rebuilds the slots for the real platform and reapplies that index
    /// through SelectedIndex. The final InitSizesLocksSelections runs with the settled platform and
    /// format.
    /// </summary>
    public void Load()
    {
        if (_IsInitialized)
        {
            return;
        }

        _licenseService = IoC.Get<ILicenseService>();
        Messenger.Default.Register<FormatChangedMessage>(this, FormatChanged);
        Messenger.Default.Register<SizeChangedMessage>(this, SizeChanged);
        Messenger.Default.Register<CategoryChangedMessage>(this, PlatformChanged);
        _licenseService.Updated.SubscribeGlobal(LicenseServiceOnUpdated);
        SizeC.ChangedSize += SizeC_ChangedSize;
        IsLicensed = !Icons8Core.LicenseIsFree;
        LoadSettings();
        ChangePlatform(IconStyleType.PlatformArIco, "All");
        SendExportChangedMessage();
        InitSizesLocksSelections();
        _IsInitialized = true;
    }

    /// <summary>
    /// LicenseChanged is queued on ObservableObject's dispatcher instead of running inside the
    /// global subscription callback.
    /// </summary>
    private void LicenseServiceOnUpdated()
    {
        ObservableObject.Dispatcher.RunAsync(LicenseChanged);
    }

    /// <summary>
    /// Must follow Load, because _licenseService is assigned there.
    /// </summary>
    public void Dispose()
    {
        Messenger.Default.Unregister<FormatChangedMessage>(this, FormatChanged);
        Messenger.Default.Unregister<SizeChangedMessage>(this, SizeChanged);
        Messenger.Default.Unregister<CategoryChangedMessage>(this, PlatformChanged);
        _licenseService.Updated.UnsubscribeGlobal(LicenseServiceOnUpdated);
        SizeC.ChangedSize -= SizeC_ChangedSize;
    }

    /// <summary>
    /// This custom-size lock rule is separate from UpdateLocks. When unlicensed, the custom slot is
    /// locked at 100 or below and unlocked above 100; for example, 64 locks and 120 unlocks.
    /// </summary>
    private void SizeC_ChangedSize(int size)
    {
        SizeC.IsLocked = size <= 100 && !IsLicensed;
        SendExportChangedMessage();
    }

    /// <summary>
    /// Passing true to SetFormat suppresses the paid-feature prompts while the saved format is
    /// restored. Selections and checks are then cleared before the saved single size is chosen.
    /// </summary>
    private void LoadSettings()
    {
        Settings = SettingsBase.Load<ExportSettings>();
        
        SetFormat(Settings.GetFormatType(Settings.SelectedFormat), true);
        UnselectSizes();
        UncheckedSizes();
        SizeC.Size = Settings.CustomSize;
        // Scans the fixed slots in order and stops at the first hidden or locked one. A slot is
        // selected only if it is strictly closer to the saved size than every slot of a different
        // size, hidden zero-size slots included. For example, with 25, 50, 100 and saved 60, slot
        // 50 is 10 away against a minimum of 35 for the others, so it is selected. With 24 and 48
        // and saved 36, both tie at 12 and nothing is selected.
        foreach (var sizeViewModel in StaticSizes)
        {
            if (!sizeViewModel.IsVisible || sizeViewModel.IsLocked)
            {
                break;
            }
            if (Math.Abs(sizeViewModel.Size - Settings.SelectedSize) < StaticSizes.Where(s => s.Size != sizeViewModel.Size).Min(s => Math.Abs(s.Size - Settings.SelectedSize)))
            {
                sizeViewModel.IsSelected = true;
            }
        }
        // Falls back to 0 when the scan selected nothing.
        SelectedIndex = GetSelectedIndex();
        SendExportChangedMessage();
    }

    /// <summary>
    /// Saves the first selected format by enum name. Among the fixed sizes, the last selected one
    /// wins, and every checked one is collected. Only SizeC's value is stored, not whether it is
    /// selected.
    /// </summary>
    private void SaveSettings()
    {
        foreach (var f in Formats)
        {
            if (f.IsSelected)
            {
                Settings.SelectedFormat = f.Format.ToString();
                break;
            }
        }
        var checkedSizes = new List<int>();
        foreach (var s in StaticSizes)
        {
            if (s.IsSelected)
            {
                Settings.SelectedSize = s.Size;
            }

            if (s.IsChecked)
            {
                checkedSizes.Add(s.Size);
            }
        }

        Settings.CheckedSizes = checkedSizes.ToArray();
        Settings.CustomSize = SizeC.Size;
        Settings.Save();
    }

    /// <summary>
    /// Sets the license flag from an active license or a free current category. Locks are then
    /// reapplied to the existing slots without rebuilding them.
    /// </summary>
    public void LicenseChanged()
    {
        IsLicensed = Icons8Core.LicenseIsActive || Icons8Core.IsFreeCategory(Category);
        UpdateLocks();
    }

    /// <summary>
    /// When licensed, everything is unlocked. When unlicensed, a paid format locks every slot;
    /// otherwise only slots above 100 are locked. For example, with PNG, 128 is locked and 64 is
    /// not, while with SVG both are locked.
    /// </summary>
    private void UpdateLocks()
    {
        foreach (var size in Sizes)
        {
            if(IsLicensed){
                size.IsLocked = false;
            } else if(size.Size > 100 || LicenseFormats.Any(x => x.IsSelected))
            {
                size.IsLocked = true;
            } else
            {
                size.IsLocked = false;
            }
        }
    }

    private string _category = "All";
    public IconStyleType Platform
    {
        get => _platform;
        set
        {
            _platform = value;
            RaisePropertyChanged();
        }
    }

    public string Category 
    { 
        get => _category; 
        set {
            _category = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Upper-case name of the selected format, written by SetFormat and read by
    /// GetSeePricingAnalitycsParameters. It starts as "SVG" even though PNG starts selected, until
    /// SetFormat runs.
    /// </summary>
    string _selectedFormat = "SVG";
    public string SelectedFormat
    {
        get => _selectedFormat;
        set
        {
            _selectedFormat = value;
            RaisePropertyChanged();
        }
    }
    /// <summary>
    /// PNG starts selected, so Formats has a selected item before any settings are loaded.
    /// </summary>
    public FormatItemViewModel PngFormat { get; } = new FormatItemViewModel(FormatType.PNG) {IsSelected = true};
    public FormatItemViewModel SvgFormat { get; } = new FormatItemViewModel(FormatType.SVG);
    public FormatItemViewModel PdfFormat { get; } = new FormatItemViewModel(FormatType.PDF);
    public FormatItemViewModel EpsFormat { get; } = new FormatItemViewModel(FormatType.EPS);
    public FormatItemViewModel IcoFormat { get; } = new FormatItemViewModel(FormatType.ICO);
    public FormatItemViewModel XamlFormat { get; } = new FormatItemViewModel(FormatType.XAML);

    /// <summary>
    /// InitIcoSizes or InitPlatformSizes replace the six fixed slots with new objects on every
    /// rebuild, which is why InitSizeHandles reattaches their handlers each time.
    /// </summary>
    SizeItemViewModel _size0;
    public SizeItemViewModel Size0
    {
        get => _size0;
        set
        {
            _size0 = value;
            RaisePropertyChanged();
        }
    }

    SizeItemViewModel _size1;
    public SizeItemViewModel Size1
    {
        get => _size1;
        set
        {
            _size1 = value;
            RaisePropertyChanged();
        }
    }

    SizeItemViewModel _size2;
    public SizeItemViewModel Size2
    {
        get => _size2;
        set
        {
            _size2 = value;
            RaisePropertyChanged();
        }
    }

    SizeItemViewModel _size3;
    public SizeItemViewModel Size3
    {
        get => _size3;
        set
        {
            _size3 = value;
            RaisePropertyChanged();
        }
    }

    SizeItemViewModel _size4;
    public SizeItemViewModel Size4
    {
        get => _size4;
        set
        {
            _size4 = value;
            RaisePropertyChanged();
        }
    }

    SizeItemViewModel _size5;
    public SizeItemViewModel Size5
    {
        get => _size5;
        set
        {
            _size5 = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// InitSizesLocksSelections never replaces this slot; it only hides it for ICO. Its ChangedSize
    /// subscription from Load therefore stays attached to the same object.
    /// </summary>
    CustomSizeItemViewModel _sizeC = new CustomSizeItemViewModel();
    public CustomSizeItemViewModel SizeC
    {
        get => _sizeC;
        set
        {
            _sizeC = value;
            RaisePropertyChanged();
        }
    }

    int _customSize = 50;
    public int CustomSize
    {
        get => _customSize;
        set
        {
            _customSize = value;
            RaisePropertyChanged();
        }
    }

    bool _isLicensed;
    public bool IsLicensed
    {
        get
        {
            return _isLicensed;
        }
        set
        {
            _isLicensed = value;
            RaisePropertyChanged();
        }
    }

    bool _isMultisizeIco;
    public bool IsMultisizeIco
    {
        get
        {
            return _isMultisizeIco;
        }
        // Each set copies the flag onto every slot's IsMultisize.
        set
        {
            _isMultisizeIco = value;
            RaisePropertyChanged();
            UpdateCheckboxes();
        }
    }

    private void UpdateCheckboxes()
    {
        foreach (var size in Sizes)
        {
            size.IsMultisize = IsMultisizeIco;
        }
    }

    /// <summary>
    /// Handles the FormatChangedMessage that a format item's command sends. It applies the format,
    /// saves the settings and broadcasts the result.
    /// </summary>
    public void FormatChanged(FormatChangedMessage message)
    {
        SetFormat(message.Format);
        SaveSettings();
        SendExportChangedMessage();
    }

    /// <summary>
    /// Leaves exactly one matching format selected, and only ICO turns on multi-size mode. For SVG,
    /// PDF, EPS and XAML, an unlicensed user gets a PaidFeatureMessage and a UI message unless
    /// skipFUE is set. The slots are rebuilt at the end because the format decides both the slot
    /// set and the locks.
    /// </summary>
    private void SetFormat(FormatType format, bool skipFUE = false)
    {
        UnselectFormats();
        IsMultisizeIco = false;
        if (format == FormatType.PNG)
        {
            PngFormat.IsSelected = true;
        }

        if (format == FormatType.SVG)
        {
            SvgFormat.IsSelected = true;
            if (!IsLicensed && !skipFUE)
            {
                Messenger.Default.Send(new PaidFeatureMessage(format));
                Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
            }
        }

        if (format == FormatType.PDF)
        {
            PdfFormat.IsSelected = true;
            if (!IsLicensed && !skipFUE)
            {
                Messenger.Default.Send(new PaidFeatureMessage(format));
                Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
            }
        }

        if (format == FormatType.EPS)
        {
            EpsFormat.IsSelected = true;
            if (!IsLicensed && !skipFUE)
            {
                Messenger.Default.Send(new PaidFeatureMessage(format));
                Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
            }
        }

        if (format == FormatType.XAML)
        {
            XamlFormat.IsSelected = true;
            if (!IsLicensed && !skipFUE)
            {
                Messenger.Default.Send(new PaidFeatureMessage(format));
                Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
            }
        }

        if (format == FormatType.ICO)
        {
            IcoFormat.IsSelected = true;
            IsMultisizeIco = true;
        }

        // Read back from Formats and upper-cased so it matches the cases in
        // GetSeePricingAnalitycsParameters.
        SelectedFormat = Formats.FirstOrDefault(f =>f.IsSelected).Format.ToString().ToUpper();
        InitSizesLocksSelections();
    }

    private void UnselectFormats()
    {
        foreach (var format in Formats)
        {
            format.IsSelected = false;
        }
    }

    private void SizeChanged(SizeChangedMessage message)
    {
        UnselectSizes();

        // In multi-size mode the message only clears selection, because export then uses checked
        // sizes.
        if (!IsMultisizeIco)
        {
            if (message.IsCustom)
            {
                SizeC.IsSelected = true;
                SelectedIndex = MaxSelectedIndex;

                // Choosing the custom slot switches it from custom or display mode into input
                // mode.
                if (SizeC.IsCustomMode || SizeC.IsDisplayMode)
                {
                    SizeC.IsCustomMode = false;
                    SizeC.IsInputMode = true;
                    SizeC.IsDisplayMode = false;
                }
            }
            else
            {
                // Selects the fixed slot whose size equals the message size. The loop stops at
                // SizeC, which is last in Sizes.
                foreach (var size in Sizes)
                {
                    if (size is CustomSizeItemViewModel)
                    {
                        break;
                    }
                    size.IsSelected = size.Size == message.Size;
                }

                SelectedIndex = GetSelectedIndex();

                // A locked size stays selected, but the paid-feature prompt for the current format
                // is sent.
                if (Sizes.Any(s => s.IsSelected && s.IsLocked))
                {
                    Messenger.Default.Send(new PaidFeatureMessage( Formats.FirstOrDefault(f => f.IsSelected)?.Format));
                    Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
                }

                // Choosing a fixed size switches the custom slot from input mode to display mode.
                if (SizeC.IsInputMode)
                {
                    SizeC.IsCustomMode = false;
                    SizeC.IsInputMode = false;
                    SizeC.IsDisplayMode = true;
                }
            }
        }

        SendExportChangedMessage();
        SaveSettings();
    }

    private void UnselectSizes()
    {
        foreach (var size in Sizes)
        {
            size.IsSelected = false;
        }
    }

    private void UncheckedSizes()
    {
        foreach (var size in Sizes)
        {
            size.IsChecked = false;
        }
    }

    private void PlatformChanged(CategoryChangedMessage message)
    {
        ChangePlatform(message.SelectedPlatform, message.SelectedCategory);
    }

    /// <summary>
    /// This license rule differs from LicenseChanged: it accepts any non-free license, or a free
    /// category.
    /// </summary>
    private void ChangePlatform(IconStyleType platform, string category)
    {
        Platform = platform;
        Category = category;
        IsLicensed = !Icons8Core.LicenseIsFree || Icons8Core.IsFreeCategory(Category);
        InitSizesLocksSelections();
        SendExportChangedMessage();
    }

    /// <summary>
    /// ICO slots are fixed at 16 to 256, with 16 and 32 checked. These checks are set before
    /// InitSizeHandles attaches SizeCheckedChanged, so they do not trigger a save.
    /// </summary>
    private void InitIcoSizes()
    {
        Size0 = new SizeItemViewModel(16){IsChecked = true};
        Size1 = new SizeItemViewModel(32){IsChecked = true};
        Size2 = new SizeItemViewModel(48);
        Size3 = new SizeItemViewModel(64);
        Size4 = new SizeItemViewModel(128);
        Size5 = new SizeItemViewModel(256);
    }

    /// <summary>
    /// Builds the slots for the current format first, then applies locks, multi-size flags and
    /// selection, and attaches the check handlers last.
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

    /// <summary>
    /// Detaching first stops the handler from being attached twice if a slot object is reused.
    /// </summary>
    private void InitSizeHandles()
    {
        Size0.CheckedChanged -= SizeCheckedChanged;
        Size1.CheckedChanged -= SizeCheckedChanged;
        Size2.CheckedChanged -= SizeCheckedChanged;
        Size3.CheckedChanged -= SizeCheckedChanged;
        Size4.CheckedChanged -= SizeCheckedChanged;
        Size5.CheckedChanged -= SizeCheckedChanged;
 
        Size0.CheckedChanged += SizeCheckedChanged;
        Size1.CheckedChanged += SizeCheckedChanged;
        Size2.CheckedChanged += SizeCheckedChanged;
        Size3.CheckedChanged += SizeCheckedChanged;
        Size4.CheckedChanged += SizeCheckedChanged;
        Size5.CheckedChanged += SizeCheckedChanged;
    }


    /// <summary>
    /// The re-check in multi-size mode sets IsChecked, which raises CheckedChanged again. This
    /// handler therefore runs again for the same item before the outer call saves and broadcasts.
    /// </summary>
    private void SizeCheckedChanged(ISizeItem sizeItem, SizeCheckedChangeEventArgs size)
    {
        if (IsMultisizeIco)
        {
            // хотя бы один размер
            if (!Sizes.Any(s => s.IsVisible && !s.IsLocked && s.IsChecked))
            {
                sizeItem.IsChecked = true;
            }
        }
        SaveSettings();
        SendExportChangedMessage();
    }

    /// <summary>
    /// Multi-size mode leaves nothing selected. Otherwise the stored index is applied to the new
    /// slots.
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
    /// An index past the end is clamped to the last slot. The method then walks down to the nearest
    /// visible slot, stopping at 0 even if that slot is hidden. For example, with three platform
    /// sizes, slots 0 to 2 are visible, 3 to 5 are hidden and SizeC is at 6. Index 4 steps to 3,
    /// then 2, and selects slot 2.
    /// </summary>
    private void SetSelectionIndex(int selectedIndex)
    {
        ISizeItem selectedSize;
        if (selectedIndex >= Sizes.Length)
        {
            selectedSize = Sizes[Sizes.Length - 1];
        }
        else
        {
            selectedSize = Sizes[selectedIndex];
        }
        while (!selectedSize.IsVisible && selectedIndex > 0)
        {
            selectedIndex--;
            selectedSize = Sizes[selectedIndex];
        }
        selectedSize.IsSelected = true;
    }

    /// <summary>
    /// Returns the first slot that is both selected and visible, or 0 when none is.
    /// </summary>
    private int GetSelectedIndex()
    {
        for (int i = 0; i < Sizes.Length; i++)
        {
            if (Sizes[i].IsSelected && Sizes[i].IsVisible)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Fills up to five slots from the platform's export sizes and ignores any further entries.
    /// Missing slots become hidden zero-size items, and Size5 is always hidden here. For example,
    /// three sizes fill Size0 to Size2 and hide Size3 to Size5.
    /// </summary>
    private void InitPlatformSizes(IconStyleType platform)
    {
        var sizes = platform.GetExportSizes();
        
        Size0 = sizes.Length <= 0
            ? new SizeItemViewModel(0) { IsVisible = false }
            : new SizeItemViewModel(sizes[0]);

        Size1 = sizes.Length <= 1
            ? new SizeItemViewModel(0) { IsVisible = false }
            : new SizeItemViewModel(sizes[1]);

        Size2 = sizes.Length <= 2
            ? new SizeItemViewModel(0) { IsVisible = false }
            : new SizeItemViewModel(sizes[2]);

        Size3 = sizes.Length <= 3
            ? new SizeItemViewModel(0) { IsVisible = false }
            : new SizeItemViewModel(sizes[3]);

        Size4 = sizes.Length <= 4
            ? new SizeItemViewModel(0) { IsVisible = false }
            : new SizeItemViewModel(sizes[4]);

        Size5 = new SizeItemViewModel(0){IsVisible = false};
    }

    public void SendExportChangedMessage()
    {
        var selectedFormat = Formats.FirstOrDefault(f => f.IsSelected).Format;
        
        // Multi-size mode exports the visible, unlocked, checked slots. Otherwise it exports the
        // visible selected one.
        var selectedSizes = IsMultisizeIco
            ? Sizes.Where(s => s.IsVisible && !s.IsLocked && s.IsChecked).ToArray()
            : Sizes.Where(s => s.IsVisible && s.IsSelected).ToArray();

        // With no size to export, nothing is sent and Icons8Core.CurrentFormat keeps its previous
        // value.
        if (selectedSizes.Length == 0) return;
        var exportSizes = new List<ExportSize>();
        foreach(var s in selectedSizes)
        {
            var isCustom = s is CustomSizeItemViewModel;
            // The custom slot is never marked abstract, whatever its IsAbstract says.
            var exportSize = new ExportSize(s.Size, s.IsAbstract && !isCustom, s is CustomSizeItemViewModel);
            exportSizes.Add(exportSize);
        }
        
        Icons8Core.CurrentFormat = selectedFormat;
        Messenger.Default.Send(new ExportChangedMessage(selectedFormat, exportSizes.ToArray()));
    }
    /// <summary>
    /// Optional delegate that turns an analytics event name into a suffix for the pricing URL. When
    /// it is null, SeePricing appends an empty string.
    /// </summary>
    public Func<string, string> GetAnalyticsParameters { get; set; }
    /// <summary>
    /// The UWP path buys through the store service when the user is signed in and otherwise asks
    /// for login. The other path opens the pricing page and asks for login afterwards if the user
    /// is not signed in.
    /// </summary>
    public void SeePricing()
    {
        if (Icons8Core.IsUWP)
        {
            Logger.Log("purchase pressed");
            if (Icons8Core.IsAuthentificated)
            {
                IoC.Get<IStoreService>().PurchaseUnlock();
            }
            else
            {
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }
        else
        {
            Logger.Log("see pricing pressed");
            var url = Icons8Core.Urls.Pricing;
            var analyticsParams = "";
            if (GetAnalyticsParameters != null)
            {
                analyticsParams = GetSeePricingAnalitycsParameters();
            }

            Icons8Core.NavigatePath(url + analyticsParams);
            if (!Icons8Core.IsAuthentificated)
            {
                Messenger.Default.Send(new NeedToShowLogin());
            }
        }
    }

    /// <summary>
    /// Maps the selected format name to its unlock event name. Any other name falls back to
    /// "unlock" followed by the name.
    /// </summary>
    private string GetSeePricingAnalitycsParameters()
    {
        switch (SelectedFormat)
        {
            case "PNG":
                return GetAnalyticsParameters(AnalyticsEventType.unlockPNG.ToString());
            case "SVG":
                return GetAnalyticsParameters(AnalyticsEventType.unlockSVG.ToString());
            case "PDF":
                return GetAnalyticsParameters(AnalyticsEventType.unlockPDF.ToString());
            case "EPS":
                return GetAnalyticsParameters(AnalyticsEventType.unlockEPS.ToString());
            case "ICO":
                return GetAnalyticsParameters(AnalyticsEventType.unlockICO.ToString());
            case "XAML":
                return GetAnalyticsParameters(AnalyticsEventType.unlockXAML.ToString());
            default:
                return GetAnalyticsParameters($"unlock{SelectedFormat}");
        }
    }
}

/// <summary>
/// One format choice. Its command sends a FormatChangedMessage, which ExportViewModel handles in
/// FormatChanged to make this format the selected one.
/// </summary>
public class FormatItemViewModel : ExportViewModelBase
{
    public FormatType Format { get; } 
    public ICommand FormatChangedCommand { get; }


    public FormatItemViewModel(FormatType format)
    {
        Format = format;
        Name = Format.ToString().ToUpper();
        FormatChangedCommand = new RelayCommand<object>(FormatChanged);
    }

    public void FormatChanged(object parameter)
    {
        Messenger.Default.Send(new FormatChangedMessage(Format));
    }
    
}

/// <summary>
/// One export size. Its IsChecked setter feeds ExportViewModel.SizeCheckedChanged through
/// CheckedChanged.
/// </summary>
public class SizeItemViewModel : ExportViewModelBase, ISizeItem
{
    bool _isAbstract;
    bool _isMultiSize;
    bool _isChecked;
    
    public int Size { get; set; }

    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check.
    /// </summary>
    public event SizeCheckedChangeHandler CheckedChanged = (a, c) => { };

    public SizeItemViewModel(int size)
    {
        Size = size;
        // Sizes above 8 read as pixels, so 32 becomes "32px"; sizes of 8 or less read as
        // multipliers, so 2 becomes "2x" and 0 becomes "0x".
        Name = Size > 8 ? $"{Size}px" : $"{Size}x";
    }

    public bool IsAbstract
    {
        get
        {
            return _isAbstract;
        }
        set
        {
            _isAbstract = value;
            RaisePropertyChanged();
        }
    }

    public bool IsMultisize
    {
        get
        {
            return _isMultiSize;
        }
        set
        {
            _isMultiSize = value;
            RaisePropertyChanged();
        }
    }

    public bool IsChecked
    {
        get
        {
            return _isChecked;
        }
        // Raises CheckedChanged on every set, even when the value does not change.
        set
        {
            _isChecked = value;
            RaisePropertyChanged();
            CheckedChanged(this, new SizeCheckedChangeEventArgs(Size, value));
        }
    }

    public override string ToString()
    {
        return $"{Size}";
    }
}
