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
		Xaml
	}
}
