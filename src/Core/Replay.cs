/*
 * Holds three per-frame helpers: a job that runs an iterator in slices, a memo that reuses stack
 * reads across sweeps, and a feed that sends cellar state and catalogue to the page only on
 * change. The memo expects BeginSweep, then Find or Keep for each stack, then EndSweep. The feed
 * relies on each send function returning whether the page took the message, and remembers nothing
 * that failed.
 */
using System;
using System.Collections.Generic;

namespace BrewingHub.Core;

/// Work spread over more than one frame.
///
/// A sweep that counted stock in one go, or settled a tap at once, would
/// stand between a frame and the screen. It is fed what it is owed a slice
/// at a time and answers when it is done.
public sealed class SlicedJob
{
    private readonly IEnumerator<bool> _steps;

    /// After each bool the work either pauses for the frame to draw (false)
    /// or, while the slice lasts, simply carries on (true).
    public SlicedJob(IEnumerable<bool> steps) => _steps = steps.GetEnumerator();

    public bool IsDone { get; private set; }

    /// One frame's worth: run until the slice is spent or the work is.
    public bool Advance(Func<bool> isSliceSpent)
    {
        while (!IsDone)
        {
            // Once the iterator is exhausted, later calls return true without touching it.
            if (!_steps.MoveNext()) { IsDone = true; break; }
            // A false step ends the frame without asking the clock; isSliceSpent is consulted only
            // after a step that may carry on.
            if (!_steps.Current || isSliceSpent()) break;
        }
        return IsDone;
    }
}

/// The identity of one stack, kept so a sweep of several hundred does not pay
/// the game's array lookups again for the ones it has already read.
///
/// A stack is found by its instance id and trusted only while its config id,
/// use times and max use times still match: an id may be reused once a stack
/// is gone. A match that disagrees about count, owner, place or time left is
/// updated before it is handed out.
public sealed class StackMemo
{
    private readonly record struct Entry(int ConfigId, int UseTimes, int MaxUseTimes, Stack? Stack);

    /// <summary>
    /// Two maps are swapped rather than rebuilt: _known answers lookups, and _seen collects what
    /// the current sweep touched.
    /// </summary>
    private Dictionary<long, Entry> _known = new();
    private Dictionary<long, Entry> _seen = new();
    private bool _isSweeping;

    /// A sweep gathers the shelf afresh, so nothing left over from earlier is
    /// said to still be there when the answer is handed over.
    public void BeginSweep()
    {
        _seen.Clear();
        _isSweeping = true;
    }

    /// What this sweep saw becomes what is on hand, and what it did not see
    /// drops away with it.
    public void EndSweep()
    {
        if (!_isSweeping) return;
        (_known, _seen) = (_seen, _known);
        _seen.Clear();
        _isSweeping = false;
    }

    /// Everything remembered is dropped.
    public void Forget()
    {
        _known.Clear();
        _seen.Clear();
        _isSweeping = false;
    }

    /// The stack this id still is, when the shelf has not been moved under it.
    public Stack? Find(long instanceId, int configId, int useTimes, int maxUseTimes, int count, long ownerId, string place, double? hoursLeft)
    {
        // A missing id, or one whose config id or use times differ, is treated as a different item
        // and must be read afresh.
        if (!_known.TryGetValue(instanceId, out Entry entry)
            || entry.ConfigId != configId || entry.UseTimes != useTimes || entry.MaxUseTimes != maxUseTimes)
            return null;

        Stack? stack = entry.Stack;
        if (stack == null) return null;
        // Only the changeable fields are copied into a new record; a stack whose fields all match
        // is handed out as it is.
        if (stack.Count != count || stack.OwnerId != ownerId || stack.Place != place || stack.HoursLeft != hoursLeft)
            stack = stack with { Count = count, OwnerId = ownerId, Place = place, HoursLeft = hoursLeft };

        entry = entry with { Stack = stack };
        // Storing the result also marks it as seen in a running sweep, so it survives EndSweep.
        Remember(instanceId, entry);
        return stack;
    }

    /// What was read afresh, kept for the answers to come.
    public Stack Keep(int configId, int useTimes, int maxUseTimes, Stack stack)
    {
        Remember(stack.InstanceId, new Entry(configId, useTimes, maxUseTimes, stack));
        return stack;
    }

    private void Remember(long instanceId, Entry entry)
    {
        _known[instanceId] = entry;
        if (_isSweeping) _seen[instanceId] = entry;
    }
}

/// The page is told where the cellar stands, and nothing in between.
///
/// A state whose print matches the one last shown, with the same catalogue,
/// is not sent again, and the catalogue travels only when it changes.
public sealed class StateFeed
{
    private readonly Func<string, bool> _sendCatalog;
    private readonly Func<string, bool> _sendState;
    private Catalog? _sentCatalog;
    private ulong? _shownPrint;
    private bool _isHiddenShown;

    public StateFeed(Func<string, bool> sendCatalog, Func<string, bool> sendState)
    {
        _sendCatalog = sendCatalog;
        _sendState = sendState;
    }

    /// The cellar as it stands now, or the door closed on it.
    public void Send(Cellar? cellar, BrewExtras? extras)
    {
        if (cellar is null) { SendHidden(); return; }
        // No extras read as BrewExtras.None: no barrel marked, spoiling-first on.
        extras ??= BrewExtras.None;

        ulong print = StatePrint.Of(cellar, extras);
        // The catalogue is compared by reference, so an equal but newly built catalogue is still
        // sent again.
        if (print == _shownPrint && ReferenceEquals(cellar.Catalog, _sentCatalog)) return;

        // The catalogue is refreshed only when the recipe changes, on its own
        // message.
        if (!ReferenceEquals(cellar.Catalog, _sentCatalog))
        {
            // A failed catalogue send returns before the state, so nothing is recorded and the
            // next call tries both.
            if (!_sendCatalog(BrewView.Catalog(cellar.Catalog))) return;
            // Remembered only once the page has it, so a send that did not go
            // through is simply sent again.
            _sentCatalog = cellar.Catalog;
        }

        if (!_sendState(BrewView.State(cellar, extras))) return;
        // The print is recorded only after a successful send, so a dropped message goes again;
        // clearing the hidden flag lets a later close be sent.
        _shownPrint = print;
        _isHiddenShown = false;
    }

    /// What was last shown is forgotten, so the next send goes through.
    public void Forget()
    {
        _shownPrint = null;
        _isHiddenShown = false;
    }

    /// The recipe the page holds is no longer the one read from: the next send
    /// carries the catalogue along with it.
    public void ForgetCatalog()
    {
        _sentCatalog = null;
        Forget();
    }

    private void SendHidden()
    {
        if (_isHiddenShown) return;
        if (!_sendState(BrewView.NoState())) return;
        _isHiddenShown = true;
        // Clearing the print means the first state after a close is sent even if it matches the
        // one shown before.
        _shownPrint = null;
    }
}
