/*
 * Adds no members to ExportInfo; only its type tells it apart.
 */
using NewElrevo.Export;
using NewElrevo.Settings;

namespace NewElrevo.ViewModels.Assets;

public class MooseExportInfo : ExportInfo
{
	public MooseExportInfo()
	{
	}
}
