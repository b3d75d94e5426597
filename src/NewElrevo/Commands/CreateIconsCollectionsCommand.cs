/*
 * Creates a new icons collection from the icons in the current workspace selection. A user who is
 * not logged in gets the account dialog instead, and nothing is created.
 */
using Lunacy.Base;
using Lunacy.DTO.Icons;
using Lunacy.Input;
using Lunacy.License;
using Lunacy.Mvvm;
using Lunacy.ViewModels;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.Assets;
using System.Linq;

namespace NewElrevo.Commands
{
    public class CreateIconsCollectionsCommand : OpCommandBase
    {
        protected override bool CanExecute() => true;

        protected override async void Execute()
        {
            if (!IoC.Get<IAuthService>().IsLoggedIn)
            {
                Messenger.Default.Send(new DialogMessage(MainViewModel.Locator.AccountViewModel));
                return;
            }

            var iconsCollectionsViewModel = IoC.Get<WorkspaceViewModel>().IconsAsset.IconsCollections.Model;
            // The name counts the existing collections: with 3 collections this gives "Collection
            // 4".
            var newName = $"Collection {iconsCollectionsViewModel.IconsCollections.Count + 1}";
            var addIconRequests = IoC.Get<IWorkspaceSelector>().Collection
                .OfType<IIconSvg>()
                .Select(IconsCollectionViewModel.CreateAddIconRequest);
            // ToArray reads the selection now, before the await, and turns each icon into an add
            // request for the new collection.
            await IconsCollectionViewModel.Create(newName, addIconRequests.ToArray());
        }
    }
}
