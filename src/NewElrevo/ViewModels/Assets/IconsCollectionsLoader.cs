/*
 * Loads the icons of one user collection, identified by the constructor id, through the icons
 * collections client. Fetch gets the whole collection in a single request, reverses it so the last
 * icon in the response comes first, and marks loading complete at once. FetchPreviews takes only
 * the last few icons, reversed, as previews, together with the collection's total count.
 */
using Lunacy.Base;
using Lunacy.DTO.Icons;
using Lunacy.Services;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public sealed class IconsCollectionsLoader(string id) : ILoader
{
    private readonly string _id = id;

    /// <summary>
    /// Template request; each call copies it with `with` and sets only Id.
    /// </summary>
    private static readonly IconsCollectionsIdRequest RequestDefault =
        new("", false, false, true, false);

    public int Offset { get; private set; }
    public int Portion { get; private set; }
    public bool IsLoadComplete { get; private set; }

    private UserIconViewModel ToModel(IconsCollectionsIconInfoResponse p) => UserIconViewModel.Create(p, _id);

    public async Task<ILoaderElement[]> Fetch(CancellationToken token)
    {
        IconsCollectionsIconInfoResponse[] resp =
            (await IoC.Get<IIConsCollectionsClient>().GetCollection(RequestDefault with
             {
                 Id = _id
             }, token))
            ?.Icons;
        // This is set before the response is checked, so a null response still ends loading, and
        // the method returns an empty array.
        IsLoadComplete = true;
        return resp?
                    .Reverse()
                    .Select(p => UserIconViewModel.Create(p, _id))
                   .Cast<ILoaderElement>()
                   .ToArray() ??
               [];
    }

    public static async Task<(ILoaderElement[] icons, int total)> FetchPreviews(string id)
    {
        IconsCollectionsDocInfoResponse collection = await IoC.Get<IIConsCollectionsClient>().GetCollection(RequestDefault with
        {
            Id = id
        }, CancellationToken.None);

        ILoaderElement[] icons = collection
                                ?.Icons
                                .TakeLast(IconsCollectionsLoaderCreator.PreviewsCount)
                                .Reverse()
                                .Select(p => UserIconViewModel.CreatePreview(p, id))
                                .Cast<ILoaderElement>()
                                .ToArray() ??
                                [];

        return(icons, collection?.IconsTotal ?? 0);
    }
}
