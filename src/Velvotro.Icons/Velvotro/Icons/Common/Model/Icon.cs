/*
 * Models one icon for protobuf-net serialization. Id, Platform and Popularity are stored in an
 * IconIndexData; the other fields live on the Icon itself. IconIndexData and IconSearchData are
 * separate ProtoContract classes with their own field numbers. IsMulticolor combines a cached
 * override, the per-style table in IconStyleTypeExtensions and a regex scan of the SVG text.
 */
using Velvotro.Icons.Common.Enums;
using ProtoBuf;
using System;
using System.Text.RegularExpressions;

namespace Velvotro.Icons.Common.Model
{
    [Serializable, ProtoContract]
    public class Icon
    {
        /// <summary>
        /// Not a ProtoMember itself; only the three fields mirrored through Id, Platform and
        /// Popularity reach the wire.
        /// </summary>
        public IconIndexData IconIndex { get; set; } = null!;
        public IconSearchData SearchIndex { get; set; } = null!;

        /// <summary>
        /// Id, Platform and Popularity store nothing on the Icon: they read and write IconIndex, so
        /// using them while IconIndex is null throws NullReferenceException.
        /// </summary>
        [ProtoMember(1)]
        public string Id
        {
            get => IconIndex.Id;
            set => IconIndex.Id = value;
        }

        /// <summary>
        /// ProtoMember numbers are the wire field numbers; renumbering breaks reading data written
        /// under the old numbers.
        /// </summary>
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public IconStyleType Platform
        {
            get => IconIndex.Platform;
            set => IconIndex.Platform = value;
        }

        [ProtoMember(4)]
        public string Category { get; set; }
        [ProtoMember(5)]
        public string SubCategory { get; set; }
        [ProtoMember(6)]
        public string[] Tags { get; set; }
        [ProtoMember(7)]
        public DateTime CreatedDate { get; set; }

        [ProtoMember(8)]
        public int Popularity
        {
            get => IconIndex.Popularity;
            set => IconIndex.Popularity = value;
        }

        [ProtoMember(9)]
        public string? Svg { get; set; }

        [ProtoMember(10)]
        public string? SvgS { get; set; }

        /// <summary>
        /// Any non-null value counts as loaded, an empty string included.
        /// </summary>
        public bool IsSvgDataLoaded => null != Svg || null != SvgS;

        /// <summary>
        /// Bitmap and Vector are not ProtoMembers; both constructors set them to true.
        /// </summary>
        public bool Bitmap { get; set; }
        public bool Vector { get; set; }

        public Icon()
        {
            Vector = true;
            Bitmap = true;

            IconIndex = new IconIndexData();
            SearchIndex = new IconSearchData();
        }

        /// <summary>
        /// Keeps the given IconIndexData itself rather than a copy, so the Id, Platform and
        /// Popularity setters write into the caller's object; SearchIndex is not assigned here.
        /// </summary>
        public Icon(IconIndexData index)
        {
            IconIndex = index;
            Vector = true;
            Bitmap = true;
        }

        /// <summary>
        /// A shallow copy apart from IconIndex, which is copied: the clone shares the SearchIndex
        /// and Tags references with this icon.
        /// </summary>
        public Icon Clone(string newId)
        {
            var r = (Icon)MemberwiseClone();
            // This copy must be made before Id is set: otherwise newId would be written into the
            // IconIndexData still shared with the original, renaming it as well.
            r.IconIndex = new IconIndexData
            {
                Id = IconIndex.Id,
                Platform = IconIndex.Platform,
                Popularity = IconIndex.Popularity,
                CategoryNumber = IconIndex.CategoryNumber,
                SvgStart = IconIndex.SvgStart,
                SvgLength = IconIndex.SvgLength,
                SvgSLength = IconIndex.SvgSLength
            };
            r.Id = newId;
            return r;
        }

        /// <summary>
        /// Matches '#' followed by 6 to 8 hex digits anywhere in the text, with no word boundary,
        /// so "#abcdef1234" also matches.
        /// </summary>
        public static Regex IsColorRegex { get; } = new("#[A-Fa-f0-9]{6,8}", RegexOptions.Compiled);

        /// <summary>
        /// Written by the IsMulticolor getter as well as by callers, so it can hold a cached result
        /// rather than an explicit override.
        /// </summary>
        public bool? IsMulticolorForce { get; set; }

        public bool IsMulticolor
        {
            get
            {
                if (IsMulticolorForce.HasValue)
                {
                    return IsMulticolorForce.Value;
                }

                // Caches the table answer; for Any and My it stores null, so those styles repeat
                // the checks below on every read.
                IsMulticolorForce = Platform.GetIsMultiColor();
                if (IsMulticolorForce.HasValue)
                {
                    return IsMulticolorForce.Value;
                }

                // Nothing is cached here, so once Svg is loaded a later read scans it. Only Svg is
                // scanned, never SvgS.
                if (Svg == null)
                {
                    return false;
                }

                if (IsColorRegex.Match(Svg).Success)
                {
                    IsMulticolorForce = true;
                    return true;
                }

                // A miss is not cached, so every read repeats the regex scan. Example: a My icon
                // whose Svg contains "#FF0000" returns true and caches true.
                return false;
            }
        }
    }

    [Serializable, ProtoContract]
    public class IconIndexData
    {
        [ProtoMember(1)]
        public string Id { get; set; }
        [ProtoMember(2)]
        public IconStyleType Platform { get; set; }
        [ProtoMember(3)]
        public int Popularity { get; set; }
        /// <summary>
        /// A byte, so 0–255.
        /// </summary>
        [ProtoMember(4)]
        public byte CategoryNumber { get; set; }
        [ProtoMember(5)]
        public long SvgStart { get; set; }
        [ProtoMember(6)]
        public int SvgLength { get; set; }
        [ProtoMember(7)]
        public int SvgSLength { get; set; }
    }

    [Serializable, ProtoContract]
    public class IconSearchData
    {
        /// <summary>
        /// Name and Tags are ints here, where the matching Icon fields are strings.
        /// </summary>
        [ProtoMember(1)]
        public int Name { get; set; }
        [ProtoMember(2)]
        public int[] Tags { get; set; }
        [ProtoMember(3)]
        public short SubCategory { get; set; }
        [ProtoMember(4)]
        public DateTime CreatedDate { get; set; }
    }
}
