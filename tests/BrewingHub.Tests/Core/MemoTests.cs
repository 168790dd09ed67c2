/*
 * StackMemo: what it hands back, updates and forgets across sweeps. FullReadClock: when the next
 * full read is due.
 */
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class MemoTests
{
    private static readonly Stack _stack = new(1, 10, 3, 1, "bag", 12, 5, 5);
    private static readonly Stack _other = new(2, 11, 1, 1, "bag", null, 2, 2);

    private static Stack? Find(StackMemo memo, Stack stack, int configId = 10, int useTimes = 0, int maxUseTimes = 1) =>
        memo.Find(stack.InstanceId, configId, useTimes, maxUseTimes, stack.Count, stack.OwnerId, stack.Place, stack.HoursLeft);

    /// <summary>A kept stack is found as it was, but not under another config id or use times.</summary>
    [Fact]
    public void StackMemo_FindAfterKeep()
    {
        var memo = new StackMemo();
        memo.Keep(10, 0, 1, _stack);

        Assert.Same(_stack, Find(memo, _stack));
        Assert.Null(Find(memo, _stack, configId: 11));
        Assert.Null(Find(memo, _stack, useTimes: 1));
        Assert.Null(Find(memo, _stack, maxUseTimes: 2));
        Assert.Null(Find(memo, _other));
    }

    /// <summary>A found stack comes back with its changed count, owner, place and hours.</summary>
    [Fact]
    public void StackMemo_FindUpdates()
    {
        foreach (Stack moved in new[] { _stack with { Count = 9 }, _stack with { OwnerId = 2 },
                     _stack with { Place = "box" }, _stack with { HoursLeft = 3 } })
        {
            var memo = new StackMemo();
            memo.Keep(10, 0, 1, _stack);
            Assert.Equal(moved, Find(memo, moved));
        }
    }

    /// <summary>A stack not seen in a sweep is dropped when it ends; Forget drops everything.</summary>
    [Fact]
    public void StackMemo_SweepAndForget()
    {
        var memo = new StackMemo();
        memo.Keep(10, 0, 1, _stack);
        memo.Keep(11, 0, 1, _other);

        memo.BeginSweep();
        Assert.NotNull(Find(memo, _stack));
        memo.EndSweep();
        Assert.NotNull(Find(memo, _stack));
        Assert.Null(Find(memo, _other, configId: 11));

        memo.Forget();
        Assert.Null(Find(memo, _stack));
    }

    /// <summary>Due at first, then after the interval, at once on a new hour or when time goes back, and after Forget.</summary>
    [Fact]
    public void FullReadClock_IsDue()
    {
        var clock = new FullReadClock(3);
        Assert.True(clock.IsDue(0, 5));

        clock.Read(10, 5);
        Assert.False(clock.IsDue(12.9, 5));
        Assert.True(clock.IsDue(13, 5));
        Assert.True(clock.IsDue(11, 6));
        Assert.True(clock.IsDue(9, 5));

        clock.Forget();
        Assert.True(clock.IsDue(10, 5));
    }
}
