/*
 * Contract for an exporter bound to one FormatType that reports its file extension, MIME type and
 * size, writes an icon in a given colour to a file, and returns SVG bytes.
 */
using System.Windows.Media;
using Velvotro.Core.Enums;
using Velvotro.Icons.Common.Enums;
using Velvotro.Icons.Common.Model;

namespace Velvotro.Core.Interfaces
{
	public interface IIconExporter
	{
		FormatType Type { get; }
		string FileExtension { get; }
		string MimeType { get; }
		int Size { get; }
		int SizeIndex { get; set; }

		bool ExportIcon(Icon icon, Color color, string? exportPath = null);
		byte[] GetIconSvgData(Icon icon, Color color, int size);
		int GetPlatformSize(IconStyleType platform);
	}
}
