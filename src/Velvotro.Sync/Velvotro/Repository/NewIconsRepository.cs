using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ProtoBuf;
using Velvotro.Icons.Common.Model;

namespace Velvotro.Repository
{
    /// <summary>
    /// The icon database in three files: the index (revision, categories and one IconIndexData per
    /// icon), the search index (names, tags, subcategories and dates, in the index's order) and the
    /// SVG data, where each icon's SVG and then its simplified SVG stand at its SvgStart. Icons in
    /// memory hold no SVG; it is read from the data file when asked for.
    /// </summary>
    public class NewIconsRepository : NewRepositoryBase, IDisposable
    {
        private readonly string _indexPath;
        private readonly string _searchIndexPath;
        private readonly string _dataPath;

        private FileStream _dataStream;
        private List<Icon> _icons = new List<Icon>();
        private Dictionary<string, Icon> _iconsById = new Dictionary<string, Icon>();

        /// <summary>
        /// What the index file holds; Revision and Categories are read by the program.
        /// </summary>
        public IconsIndex _data = new IconsIndex();

        public NewIconsRepository(string indexFileName, string searchIndexFileName, string dataFileName)
            : base(indexFileName, searchIndexFileName, dataFileName)
        {
            _indexPath = Files[0];
            _searchIndexPath = Files[1];
            _dataPath = Files[2];
        }

        public IReadOnlyList<Icon> Icons => _icons;

        /// <summary>
        /// Reads synchronously, so the task is done when this returns and a caller that does not
        /// wait still finds the icons; a failure is carried by the task.
        /// </summary>
        public async Task LoadIconsIndex()
        {
            lock (Lock)
            {
                var index = Read<IconsIndex>(_indexPath) ?? new IconsIndex();
                var search = Read<IconsSearchIndex>(_searchIndexPath) ?? new IconsSearchIndex();
                var icons = new List<Icon>(index.Icons.Count);
                try
                {
                    for (var i = 0; i < index.Icons.Count; i++)
                    {
                        var icon = new Icon(index.Icons[i]) { Category = index.Categories[index.Icons[i].CategoryNumber] };
                        icon.SearchIndex = i < search.Icons.Count ? search.Icons[i] : new IconSearchData { Name = -1 };
                        icon.Name = search.Word(icon.SearchIndex.Name);
                        icon.Tags = icon.SearchIndex.Tags?.Select(search.Word).ToArray() ?? Array.Empty<string>();
                        icon.SubCategory = icon.SearchIndex.SubCategory < 0 ? null : search.SubCategories[icon.SearchIndex.SubCategory];
                        icon.CreatedDate = icon.SearchIndex.CreatedDate;
                        icons.Add(icon);
                    }
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new DatabaseCorruptedException(_indexPath, e);
                }

                _data = index;
                _icons = icons;
                _iconsById = icons.ToDictionary(x => x.Id);
            }
        }

        public int GetRevision() => _data.Revision;

        /// <summary>
        /// Kept in memory and written with the index, so the revision and the icons stay in step.
        /// </summary>
        public void SetRevision(int revision) => _data.Revision = revision;

        /// <summary>
        /// The stored icon, with its SVG loaded so that it can be changed and saved; null if there
        /// is no such icon.
        /// </summary>
        public Icon GetIcon(string id)
        {
            Icon icon;
            lock (Lock)
            {
                if (!_iconsById.TryGetValue(id, out icon))
                    return null;
            }

            if (!icon.IsSvgDataLoaded)
            {
                icon.Svg = GetIconString(icon, true);
                if (icon.IconIndex.SvgSLength > 0)
                {
                    icon.SvgS = GetIconString(icon, false);
                }
            }

            return icon;
        }

        /// <summary>
        /// True gives the icon's SVG; false its simplified SVG, or the SVG if it has none.
        /// </summary>
        public string GetIconString(Icon icon, bool getVariationIfPossible)
        {
            return Encoding.UTF8.GetString(ReadSvg(icon.IconIndex, getVariationIfPossible));
        }

        public Stream GetIconStream(Icon icon, bool getVariationIfPossible)
        {
            return new MemoryStream(ReadSvg(icon.IconIndex, getVariationIfPossible));
        }

        /// <summary>
        /// Adds a new icon, or replaces the one with its Id. Its SVG goes to the data file and is
        /// dropped from memory.
        /// </summary>
        public void Add(Icon icon)
        {
            WriteSvg(icon);
            lock (Lock)
            {
                if (!_iconsById.TryGetValue(icon.Id, out var stored))
                {
                    _icons.Add(icon);
                }
                else if (stored != icon)
                {
                    _icons[_icons.IndexOf(stored)] = icon;
                }

                _iconsById[icon.Id] = icon;
                GetCategoryNumber(icon.Category);
            }
        }

