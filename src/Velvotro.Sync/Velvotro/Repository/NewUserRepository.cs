using System.Collections.Generic;
using System.Threading.Tasks;
using Velvotro.Core.Model;
using Velvotro.Icons.Common.Model;

namespace Velvotro.Repository
{
    /// <summary>
    /// The user's collections with their icons and SVGs, in one file of the database folder.
    /// Changes are kept in memory until SaveIconsIndex writes them.
    /// </summary>
    public class NewUserRepository : NewRepositoryBase
    {
        private List<Collection> _collections = new List<Collection>();

        public NewUserRepository()
            : base("UserCollections.ldb")
        {
        }

        /// <summary>
        /// Reads synchronously, like NewIconsRepository.LoadIconsIndex.
        /// </summary>
        public async Task LoadIconsIndex()
        {
            lock (Lock)
            {
                _collections = Read<List<Collection>>(Files[0]) ?? new List<Collection>();
            }
        }

        public Collection[] GetCollections()
        {
            lock (Lock)
            {
                return _collections.ToArray();
            }
        }

        /// <summary>
        /// Adds the collection, or replaces the stored one that is the same or has its Id.
        /// </summary>
        public void SaveCollection(Collection collection)
        {
            lock (Lock)
            {
                var index = _collections.FindIndex(x => IsSame(x, collection));
                if (index < 0)
                {
                    _collections.Add(collection);
                }
                else
                {
                    _collections[index] = collection;
                }
            }
        }

        public void RemoveCollection(Collection collection)
        {
            lock (Lock)
            {
                _collections.RemoveAll(x => IsSame(x, collection));
            }
        }

        public void RemoveIcon(Collection collection, Icon icon)
        {
            lock (Lock)
            {
                foreach (var stored in _collections.FindAll(x => IsSame(x, collection)))
                {
                    stored.Icons.RemoveAll(x => x == icon || x.Id == icon.Id);
                }
            }
        }

        public void SaveIconsIndex()
        {
            lock (Lock)
            {
                Write(Files[0], _collections);
            }
        }

        protected override void Unload()
        {
            _collections = new List<Collection>();
        }

        private static bool IsSame(Collection stored, Collection collection)
        {
            return stored == collection || stored.Id != null && stored.Id == collection.Id;
        }
    }
}
