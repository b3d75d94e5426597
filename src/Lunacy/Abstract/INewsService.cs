using Lunacy.DTO;

namespace Lunacy.Abstract;

/// <summary>
/// Fetches the latest news and shows it unless blocked or already seen.
/// </summary>
public interface INewsService
{
    bool IsBlocked { get; set; }

    NewsData Data { get; set; }

    void Initialize();
}
