/*
 * Holds the icon grid's state (the source icon list, platform, category, search text, exporter and
 * color) and turns it into the observable Icons collection that the view binds to. Messenger
 * handlers for category, collection, exporter, Office size, license and icons-loaded messages
 * update that state and call one of the LoadIcons overloads. The parameterless LoadIcons cancels
 * any earlier query through the shared CancellationTokenSource and builds a lazy, filtered and
 * ranked query. The LoadIcons overload that takes a sequence runs that query, wraps each icon in
 * an IconViewModel and posts the additions to the UI thread through DispatcherHelper. Search
 * scores every icon by summing per-word ratings over its name and tags. A search that matches
 * nothing falls back to an alias table. License checks can replace the grid with one of three
 * mutually exclusive stubs, and while a buy stub is shown, loading stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Core.Model;
using Velvotro.Exporters;
using Velvotro.Messages;
using Velvotro.Services;
using Velvotro.Sync;
using Velvotro.Utils;
using Velvotro.Virtualizing;
using Velvotro.Virtualizing.Interfaces;

namespace Velvotro.ViewModels
{
    public class IconsListViewModel : ViewModelBase
    {
        /// <summary>
        /// Set in the constructor to the repository's icon list and read by every query;
        /// GetIconsSource decides whether it is read directly or through a snapshot.
        /// </summary>
        private List<Icon> _icons = new List<Icon>();
        /// <summary>
        /// Source for the My platform, searched and ordered by GetUserIcons instead of the main
        /// list.
        /// </summary>
        private readonly List<Icon> _userIcons = new List<Icon>();
        private readonly ILicenseService _licenseService;
        private readonly ISettingsService _settingsService;
        private PlatformType _selectedPlatform = PlatformType.Any;
        private string _selectedCategory;
        private Modes _mode;
        private IIconExporter _selectedExporter;
        private string _searchFilter;
        private Color _selectedColor;
        private bool _showNothingFoundStub;
        private bool _isDefaultBrushImageVisible = true;
        private Uri _nothingFoundSearchUrl;
        private IconViewModel _similarIconSource;
        private bool _similarIconAvaliable;
        private bool _showBuyLargePngStub;
        private bool _showBuyVectorStub;
        private bool _showCollectionIsEmptyStub;
        private Collection _selectedCollection;
        /// <summary>
        /// The first CategoryChangedMessage only records platform and category without a reload,
        /// because the constructor has already started loading icons.
        /// </summary>
        private bool _skipFirstCategoryChange = true;
        /// <summary>
        /// Size of the constructor's first batch, so SystemIconsLoadedMessage can skip those icons
        /// rather than add them twice; SafeCopyIcons also rewrites it whenever GetIconsSource falls
        /// back to a snapshot.
        /// </summary>
        private int FirstLoadCount = 0;

        /// <summary>
        /// While the index is still loading or a sync is running, the list may still change, so a
        /// snapshot is returned; otherwise queries read the live list.
        /// </summary>
        private IEnumerable<Icon> GetIconsSource()
        {
            if (App.IndexLoadTask.IsCompleted == false || SyncManager.IsRunning)
            {
                return SafeCopyIcons();
            }

            return _icons;
        }

        /// <summary>
        /// The array length is the larger of the list count and maxCount, and slots beyond the
        /// list stay null and are filtered out. FirstLoadCount becomes the number of icons copied.
        /// Example: 300 icons with maxCount 1000 give 300 icons and FirstLoadCount 300, while 1500
        /// icons give 1500 and 1500.
        /// </summary>
        private IEnumerable<Icon> SafeCopyIcons(int maxCount = -1)
        {
            FirstLoadCount = _icons.Count;
            if (maxCount > 0 && maxCount > FirstLoadCount)
            {
                FirstLoadCount = maxCount;
            }
            var firstIcons = new Icon[FirstLoadCount];
            var i = 0;
            for (; i < Math.Min(FirstLoadCount, _icons.Count); i++)
            {
                firstIcons[i] = _icons[i];
            }
            FirstLoadCount = i;

            // Where is lazy over the local array, so later enumeration reads the snapshot, not
            // _icons.
            return firstIcons.Where(x => x != null);
        }

        public bool IsCollectionMode => _mode == Modes.Collection;

        public ObservableRangeCollection<IconViewModel> Icons { get; }

        /// <summary>
        /// Setting this records the size in Static.CurrentSize and re-runs the license check, which
        /// may show a buy stub or reload the grid; value.Size is read, so null is not accepted.
        /// </summary>
        public IIconExporter SelectedExporter
        {
            get => _selectedExporter;

            set
            {
                _selectedExporter = value;
                RaisePropertyChanged(nameof(SelectedExporter));
                Static.CurrentSize = value.Size;
                ApplyLicenseConditions();
            }
        }

        public string SearchFilter
        {
            get => _searchFilter;

            set => SetSearchFilter(value, true);
        }

        /// <summary>
        /// An unchanged value does nothing; otherwise the nothing-found stub is hidden before the
        /// reload so an old result does not linger.
        /// </summary>
        private void SetSearchFilter(string value, bool reloadIcons)
        {
            if (_searchFilter == value)
                return;

            _searchFilter = value;
            RaisePropertyChanged(() => SearchFilter);
            ShowNothingFoundStub = false;
            if (!reloadIcons)
                return;

            // Runs on a worker thread; LoadIcons cancels any query still running from the previous
            // keystroke.
            Task.Run(() =>
            {
                LoadIcons();
            });
        }

        public RelayCommand ClearSearchTextCommand { get; }

        /// <summary>
        /// Cell size for the grid, raised after every reset load. Office depends on the exporter's
        /// SizeIndex: 0 gives 32, 1 gives 46, anything else 56. Platforms not listed get 44.
        /// </summary>
        public Size IconsContainerSize
        {
            get
            {
                switch (_selectedPlatform)
                {
                    case PlatformType.Any:
                    case PlatformType.IOS:
                    case PlatformType.Color:
                    case PlatformType.Ultraviolet:
                    case PlatformType.DottyDots:
                    case PlatformType.Clouds:
                    case PlatformType.Bubbles:
                    case PlatformType.Plasticine:
                        return new Size(56, 56);
                    case PlatformType.Windows10:
                    case PlatformType.Nolan:
                    case PlatformType.Dusk:
                    case PlatformType.Wired:
                        return new Size(48, 48);
                    case PlatformType.Glyphs:
                        return new Size(46, 46);
                    case PlatformType.Android_L:
                    case PlatformType.Android:
                    case PlatformType.MaterialOutlined:
                    case PlatformType.MaterialRounded:
                    case PlatformType.MaterialTwoTone:
                    case PlatformType.MaterialSharp:
                        return new Size(40, 40);
                    case PlatformType.Iem:
                        return new Size(32, 32);
                    case PlatformType.Office:
                        switch (SelectedExporter.SizeIndex)
                        {
                            case 0:
                                return new Size(32, 32);
                            case 1:
                                return new Size(46, 46);
                            default:
                                return new Size(56, 56);
                        }
                    default:
                        return new Size(44, 44);
                }
            }
        }

        /// <summary>
        /// Static.CurrentColor is written even when the color is unchanged. Otherwise icons are
        /// recolored, the theme is rechecked, then bindings are notified, the color is saved to
        /// settings, and ColorChangedMessage is sent last.
        /// </summary>
        public Color SelectedColor
        {
            get => _selectedColor;

            set
            {
                Static.CurrentColor = value;
                if (_selectedColor == value)
                    return;

                _selectedColor = value;
                IsDefaultBrushImageVisible = false;
                UpdateIconsColor(_selectedColor);
                UpdateIconBackgroundBrush(_selectedColor);
                Static.CurrentColor = value;
                var msg = new ColorChangedMessage(value);
                RaisePropertyChanged(nameof(SelectedColor));
                RaisePropertyChanged(() => SelectedBrush);
                _settingsService.LastChoosenColor = _selectedColor.ToString();
                _settingsService.Save();
                Messenger.Default.Send(msg);
            }
        }

        /// <summary>
        /// A new brush is created on every read, built from the current SelectedColor.
        /// </summary>
        public Brush SelectedBrush => new SolidColorBrush(SelectedColor);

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

        public Uri NothingFoundSearchUrl
        {
            get => _nothingFoundSearchUrl;
            set
            {
                _nothingFoundSearchUrl = value;
                RaisePropertyChanged(nameof(NothingFoundSearchUrl));
            }
        }

        public IconViewModel SimilarIconSource
        {
            get => _similarIconSource;
            set
            {
                _similarIconSource = value;
                RaisePropertyChanged(nameof(SimilarIconSource));
            }
        }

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
        /// The three stub flags are mutually exclusive: setting one to true clears the other two.
        /// Recursion stops because a flag that is already false returns early, and clearing one
        /// never sets another.
        /// </summary>
        public bool ShowBuyLargePngStub
        {
            get => _showBuyLargePngStub;
            set
            {
                if (_showBuyLargePngStub == value)
                    return;

                _showBuyLargePngStub = value;
                if (value)
                {
                    ShowBuyVectorStub = false;
                    ShowCollectionIsEmptyStub = false;
                }

                RaisePropertyChanged(nameof(ShowBuyLargePngStub));
            }
        }

        /// <summary>
        /// Same exclusivity rule as ShowBuyLargePngStub.
        /// </summary>
        public bool ShowBuyVectorStub
        {
            get => _showBuyVectorStub;
            set
            {
                if (_showBuyVectorStub == value)
                    return;

                _showBuyVectorStub = value;
                if (value)
                {
                    ShowBuyLargePngStub = false;
                    ShowCollectionIsEmptyStub = false;
                }

                RaisePropertyChanged(nameof(ShowBuyVectorStub));
            }
        }

        /// <summary>
        /// Same exclusivity rule; the collection-empty stub is set when an empty collection is
        /// selected.
        /// </summary>
        public bool ShowCollectionIsEmptyStub
        {
            get => _showCollectionIsEmptyStub;
            set
            {
                if (_showCollectionIsEmptyStub == value)
                    return;

                _showCollectionIsEmptyStub = value;
                if (value)
                {
                    ShowBuyVectorStub = false;
                    ShowBuyLargePngStub = false;
                }

                RaisePropertyChanged(nameof(ShowCollectionIsEmptyStub));
            }
        }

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
        /// Services are resolved first because TryRestoreCurrentColor reads settings. Icons must
        /// exist before the first LoadIcons call. The default exporter is PNG at 50 with size index
        /// 1.
        /// </summary>
        public IconsListViewModel()
        {
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            ClearSearchTextCommand = new RelayCommand(() => { SearchFilter = null; }, false);
            TryRestoreCurrentColor();
            _selectedExporter = new PngExporter(50, SizeUnits.PlatformDependent) {SizeIndex = 1};
            Icons = new ObservableRangeCollection<IconViewModel>();
            UploadSvgCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(OnUploadSvg);
            _icons = IconsService.Repo._data.Icons;

            // The first batch holds at most 1000 icons, so the grid fills before the full list is
            // known; the rest arrives with SystemIconsLoadedMessage.
            var iconsSource = SafeCopyIcons(1000);
            if (iconsSource.Any(x => x == null))
            {
                FirstLoadCount = 0;
            }
            else
            {
                // reset is false so nothing is cleared, and the batch is appended.
                LoadIcons(iconsSource, false);
            }

            Messenger.Default.Register<SystemIconsLoadedMessage>(this, msg =>
            {
                // Office icons count as 4 each and all others as 1; for example, 10 Office and 90
                // other icons give 130.
                AppCore.IconsCount = _icons.Sum(x => x.Platform == PlatformType.Office ? 4 : 1);
                // Appends everything after the first batch without clearing the grid.
                LoadIcons(_icons.Skip(FirstLoadCount), false);
            });
            // This is the first of two handlers for CategoryChangedMessage. This one stores
            // platform and category and reloads on a worker thread; CategoryChanged below resets
            // the mode and rechecks the license on the UI thread.
            Messenger.Default.Register<CategoryChangedMessage>(this, msg =>
            {
                _selectedPlatform = msg.SelectedPlatform;
                _selectedCategory = msg.SelectedCategory;
                if (_skipFirstCategoryChange)
                {
                    _skipFirstCategoryChange = false;
                    return;
                }

                Task.Run(() => LoadIcons());
            });
            // License results can arrive off the UI thread, and the check changes bound stub
            // flags, so it is marshalled through DispatcherHelper.
            Messenger.Default.Register<LicenseAppliedMessage>(this, msg =>
            {
#pragma warning disable 4014
                DispatcherHelper.RunAsync(ApplyLicenseConditions);
#pragma warning restore 4014
            });
            Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, msg =>
            {
#pragma warning disable 4014
                DispatcherHelper.RunAsync(ApplyLicenseConditions);
#pragma warning restore 4014
            });
            Messenger.Default.Register<CollectionSelectedMessage>(this, CollectionSelected);
            Messenger.Default.Register<CategoryChangedMessage>(this, CategoryChanged);
            Messenger.Default.Register<ExportChangedMessage>(this, ExporterChanged);
            Messenger.Default.Register<NeedToSwitchOfficeSize>(this, OfficeSizeChanged);
        }

        /// <summary>
        /// Parses the saved color string with ColorConverter; an empty value or a parse failure
        /// falls back to grey (91, 91, 91). Writing the backing field directly avoids the setter's
        /// save and message. A restored color also hides the default brush image and may switch the
        /// theme.
        /// </summary>
        private void TryRestoreCurrentColor()
        {
            try
            {
                var settingColor = _settingsService.LastChoosenColor;
                var color = string.IsNullOrEmpty(settingColor) ? null : (object) ColorConverter.ConvertFromString(settingColor);
                if (color != null)
                {
                    Static.CurrentColor = _selectedColor = (Color) color;
                    IsDefaultBrushImageVisible = false;
                    UpdateIconBackgroundBrush(_selectedColor);
                }
                else
                {
                    Static.CurrentColor = _selectedColor = Color.FromRgb(91, 91, 91);
                }
            }
            catch
            {
                Static.CurrentColor = _selectedColor = Color.FromRgb(91, 91, 91);
            }
        }

        /// <summary>
        /// Only broadcasts RequestUploadSvgMessage; this view model does no upload itself.
        /// </summary>
        private void OnUploadSvg()
        {
            var msg = new RequestUploadSvgMessage();
            Messenger.Default.Send(msg);
        }

        /// <summary>
        /// Rebuilds the grid from the icons already shown, using the new Office size index. ToArray
        /// is needed because LoadIcons clears Icons before enumerating, and a lazy query would then
        /// see an empty collection.
        /// </summary>
        private void OfficeSizeChanged(NeedToSwitchOfficeSize message)
        {
            SelectedExporter.SizeIndex = message.SizeIndex;
            LoadIcons(Icons.Select(i => i.GetIcon()).ToArray());
        }

        private void ExporterChanged(ExportChangedMessage message)
        {
            SetExporter(message);
            ApplyLicenseConditions();
        }

        /// <summary>
        /// Expects at least one size, since element 0 is indexed. The unit comes only from the
        /// first size's IsAbstract flag, and any unlisted format throws ArgumentException.
        /// Assigning through the SelectedExporter property also runs its license check.
        /// </summary>
        private void SetExporter(ExportChangedMessage message)
        {
            var sizes = message.Sizes.Select(s => s.Size).ToArray();
            var firstSize = sizes[0];
            var sizeUnit = message.Sizes[0].IsAbstract
                ? SizeUnits.CommonForPlatform
                : SizeUnits.PlatformDependent;
            switch (message.Format)
            {
                case FormatType.Png:
                    SelectedExporter = BaseExporter.Create<PngExporter>(sizes, sizeUnit);
                    break;
                case FormatType.Svg:
                    SelectedExporter = BaseExporter.Create<SvgExporter>(sizes, sizeUnit);
                    break;
                case FormatType.Pdf:
                    SelectedExporter = BaseExporter.Create<PdfExporter>(sizes, sizeUnit);
                    break;
                case FormatType.Eps:
                    SelectedExporter = BaseExporter.Create<EpsExporter>(sizes, sizeUnit);
                    break;
                case FormatType.Xaml:
                    SelectedExporter = BaseExporter.Create<XamlExporter>(sizes, sizeUnit);
                    break;
                case FormatType.Ico:
                    SelectedExporter = BaseExporter.Create<IcoExporter>(sizes, sizeUnit);
                    break;
                default:
                    throw new ArgumentException("Unknown format of export: " + message.Format);
            }
        }

        /// <summary>
        /// LoadIcons resets the grid; SimilarIconAvaliable stays true until the next parameterless
        /// LoadIcons query clears it.
        /// </summary>
        public void FindSimilarIcons(IconViewModel iconViewModel, Icon icon)
        {
            var iconsSource = GetSimilarIcons(icon);
            SimilarIconSource = iconViewModel;
            SimilarIconAvaliable = true;
            LoadIcons(iconsSource);
        }

        /// <summary>
        /// An icon matches if its name contains the source name, the source name contains its name,
        /// or any of its tags contains the source name. These are ordinal, case-sensitive checks:
        /// for the source name "arrow", both "arrow up" and "row" match. GroupBy on Id keeps the
        /// first icon for each id.
        /// </summary>
        private IEnumerable<Icon> GetSimilarIcons(Icon source)
        {
            if (source?.Name == null)
                return new Icon[] { };

            return GetIconsSource()
                .Where(i => i.Name.Contains(source.Name) || source.Name.Contains(i.Name) ||
                    i.Tags != null && i.Tags.Any(t => t.Contains(source.Name)))
                .GroupBy(i => i.Id)
                .Select(g => g.First());
        }

        /// <summary>
        /// Returns a lazy query that runs later, in the enumerating LoadIcons. The My platform goes
        /// straight to user icons; any other platform filters, orders by category, then ranks by
        /// search text.
        /// </summary>
        private IEnumerable<Icon> GetIcons(PlatformType platform, string category, string searchText,
            CancellationToken token)
        {
            IEnumerable<Icon> icons = GetIconsSource();

            if (platform == PlatformType.My)
            {
                return GetUserIcons(searchText);
            }

            if (platform != PlatformType.Any)
            {
                icons = icons.Where(x => x.Platform == platform);
            }

            // An empty category or "all" (any case) orders by popularity, "new" by creation date,
            // and "randomized" randomly. Any other value keeps only icons whose category equals
            // it, ignoring case, ordered by popularity.
            if (string.IsNullOrEmpty(category) || string.Compare(category, "all", StringComparison.OrdinalIgnoreCase) == 0)
                icons = icons.OrderByDescending(x => x.Popularity);
            else if (string.Compare(category, "new", StringComparison.OrdinalIgnoreCase) == 0)
                icons = icons.OrderByDescending(x => x.CreatedDate);
            else if (string.Compare(category, "randomized", StringComparison.OrdinalIgnoreCase) == 0)
                icons = icons.OrderBy(x => Guid.NewGuid());
            else
                icons = icons.Where(x => x.Category.Equals(category, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.Popularity);

            if (token.IsCancellationRequested)
            {
                return new Icon[] { };
            }

            if (!string.IsNullOrEmpty(searchText))
            {
                icons = SearchByText(searchText, icons, token);
                if (token.IsCancellationRequested)
                {
                    return new Icon[] { };
                }

                // Any() runs the ranking. If nothing scores, the whole search text is looked up in
                // the alias table, for example "?" becomes "question guess help".
                if (!icons.Any())
                {
                    return FindIconsByAlias(platform, category, searchText, token);
                }
            }

            return icons;
        }

        /// <summary>
        /// Words are split on single spaces after trimming and lowercasing, and each icon's rating
        /// is the sum over all words. Icons scoring 0 are dropped. OrderByDescending is stable, so
        /// icons with equal ratings keep the category order set by GetIcons.
        /// </summary>
        private IEnumerable<Icon> SearchByText(string searchText, IEnumerable<Icon> icons, CancellationToken token)
        {
            var searchWords = searchText
                .Trim()
                .ToLowerInvariant()
                .Split(' ')
                .Select(x => new SearchWordContainer(x))
                .ToArray();
            return icons
                .Select(x => new IconWithRating(searchWords.Sum(word => GetIconSearchRating(x, word, token)), x))
                .Where(x => x.Rating > 0)
                .OrderByDescending(i => i.Rating)
                .Select(i => i.Icon);
        }

        /// <summary>
        /// Pairs an icon with its summed search rating, so the ranking can sort and then unwrap the
        /// icons.
        /// </summary>
        public struct IconWithRating
        {
            public int Rating { get; }

            public Icon Icon { get; }

            public IconWithRating(int rating, Icon icon)
            {
                Rating = rating;
                Icon = icon;
            }
        }

        /// <summary>
        /// The key is the untrimmed search text and must match exactly. Recursion goes one level at
        /// most, since no alias value is itself a key.
        /// </summary>
        private IEnumerable<Icon> FindIconsByAlias(PlatformType platform, string category, string searchText,
            CancellationToken token)
        {
            if (!_aliases.ContainsKey(searchText))
                return new Icon[] { };

            return GetIcons(platform, category, _aliases[searchText], token);
        }

        /// <summary>
        /// Calculates icon name rating to given search word
        /// </summary>
        private int GetIconSearchRating(Icon icon, SearchWordContainer word, CancellationToken token)
        {
            // Name tiers: exact match 10000; whole word at the start, end or middle 5000; name or
            // an inner word starting with the word 500 plus popularity; substring 300. For
            // "arrow": "arrow" scores 10000, "arrow up" 5000, "arrows" 500 plus popularity, and
            // "narrow" 300. A cancelled token scores 0, so a superseded search yields no icons.
            var rating = 0;
            if (icon.Name == null || token.IsCancellationRequested)
                return rating;

            if (icon.Name.Equals(word.Word, StringComparison.OrdinalIgnoreCase))
            {
                rating += 10000;
            }
            else if (icon.Name.StartsWith(word.WordWithSpaceAfter, StringComparison.OrdinalIgnoreCase) ||
                     icon.Name.EndsWith(word.WordWithSpaceBefore, StringComparison.OrdinalIgnoreCase) ||
                     icon.Name.IndexOf(word.WordWithTwoSpaces, StringComparison.OrdinalIgnoreCase) != -1)
            {
                rating += 5000;
            }
            else if (icon.Name.StartsWith(word.Word, StringComparison.OrdinalIgnoreCase) ||
                     icon.Name.IndexOf(word.WordWithSpaceBefore, StringComparison.OrdinalIgnoreCase) != -1)
            {
                rating += 500;
                // Linear search of up to 2000 cached names; only icons in that list get the
                // popularity bonus.
                var popular =
                    TopIconNamesByPopularity.FirstOrDefault(
                        np => np.Name.Equals(icon.Name, StringComparison.OrdinalIgnoreCase));
                if (popular != null)
                {
                    rating += popular.Popularity;
                }
            }
            else if (icon.Name.IndexOf(word.Word, StringComparison.OrdinalIgnoreCase) != -1)
            {
                rating += 300;
            }

            // A whole-word match or better is final, and tags are not checked.
            if (rating >= 5000)
            {
                return rating;
            }

            // Tag tiers add 1000 for an exact tag, 50 for a tag prefix and 30 for a substring;
            // only the best tier counts, however many tags match.
            if (icon.Tags != null)
            {
                if (icon.Tags.Any(x => x.Equals(word.Word, StringComparison.OrdinalIgnoreCase)))
                {
                    rating += 1000;
                }
                else if (icon.Tags.Any(x => x.StartsWith(word.Word, StringComparison.OrdinalIgnoreCase)))
                {
                    rating += 50;
                }
                else if (icon.Tags.Any(x => x.IndexOf(word.Word, StringComparison.OrdinalIgnoreCase) != -1))
                {
                    rating += 30;
                }
            }

            return rating;
        }

        /// <summary>
        /// Keys are matched against the full search text; the value replaces it as the new search
        /// text in a second GetIcons pass.
        /// </summary>
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>()
        {
            {"?", "question guess help"},
            {"!", "exclamation mark"},
            {"\"", "quotation mark"},
            {"#", "number sign"},
            {"$", "dollar sign"},
            {"%", "percent piece part fraction"},
            {"&", "ampersand and"},
            {"'", "apostrophe"},
            {"(", "left parenthesis smile"},
            {")", "right parenthesis smile"},
            {"*", "asterisk"},
            {"+", "plus add increase"},
            {",", "comma"},
            {"-", "minus subtract decrease"},
            {".", "dot"},
            {"/", "slash"},
            {":", "colon smile"},
            {";", "semicolon"},
            {"<", "less than"},
            {"=", "equals sign"},
            {">", "greater"},
            {"@", "email post gmail yahoo"},
            {"[", "bracket"},
            {"\\", "backslash"},
            {"]", "bracket"},
            {"^", "caret"},
            {"_", "underscore"},
            {":)", "happy smile face"},
            {":-)", "happy smile face"},
            {":D", "smile LOL"},
            {"XD", "smile LOL"},
            {":(", "smile"},
            {":-(", "smile"},
        };

        /// <summary>
        /// Builds the space-padded variants once per word, so whole-word checks need no string
        /// building per icon; for example "cat" gives "cat ", " cat" and " cat ".
        /// </summary>
        private class SearchWordContainer
        {
            public string Word { get; }
            public string WordWithSpaceBefore { get; }
            public string WordWithSpaceAfter { get; }
            public string WordWithTwoSpaces { get; }

            public SearchWordContainer(string word)
            {
                Word = word;
                WordWithSpaceAfter = word + " ";
                WordWithSpaceBefore = " " + word;
                WordWithTwoSpaces = " " + word + " ";
            }
        }

        private LowerNameWithPopularity[] _TopIconNamesByPopularity;

        /// <summary>
        /// Built once, on first read, from the icons shown at that moment, then cached; later
        /// changes to Icons do not refresh it. Sorting by popularity before GroupBy keeps the most
        /// popular icon for each name, and only the top 2000 names are kept.
        /// </summary>
        public LowerNameWithPopularity[] TopIconNamesByPopularity
        {
            get
            {
                return _TopIconNamesByPopularity ??
                       (_TopIconNamesByPopularity = Icons.ToArray()
                               .Select(i => i.GetIcon())
                               .OrderByDescending(i => i.Popularity)
                               .GroupBy(i => i.Name)
                               .Select(g => new LowerNameWithPopularity(g.First()))
                               .Take(2000)
                               .ToArray());
            }
        }

        /// <summary>
        /// Without search text, the newest icons come first. Otherwise the same per-word rating is
        /// used, with no cancellation and no alias fallback.
        /// </summary>
        private IEnumerable<Icon> GetUserIcons(string searchText)
        {
            var iconsSource = _userIcons;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return iconsSource.OrderByDescending(x => x.CreatedDate);
            }

            var words = searchText
                .Trim()
                .ToLowerInvariant()
                .Split(' ')
                .Select(x => new SearchWordContainer(x))
                .ToArray();

            return iconsSource
                .Select(icon =>
                    new
                    {
                        Rating = words.Sum(word => GetIconSearchRating(icon, word, CancellationToken.None)), Icon = icon
                    })
                .Where(icon => icon.Rating > 0)
                .OrderByDescending(icon => icon.Rating)
                .Select(icon => icon.Icon);
        }

        /// <summary>
        /// Shared by all parameterless LoadIcons calls; each new call cancels the previous token,
        /// so only the latest query fills the grid.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Builds the query from the current platform, category and search text, and hands it to
        /// the loader unless a newer call has cancelled it in the meantime.
        /// </summary>
        private void LoadIcons()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            var icons = GetIcons(_selectedPlatform, _selectedCategory, _searchFilter, token);
            // A normal query leaves similar-icons mode.
            SimilarIconAvaliable = false;

            if (!token.IsCancellationRequested)
            {
                LoadIcons(icons);
            }
        }

        /// <summary>
        /// async void: callers do not wait for it. A visible buy stub blocks loading. With reset,
        /// the grid is cleared on the UI thread, and that clear is awaited before new items are
        /// built. The lazy query is enumerated here, on the caller's thread.
        /// </summary>
        private async void LoadIcons(IEnumerable<Icon> icons, bool reset = true)
        {
            if (ShowBuyLargePngStub || ShowBuyVectorStub)
            {
                return;
            }

            if (reset)
            {
                await ClearIcons();
#pragma warning disable 4014
                DispatcherHelper.RunAsync(() => RaisePropertyChanged(nameof(IconsContainerSize)));
#pragma warning restore 4014
            }

            // Captured once, so every icon in this pass is checked against the same exporter type
            // and size.
            var exporter = SelectedExporter;
            var array = new List<IconViewModel>();
            foreach (var icon in icons)
            {
                // Checked for each icon, so a license change during a long load stops it and
                // empties the grid.
                if (ShowBuyLargePngStub || ShowBuyVectorStub)
                {
                    ClearIcons();
                    return;
                }

                // Guards sources not already filtered by platform, such as collections, similar
                // icons and Office size reloads.
                if (_selectedPlatform != PlatformType.Any && icon.Platform != _selectedPlatform)
                    continue;

                if (icon.Name.StartsWith("penis", StringComparison.OrdinalIgnoreCase))
                    continue;

                var isExportable = _licenseService.IsIconExportable(icon, exporter.Type, exporter.Size);
                // Office icons take the exporter's current size index before their view model is
                // built.
                if (icon.Platform == PlatformType.Office)
                {
                    icon.SwitchSize(SelectedExporter.SizeIndex);
                }

                var iconViewModel = new IconViewModel(this, icon, isExportable, IsCollectionMode);
                array.Add(iconViewModel);
            }

            // Image sources are created now only for the first 200 view models, in reverse order;
            // the rest are not prepared here.
            foreach (var iconViewModel in array.Take(200).Reverse())
            {
                iconViewModel.CreateImageSource();
            }

            if (array.Count > 0)
            {
#pragma warning disable 4014
                // All items are added in one AddRange call on the UI thread rather than one at a
                // time.
                DispatcherHelper.RunAsync(() => Icons.AddRange(array));
#pragma warning restore 4014   
            }

            if (!string.IsNullOrWhiteSpace(SearchFilter))
            {
                //it means, that we are loading search results
#pragma warning disable 4014
                DispatcherHelper.RunAsync(() =>
                {
                    // Queued after the AddRange above, so the count includes the icons just added.
                    ShowNothingFoundStub = Icons.Count == 0;
                    if (ShowNothingFoundStub)
                    {
                        NothingFoundSearchUrl =
                            new Uri("https://velvotro.com/web-app/for/all/" + Uri.EscapeDataString(SearchFilter));
                    }
                });
#pragma warning restore 4014
            }
        }

        /// <summary>
        /// Copies the items under a lock, releases each item's data off the UI thread, then clears
        /// the collection and raises OnClear on the UI thread. The returned task completes when
        /// that UI work is done.
        /// </summary>
        private Task ClearIcons()
        {
            try
            {
                IconViewModel[] items;
                lock (Icons)
                {
                    items = Icons.ToArray();
                }

                foreach (var iconViewModel in items)
                {
                    iconViewModel.ClearIconData();
                }
            }
            catch (ArgumentException)
            {
                //Nevermind - we can just pass any icon here.
            }

            return DispatcherHelper.RunAsync(() =>
            {
                Icons.Clear();
                OnClear?.Invoke(null, null);
            }).Task;
        }

        /// <summary>
        /// Raised after each clear, with null sender and null arguments.
        /// </summary>
        public event EventHandler OnClear;

        /// <summary>
        /// Asks each loaded view model to refresh its color; the argument is not read.
        /// </summary>
        private void UpdateIconsColor(Color color)
        {
            var icons = Icons;
            if (icons == null)
                return;

            foreach (var icon in icons)
                icon.UpdateColor();
        }

        /// <summary>
        /// Perceived brightness uses weights 299, 587 and 114 with integer division, and 200 or
        /// above switches to dark mode. For example, white gives 255, which is dark; yellow (255,
        /// 255, 0) gives 225, which is dark; grey 91 gives 91, which is light. The theme is written
        /// only when it changes.
        /// </summary>
        private void UpdateIconBackgroundBrush(Color color)
        {
            var r = color.R;
            int g = color.G;
            int b = color.B;
            var brightness = (r * 299 + g * 587 + b * 114) / 1000;
            var darkMode = ThemeManager.DarkMode;
            var setDarkMode = brightness >= 200;
            if (darkMode == setDarkMode)
                return;

            ThemeManager.DarkMode = setDarkMode;
        }

        /// <summary>
        /// The My platform is skipped entirely, and in collection mode only per-icon flags change.
        /// Otherwise an allowed exporter or a free category hides the stubs, reloading only if a
        /// stub was covering the grid. A disallowed exporter empties the grid and shows the stub
        /// for its format; other formats leave the stubs as they are.
        /// </summary>
        private void ApplyLicenseConditions()
        {
            if (_selectedPlatform == PlatformType.My)
            {
                return;
            }

            if (_mode == Modes.Collection)
            {
                ApplyLicenseConditionsForCollections();
                return;
            }

            var exporter = SelectedExporter;
            if (_licenseService.CanUseExportType(exporter.Type, exporter.Size) ||
                AppCore.IsFreeCategory(_selectedCategory))
            {
                var needToReload = ShowBuyLargePngStub || ShowBuyVectorStub;
                ShowBuyLargePngStub = ShowBuyVectorStub = false;
                if (needToReload)
                {
                    //it should reload only the case when image is covered by trial stubs
                    LoadIcons();
                }
            }
            else
            {
                ClearIcons();
                ShowNothingFoundStub = false;
                switch (exporter.Type)
                {
                    case FormatType.Png:
                    case FormatType.Ico:
                        ShowBuyVectorStub = false;
                        ShowBuyLargePngStub = true;
                        break;
                    case FormatType.Svg:
                    case FormatType.Eps:
                    case FormatType.Pdf:
                    case FormatType.Xaml:
                        ShowBuyLargePngStub = false;
                        ShowBuyVectorStub = true;
                        break;
                }
            }

            Static.CurrentPlatform = _selectedPlatform;
        }

        /// <summary>
        /// Collection mode never shows buy stubs. Instead, each loaded icon is re-marked as
        /// exportable or not for the current exporter.
        /// </summary>
        private void ApplyLicenseConditionsForCollections()
        {
            ShowBuyVectorStub = false;
            ShowBuyLargePngStub = false;
            foreach (var icon in Icons)
            {
                icon.IsExportable = _licenseService.IsIconExportable(
                    icon.GetIcon(),
                    SelectedExporter.Type,
                    SelectedExporter.Size);
                icon.IsCollectionMode = IsCollectionMode;
            }
        }

        /// <summary>
        /// Marshals the mode reset and license check onto the UI thread, where the stub flags are
        /// bound.
        /// </summary>
        private void CategoryChanged(CategoryChangedMessage message)
        {
#pragma warning disable 4014
            DispatcherHelper.RunAsync(() => { OnCategoryChanged(message); });
#pragma warning restore 4014
        }

        /// <summary>
        /// A category change always leaves collection mode. The backing field is cleared directly,
        /// so no SelectedCollection change is raised.
        /// </summary>
        private void OnCategoryChanged(CategoryChangedMessage message)
        {
            _mode = Modes.Primary;
            _selectedCollection = null;
            ApplyLicenseConditions();
        }

        /// <summary>
        /// A null collection returns to normal browsing with platform Any and reloads on a worker
        /// thread.
        /// </summary>
        private void CollectionSelected(CollectionSelectedMessage message)
        {
            if (message.Collection == null)
            {
                //It means that we want to leave collection mode.
                ShowCollectionIsEmptyStub = false;
                _mode = Modes.Primary;
                _selectedCollection = null;
                _selectedPlatform = PlatformType.Any;
                Task.Run(() => LoadIcons());
                return;
            }

            OnIconsCollectionSetSelected(message);
        }

        /// <summary>
        /// Enters collection mode with platform Any. An empty collection shows its stub and empties
        /// the grid. Otherwise the load starts on a worker thread, and ApplyLicenseConditions runs
        /// without waiting for it.
        /// </summary>
        private void OnIconsCollectionSetSelected(CollectionSelectedMessage message)
        {
            _mode = Modes.Collection;
            _selectedCollection = message.Collection;
            _selectedPlatform = PlatformType.Any;
            ShowCollectionIsEmptyStub = message.Collection.Icons.Count == 0;
            if (message.Collection.Icons.Count == 0)
            {
                ClearIcons();
                return;
            }

            Task.Run(() => LoadIcons(message.Collection.Icons));
            ApplyLicenseConditions();
        }

        /// <summary>
        /// Primary browses by platform and category; Collection shows the icons of the selected
        /// collection.
        /// </summary>
        public enum Modes
        {
            Primary,
            Collection
        }

        /// <summary>
        /// Holds an icon's name as given and its popularity converted to int by an explicit cast;
        /// these entries supply the popularity bonus in search ratings.
        /// </summary>
        public class LowerNameWithPopularity
        {
            public string Name { get; }
            public int Popularity { get; }

            public LowerNameWithPopularity(Icon icon)
            {
                Name = icon.Name;
                Popularity = (int) icon.Popularity;
            }
        }
    }
}
