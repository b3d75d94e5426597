namespace Velvotro.Core
{
	/// <summary>
	/// A tab (document) of the program: SimpleContainer keeps registrations per tab, a null tab
	/// being the global one.
	/// </summary>
	public interface IDoc
	{
	}
}
