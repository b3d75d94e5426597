namespace Lunacy.Common.Messages;

/// <summary>
/// Asks the icons navigation for a style, a category and a search text; a null one keeps the current.
/// </summary>
public record struct IconsNavigationMessage(string PlatformCode, string CategoryCode = null, string SearchText = null);
