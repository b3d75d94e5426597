/*
 * Keeps a fixed-size, most-recent-first list of colors parsed from hex strings and can write it
 * back out as hex strings. The list is filled once in the constructor, and after that its size
 * only changes through the base collection's own methods.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SkiaSharp;
using Lunacy.Maths;

namespace NewElrevo.ViewModels;

public class ColorCollection : ObservableCollection<SKColor>
{
    public ColorCollection(IEnumerable<string> hexColorStrings)
    {
        Init(hexColorStrings);
    }

    /// <summary>
    /// Inserting at the front and dropping the last item keeps the count unchanged. A duplicate is
    /// rejected with false. On an empty collection the new color is removed straight away, yet the
    /// method still returns true.
    /// </summary>
    public bool AddColor(SKColor color)
    {
        if (Contains(color))
            return false;

        Insert(0, color);
        RemoveAt(Items.Count - 1);
        return true;
    }

    public IEnumerable<string> ToHexStrings()
    {
        return Items.Select(p => HexColor.ToHex(p, false, true, true));
    }

    private void Init(IEnumerable<string> hexColorStrings)
    {
        foreach (var hexColorString in hexColorStrings)
        {
            // Strings that fail to parse are skipped, so the collection can hold fewer colors than
            // strings given.
            var parsed = SKColor.TryParse(hexColorString, out var color);

            if (parsed)
            {
                Add(color);
            }
        }
    }
}
