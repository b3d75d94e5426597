/*
 * Drives the icon grid: it filters, ranks and groups a prebuilt array of icon view models and
 * pushes the result into the bound Icons or Groups collections. Messages from elsewhere in the app
 * (icons loaded, category changed, collection selected, export format changed, colour requests)
 * set the shared platform, category, mode and exporter state, then trigger a reload on a worker
 * thread. Filtering and ranking run off the UI thread, and collection swaps are queued back
 * through the dispatcher. Delay-based debouncing is used three times: search text waits 250 ms,
 * colour repaints wait 20 ms, and freeing old image data waits 30 seconds. Colour choices and the
 * dark-theme decision are persisted in the main settings and restored at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Velvotro.Auth;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Extensions;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;
using Velvotro.Virtualizing;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Mvvm;
using Lunacy.Threading;
using Elrevo.Exporters;
using Elrevo.Messages;
using Elrevo.Services;
using Elrevo.Utils;
using Elrevo.Views;

namespace Elrevo.ViewModels
{
    public class IconsListViewModel : ViewModelBase
    {
        /// <summary>
        /// True only after a non-empty collection has been selected; category changes, searches and
        /// clearing the collection set the mode back to Primary.
        /// </summary>
        public bool IsCollectionMode => _mode == Modes.Collection;

        /// <summary>
        /// Icons bulk that are generated only once for optimization
        /// </summary>
        public IconViewModel[] FullIcons = Array.Empty<IconViewModel>();

        /// <summary>
        /// List of user icons
        /// </summary>
        private readonly List<IconViewModel> _userIcons = new List<IconViewModel>();

        /// <summary>
        /// Yields grouped icons first and then ungrouped ones; colour updates and the "nothing
        /// found" check both walk this sequence.
        /// </summary>
        public IEnumerable<IconViewModel> AllIcons => Groups.SelectMany(x => x.Icons).Concat(Icons);

        /// <summary>
        /// LoadIcons replaces this instance rather than refilling it, so a change notification is
        /// raised for it by RaiseIconsChanged.
        /// </summary>
        public ObservableRangeCollection<IconViewModel> Icons { get; set; } = new ObservableRangeCollection<IconViewModel>();
        public ObservableRangeCollection<GroupViewModel> Groups { get; set; } = new ObservableRangeCollection<GroupViewModel>();

        public bool ShowIcons => Icons.Count > 0;

        public bool ShowGroups => Groups.Count > 0;

        /// <summary>
        /// Must be called after Icons or Groups are reassigned, because the setters do not raise
        /// notifications and bindings would keep the old instances.
        /// </summary>
        public void RaiseIconsChanged()
        {
            RaisePropertyChanged(nameof(IconsContainerSize));
            RaisePropertyChanged(nameof(IconsContainerSizeVal));
            RaisePropertyChanged(nameof(Icons));
            RaisePropertyChanged(nameof(Groups));
            RaisePropertyChanged(nameof(ShowIcons));
            RaisePropertyChanged(nameof(ShowGroups));
        }

        /// <summary>
        /// License state is read for every icon in IsIconExportable, so its flags decide which
        /// icons are marked exportable.
        /// </summary>
        private readonly ILicenseService _licenseService;

        private readonly IMainSettings _settingsService;

        /// <summary>
        /// Drives both filtering in GetIcons and the grid cell size via IconsContainerSizeVal, so
        /// IconControl.GridSize is refreshed each time this is reassigned.
        /// </summary>
        private IconStyleType _selectedPlatform;

        /// <summary>
        /// Compared case-insensitively against the pseudo-categories All, New, Randomized and
        /// Purchased in GetIcons; any other value is treated as a real category name.
        /// </summary>
        private string _selectedCategory;

        private Modes _mode;

        private IIconExporter _selectedExporter;

        /// <summary>
        /// Assigning null throws here because the setter reads value.Size before anything else.
        /// </summary>
        public IIconExporter SelectedExporter
        {
            get => _selectedExporter;
            set
            {
                _selectedExporter = value;
                RaisePropertyChanged(nameof(SelectedExporter));

                // Publishes the export size to the shared core state, then recomputes
                // exportability, since paid sizes depend on the size chosen here.
                Icons8Core.CurrentSize = value.Size;
                ApplyLicenseConditions();
            }
        }

        private string _searchFilter;

        /// <summary>
        /// Holds the most recent debounce delay; a pending search compares its own delay task with
        /// this field to know whether it is still the latest.
        /// </summary>
        private Task _currentFilterTask = Task.CompletedTask;

        public string SearchFilter
        {
            get => _searchFilter;
            set => SetSearchFilter(value, true);
        }

        /// <summary>
        /// Debounces typing: each call starts a 250 ms delay and records it, and after the delay
        /// only the call whose task is still current reloads. For example, typing "c", "ca", "cat"
        /// within 250 ms reloads once, for "cat".
        /// </summary>
        private async void SetSearchFilter(string value, bool reloadIcons)
        {
            if (_searchFilter == value)
                return;
            _searchFilter = value;
            RaisePropertyChanged(nameof(SearchFilter));
            ShowNothingFoundStub = false;

            // With reloadIcons false the text and stub flag are updated without clearing the
            // selection or reloading.
            if (!reloadIcons) return;

            // The selection is cleared before the delay, so it is dropped even when a later
            // keystroke supersedes this reload.
            IoC.Get<ISelectionService>().ClearSelection();
            var task = _currentFilterTask = Task.Delay(250);
            await task;
            await Task.Run(() =>
            {
                // The staleness check runs inside the worker task, just before LoadIcons, so a
                // newer keystroke that arrived during the delay cancels this one.
                if (task != _currentFilterTask) return;
                LoadIcons();
            });
        }

        public RelayCommand ClearSearchTextCommand { get; }

        /// <summary>
        /// The grid cell size comes from the selected platform through its GetGridSize extension,
        /// so it changes whenever _selectedPlatform changes.
        /// </summary>
        public double IconsContainerSizeVal => _selectedPlatform.GetGridSize();

        public Size IconsContainerSize => new Size(IconsContainerSizeVal, IconsContainerSizeVal);

        Color _selectedSecondaryColor;

        public Color SelectedSecondaryColor
        {
            get => _selectedSecondaryColor;
            set
            {
                // The core secondary colour is written before the equality check, so it is set
                // even when the value is unchanged and the rest of the setter is skipped.
                Icons8Core.CurrentSecondaryColor = value;
                if (_selectedSecondaryColor == value)
                    return;
                _selectedSecondaryColor = value;
                IsDefaultBrushImageVisible = false;

                UpdateIconsColor();

                Icons8Core.CurrentSecondaryColor = value;

                ColorChangedMessage message = new ColorChangedMessage(value);

                RaisePropertyChanged(nameof(SelectedSecondaryColor));
                RaisePropertyChanged(nameof(SelectedBrush));

                // Persisted with Color.ToString, whose "#AARRGGBB" text is parsed back by
                // ColorConverter in TryRestoreCurrentColor.
                _settingsService.LastChoosenSecondaryColor = _selectedSecondaryColor.ToString();
                _settingsService.Save();

                // The message is built earlier but sent only after the setting is saved and
                // property notifications are raised.
                Messenger.Default.Send(message);
            }
        }
        Color _selectedColor;

        public Color SelectedColor
        {
            get => _selectedColor;
            set
            {
                // Same ordering as SelectedSecondaryColor: the core colour is updated even if the
                // value did not change.
                Icons8Core.CurrentColor = value;
                if (_selectedColor == value)
                    return;
                _selectedColor = value;
                IsDefaultBrushImageVisible = false;

                UpdateIconsColor();
                // The main colour, unlike the secondary one, may also switch the dark theme
                // depending on its brightness.
                UpdateIconBackgroundBrush(_selectedColor);

                Icons8Core.CurrentColor = value;

                ColorChangedMessage message = new ColorChangedMessage(value);

                RaisePropertyChanged(nameof(SelectedColor));
                RaisePropertyChanged(nameof(SelectedBrush));

                _settingsService.LastChoosenColor = _selectedColor.ToString();
                _settingsService.Save();

                Messenger.Default.Send(message);
            }
        }

        /// <summary>
        /// A new brush is created on every read; it is refreshed by the notification raised from
        /// the SelectedColor setter.
        /// </summary>
        public Brush SelectedBrush => new SolidColorBrush(SelectedColor);

        /// <summary>
        /// We show image indicating that icon color is not defined
        /// </summary>
        private bool _isDefaultBrushImageVisible = true;

        public bool IsDefaultBrushImageVisible
        {
            get => _isDefaultBrushImageVisible;
            set
            {
                if (_isDefaultBrushImageVisible == value)
                    return;
                _isDefaultBrushImageVisible = value;
                RaisePropertyChanged(nameof(IsDefaultBrushImageVisible));
            }
        }

        private bool _showNothingFoundStub;

        /// <summary>
        /// Reset to false when the search text changes, and recomputed at the end of LoadIcons from
        /// whether AllIcons has any item.
        /// </summary>
        public bool ShowNothingFoundStub
        {
            get => _showNothingFoundStub;
            set
            {
                if (_showNothingFoundStub == value)
                    return;
                _showNothingFoundStub = value;
                RaisePropertyChanged(nameof(ShowNothingFoundStub));
            }
        }

        /// <summary>
        /// The first CategoryChangedMessage only records platform and category without loading,
        /// because the initial list is loaded by InitIcons.
        /// </summary>
        private bool _skipFirstCategoryChange = true;

        private IconViewModel _similarIconSource;

        private bool _similarIconAvaliable;

        private bool _showCollectionIsEmptyStub;

        /// <summary>
        /// The icon whose similar icons are being shown; it is cleared when a collection is
        /// selected or deselected.
        /// </summary>
        public IconViewModel SimilarIconSource
        {
            get => _similarIconSource;
            set
            {
                _similarIconSource = value;
                RaisePropertyChanged(nameof(SimilarIconSource));
            }
        }

        /// <summary>
        /// Set by FindSimilarIcons and reset to false on every LoadIcons() reload and on collection
        /// selection.
        /// </summary>
        public bool SimilarIconAvaliable
        {
            get => _similarIconAvaliable;
            set
            {
                _similarIconAvaliable = value;
                RaisePropertyChanged(nameof(SimilarIconAvaliable));
            }
        }

        /// <summary>
        /// Set only in collection handling; it is true just when the selected collection has zero
        /// icons.
        /// </summary>
        public bool ShowCollectionIsEmptyStub
        {
            get => _showCollectionIsEmptyStub;
            set
            {
                if (_showCollectionIsEmptyStub == value)
                    return;
                _showCollectionIsEmptyStub = value;
                RaisePropertyChanged(nameof(ShowCollectionIsEmptyStub));
            }
        }

        /// <summary>
        /// Assigned through the field by mode changes, so the property notification below fires
        /// only when the setter itself is used.
        /// </summary>
        private Collection _selectedCollection;

        public Collection SelectedCollection
        {
            get => _selectedCollection;
            set
            {
                _selectedCollection = value;
                RaisePropertyChanged(nameof(SelectedCollection));
            }
        }

        public ICommand UploadSvgCommand { get; }

        /// <summary>
        /// Used only when a search returns nothing and the whole search text equals a key exactly;
        /// the search is then rerun with the mapped words. For example, "+" becomes "plus add
        /// increase", which is split into three search words.
        /// </summary>
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>
        {
            { "?", "question guess help" },
            { "!", "exclamation mark" },
            { "\"", "quotation mark" },
            { "#", "number sign" },
            { "$", "dollar sign" },
            { "%", "percent piece part fraction" },
            { "&", "ampersand and" },
            { "'", "apostrophe" },
            { "(", "left parenthesis smile" },
            { ")", "right parenthesis smile" },
            { "*", "asterisk" },
            { "+", "plus add increase" },
            { ",", "comma" },
            { "-", "minus subtract decrease" },
            { ".", "dot" },
            { "/", "slash" },
            { ":", "colon smile" },
            { ";", "semicolon" },
            { "<", "less than" },
            { "=", "equals sign" },
            { ">", "greater" },
            { "@", "email post gmail yahoo" },
            { "[", "bracket" },
            { "\\", "backslash" },
            { "]", "bracket" },
            { "^", "caret" },
            { "_", "underscore" },
            {":)","happy smile face"},
            {":-)","happy smile face"},
            { ":D", "smile LOL" },
            { "XD", "smile LOL" },
            {":(","smile"},
            {":-(","smile"},
        };

        /// <summary>
        /// Services are resolved first because TryRestoreCurrentColor reads settings, and the grid
        /// size is set before any platform message arrives.
        /// </summary>
        public IconsListViewModel()
        {
            _licenseService = IoC.Get<ILicenseService>();
            _settingsService = IoC.Get<IMainSettings>();
            IconControl.GridSize = IconsContainerSize;
            ClearSearchTextCommand = new RelayCommand(() => { SearchFilter = null; });
            TryRestoreCurrentColor();

            // The default exporter is assigned to the field directly, so the property setter's
            // core size update and license pass do not run at construction.
            _selectedExporter = new PngExporter(DEFAULT_ICON_SIZE) { SizeIndex = 1 };

            UploadSvgCommand = new RelayCommand(OnUploadSvg);

            // The full icon set is built only once the system icons report as loaded.
            Messenger.Default.Register<SystemIconsLoadedMessage>(this, msg => { InitIcons(); });
            // This handler and CategoryChanged both subscribe to CategoryChangedMessage: this one
            // loads icons on a worker thread, while the other resets mode on the dispatcher.
            Messenger.Default.Register<CategoryChangedMessage>(this, async msg =>
            {

                _selectedPlatform = msg.SelectedPlatform;
                IconControl.GridSize = IconsContainerSize;
                _selectedCategory = msg.SelectedCategory;

                if (_skipFirstCategoryChange)
                {
                    _skipFirstCategoryChange = false;
                    return;
                }

                // Filtering runs on the thread pool; the list swap is then queued back to the UI
                // thread inside LoadIcons.
                await Task.Run(() => LoadIcons());
                // Reading the property builds and caches the popularity dictionary off the UI
                // thread, so the first search does not pay that cost.
                await Task.Run(() => TopIconNamesByPopularity);
            });
            // License changes recompute exportability; OnUpdated routes the call through the
            // dispatcher.
            IoC.Get<ILicenseService>().Updated.SubscribeGlobal(OnUpdated);

            Messenger.Default.Register<CollectionSelectedMessage>(this, CollectionSelected);
            Messenger.Default.Register<CategoryChangedMessage>(this, CategoryChanged);
            Messenger.Default.Register<ExportChangedMessage>(this, ExporterChanged);
            // Goes through the SelectedColor setter, so repainting, theme check, persistence and
            // rebroadcast all happen as for a user pick.
            Messenger.Default.Register<RequestColorChangeMessage>(this, msg => { SelectedColor = msg.Color; });
        }

        private void OnUpdated()
        {
            // Since its raised in another thread
            // This method causes crash, when some iterables are being enumerated in UI refreshng
            DispatcherHelper.RunAsync(ApplyLicenseConditions);
        }

        /// <summary>
        /// The one-millisecond delay makes the rest run as a continuation after the handler
        /// returns; every later filter reads from the FullIcons array built here.
        /// </summary>
        public async void InitIcons()
        {
            await Task.Delay(1);
            FullIcons = IconsApp.Repo.Icons
                .Select(x => new IconViewModel(this, x))
                .ToArray();

            Icons8Core.IconsCount = FullIcons.Length;
            // The revision falls back to 1 when the repository has no data object.
            Icons8Core.IconsRevision = IconsApp.Repo._data?.Revision ?? 1;

            LoadIcons(FullIcons);
        }

        /// <summary>
        /// Restores both colours from settings into the fields and the core state without going
        /// through the setters, so nothing is re-saved or broadcast. Empty strings fall back to
        /// grey defaults of (180,180,180) for secondary and (91,91,91) for main.
        /// </summary>
        private void TryRestoreCurrentColor()
        {
            try
            {
                string mainColor = _settingsService.LastChoosenColor;
                string secondaryColor = _settingsService.LastChoosenSecondaryColor;

                object parsedMainColor = string.IsNullOrEmpty(mainColor) ? null : ColorConverter.ConvertFromString(mainColor);
                object parsedSecondaryColor = string.IsNullOrEmpty(secondaryColor) ? null : ColorConverter.ConvertFromString(secondaryColor);

                // The secondary colour is handled first, so if parsing the main colour then
                // throws, the secondary value is kept and only the main colour is reset by the
                // catch.
                if (parsedSecondaryColor != null)
                    Icons8Core.CurrentSecondaryColor = _selectedSecondaryColor = (Color)parsedSecondaryColor;
                else
                    Icons8Core.CurrentSecondaryColor = _selectedSecondaryColor = Color.FromRgb(180, 180, 180);

                if (parsedMainColor != null)
                {
                    Icons8Core.CurrentColor = _selectedColor = (Color)parsedMainColor;
                    IsDefaultBrushImageVisible = false;
                    // A restored main colour can also switch the theme through the brightness
                    // check.
                    UpdateIconBackgroundBrush(_selectedColor);
                }
                else
                {
                    Icons8Core.CurrentColor = _selectedColor = Color.FromRgb(91, 91, 91);
                }
            }
            catch
            {
                Icons8Core.CurrentColor = _selectedColor = Color.FromRgb(91, 91, 91);
            }

            // With FixMode set, the saved dark-mode flag is applied as is;
            // UpdateIconBackgroundBrush then returns early and leaves it unchanged.
            if (_settingsService.FixMode)
            {
                ThemeManager.DarkMode = _settingsService.IsDarkModeWasEnabled;
            }
        }

        private void OnUploadSvg()
        {
            Messenger.Default.Send(new RequestUploadSvgMessage());
        }

        /// <summary>
        /// The exporter is replaced first so that the license pass reads the new format and size.
        /// </summary>
        private void ExporterChanged(ExportChangedMessage message)
        {
            SetExporter(message);
            ApplyLicenseConditions();
        }

        private void SetExporter(ExportChangedMessage message)
        {
            // Only the sizes are taken from the message; which of them is active is carried over
            // from the previous exporter.
            var sizes = message.Sizes.Select(s => s.Size).ToArray();
            // The previous size index is captured before the exporter is replaced, so a format
            // switch keeps the same size slot; with no exporter it is 0.
            var selectedIndex = SelectedExporter?.SizeIndex ?? 0;
            switch (message.Format)
            {
                case FormatType.PNG:
                    SelectedExporter = BaseExporter.Create<PngExporter>(sizes);
                    break;
                case FormatType.SVG:
                    SelectedExporter = BaseExporter.Create<SvgExporter>(sizes);
                    break;
                case FormatType.PDF:
                    SelectedExporter = BaseExporter.Create<PdfExporter>(sizes);
                    break;
                case FormatType.EPS:
                    SelectedExporter = BaseExporter.Create<EpsExporter>(sizes);
                    break;
                case FormatType.XAML:
                    SelectedExporter = BaseExporter.Create<XamlExporter>(sizes);
                    break;
                case FormatType.ICO:
                    SelectedExporter = BaseExporter.Create<IcoExporter>(sizes);
                    break;
                default:
                    // Formats outside the six handled here raise ArgumentException, and the
                    // current exporter is left unchanged.
                    throw new ArgumentException("Unknown format of export: " + message.Format.ToString());
            }

            // Restoring the index happens after the setter has already published the new
            // exporter's size and run the license pass.
            SelectedExporter.SizeIndex = selectedIndex;
        }

        /// <summary>
        /// Shows icons related to the given icon and marks the similar view active; LoadIcons
        /// resets the current list before filling it.
        /// </summary>
        public void FindSimilarIcons(IconViewModel iconViewModel, Icon icon)
        {
            var allIcons = GetSimilarIcons(icon);

            SimilarIconSource = iconViewModel;
            SimilarIconAvaliable = true;

            LoadIcons(allIcons);
        }

        /// <summary>
        /// An icon matches when its name contains the source name or the other way round, or when
        /// any tag contains the source name, all case-insensitively. Duplicates by Id keep their
        /// first occurrence in FullIcons order. A null source or name returns nothing.
        /// </summary>
        private IEnumerable<IconViewModel> GetSimilarIcons(Icon source)
        {
            if (source?.Name == null)
                return Enumerable.Empty<IconViewModel>();
            return FullIcons.Where(i =>
                    i.Icon.Name != null && (i.Icon.Name.IndexOf(source.Name, StringComparison.OrdinalIgnoreCase) != -1 ||
                                            source.Name.IndexOf(i.Icon.Name, StringComparison.OrdinalIgnoreCase) != -1) ||
                    i.Icon.Tags != null && i.Icon.Tags.Any(t => t.IndexOf(source.Name, StringComparison.OrdinalIgnoreCase) != -1))
                .GroupBy(s => s.Icon.Id)
                .Select(g => g.First());
        }

        /// <summary>
        /// Filter icons for selected platform category and search text
        /// </summary>
        private IEnumerable<IconViewModel> GetIcons(IconStyleType platform, string category, string searchText, CancellationToken token)
        {
            // The chain below is built lazily; apart from the search branch, nothing is evaluated
            // until the caller enumerates the result.
            var icons = FullIcons.AsEnumerable();

            bool searchUsed = !string.IsNullOrEmpty(searchText);


            // User icons come from their own list and skip the category and platform rules
            // entirely.
            if (platform == IconStyleType.User)
            {
                return GetUserIcons(searchText);
            }

            // Filter icons by default categories as well as search text
            if (platform != IconStyleType.Default)
            {
                // With a specific platform only its icons remain; Default means every platform.
                icons = icons.Where(x => x.Platform == platform);
            }
            // Empty or "All" sorts by popularity with no category filter.
            if (string.IsNullOrEmpty(category) || string.Compare(category, "All", StringComparison.OrdinalIgnoreCase) == 0)
            {
                icons = icons.OrderByDescending(x => x.Icon.Popularity);
            }
            else if (string.Compare(category, "New", StringComparison.OrdinalIgnoreCase) == 0)
            {
                icons = icons.OrderByDescending(x => x.Icon.CreatedDate);
            }
            else if (string.Compare(category, "Randomized", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A fresh Guid per element gives a new random order each time the sequence is
                // enumerated.
                icons = icons.OrderBy(x => Guid.NewGuid());
            }
            else if (string.Compare(category, "Purchased", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Purchased IDs are copied once; the icons keep their source order and are not
                // re-sorted.
                string[] purchasedIds = IoC.Get<IStoreService>().PurchasedIconsList.ToArray();
                icons = icons.Where(x => purchasedIds.Contains(x.Icon.Id));
            }
            else if (platform != IconStyleType.Default && searchUsed)
            {
                // When a specific platform is searched, the category filter is skipped, so the
                // search covers the whole platform.
                icons = icons.OrderByDescending(x => x.Icon.Popularity);
            }
            else
            {
                // Any other category name is matched case-insensitively against the icon's own
                // category.
                icons = icons.Where(x => x.Icon.Category.Equals(category, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.Icon.Popularity);
            }

            // Checked between the category step and the search step, so a superseded reload stops
            // before the costly text search.
            if (token.IsCancellationRequested)
            {
                return Enumerable.Empty<IconViewModel>();
            }

            // Finalize filtration if search query is used (from scratch)
            if (searchUsed)
            {
                // Any search leaves collection mode and notifies listeners, even if the user was
                // inside a collection.
                _mode = Modes.Primary;
                _selectedCollection = null;
                Messenger.Default.Send(new PlatformSelectedMessage());
                // SearchByText materialises the category-filtered icons right away, so that part
                // of the query is evaluated here.
                icons = SearchByText(searchText, icons, token);

                if (token.IsCancellationRequested)
                {
                    return Enumerable.Empty<IconViewModel>();
                }


                // Falls back to the alias table only when the text search returns nothing;
                // FindIconsByAlias calls GetIcons again with the mapped words.
                if (!icons.Any())
                {
                    return FindIconsByAlias(platform, category, searchText, token);
                }
            }

            return icons;
        }

        /// <summary>
        /// Splits the lowercased search on single spaces and sums a rating per word for each icon,
        /// keeping icons rated above zero, highest first. The rating is stored on the view model's
        /// Rating property.
        /// </summary>
        private IEnumerable<IconViewModel> SearchByText(
            string searchText,
            IEnumerable<IconViewModel> icons,
            CancellationToken token)
        {
            var searchWords = searchText.Trim().ToLowerInvariant().Split(' ')
                .Select(x => new SearchWordContainer(x)).ToArray();

            // Multithreading often causes that crash on weak pcs, so try-catching some

            var iconViewModels = icons.ToArray();

            // Below 2000 icons the ranking runs sequentially.
            if (iconViewModels.Length < 2000)
            {
                return iconViewModels.Where(x => (x.Rating = searchWords.Sum(word => GetIconSearchRating(x.Icon, word, token))) > 0)
                    .OrderByDescending(i => i.Rating);
            }

            try
            {
                // From 2000 icons the work is split into 2000-item chunks processed in parallel;
                // for example, 4500 icons give ceil(4500/2000) = 3 chunks, covering 0–1999,
                // 2000–3999 and 4000–4499.
                return ParallelEnumerable.Range(0, (int)Math.Ceiling(iconViewModels.Length / 2000.0)).AsOrdered()
                .SelectMany(x => iconViewModels.Skip(x * 2000).Take(2000)
                .Where(i => (i.Rating = searchWords.Sum(word => GetIconSearchRating(i.Icon, word, token))) > 0))
                .OrderByDescending(i => i.Rating);
            }
            catch (System.IO.FileNotFoundException)
            {
                 // Fallback in some rare cases
                 return iconViewModels.Where(i => (i.Rating = searchWords.Sum(word => GetIconSearchRating(i.Icon, word, token))) > 0)
                    .OrderByDescending(i => i.Rating);
            }
        }

        /// <summary>
        /// The whole search text must equal an alias key exactly; for example, ":)" maps to "happy
        /// smile face", while " :)" with a space does not match.
        /// </summary>
        private IEnumerable<IconViewModel> FindIconsByAlias(
            IconStyleType platform,
            string category,
            string searchText,
            CancellationToken token)
        {
            if (!_aliases.ContainsKey(searchText))
            {
                return Enumerable.Empty<IconViewModel>();
            }

            // The recursive search uses the alias words, which have no entries in the alias table,
            // so a second fallback finds nothing and the recursion ends.
            return GetIcons(platform, category, _aliases[searchText], token);
        }

        /// <summary>
        /// Scores one word against one icon. Name matches rank above tag matches. For a name like
        /// "home page": the word "home" or "page" scores 5000 as a whole word and returns at once;
        /// "hom" scores 500 because the name starts with it, plus the name's popularity if it is
        /// among the top names; "ome" scores 300. Below 5000, tag points are added.
        /// </summary>
        private long GetIconSearchRating(Icon icon, SearchWordContainer word, CancellationToken token)
        {
            long rating = 0;

            // Icons without a name score zero and are dropped from search results, even if their
            // tags match.
            if (icon.Name == null || token.IsCancellationRequested)
            {
                return rating;
            }

            // Name is more preferred than tags
            int nameIndex = icon.Name.IndexOf(word.Word, StringComparison.OrdinalIgnoreCase);

            if (nameIndex != -1)
            {
                // Since the word was found in the name, equal lengths mean the name equals the
                // word, ignoring case.
                if (icon.Name.Length == word.Word.Length)
                {
                    rating += 10000;
                }
                else if (icon.Name.StartsWith(word.WordWithSpaceAfter, StringComparison.OrdinalIgnoreCase) ||
                         icon.Name.EndsWith(word.WordWithSpaceBefore, StringComparison.OrdinalIgnoreCase) ||
                         icon.Name.IndexOf(word.WordWithTwoSpaces, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // Whole-word match inside a longer name: the word is followed by a space at
                    // the start, preceded by a space at the end, or surrounded by spaces in the
                    // middle.
                    rating += 5000;
                }
                else if (nameIndex == 0 || icon.Name.IndexOf(word.WordWithSpaceBefore, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // The word begins the name or follows a space, but is not a whole word.
                    rating += 500;
                    if (TopIconNamesByPopularity.TryGetValue(icon.Name, out int popularity))
                    {
                        rating += popularity;
                    }
                }
                else
                {
                    rating += 300;
                }
            }

            // Whole-name or whole-word name matches return early, so tags can only add to ratings
            // of 500, 300 or 0.
            if (rating >= 5000)
            {
                // Name full matching, no need to check tags
                return rating;
            }

            // Tags matching
            if (icon.Tags != null)
            {
                foreach (var tag in icon.Tags)
                {
                    // This comparison is ordinal and case-sensitive; the search word is already
                    // lowercased, so only lowercase tag text matches.
                    int index = tag.IndexOf(word.Word, StringComparison.Ordinal);

                    if (index == 0)
                    {
                        // A tag starting with the word ends the loop: an exact tag adds 1000, a
                        // prefix match adds 50. For example, "home" against tag "homepage" adds
                        // 50.
                        rating += tag.Length == word.Word.Length ? 1000 : 50;
                        break;
                    }
                    else if (index > 0)
                    {
                        // A tag containing the word later in its text adds 30 and the loop
                        // continues, so several such tags add up.
                        rating += 30;
                    }
                }
            }

            return rating;
        }
        /// <summary>
        /// Holds the lowercased word with padded variants, built once per search word so that the
        /// rating does not rebuild them for each icon.
        /// </summary>
        class SearchWordContainer
        {
            public string Word { get; }
            public string WordWithSpaceBefore { get; }
            public string WordWithSpaceAfter { get; }
            public string WordWithTwoSpaces { get; }

            public SearchWordContainer(string word)
            {
                var lowerCased = word.ToLower();
                Word = lowerCased;
                WordWithSpaceAfter = lowerCased + " ";
                WordWithSpaceBefore = " " + lowerCased;
                WordWithTwoSpaces = " " + lowerCased + " ";
            }
        }

        /// <summary>
        /// Built lazily on first read and then cached: it takes the 2000 most popular icons and
        /// keeps, for each view-model name, the popularity of the first (most popular) icon with
        /// that name. FullIcons must already be filled, or the cache stays empty for good.
        /// </summary>
        public Dictionary<string, int> TopIconNamesByPopularity =>
            _TopIconNamesByPopularity ??= FullIcons.OrderByDescending(i => i.Icon.Popularity).Take(2000).GroupBy(i => i.Name).
                ToDictionary(i => i.Key, i => i.First().Icon.Popularity);

        private Dictionary<string, int> _TopIconNamesByPopularity;

        /// <summary>
        /// Without search text, user icons are listed newest first; otherwise they are ranked with
        /// the same per-word rating, with no cancellation.
        /// </summary>
        private IEnumerable<IconViewModel> GetUserIcons(string searchText)
        {
            var userIcons = _userIcons as IEnumerable<IconViewModel>;

            if (string.IsNullOrWhiteSpace(searchText))
            {
                return userIcons.OrderByDescending(x => x.Icon.CreatedDate);
            }

            var words = searchText.Trim().ToLowerInvariant().Split(' ').Select(x => new SearchWordContainer(x)).ToArray();

            return userIcons.Select(icon => new
                {
                    Rating = (long)words.Sum(word => GetIconSearchRating(icon.Icon, word, CancellationToken.None)),
                    Icon = icon
                })
                .Where(icon => icon.Rating > 0)
                .OrderByDescending(icon => icon.Rating)
                .Select(icon => icon.Icon); ;
        }

        /// <summary>
        /// Each LoadIcons() call cancels the previous token, so any reload still filtering gives
        /// way to the newest one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Filters with the current platform, category and search text and loads the result. It is
        /// called from worker threads, so the UI work is queued through the dispatcher.
        /// </summary>
        private void LoadIcons()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            // Retrieve filtered icons first
            var icons = GetIcons(_selectedPlatform, _selectedCategory, _searchFilter, token);

            // Any regular reload ends the similar-icons view.
            ObservableObject.Dispatcher.RunAsync(() =>
            {
                SimilarIconAvaliable = false;
            });

            // A reload cancelled during filtering does not touch the list, leaving the newer
            // reload to fill it.
            if (!token.IsCancellationRequested)
            {
                LoadIcons(icons);
            }
        }

        /// <summary>
        /// Sizes at or above this value are excluded from IsFreeSize's upper free range.
        /// </summary>
        private const int MinPngPaidSize = 128;

        /// <summary>
        /// Enumerates the icons (which runs any deferred filtering), sets each icon's flags, and
        /// sorts them into either a flat list or subcategory groups. It then swaps the result into
        /// the bound collections on the dispatcher. With reset false, flat results are appended
        /// rather than replacing the list.
        /// </summary>
        private void LoadIcons(IEnumerable<IconViewModel> icons, bool reset = true)
        {
            if (reset)
            {
                // Starts the delayed release of image data for icons currently shown; icons still
                // on screen after the delay are kept.
                TryClearIconsData();
            }

            // Read once so every icon in this pass uses the same format and size.
            var exporter = SelectedExporter;

            bool simpleSearch = string.IsNullOrWhiteSpace(SearchFilter);
            var isPlatform = _selectedPlatform != IconStyleType.Default;
            bool isCollectionMode = _mode == Modes.Collection;
            // These exact-case comparisons decide grouping; for example "Purchased" counts as a
            // category here, so it is grouped by subcategory when there is no search.
            bool isCategory = !string.IsNullOrEmpty(_selectedCategory) &&
                              _selectedCategory != "All" &&
                              _selectedCategory != "New" &&
                              _selectedCategory != "Randomized";

            // Grouping applies only to a real category with no search text and outside collection
            // mode; every other case produces a flat list.
            bool isCategoryWithGroup = simpleSearch && !isCollectionMode && isCategory;

            List<IconViewModel> iconsList = new List<IconViewModel>();
            List<GroupViewModel> groupsList = new List<GroupViewModel>();

            foreach (var icon in icons)
            {
                // Re-applies the platform filter, because sequences from FindSimilarIcons and
                // collections have not been filtered by platform.
                if (_selectedPlatform == IconStyleType.Default || icon.Platform == _selectedPlatform)
                {
                    // Backing fields are written directly here, whereas ApplyLicenseConditions
                    // uses the public properties.
                    icon._isExportable = IsIconExportable(icon.Icon, exporter.Type, exporter.Size);
                    icon._isCollectionMode = IsCollectionMode;

                    if (isCategoryWithGroup)
                    {
                        string category = icon.Icon.SubCategory;
                        // With a specific platform the platform name is null, so groups are split
                        // by subcategory only; under Default, the same subcategory on two
                        // platforms forms two groups.
                        string platformName = isPlatform ? null : icon.Platform.GetName();


                        // Linear lookup per icon; the key is the pair of subcategory and platform
                        // name.
                        var group = groupsList.FirstOrDefault(x => x.SubName == category && x.Name == platformName);

                        if (group is null)
                        {
                            group = new GroupViewModel(
                                platformName,
                                category,
                                icon.Platform.GetPlatformOrder(),
                                this);

                            groupsList.Add(group);
                        }

                        group.Icons.Add(icon);
                    }
                    else
                    {
                        iconsList.Add(icon);
                    }
                }
            }

            if (iconsList.Count > 0)
            {
                // Image sources are created up front only for the first 200 icons, going from the
                // 200th back to the first.
                foreach (var icon in iconsList.Take(200).Reverse())
                {
                    icon.CreateImageSource();
                }

                DispatcherHelper.RunAsync(() =>
                {
                    // On reset, groups are cleared and a new Icons instance replaces the old one,
                    // so RaiseIconsChanged is needed for bindings to pick it up.
                    if (reset)
                    {
                        Groups.Clear();
                        Icons = new ObservableRangeCollection<IconViewModel>(iconsList);
                    }
                    else
                    {
                        Icons.AddRange(iconsList);
                    }

                    RaiseIconsChanged();
                }).DoNotWait();
            }
            else if (groupsList.Count > 0)
            {
                // Categories with groups, for example: "Batman: Arkham City"
                DispatcherHelper.RunAsync(() =>
                {
                    Icons.Clear();
                    // Groups are ordered by platform order and then by subcategory name.
                    Groups = new ObservableRangeCollection<GroupViewModel>(groupsList
                        .OrderBy(x => x.Order)
                        .ThenBy(x => x.SubName));
                    RaiseIconsChanged();
                }).DoNotWait();
            }
            else
            {
                // With nothing to show, both collections are emptied; no change notification is
                // raised, since the instances stay the same.
                DispatcherHelper.RunAsync(() =>
                {
                    Icons.Clear();
                    Groups.Clear();
                }).DoNotWait();
            }

            // Queued after the collection update, so it reads the collections as just loaded.
            DispatcherHelper.RunAsync(() =>
            {
                ShowNothingFoundStub = AllIcons.Any() == false;
            }).DoNotWait();
        }

        /// <summary>
        /// Free when the size is below 3, or from 9 up to 127. For example, 2 and 64 are free,
        /// while 5 and 128 are not.
        /// </summary>
        public bool IsFreeSize(int size)
        {
            return size < 3 || size > 8 && size < MinPngPaidSize;
        }

        /// <summary>
        /// Checks run in order and stop at the first true. User icons are always exportable; PNG or
        /// ICO at a free size, or with an active license, are exportable; any format is exportable
        /// with the store-purchase flag or an active license; icons in a free category are
        /// exportable. Everything else is not.
        /// </summary>
        public bool IsIconExportable(Icon icon, FormatType exportType, int size)
        {
            if (icon.Platform == IconStyleType.User)
                return true;

            if (exportType == FormatType.PNG || exportType == FormatType.ICO)
            {
                if (IsFreeSize(size) || _licenseService.AssetsLicense.Active)
                    return true;
            }

            if (_licenseService.AssetsLicense.MsStorePurchased)
                return true;
            if (_licenseService.AssetsLicense.Active)
                return true;

            if (Icons8Core.IsFreeCategory(icon.Category))
                return true;

            if (_licenseService.AssetsLicense.MsStorePurchased && StoreService.PurchasedIconsList.Count > 0 &&
                StoreService.PurchasedIconsList.Count <= StoreService.PurchasedIconsConsumableCount &&
                StoreService.PurchasedIconsList.Any(x => x == icon.Id))
                return true;

            return false;
        }

        // better to avoid it as much as possible, better to use add/remove items
        private void ResetIcons()
        {
            // Clears both collections on the dispatcher and notifies bindings; used when a
            // selected collection is empty.
            DispatcherHelper.RunAsync(() =>
            {
                Icons.Clear();
                Groups.Clear();
                RaiseIconsChanged();

            });
        }
        /// <summary>
        /// Latest 30-second clear delay; only the newest TryClearIconsData call frees data when its
        /// delay ends.
        /// </summary>
        Task _clearTask = Task.CompletedTask;

        /// <summary>
        /// Resolved once, when the type is initialised, and shared by all instances.
        /// </summary>
        private static IStoreService StoreService = IoC.Get<IStoreService>();

        /// <summary>
        /// Cancels pending image loads for the icons shown now, then waits 30 seconds. If no newer
        /// clear has started, it frees the image data of those icons that are no longer in Icons.
        /// Icons still shown after the wait keep their data.
        /// </summary>
        private async void TryClearIconsData()
        {
            try
            {
                // The snapshot is taken before the wait, so it names the icons that were on screen
                // when the clear was requested.
                var icons = Icons.ToArray();

                foreach (var icon in icons)
                {
                    icon?.CancelIconLoad();
                }

                var task = _clearTask = Task.Delay(30000);
                await task.ConfigureAwait(false);

                var currentIcons = Icons.ToArray();

                if (task == _clearTask)
                {
                    var toClear = icons.Except(currentIcons);
                    foreach (var icon in toClear)
                    {
                        icon?.ClearIconData();
                    }
                }
            }
            catch (ArgumentException) // sometimes it is thrown when colleciton was changed
            {

            }
            catch (NullReferenceException)
            {
                // can be thrown if setting null image
            }
        }

        /// <summary>
        /// Initial PNG exporter size; it is passed to the constructor alongside SizeIndex 1.
        /// </summary>
        const int DEFAULT_ICON_SIZE = 50;

        public enum Modes
        {
            Primary = 0,
            Collection = 1
        }

        /// <summary>
        /// Latest 20 ms colour delay; rapid colour changes repaint only once, for the last value.
        /// </summary>
        private Task _currentColorWait = Task.CompletedTask;

        /// <summary>
        /// Updates icons view model data with new color
        /// </summary>
        private async void UpdateIconsColor()
        {
            // The null check is repeated after the delay, because Icons can be reassigned while
            // waiting.
            if (Icons is null) return;

            var task = _currentColorWait = Task.Delay(20);

            await task;
            if (task != _currentColorWait || Icons is null) return;

            // Walks both grouped and flat icons so every visible icon picks up the new colour.
            foreach (var icon in AllIcons)
            {
                icon.UpdateColor();
            }
        }

        /// <summary>
        /// If average color tone of main color is bad - see this line: var isDark = ...
        /// We enable dark mode theme, so changes from default theme are visible
        /// </summary>
        private void UpdateIconBackgroundBrush(Color color)
        {
            // Perceived brightness weights the channels 0.299, 0.587 and 0.114; the (91,91,91)
            // default gives 91.
            var r = color.R;
            var g = color.G;
            var b = color.B;

            // https://stackoverflow.com/questions/596216/formula-to-determine-perceived-brightness-of-rgb-color
            int perceivedBrightness = (r * 299 + g * 587 + b * 114) / 1000;

            // The threshold depends on the current state: with dark mode on, brightness 30 or more
            // keeps it dark; with it off, 200 or more is needed to switch. For example, 91 stays
            // dark if already dark and stays light if light.
            bool isDark = _settingsService.IsDarkModeWasEnabled ? perceivedBrightness >= 30 : perceivedBrightness >= 200;

            // FixMode pins the theme; no change is made when the computed state already matches.
            if (_settingsService.FixMode || ThemeManager.DarkMode == isDark)
                return;

            // Both the live theme and the saved flag are updated together, so the next check uses
            // the new threshold.
            ThemeManager.DarkMode = _settingsService.IsDarkModeWasEnabled = isDark;
        }

        /// <summary>
        /// Recomputes exportability and collection mode for the flat Icons list using the current
        /// exporter; grouped icons are not touched here. User platform returns early.
        /// </summary>
        private void ApplyLicenseConditions()
        {
            // run analysis for under user assets - skip because we already have local versions
            if (_selectedPlatform == IconStyleType.User)
                return;

            foreach (var icon in Icons)
            {
                icon.IsExportable = IsIconExportable(icon.Icon, _selectedExporter.Type, _selectedExporter.Size);
                icon.IsCollectionMode = IsCollectionMode;
            }

            // For remembering last selected category type after program restart
            Icons8Core.CurrentPlatform = _selectedPlatform;
        }

        /// <summary>
        /// The message handler may run off the UI thread, so the mode reset and the Icons iteration
        /// are queued on the dispatcher.
        /// </summary>
        private void CategoryChanged(CategoryChangedMessage message)
        {
            DispatcherHelper.RunAsync(() => OnCategoryChanged(message));
        }

        /// <summary>
        /// Leaves collection mode whenever a category is picked; loading itself is done by the
        /// constructor's other handler for the same message.
        /// </summary>
        private void OnCategoryChanged(CategoryChangedMessage message)
        {
            _mode = Modes.Primary;
            _selectedCollection = null;

            Messenger.Default.Send(new PlatformSelectedMessage());
            ApplyLicenseConditions();
        }

        /// <summary>
        /// Both paths first end any similar-icons view.
        /// </summary>
        private void CollectionSelected(CollectionSelectedMessage message)
        {
            SimilarIconSource = null;
            SimilarIconAvaliable = false;

            // A null collection means leaving collection mode: the platform resets to Default, the
            // grid size is recomputed, and a full reload runs on a worker thread.
            if (message.Collection == null)
            {
                ShowCollectionIsEmptyStub = false;
                _mode = Modes.Primary;
                _selectedCollection = null;
                Messenger.Default.Send(new PlatformSelectedMessage());

                _selectedPlatform = IconStyleType.Default;
                IconControl.GridSize = IconsContainerSize;

                Task.Run(() => LoadIcons());
            }
            else
            {
                OnIconsCollectionSetSelected(message);
            }
        }

        private void OnIconsCollectionSetSelected(CollectionSelectedMessage message)
        {
            _mode = Modes.Collection;
            _selectedCollection = message.Collection;

            _selectedPlatform = IconStyleType.Default;
            IconControl.GridSize = IconsContainerSize;
            // The empty-collection stub is shown only when the collection has zero icons.
            ShowCollectionIsEmptyStub = message.Collection.Icons.Count == 0;

            if (message.Collection.Icons.Count == 0)
            {
                // Starts the delayed image cleanup and clears the lists, instead of loading
                // nothing.
                TryClearIconsData();
                ResetIcons();
                return;
            }

            // New view models are created for the collection's icons rather than reused from
            // FullIcons. The load runs on a worker thread, while the license pass below runs right
            // away on the still-current list.
            Task.Run(() => LoadIcons(message.Collection.Icons.Select(x => new IconViewModel(this, x)), true));
            ApplyLicenseConditions();
        }
    }
}
