namespace Lunacy.DTO;

/// <summary>
/// A news item the program shows once, with a button that opens its link.
/// </summary>
public sealed record NewsData
{
    public Guid Id { get; init; }

    public string? Header { get; init; }

    public string? Message { get; init; }

    public string? ButtonText { get; init; }

    public string? ButtonUrl { get; init; }

    public string? ImageUrl { get; init; }
}
