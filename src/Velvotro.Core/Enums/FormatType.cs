namespace Velvotro.Core.Enums
{
	/// <summary>
	/// Implicit values start at zero with Png, so reordering changes any stored or compared value.
	/// </summary>
	public enum FormatType
	{
		Png,
		Svg,
		Eps,
		Pdf,
		Ico,
		Xaml,
		// Targets the WPF program names but never exports to; new members stay at the end.
		Android,
		Bmp,
		Ios,
		Windows,
		// The upper-case names the WPF program uses for the same formats (IOS is its ICO).
		PNG = Png,
		SVG = Svg,
		EPS = Eps,
		PDF = Pdf,
		ICO = Ico,
		IOS = Ico,
		XAML = Xaml
	}
}
