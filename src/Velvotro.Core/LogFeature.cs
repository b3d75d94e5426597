/*
 * Log category names. Each value is built with nameof, so it always equals its identifier and
 * renaming one changes the logged text.
 */
namespace Velvotro.Core
{
	public static class LogFeature
	{
		public const string Unknown = nameof(Unknown);
		public const string License = nameof(License);
		public const string Settings = nameof(Settings);
		public const string MsAuth = nameof(MsAuth);
		public const string Sync = nameof(Sync);
		public const string Export = nameof(Export);
		public const string Update = nameof(Update);
	}
}