        /// <summary>
        /// Stores a changed icon; an icon whose SVG is not loaded keeps the SVG it has in the file.
        /// </summary>
        public void Save(Icon icon) => Add(icon);

        public void DeleteIcon(string id)
        {
            lock (Lock)
            {
                if (_iconsById.Remove(id, out var icon))
                {
                    _icons.Remove(icon);
                }
            }
        }

        public void SaveIconsIndex()
        {
            lock (Lock)
            {
                _data.Icons = _icons.Select(icon =>
                {
                    icon.IconIndex.CategoryNumber = GetCategoryNumber(icon.Category);
                    return icon.IconIndex;
                }).ToList();
                Write(_indexPath, _data);
            }
        }

        public void SaveIconsSearchIndex()
        {
            lock (Lock)
            {
                var search = new IconsSearchIndex();
                var words = new Dictionary<string, int>();
                var subCategories = new Dictionary<string, int>();
                foreach (var icon in _icons)
                {
                    icon.SearchIndex = new IconSearchData
                    {
                        Name = Number(icon.Name, words, search.Words),
                        Tags = icon.Tags?.Select(tag => Number(tag, words, search.Words)).ToArray(),
                        SubCategory = (short)Number(icon.SubCategory, subCategories, search.SubCategories),
                        CreatedDate = icon.CreatedDate
                    };
                    search.Icons.Add(icon.SearchIndex);
                }

                Write(_searchIndexPath, search);
            }
        }

        public void Dispose()
        {
            lock (Lock)
            {
                _dataStream?.Dispose();
                _dataStream = null;
            }
        }

        protected override void Unload()
        {
            Dispose();
            _data = new IconsIndex();
            _icons = new List<Icon>();
            _iconsById = new Dictionary<string, Icon>();
        }

        private FileStream DataStream => _dataStream ??= new FileStream(_dataPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);

        private byte[] ReadSvg(IconIndexData index, bool getVariationIfPossible)
        {
            var simplified = !getVariationIfPossible && index.SvgSLength > 0;
            var start = simplified ? index.SvgStart + index.SvgLength : index.SvgStart;
            var bytes = new byte[simplified ? index.SvgSLength : index.SvgLength];
            lock (Lock)
            {
                if (start < 0 || start + bytes.Length > DataStream.Length)
                    throw new DatabaseCorruptedException(_dataPath);

                DataStream.Position = start;
                DataStream.ReadExactly(bytes);
            }

            return bytes;
        }

        private void WriteSvg(Icon icon)
        {
            if (!icon.IsSvgDataLoaded)
                return;

            var svg = Encoding.UTF8.GetBytes(icon.Svg ?? string.Empty);
            var svgS = Encoding.UTF8.GetBytes(icon.SvgS ?? string.Empty);
            lock (Lock)
            {
                icon.IconIndex.SvgStart = DataStream.Seek(0, SeekOrigin.End);
                DataStream.Write(svg);
                DataStream.Write(svgS);
                DataStream.Flush();
            }

            icon.IconIndex.SvgLength = svg.Length;
            icon.IconIndex.SvgSLength = svgS.Length;
            icon.Svg = null;
            icon.SvgS = null;
        }

        private byte GetCategoryNumber(string category)
        {
            var number = _data.Categories.IndexOf(category ?? string.Empty);
            if (number < 0)
            {
                _data.Categories.Add(category ?? string.Empty);
                number = _data.Categories.Count - 1;
            }

            return (byte)number;
        }

        /// <summary>
        /// The number of a string in a table, adding it if new; -1 for null.
        /// </summary>
        private static int Number(string text, Dictionary<string, int> numbers, List<string> table)
        {
            if (text == null)
                return -1;

            if (!numbers.TryGetValue(text, out var number))
            {
                numbers[text] = number = table.Count;
                table.Add(text);
            }

            return number;
        }
    }

    [ProtoContract]
    public class IconsIndex
    {
        [ProtoMember(1)]
        public int Revision { get; set; }
        [ProtoMember(2)]
        public List<string> Categories { get; set; } = new List<string>();
        [ProtoMember(3)]
        public List<IconIndexData> Icons { get; set; } = new List<IconIndexData>();
    }

    /// <summary>
    /// Names and tags are numbers into Words, subcategories into SubCategories; -1 is none.
    /// </summary>
    [ProtoContract]
    public class IconsSearchIndex
    {
        [ProtoMember(1)]
        public List<string> Words { get; set; } = new List<string>();
        [ProtoMember(2)]
        public List<string> SubCategories { get; set; } = new List<string>();
        [ProtoMember(3)]
        public List<IconSearchData> Icons { get; set; } = new List<IconSearchData>();

        public string Word(int number) => number < 0 ? null : Words[number];
    }
}
