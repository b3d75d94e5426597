/*
 * Holds a color together with the current theme default. UpdateColor moves the value to a new
 * default only while it still equals the old one, so a color the user picked survives a theme
 * change.
 */
using System;
using SkiaSharp;

namespace NewElrevo.ViewModels;

public sealed class ColorInspector : WorkspaceInspectorItem<SKColor>
{
    public SKColor DefaultColor { get; private set; }

    public ColorInspector(string name, SKColor value, Action<SKColor> valueChangedAction) : base(name, value, valueChangedAction)
    {
        DefaultColor = SKColor.Empty;
    }

    public void UpdateColor(SKColor themeColor)
    {
        // DefaultColor starts as Empty, so a value that is Empty is replaced by the first theme
        // color.
        if (Value == DefaultColor)
            Value = themeColor;

        DefaultColor = themeColor;
    }
}
