/*
 * Windows versions plus Unknown; implicit values follow declaration order, putting Windows81
 * before Windows8.
 */
namespace Velvotro.Core
{
	public enum OsNames
	{
		WindowsXP,
		WindowsVista,
		Windows7,
		Windows81,
		Windows8,
		Windows10,
		Unknown,
	}
}
