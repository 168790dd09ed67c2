/*
 * Carries out every barrel action the page offers and returns a Pressed that pairs success with a
 * sentence in the chosen language. Each public verb first rereads the game through IBrewGame.Read
 * and checks the barrel through TryIdle or TryOpenIdle, which both end in IsIdle, before it moves
 * anything. Moves go through MoveUnits for counted units or MoveStack for whole stacks, and a move
 * that may have landed is followed by Changed on that barrel's furniture id. CollectAndBrew chains
 * Collect into LoadAndStart, which chains Load into Start, and each step passes its message
 * forward so the final sentence keeps the earlier ones.
 */
namespace BrewingHub.Core;

/// <summary>
/// What the player can do to barrels, and the single place where that doing happens.
///
/// Every verb the keeper has — load, top up, take back, empty, collect, start —
/// and every implicit one that accompanies it (empty the barrel first, collect a
/// batch before loading the next). Yes, No and Shift+Yes each end up calling
/// here, which is what guarantees they can never disagree about what an action
/// does.
///
/// Returns a sentence either way, because the page should say what happened and
/// why, rather than quietly showing different bottle counts.
/// </summary>
public static class BrewRun
{
    /// <param name="game">The barrels it acts on.</param>
    /// <param name="furnitureId">The barrel the page is showing.</param>
    /// <param name="tier">Which drink to make, 0 through 2.</param>
    /// <param name="isSpoilingFirst">Whether soon-to-spoil stock is used first.</param>
    /// <param name="isChinese">Whether the result is said in Chinese.</param>
    public static Pressed Load(IBrewGame game, long furnitureId, int tier,
        bool isSpoilingFirst, bool isChinese)
    {
        // Load works on the barrel named by furnitureId, not on whichever barrel is open, and
        // IsIdle refuses it when it is brewing, locked or holding a finished drink.
        if (!TryIdle(game, furnitureId, isChinese, out var cellar, out var barrel, out var refusal))
        {
            return refusal;
        }

        // Falls back to the generic drink word when the catalogue has no drink for this tier, so
        // the sentences below always have a name.
        var drink = DrinkName(cellar!, tier, isChinese);

        // Loading over what's already there counts what's already there too — the
        // load button is the natural place to top a barrel up. There's no point
        // offering the emptying when what's on the shelves couldn't make the
        // drink in the first place.
        var available = cellar!.Stock.Concat(barrel!.Contents);
        // This first plan only answers whether shelf plus barrel together could make the drink.
        // Its takes are thrown away because some may point at stacks still inside the barrel,
        // which is about to be emptied.
        if (Planner.For(cellar.Rules, available, tier, isSpoilingFirst, cellar.CanSplit) is null)
        {
            return new Pressed(false, Texts.NotEnough.Say(isChinese, drink));
        }

        // Starting a new drink in a barrel still holding the last means emptying
        // it first, since a barrel holding two drinks at once isn't a drink any
        // more, it's a mistake.
        if (barrel!.Contents.Count > 0)
        {
            // EmptyAll reports false if any stack was refused. Load stops there, and whatever did
            // move stays on the shelves.
            var cleared = EmptyAll(game, cellar.RoleId, barrel);
            // Called before any refusal below, because each of them leaves the barrel emptied in
            // part or in full.
            game.Changed(furnitureId);
            if (!cleared)
            {
                return new Pressed(false, Texts.EmptyRefused.Pick(isChinese));
            }

            // Emptying moves bottles, so the cellar changed under us. Everything
            // below has to count the barrel as it is now.
            if (game.Read() is not BrewRead.Ready refreshed)
            {
                // The barrel has already been emptied at this point, so this refusal leaves it
                // empty.
                return new Pressed(false, Texts.NoGame.Pick(isChinese));
            }

            // Only cellar is replaced. The barrel variable still holds the pre-empty read, and
            // nothing below reads its contents.
            cellar = refreshed.Cellar;
        }

        // Planned from shelf stock only, so every take names a shelf stack to move into the
        // barrel. The barrel is empty here either way. If this still comes back null after an
        // emptying, the barrel is left empty and the refusal is returned.
        var plan = Planner.For(cellar.Rules, cellar.Stock, tier, isSpoilingFirst, cellar.CanSplit);
        if (plan is null)
        {
            return new Pressed(false, Texts.NotEnough.Say(isChinese, drink));
        }

        // Carried out with MoveUnits, because MoveStack carries whole
        // stacks and would take far more than the plan asked for. The count
        // that matters is what was actually moved, not what was asked.
        var moved = plan.Takes
            .Select(take => (take.Units, Moved: game.MoveUnits(
                take.Stack.InstanceId, take.Stack.OwnerId, furnitureId, take.Units)))
            .ToList();
        // placed sums what the game reports, not what was asked. For example, takes of 3 and 2
        // that actually move 3 and 1 give placed 4; with plan.Units at 5 that falls to MovedSome
        // below.
        var placed = moved.Sum(move => move.Moved);
        // Called before any outcome is judged, so the page rereads the barrel even after a partial
        // or overfilled move.
        game.Changed(furnitureId);

        // Checked per take and before the total, so one take that moved more than it asked is
        // reported as overfilled even when the sum alone would read as success.
        if (moved.Any(move => move.Moved > move.Units))
        {
            // Something dropped extra into the barrel along the way. Say what
            // happened rather than pretend to have made the drink.
            return new Pressed(false, Texts.Overfilled.Say(isChinese, placed, plan.Units));
        }

        // Success needs at least plan.Units placed; anything less names both counts.
        return placed >= plan.Units
            ? new Pressed(true, Texts.Filled.Say(isChinese, drink))
            : new Pressed(false, Texts.MovedSome.Say(isChinese, placed, plan.Units));
    }

