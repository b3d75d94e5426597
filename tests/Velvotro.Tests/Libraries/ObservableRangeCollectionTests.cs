/*
 * Checks that AddRange appends several items after the existing ones and raises one Reset
 * notification instead of one Add per item.
 */
using System.Collections.Specialized;
using Velvotro.Virtualizing;

namespace Velvotro.Tests.Libraries;

public class ObservableRangeCollectionTests
{
    [Fact]
    public void AddRangeAddsEveryItemWithOneReset()
    {
        var categories = new ObservableRangeCollection<string>(["All"]);
        var changes = new List<NotifyCollectionChangedAction>();
        categories.CollectionChanged += (_, e) => changes.Add(e.Action);

        categories.AddRange(["New", "Popular", "Logos"]);

        Assert.Equal(["All", "New", "Popular", "Logos"], categories);
        Assert.Equal([NotifyCollectionChangedAction.Reset], changes);
    }
}
