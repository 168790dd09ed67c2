/*
 * Folds the brewing rules, the open barrel's mix, the player's stock and every barrel into one
 * 64-bit number by feeding values one at a time through Print. Equal inputs in equal order give
 * equal numbers. Order is part of the result, so swapping two stacks or two barrels changes the
 * print even when the set is the same. OfHeld is a smaller print that covers only the player's own
 * stacks and the open barrel.
 */
namespace BrewingHub.Core;

// Which bottles the barrel would contain, in one number, for the base loop to
// watch. Every part of it is an input of the plan: the satiety, morale and
// quality of the ingredients, the recipe's cut-outs, the half-finished bottle,
// and, separately, which food is already poured in. An unchanged number
// is a plan that came out the same.

public static class StatePrint
{
    /// <summary>
    /// Each list's count goes in before its items, so a value cannot slide from one list into the
    /// next and still leave the sequence unchanged. Bools go in as 1 or 0.
    /// </summary>
    public static ulong Of(Cellar cellar, BrewExtras extras)
    {
        var print = new Print();
        var rules = cellar.Rules;
        print.Add(rules.Low);
        print.Add(rules.High);
        print.Add(rules.PerBottle);
        print.Add(rules.MaxBottles);
        print.Add(rules.MinSatiety);
        print.Add(rules.HourBase);
        print.Add(rules.HourPerSatiety);
        print.Add(rules.HourMax);
        print.Add(rules.SpeedCut);
        print.Add(cellar.CanSplit ? 1 : 0);
        print.Add(extras.IsSpoilingFirst ? 1 : 0);
        // With no open barrel, long.MinValue is mixed in where the id would be.
        print.Add(cellar.OpenId ?? long.MinValue);
        print.Add(cellar.OpenMix.Sat);
        print.Add(cellar.OpenMix.Mood);
        print.Add(cellar.OpenMix.Count);
        AddStacks(ref print, cellar.Stock);
        print.Add(cellar.Barrels.Count);
        for (var n = 0; n < cellar.Barrels.Count; n++)
        {
            var barrel = cellar.Barrels[n];
            // OpenId is nullable, so with no open barrel this is false for every barrel. Only the
            // open barrel's contents are ever added.
            var isOpen = barrel.FurnitureId == cellar.OpenId;
            print.Add(barrel.FurnitureId);
            print.Add(barrel.Name);
            print.Add((int)barrel.State);
            print.Add(barrel.IsLocked ? 1 : 0);
            print.Add(barrel.ResultItemId);
            print.Add(barrel.ResultCount);
            print.Add(barrel.RemainHours);
            print.Add(barrel.TotalHours);
            print.Add(extras.Again.Contains(barrel.FurnitureId) ? 1 : 0);
            print.Add(isOpen ? 1 : 0);
            if (isOpen) AddStacks(ref print, barrel.Contents);
        }

        return print.Value;
    }

    // A smaller print for held food: the stacks the player owns and the open
    // barrel's contents.
    public static ulong OfHeld(IReadOnlyList<Stack> stock, long roleId, Barrel? open)
    {
        var print = new Print();
        for (var n = 0; n < stock.Count; n++)
        {
            var stack = stock[n];
            // Stacks owned by anyone other than roleId are skipped entirely, so changes to them
            // leave this print unchanged.
            if (stack.OwnerId != roleId) continue;
            print.Add(stack.InstanceId);
            print.Add(stack.Count);
        }

        print.Add(open?.FurnitureId ?? long.MinValue);
        // The null test sits in the loop condition, so a missing barrel adds nothing after the
        // long.MinValue marker.
        for (var n = 0; open is not null && n < open.Contents.Count; n++)
        {
            print.Add(open.Contents[n].InstanceId);
            print.Add(open.Contents[n].Count);
        }

        return print.Value;
    }

    /// <summary>
    /// Print is a mutable struct, so it is passed by ref. Passed by value, these additions would
    /// land on a copy and be lost.
    /// </summary>
    private static void AddStacks(ref Print print, IReadOnlyList<Stack> stacks)
    {
        print.Add(stacks.Count);
        for (var n = 0; n < stacks.Count; n++)
        {
            var stack = stacks[n];
            print.Add(stack.InstanceId);
            print.Add(stack.ItemId);
            print.Add(stack.Count);
            print.Add(stack.OwnerId);
            print.Add(stack.Place);
            print.Add(stack.HoursLeft);
            print.Add(stack.Sat);
            print.Add(stack.Mood);
        }
    }

    private struct Print
    {
        public ulong Value;

        public void Add(long value)
        {
            // ulong arithmetic wraps in C#'s default unchecked context, and a negative long is
            // cast to its two's-complement bits. On a fresh Print, for example, Add(1) mixes 0 *
            // 31 + 1 + the constant.
            Value = Mix(Value * 31 + (ulong)value + 0x9E3779B97F4A7C15UL);
        }

        public void Add(string value)
        {
            // Ordinal string hashes in .NET are randomized per process, so a print that holds a
            // name only matches prints taken in the same run. A null string folds in -1.
            Add(value is null ? -1L : StringComparer.Ordinal.GetHashCode(value));
        }

        public void Add(double? value)
        {
            // Raw bits rather than a rounded value, so any change to the double changes the print.
            // Null folds in long.MinValue.
            Add(value is null ? long.MinValue : BitConverter.DoubleToInt64Bits(value.Value));
        }

        private static ulong Mix(ulong x)
        {
            // Each round xors in the high bits and then multiplies, spreading every input bit
            // across the result so that nearby inputs give unrelated prints.
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return x ^ (x >> 31);
        }
    }
}
