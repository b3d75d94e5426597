/*
 * Builds the list of icon category names from the shared repository on a thread-pool thread and
 * sends it to subscribers as a CategoriesLoadedMessage. Initialize returns the task, so callers
 * can wait until the message has been sent.
 */
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Messages;
using Velvotro.Repository;

namespace Velvotro.Services
{
    public class IconsService : IIconsService
    {
        public static readonly NewIconsRepository Repo = new NewIconsRepository();

        public Task Initialize()
        {
            return Task.Run(() => {
                LoadCategories();
            });
        }

        private void LoadCategories()
        {
            // "Programming File Types" is dropped and duplicates are removed. The sort key puts
            // "Computer Hardware" among the P names, but the name that is sent stays unchanged.
            string[] categories =
            Repo._data.Icons.Select(x => x.Category).Where(x => x != "Programming File Types")
                .Distinct()
                .OrderBy(x => x == "Computer Hardware" ? "PC Hardware" : x)
                .ToArray();

            Messenger.Default.Send(new CategoriesLoadedMessage(categories));
        }
    }
}
