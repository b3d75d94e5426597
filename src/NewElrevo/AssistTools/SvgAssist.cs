/*
 * Rewrites SVG markup held in an XDocument and reports on its colors. WithWidth, WithHeight and
 * WithColor change the root element or every matching element in place and return the same
 * document, so the calls can be chained. WithColor does its work through ChangeAttributesValues
 * for the stroke, fill and style attributes. It uses GetStyleAttributes and CreateStyleValue to
 * split and rebuild inline style text, then calls AddAttributesWithValues. IsMulticolor reads the
 * same attributes without changing anything.
 */
using System;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Lunacy.Maths;

namespace NewElrevo.AssistTools;

internal static class SvgAssist
{
    /// <summary>
    /// Sets or adds the root width as a pixel value, so a width of 24 gives width="24px". A
    /// document without a root is returned unchanged.
    /// </summary>
    public static XDocument WithWidth(this XDocument xDocument, double width)
    {
        var rootElementWidthAttribute = xDocument.Root?.Attribute("width");
        if (rootElementWidthAttribute != null)
            rootElementWidthAttribute.Value = $"{width}px";
        else
            xDocument.Root?.Add(new XAttribute("width", $"{width}px"));

        return xDocument;
    }

    public static XDocument WithHeight(this XDocument xDocument, double height)
    {
        var rootElementWidthAttribute = xDocument.Root?.Attribute("height");
        if (rootElementWidthAttribute != null)
            rootElementWidthAttribute.Value = $"{height}px";
        else
            xDocument.Root?.Add(new XAttribute("height", $"{height}px"));

        return xDocument;
    }

    public static XDocument WithColor(this XDocument xDocument, SKColor color)
    {
        // Stroke and fill values of "none" are kept, so unpainted shapes stay unpainted. Every
        // other non-empty value becomes the hex string.
        xDocument.ChangeAttributesValues("stroke", HexColor.ToHex(color),
            value => value != "none");
        xDocument.ChangeAttributesValues("fill", HexColor.ToHex(color),
            value => value != "none");
        // Every non-empty style is rebuilt. For example, "fill:red;stroke:none;opacity:0.5" gets
        // the hex string for fill, keeps stroke as none and leaves opacity unchanged. Entries that
        // do not split into exactly one name and one value are dropped by the rebuild.
        xDocument.ChangeAttributesValues("style", HexColor.ToHex(color),
            _ => true, (styleValue, colorStr) =>
            {
                var styleAttributes = GetStyleAttributes(styleValue).ToArray();

                for (var i = 0; i < styleAttributes.Length; i++)
                    if (styleAttributes[i].Item1 is "fill" or "stroke" && styleAttributes[i].Item2 != "none")
                        styleAttributes[i].Item2 = colorStr;

                return CreateStyleValue(styleAttributes);
            });
        
        // By the SVG default, elements with no fill attribute would paint black, so they receive
        // the new color as well.
        xDocument.AddAttributesWithValues("fill", HexColor.ToHex(color));

        return xDocument;
    }

    public static void ChangeAttributesValues(this XDocument xDocument, string attributeName, string attributeValue,
        Func<string, bool> predicate, Func<string, string, string> changeValueAction = null)
    {
        if (xDocument.Root == null) return;

        // ToList collects the matches before any attribute changes. Empty values and values that
        // fail the predicate are left as they are. With no changeValueAction, the whole value
        // becomes attributeValue; otherwise it becomes the action's result for the old value and
        // attributeValue.
        foreach (var xElement in xDocument.Root.XPathSelectElements($"//*[@{attributeName}]").ToList())
        {
            var xAttribute = xElement.Attribute(attributeName);

            if (!string.IsNullOrEmpty(xAttribute?.Value) && predicate(xAttribute.Value))
                xAttribute.SetValue(changeValueAction?.Invoke(xAttribute.Value, attributeValue) ?? attributeValue);
        }
    }

    /// <summary>
    /// Adds the attribute with the given value to every element lacking it, except the first one found
    /// </summary>
    /// <param name="xDocument">svg</param>
    /// <param name="attributeName">name</param>
    /// <param name="attributeValue">value</param>
    public static void AddAttributesWithValues(this XDocument xDocument, string attributeName, string attributeValue)
    {
        if (xDocument.Root == null) return;

        // The path starts at the document, so when the root lacks the attribute it is the first
        // match and is the element that gets skipped.
        foreach (var xElement in xDocument.Root.XPathSelectElements($"//*[not(@{attributeName})]").Skip(1).ToList())
            xElement.Add(new XAttribute(attributeName, attributeValue));
    }
    
    public static bool IsMulticolor(this XDocument xDocument)
    {
        if (xDocument.Root == null) return true;

        // Black, written either way, is treated as the default color and does not count.
        var defaultColors = new[] { "#000000", "black" };

        var colorsStyleAttributes = xDocument.Root.XPathSelectElements("//*[@style]")
            .Select(p => p.Attribute("style"))
            .SelectMany(p => GetStyleAttributes(p.Value))
            .Where(p => p.Item1 is "fill" or "stroke" && !defaultColors.Contains(p.Item2));

        var fillAttributes = xDocument.Root.XPathSelectElements("//*[@fill]")
            .Select(p => p.Attribute("fill"))
            .Where(p => !string.IsNullOrEmpty(p.Value) && !p.Value.Equals("none") && !p.Value.StartsWith("url(#") &&
                        !defaultColors.Contains(p.Value));

        var strokeAttributes = xDocument.Root.XPathSelectElements("//*[@stroke]")
            .Select(p => p.Attribute("stroke"))
            .Where(p => !string.IsNullOrEmpty(p.Value) && !p.Value.Equals("none") &&
                        !defaultColors.Contains(p.Value));

        var stopColorAttributes = xDocument.Root.XPathSelectElements("//*[@stop-color]")
            .Select(p => p.Attribute("stop-color"));

        // Counts the distinct color strings left after filtering. Fill references such as
        // "url(#...)" are excluded, but every stop-color value is counted whatever it is.
        var result = fillAttributes.Select(p => p.Value)
            .Concat(strokeAttributes.Select(p => p.Value))
            .Concat(stopColorAttributes.Select(p => p.Value))
            .Concat(colorsStyleAttributes.Select(p => p.Item2)).Distinct().Count();

        // Returns true when at least one countable color is found. A single red fill gives a count
        // of 1 and returns true; an all-black icon gives 0 and returns false.
        return result + 1 > 1;
    }

    private static IEnumerable<(string, string)> GetStyleAttributes(string styleValue)
    {
        // The split is literal, with no trimming, so "fill: red" yields the value " red". An entry
        // like "a:b:c" gives three parts and is skipped.
        var attributePairs = styleValue.Split(';');
        foreach (var attributePair in attributePairs)
        {
            var attribute = attributePair.Split(':');
            if (attribute.Length == 2)
                yield return (attribute[0], attribute[1]);
        }
    }

    private static string CreateStyleValue(IEnumerable<(string, string)> styleAttributes)
    {
        return string.Join(';', styleAttributes.Select(p => p.Item1 + ":" + p.Item2));
    }
}
