/*
 * Contract for any source that hands out a domain object of type T.
 */
namespace Velvotro.Core.Interfaces
{
	public interface IDomainSource<T>
	{
		T GetDomain();
	}
}