    /// <summary>
    /// Put one more of <paramref name="itemId"/> into the opened barrel without
    /// emptying it first.
    ///
    /// The unit is the first one the planner's ordering picks, so the
    /// spoiling-first setting decides which stack it comes from.
    /// </summary>
    public static Pressed Add(IBrewGame game, int itemId, bool isSpoilingFirst, bool isChinese)
    {
        // Acts on the barrel currently open in the game, which must be idle and unlocked.
        if (!TryOpenIdle(game, isChinese, out var cellar, out var barrel, out var refusal))
        {
            return refusal;
        }

        var food = ItemName(cellar!, itemId);

        // Only unspoiled stacks of this item that still hold units are candidates. InOrder sorts
        // them by the spoiling-first setting, and the first one supplies the unit; no candidates
        // gives null.
        var source = Planner
            .InOrder(cellar!.Stock.Where(stack => stack.ItemId == itemId
                                                && !stack.IsSpoiled && stack.Count > 0),
                     isSpoilingFirst)
            .FirstOrDefault();
        if (source is null)
        {
            return new Pressed(false, Texts.NoneLeft.Say(isChinese, food));
        }

        // A non-positive count means the game moved nothing. In that case Changed is skipped,
        // since the barrel did not change.
        if (game.MoveUnits(source.InstanceId, source.OwnerId, barrel!.FurnitureId, 1) <= 0)
        {
            return new Pressed(false, Texts.MoveRefused.Pick(isChinese));
        }

        game.Changed(barrel.FurnitureId);
        // source.Place tells the player which shelf the unit came from.
        return new Pressed(true, Texts.Added.Say(isChinese, food, source.Place));
    }

    /// <summary>
    /// Take one of <paramref name="itemId"/> back out of the opened barrel and put
    /// it on the cellar shelves.
    ///
    /// Takes whichever unit is in it — they're all homogeneous, so which one
    /// doesn't matter.
    /// </summary>
    public static Pressed Remove(IBrewGame game, int itemId, bool isChinese)
    {
        if (!TryOpenIdle(game, isChinese, out var cellar, out var barrel, out var refusal))
        {
            return refusal;
        }

        var food = ItemName(cellar!, itemId);
        // The first stack of the item that still holds units is used.
        var unit = barrel!.Contents.FirstOrDefault(stack => stack.ItemId == itemId && stack.Count > 0);
        if (unit is null)
        {
            return new Pressed(false, Texts.NotInBarrel.Say(isChinese, food));
        }

        // Sent to cellar.RoleId, the same destination EmptyAll uses, so a removed unit lands where
        // an emptied barrel's contents go.
        if (game.MoveUnits(unit.InstanceId, barrel.FurnitureId, cellar!.RoleId, 1) <= 0)
        {
            return new Pressed(false, Texts.MoveRefused.Pick(isChinese));
        }

        game.Changed(barrel.FurnitureId);
        return new Pressed(true, Texts.Removed.Say(isChinese, food));
    }

