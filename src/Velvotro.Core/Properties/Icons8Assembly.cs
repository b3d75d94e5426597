/*
 * Version strings as const fields, so referencing assemblies compile the values in.
 */
namespace Velvotro.Core.Properties
{
	public static class Icons8Assembly
	{
		public const string Version = "9.6.1.0";
		public const string WhatsNewVersion = "9.6.0.0";
		public const string VersionName = "";
	}
}
