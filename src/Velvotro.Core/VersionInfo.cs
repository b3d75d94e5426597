namespace Velvotro.Core
{
	/// <summary>
	/// Windows version as read from WMI; a record struct, so Equals compares the three numbers.
	/// </summary>
	public record struct VersionInfo
	{
		public int Major { get; set; }
		public int Minor { get; set; }
		public int Build { get; set; }
	}

	/// <summary>
	/// The Windows 10 releases by build number.
	/// </summary>
	public static class VersionInfos
	{
		public static readonly VersionInfo Windows10 = new() { Major = 10, Minor = 0, Build = 10240 };
		public static readonly VersionInfo Windows10_1511 = new() { Major = 10, Minor = 0, Build = 10586 };
		public static readonly VersionInfo Windows10_1607 = new() { Major = 10, Minor = 0, Build = 14393 };
		public static readonly VersionInfo Windows10_1703 = new() { Major = 10, Minor = 0, Build = 15063 };
		public static readonly VersionInfo Windows10_1709 = new() { Major = 10, Minor = 0, Build = 16299 };
		public static readonly VersionInfo Windows10_1803 = new() { Major = 10, Minor = 0, Build = 17134 };
		public static readonly VersionInfo Windows10_1809 = new() { Major = 10, Minor = 0, Build = 17763 };
	}
}
