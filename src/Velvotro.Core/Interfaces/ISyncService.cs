/*
 * Contract for syncing icon collections: loading, creating, editing, sharing and removing
 * collections, and adding icons to or removing icons from them.
 */
using Velvotro.Core.Model;
using Velvotro.Icons.Common.Model;

namespace Velvotro.Core.Interfaces
{
	public interface ISyncService
	{
		Collection[] LoadCollections();
		void LoadIconsFromCollection(Collection collection);
		void EditCollection(Collection collection);
		/// <summary>
		/// Returns an Icon array after adding icons, rather than nothing.
		/// </summary>
		Icon[] AddIconsToCollection(Icon[] icons, Collection collection);
		void RemoveCollection(Collection collection);
		void RemoveIconFromCollection(Collection collection, Icon icon);
		Collection CreateCollection(Collection collection);
		string ShareCollection(Collection collection);
	}
}
