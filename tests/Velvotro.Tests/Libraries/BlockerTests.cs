/*
 * Checks that Blocker stays blocked until every token from Block is disposed, and that a second
 * Dispose of the same token does not count.
 */
using Velvotro.Tools;

namespace Velvotro.Tests.Libraries;

public class BlockerTests
{
    [Fact]
    public void BlockHoldsUntilEveryTokenIsDisposedOnce()
    {
        var blocker = new Blocker();
        var changes = 0;
        blocker.PropertyChanged += (_, _) => changes++;

        var first = blocker.Block();
        var second = blocker.Block();
        first.Dispose();
        first.Dispose();
        Assert.True(blocker.IsBlocked);

        second.Dispose();
        Assert.False(blocker.IsBlocked);
        Assert.Equal(4, changes);
    }
}
