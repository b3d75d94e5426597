/*
 * A selectable export size built from an asset's URL dictionary, where each key names a rendition.
 * CreateMooseSizeArray yields the free-preview entry first, as a demo size. It then yields the
 * small, medium and large renditions present, in dictionary order. For a single selected asset, it
 * also yields the rendition whose key equals the high-quality media format, which
 * GetHighQualityMediaFormat supplies. WithSuffix copies a size with a label used to tell apart
 * sizes of equal dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lunacy.DTO.Photos;
using NewElrevo.Export;

namespace NewElrevo.ViewModels.Assets;

public sealed class MooseSize : AssetSize
{
	public const string FreePreview = "Free Preview";

	public static readonly string[] DataUrlArray = [
		"small",
		"medium",
		"large"
	];

	public bool ShowNameAsHeader { get; }

	public string Name { get; }

	public static MooseSize Default => new MooseSize(string.Empty, 0, 0, showNameAsHeader: false);

	public bool IsHighQuality { get; init; }

	public bool IsDemo { get; init; }

	private string? Suffix { get; init; }

	private MooseSize(string name, int width, int height, bool showNameAsHeader)
		: base(width, height)
	{
		Name = name;
		ShowNameAsHeader = showNameAsHeader;
	}

	public override string ToString()
	{
		string? amount = base.ToString();
		if (ShowNameAsHeader)
		{
			// Header mode shows the capitalised key instead of the dimensions, for example "small"
			// becomes "Small".
			amount = char.ToUpper(Name[0]) + Name.Substring(1);
		}
		return amount + ((Suffix == null) ? string.Empty : (" (" + Suffix + ")"));
	}

	public MooseSize WithSuffix(string suffix)
	{
		return new MooseSize(Name, Width, Height, ShowNameAsHeader)
		{
			IsHighQuality = IsHighQuality,
			IsDemo = IsDemo,
			Suffix = suffix
		};
	}

	public static IEnumerable<MooseSize> CreateMooseSizeArray(Dictionary<string, MoosePhotoAssetData>? urls, string qualityMediaFormat, bool manyAssetSelected)
	{
		if (urls == null)
		{
			yield break;
		}
		KeyValuePair<string, MoosePhotoAssetData> freePreview = urls.FirstOrDefault(p => p.Key == FreePreview);
		if (freePreview.Value != null)
		{
			// Dimensions are cast to int, so any fractional part is truncated.
			int width = (int)freePreview.Value.Width;
			int height = (int)freePreview.Value.Height;
			yield return new MooseSize(freePreview.Key, width, height, showNameAsHeader: true)
			{
				IsDemo = true
			};
		}
		foreach (KeyValuePair<string, MoosePhotoAssetData> kv in urls)
		{
			if (kv.Value != null)
			{
				int width = (int)kv.Value.Width;
				int height = (int)kv.Value.Height;
				// The free-preview key is not in DataUrlArray, so it is not yielded again here.
				if (DataUrlArray.Contains(kv.Key))
				{
					yield return new MooseSize(kv.Key, width, height, manyAssetSelected);
				}
				else if (!manyAssetSelected && kv.Key == qualityMediaFormat)
				{
					yield return new MooseSize(kv.Key, width, height, manyAssetSelected)
					{
						IsHighQuality = true
					};
				}
			}
		}
	}

	public static string GetHighQualityMediaFormat(Dictionary<string, MoosePhotoAssetData>? urls, string needMediaFormat)
	{
		// Returns string.Empty when urls is null or no high-quality entry has the requested
		// format; otherwise the result equals needMediaFormat.
		return urls?.Select(p => p.Value).OfType<HighQualityAssetData>().FirstOrDefault(p => p.MediaFormat == needMediaFormat)?.MediaFormat ?? string.Empty;
	}
}
