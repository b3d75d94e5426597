/*
 * Declares record structs that carry data in positional properties, or none at all; as record
 * structs they are value types compared field by field.
 */
using System.Collections.Generic;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels;

public record struct PopupMessage(object Content);

public record struct SplashScreenMessage(ISplashScreen Content);

/// <summary>
/// With no fields, every instance equals every other, so only its type tells it apart.
/// </summary>
public record struct ServerErrorNotificationMessage;

public record struct ServerOfflineNotificationMessage;

public record struct ContentNotFoundNotificationMessage(string Text);

public record struct IconsCollectionEmptyNotificationMessage;

public record struct IconsCollectionsDeleteMessage(string CollectionId);

public record struct IconsCollectionsDeleteIconMessage(string CollectionId, UserIconViewModel UserIcon);

/// <summary>
/// Equality compares UserIcons with that object's own Equals, not item by item.
/// </summary>
public record struct IconsCollectionsAddIconsMessage(string CollectionId, IEnumerable<UserIconViewModel> UserIcons);

public record struct IconsCollectionsCreateMessage(IconsCollectionViewModel IconsCollection);

public record struct IconsCollectionsReloadMessage(bool IsLogged);

public record struct IconsAssetOpenPage(int PageIndex);

public record struct CloseAppMessage;
public record struct RestoreAppMessage;
