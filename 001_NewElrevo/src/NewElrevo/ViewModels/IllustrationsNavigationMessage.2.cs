namespace NewElrevo.ViewModels;

/// <summary>
/// Carries style, category and search text for an illustrations navigation.
/// </summary>
public record IllustrationsNavigationMessage(string StyleTitle, string CategoryTitle, string SearchText);