    /// <summary>
    /// Empty the opened barrel back onto the cellar shelves.
    ///
    /// Its own button rather than only a consequence of loading the other drink,
    /// because "this isn't what I wanted, undo it" isn't an unusual thing to want
    /// to do.
    /// </summary>
    public static Pressed Empty(IBrewGame game, bool isChinese)
    {
        if (!TryOpenIdle(game, isChinese, out var cellar, out var barrel, out var refusal))
        {
            return refusal;
        }

        // An empty barrel is refused with its own message rather than reported as emptied.
        if (barrel!.Contents.Count == 0)
        {
            return new Pressed(false, Texts.AlreadyEmpty.Pick(isChinese));
        }

        // EmptyAll reads barrel.Contents from this read; a stack that arrives after it is not
        // moved.
        var cleared = EmptyAll(game, cellar!.RoleId, barrel);
        // Called whether or not every stack went back, because some may have moved even when one
        // was refused.
        game.Changed(barrel.FurnitureId);
        return cleared
            ? new Pressed(true, Texts.Emptied.Pick(isChinese))
            : new Pressed(false, Texts.EmptyRefused.Pick(isChinese));
    }

    /// <summary>
    /// Take the finished drink out of one barrel, whichever it is.
    ///
    /// Takes the furnitureId rather than acting on the opened barrel, because
    /// the opened barrel can change while dialogs are up — the game switching
    /// tabs, or the keeper opening another barrel — and collecting has to
    /// finish the barrel the player actually pressed it on, not whatever the
    /// page has since been switched to. Same rule the start button follows.
    /// </summary>
    public static Pressed Collect(IBrewGame game, long furnitureId, bool isChinese)
    {
        // Collect skips IsIdle: here only the Done state is accepted, which IsIdle would refuse.
        if (game.Read() is not BrewRead.Ready ready)
        {
            return new Pressed(false, Texts.NoGame.Pick(isChinese));
        }

        var cellar = ready.Cellar;
        var barrel = cellar.BarrelOf(furnitureId);
        if (barrel is null)
        {
            return new Pressed(false, Texts.NoBarrel.Pick(isChinese));
        }

        if (barrel.State != BarrelState.Done)
        {
            // A barrel that isn't done is refused with a reason rather than
            // pretending nothing happened.
            return new Pressed(false, Texts.NotDone.Pick(isChinese));
        }

        // Blocked, when set, is the game's own explanation and is passed through as it stands,
        // without a language choice.
        var outcome = game.Collect(furnitureId);
        if (outcome.Blocked is not null)
        {
            return new Pressed(false, outcome.Blocked);
        }

        // A collect that returns zero or fewer bottles is reported as refused, even with no
        // Blocked message.
        if (outcome.Bottles <= 0)
        {
            // "Nothing collected" and "refused" shouldn't read as the same thing.
            return new Pressed(false, Texts.CollectRefused.Pick(isChinese));
        }

        // The drink's name comes from ResultItemId in the read taken before collecting.
        return new Pressed(true,
            Texts.Collected.Say(isChinese, outcome.Bottles,
                ItemName(cellar, barrel.ResultItemId)));
    }

    /// <summary>
    /// Collect the finished drink, then load and start the next one straight away.
    /// </summary>
    public static Pressed CollectAndBrew(IBrewGame game, long furnitureId, int tier,
        bool isSpoilingFirst, bool isChinese)
    {
        // Any refusal from Collect is returned as it is, and no load is tried.
        var collected = Collect(game, furnitureId, isChinese);
        if (!collected.IsDone)
        {
            return collected;
        }

        // The collect sentence rides along as before, so the final message names both steps.
        return LoadAndStart(game, furnitureId, tier, isSpoilingFirst, isChinese, collected.Message);
    }

    /// <summary>
    /// Top the barrel up with the best legal batch of the drink and start it,
    /// if there's enough of what a full batch asks for.
    /// </summary>
    public static Pressed LoadAndStart(IBrewGame game, long furnitureId, int tier,
        bool isSpoilingFirst, bool isChinese, string before = "")
    {
        // Load rereads the game itself, so it sees the barrel as collection left it. A collected
        // barrel that is no longer Done passes IsIdle.
        var loaded = Load(game, furnitureId, tier, isSpoilingFirst, isChinese);

        // The carried text comes first, so a refusal still names what was
        // collected — the bottles are in the cellar either way.
        var prefix = before.Length > 0 ? before + " " : "";

        // Only the load's message is returned on refusal, and the barrel is not started.
        if (!loaded.IsDone)
        {
            return new Pressed(false, prefix + loaded.Message);
        }

        // If Start fails, the barrel stays loaded but unstarted; Changed was already sent by Load.
        if (!game.Start(furnitureId))
        {
            return new Pressed(false, prefix + Texts.NotStarted.Pick(isChinese));
        }

        // Starting changes the barrel, so the page is told to look again.
        game.Changed(furnitureId);
        // DrinkNameOf reads the game a third time, after Start, and uses the generic word if that
        // read is not Ready.
        return new Pressed(true, prefix + Texts.Started.Say(isChinese,
            DrinkNameOf(game, tier, isChinese)));
    }

