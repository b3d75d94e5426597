namespace Lunacy.DTO;

/// <summary>
/// One page of a list that the catalogue and collections APIs answer: its records, and how many the
/// whole list holds.
/// </summary>
public record DocsResponse<T>(T[] Docs, int Total);

/// <summary>
/// The answer of a call that only reports whether it was done.
/// </summary>
public record SuccessResponse(bool Success);
