namespace NewElrevo.ViewModels;

/// <summary>
/// A message asking for navigation to the illustrations tab with the style and category that the given asset is inside it.
/// Carries style, category and search text for an illustrations navigation.
/// </summary>
public record struct IllustrationsNavigationMessage(
	string StyleTitle,
	string CategoryTitle = null,
	string SearchText = null);