    /// <summary>
    /// Returns true for a barrel with no contents, since the loop never runs.
    /// </summary>
    private static bool EmptyAll(IBrewGame game, long roleId, Barrel barrel)
    {
        // Every stack is tried even after one is refused, so as much as possible
        // goes back.
        var cleared = true;
        foreach (var stack in barrel.Contents)
        {
            // &= evaluates MoveStack on every pass, unlike &&, which would stop calling it after
            // the first refusal.
            cleared &= game.MoveStack(stack.InstanceId, barrel.FurnitureId, roleId);
        }

        return cleared;
    }

    /// <summary>
    /// On any refusal both cellar and barrel come out null, and callers only dereference them after
    /// a true result.
    /// </summary>
    private static bool TryOpenIdle(IBrewGame game, bool isChinese,
        out Cellar? cellar, out Barrel? barrel, out Pressed refusal)
    {
        (cellar, barrel, refusal) = (null, null, default);

        if (game.Read() is not BrewRead.Ready ready)
        {
            refusal = new Pressed(false, Texts.NoGame.Pick(isChinese));
            return false;
        }

        var opened = ready.Cellar.Open;
        if (opened is null)
        {
            refusal = new Pressed(false, Texts.NoBarrel.Pick(isChinese));
            return false;
        }

        // The barrel open in the game is held to the same idle rules as one picked by id.
        return IsIdle(ready.Cellar, opened, isChinese, out cellar, out barrel, out refusal);
    }

    /// <summary>
    /// Same as TryOpenIdle, except the barrel is looked up by furnitureId instead of being the one
    /// currently open.
    /// </summary>
    private static bool TryIdle(
        IBrewGame game, long furnitureId, bool isChinese,
        out Cellar? cellar, out Barrel? barrel, out Pressed refusal)
    {
        (cellar, barrel, refusal) = (null, null, default);

        if (game.Read() is not BrewRead.Ready ready)
        {
            refusal = new Pressed(false, Texts.NoGame.Pick(isChinese));
            return false;
        }

        var found = ready.Cellar.BarrelOf(furnitureId);
        if (found is null)
        {
            refusal = new Pressed(false, Texts.NoBarrel.Pick(isChinese));
            return false;
        }

        return IsIdle(ready.Cellar, found, isChinese, out cellar, out barrel, out refusal);
    }

    /// <summary>
    /// The Done check comes first, so a finished barrel that is also locked is told to collect
    /// rather than called busy. When it returns true, the refusal holds an empty message that
    /// callers ignore.
    /// </summary>
    private static bool IsIdle(Cellar read, Barrel found, bool isChinese,
        out Cellar cellar, out Barrel barrel, out Pressed refusal)
    {
        (cellar, barrel, refusal) = (read, found, new Pressed(false, ""));

        // A finished barrel, too: loading over unclaimed bottles would lose them.
        if (found.State == BarrelState.Done)
        {
            // Refused before Busy, since the bottles are what the player can act on.
            refusal = new Pressed(false, Texts.CollectFirst.Pick(isChinese));
        }
        else if (found.State == BarrelState.Brewing || found.IsLocked)
        {
            refusal = new Pressed(false, Texts.Busy.Pick(isChinese));
        }
        else
        {
            return true;
        }

        return false;
    }

    private static string DrinkName(Cellar cellar, int tier, bool isChinese)
    {
        // A null drink for the tier, or a tier outside the catalogue, falls back to Texts.Drink.
        return cellar.Catalog.DrinkOf(tier)?.Name ?? Texts.Drink.Pick(isChinese);
    }

    /// <summary>The drink's name, read off the game again: on the start path the
    /// barrel has just changed under the planned cellar, and the name hasn't.</summary>
    private static string DrinkNameOf(IBrewGame game, int tier, bool isChinese)
    {
        // Falls back to the generic word when the game is not Ready.
        return game.Read() is BrewRead.Ready ready
            ? DrinkName(ready.Cellar, tier, isChinese)
            : Texts.Drink.Pick(isChinese);
    }

    /// <summary>The ingredient's name, else the item's, else its id.</summary>
    private static string ItemName(Cellar cellar, int itemId)
    {
        // Ingredient names win over item names for the same id, and an id found in neither shows
        // as "#" followed by the number.
        if (cellar.Catalog.Ingredients.TryGetValue(itemId, out var ingredient))
        {
            return ingredient.Name;
        }

        return cellar.Catalog.Items.TryGetValue(itemId, out var item)
            ? item.Name
            : $"#{itemId}";
    }
}
