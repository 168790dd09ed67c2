/*
 * Reads the home map's brewing state (barrels, the player's bag, reachable storage and the game's
 * brewing rules) into a Cellar. It also carries out moves, starts, collections and put-aways
 * through the game's own item and furniture calls. Every public entry catches exceptions, reports
 * each kind of operation once and returns a harmless result. Reads come in three modes. Barrels
 * and screen reads reuse the catalog, the rules and the stored stock that the last full read kept,
 * and every action that changes items forgets the full-read clock. Prepare builds the catalog in
 * slices of about a millisecond per frame, unless a full read or an empty screen needs it at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using BrewingHub.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

namespace BrewingHub.Adapters;

/// <summary>Reads and changes the brewing state through the game's own types.</summary>
internal sealed partial class GameBrewing : IBrewGame
{
    /// <summary>
    /// The value slot handed to GetEffectiveVD when StackOf asks a stack's satiety; MoraleValue is
    /// the slot asked for its morale.
    /// </summary>
    private const int SatietyValue = 1;
    private const int MoraleValue = 2;
    private const float BarrelRescanSeconds = 30f;

    /// <summary>How long one pass of catalog work may run in a frame.</summary>
    private static readonly long SliceTicks = Stopwatch.Frequency / 1000;

    /// <summary>
    /// Looked up on first use and then reused by every screen check.
    /// </summary>
    private static Il2CppSystem.Type? _brewScreen;
    private static Il2CppSystem.Type BrewScreen =>
        _brewScreen ??= Il2CppType.Of<WebUI_Brew>();

    /// <summary>
    /// Receives every note and every first failure report.
    /// </summary>
    private readonly Action<string> _log;

    /// <summary>
    /// The shape RowOf answers with; Spoils decides whether StackOf gives a stack hours left, and
    /// CanBrew decides whether it becomes a stack at all.
    /// </summary>
    private readonly record struct Row(Config_Item? Item, bool CanBrew, bool Spoils);
    /// <summary>
    /// Hands the game's config tables to a CatalogBuild as managed lists, each method walking one
    /// dictionary lazily and ending at once when that dictionary is missing. The barrel is only
    /// asked which drinks it brews, so with no barrel Drinks is empty.
    /// </summary>
    private sealed class Tables(ConfigManager config, Furniture? barrel, GameBrewing owner) : ICatalogTables
    {
        public IReadOnlyList<int> Drinks { get; } = Ints(barrel?.GetBrewProducts());

        /// <summary>
        /// Null until the icon scan has answered, since IconsIfIn does not wait for it.
        /// </summary>
        public IconIndex? Icons => owner.IconsIfIn();

        public IEnumerable<IReadOnlyList<int>> RecipeResults()
        {
            var recipes = config._Config_CookingRecipe_Dict;
            if (recipes == null) yield break;
            foreach (var recipe in recipes.Values)
                if (recipe != null)
                    yield return [recipe.FailItemID, recipe.NormalItemID, recipe.GoodItemID, recipe.PerfectItemID];
        }

        public IEnumerable<FoodRow?> Foods()
        {
            var items = config._Config_Item_Dict;
            if (items == null) yield break;
            foreach (var item in items.Values)
            {
                // A null is yielded rather than skipped, so every dictionary row produces exactly
                // one entry.
                if (item == null || !item.CanBrew) { yield return null; continue; }
                // Values scale by uses, with zero counting as one: UseTimes 3 and ValueDisplay1 2
                // give satiety 6. Satiety is floored at 0, morale is not. Life is multiplied by
                // 24, so Life 2 gives 48, and a Life of 0 or less gives null.
                var uses = Math.Max(item.UseTimes, 1);
                yield return new FoodRow(
                    item.ID, GameBrewing.ItemName(config, item), GameBrewing.IconName(item),
                    Math.Max(item.ValueDisplay1, 0f) * uses, item.ValueDisplay2 * uses,
                    item.Life > 0 ? item.Life * 24.0 : null);
            }
        }

        public IEnumerable<(IReadOnlyList<int> Materials, IReadOnlyList<int> Products)> Productions()
        {
            var productions = config._Config_ProductionList_Dict;
            if (productions == null) yield break;
            foreach (var production in productions.Values)
                yield return (GameBrewing.Ints(production?.MaterialList), GameBrewing.Ints(production?.ProductID));
        }

        public IEnumerable<IReadOnlyList<int>> Requests()
        {
            var requests = config._Config_AidCommission_Dict;
            if (requests == null) yield break;
            foreach (var request in requests.Values)
                yield return GameBrewing.Ints(request?.DemandItemIds);
        }

        public (string Name, string? Icon)? Item(int id)
        {
            var item = ItemRow(id);
            return item == null ? null : (GameBrewing.ItemName(config, item), GameBrewing.IconName(item));
        }

        public string Description(int id)
        {
            var item = ItemRow(id);
            // An unknown item and an untranslated description both give the empty string.
            return item == null ? "" : GameBrewing.Translate(config, item.ItemDes1) ?? "";
        }

        private Config_Item? ItemRow(int id)
        {
            var items = config._Config_Item_Dict;
            // Both a missing dictionary and an unknown id give null.
            return items != null && items.TryGetValue(id, out var item) ? item : null;
        }
    }

    /// <summary>The catalog work waiting for frames to spare, and the one worth showing.</summary>
    private readonly CatalogCache<(nint Pointer, bool IsChinese)> _catalogs = new();

    /// <summary>The web icon index once its scan has answered, and the scan while it runs.</summary>
    private IconIndex? _icons;
    /// <summary>
    /// Set by the first catalog build or icon request and cleared once IconsIfIn has taken its
    /// answer into _icons.
    /// </summary>
    private Task<(IconIndex Icons, string Note)>? _iconScan;

    private nint _rowsFor;
    private nint _barrelsFor;
    private float _barrelsScannedAt;
    private readonly Dictionary<int, Row> _rows = new();
    private readonly List<long> _barrelIds = new();
    /// <summary>
    /// The stored, not carried, stacks of the last full read; cheap reads append them to the
    /// current bag, and ForgetGame clears them.
    /// </summary>
    private readonly List<Stack> _storageStock = new();

    /// <summary>Copies a game list into a managed one.</summary>
    private static List<int> Ints(Il2CppSystem.Collections.Generic.List<int>? list)
    {
        var ints = new List<int>();
        // A null list gives an empty list, never null.
        for (var i = 0; list != null && i < list.Count; i++) ints.Add(list[i]);
        return ints;
    }

    /// <summary>Whether the player is on the home map.</summary>
    private bool IsHome(AgentManager agents)
    {
        // A failed check counts as away, so the read answers with the away text.
        try { return agents.IsHomeMap(ExploreSearchStateManager.GetCurrentMapId()); }
        catch (Exception ex) { ReportOnce("home check", ex); return false; }
    }

    /// <summary>Names owners by id, each looked up once rather than once per stack.</summary>
    private sealed class Places
    {
        private readonly ConfigManager _config;
        private readonly AgentManager _agents;
        private readonly long _roleId;
        private readonly bool _isChinese;
        /// <summary>
        /// Owner names, looked up once each while this Places lives.
        /// </summary>
        private readonly Dictionary<long, string> _names = new();
        /// <summary>
        /// Set-apart answers per owner, cleared by ForgetSetApart at the start of each full stock
        /// read.
        /// </summary>
        private readonly Dictionary<long, bool> _setApart = new();

        public Places(ConfigManager config, AgentManager agents, long roleId, bool isChinese)
        {
            _config = config;
            _agents = agents;
            _roleId = roleId;
            _isChinese = isChinese;
        }

        /// <summary>
        /// Compares native pointers, so two wrappers of the same game objects count as the same;
        /// any change of config, agents, role or language makes PlacesFor build a fresh Places,
        /// dropping both caches.
        /// </summary>
        public bool IsFor(ConfigManager config, AgentManager agents, long roleId, bool isChinese) =>
            config.Pointer == _config.Pointer && agents.Pointer == _agents.Pointer && roleId == _roleId && isChinese == _isChinese;

        public string Name(long ownerId)
        {
            // The player's own id always names the bag and is never cached.
            if (ownerId == _roleId) return Texts.Bag.Pick(_isChinese);
            if (_names.TryGetValue(ownerId, out var name)) return name;
            // Prefers the furniture's translated name, then the generic barrel or storage text in
            // the player's language; the fallback is cached like a real name.
            name = FurnitureName(ownerId) ?? (Furniture.IsBrewBarrelOwner(ownerId) ? Texts.Barrel : Texts.Storage).Pick(_isChinese);
            return _names[ownerId] = name;
        }

        public bool IsSetApartOrBarrel(long ownerId)
        {
            if (_setApart.TryGetValue(ownerId, out var set)) return set;
            // Barrels count as set apart too, so ReadStock needs only one check per owner.
            return _setApart[ownerId] = GameBrewing.IsSetApart(ownerId) || Furniture.IsBrewBarrelOwner(ownerId);
        }

        // Set-apart answers are kept until the next full read asks again.
        public void ForgetSetApart() => _setApart.Clear();

        private string? FurnitureName(long ownerId)
        {
            // Null when the owner is not a furniture agent or its config row is missing; Translate
            // also gives null when no translation exists.
            var furniture = _agents.GetAgent(ownerId)?.TryCast<Furniture>();
            var rows = _config._Config_Furniture_Dict;
            if (furniture == null || rows == null || !rows.TryGetValue(furniture.AgentConfigId, out var row)) return null;
            return GameBrewing.Translate(_config, row?.Name);
        }
    }

    /// <summary>
    /// Reused across reads while PlacesFor finds it matches the same game, role and language.
    /// </summary>
    private Places? _places;

    /// <summary>
    /// Read again only by a read that covered everything, or when there are none yet.
    /// </summary>
    private Rules? _rules;
    /// <summary>
    /// The open state of the last ReadScreen call, so the moment the screen opens can be noticed.
    /// </summary>
    private bool _wasScreenOpen;

    /// <summary>Stacks already measured, reused while their game state is unchanged.</summary>
    private readonly StackMemo _stacks = new();

    /// <summary>The print of what was held at the last read; while it stays the same and no full read is due,
    /// the stored stock of the last full read is reused.</summary>
    private ulong _heldPrint;

    /// <summary>When the whole stock is read again even though nothing held has changed.</summary>
    private readonly FullReadClock _fullReads = new(3);

    /// <summary>The time spent on it this frame, which the catalog work stops at.</summary>
    private long _sliceEndsAt;
    /// <summary>
    /// Built once so Prepare hands the same delegate to every Advance; it compares against
    /// _sliceEndsAt, which Prepare sets just before.
    /// </summary>
    private readonly Func<bool> _isSliceSpent;
    public GameBrewing(Action<string> log)
    {
        _log = log;
        _isSliceSpent = () => Stopwatch.GetTimestamp() >= _sliceEndsAt;
    }

    /// <summary>
    /// A full read takes every barrel's contents and the whole stock, and waits for the catalog if
    /// it is still building.
    /// </summary>
    public BrewRead Read() => ReadSafely(ReadMode.Full);

    public BrewRead ReadBarrels() => ReadSafely(ReadMode.Barrels);

    /// <summary>The read for the brewing screen, with the food only while it is open.</summary>
    public BrewRead ReadScreen(bool isOpen)
    {
        // Only the change from closed to open forgets the full-read clock; keeping the screen open
        // does not.
        if (isOpen && !_wasScreenOpen) _fullReads.Forget();
        _wasScreenOpen = isOpen;
        // While the screen is closed only barrels are read, with no food and no open barrel.
        return ReadSafely(isOpen ? ReadMode.Screen : ReadMode.Barrels);
    }

    /// <summary>The catalog work, ahead of the frame the sidebar asks for it.</summary>
    public void Prepare()
    {
        // Nothing to do when no build is waiting.
        if (!_catalogs.IsBuilding) return;
        try
        {
            // The slice runs from now for SliceTicks; Advance stops once _isSliceSpent says so.
            _sliceEndsAt = Stopwatch.GetTimestamp() + SliceTicks;
            // Advance answers with a catalog only when the build finishes, so the count is logged
            // once per build.
            if (_catalogs.Advance(_isSliceSpent) is { } catalog) LogBuilt(catalog);
        }
        catch (Exception ex) { ReportOnce("catalog", ex); }
    }

    private BrewRead ReadSafely(ReadMode mode)
    {
        // Any exception becomes NotReady with the read-failed text, reported once under "read".
        try { return ReadCellar(mode); }
        catch (Exception ex)
        {
            ReportOnce("read", ex);
            return new BrewRead.NotReady(Texts.ReadFailed.Pick(GameLanguage.IsChinese()));
        }
    }


    /// <summary>
    /// Moves a whole stack; the bag refresh is sent only after the game accepted the move.
    /// </summary>
    public bool MoveStack(long instanceId, long fromOwnerId, long toOwnerId) => Press("move", () =>
    {
        if (LoadedGame()?.World._ItemManager is not { } items || !QuickMove(items, instanceId, fromOwnerId, toOwnerId))
            return false;
        Ac_Brew_RefreshBag.SendAction();
        return true;
    });

    /// <summary>
    /// Moves up to the given units one at a time. Stacks of more than one are split by
    /// StackingUnits.MoveOne, and the source stack is then followed by its id. For example, a stack
    /// of 5 asked for 3 splits three times and returns 3. A single unit asked for 2 is quick-moved
    /// whole and returns 1. A stack of 4 that cannot be split, asked for 3, is logged and returns
    /// 0.
    /// </summary>
    public int MoveUnits(long instanceId, long fromOwnerId, long toOwnerId, int units) =>
        PressCount("move units", () =>
        {
            var items = LoadedGame()?.World._ItemManager;
            var moved = 0;
            var stack = instanceId;
            while (items != null && moved < units)
            {
                var data = items.GetItemData(stack);
                // Stops when the followed stack is gone or empty.
                if (data is not { ItemCount: > 0 }) break;

                var configId = data.ItemConfigId;
                var before = data.ItemCount;
                // The source owner's stacks of this item before the split, for finding the one
                // that remains afterwards.
                var idsBefore = IdsOf(items, fromOwnerId, configId);

                // A stack of more than one is split a unit at a time; one that cannot be split moves whole,
                // if it is no more than what is left to move.
                var split = before > 1 ? StackingUnits.MoveOne(stack, fromOwnerId, toOwnerId) : null;
                if (split is null)
                {
                    // A whole move would take more than was asked, so nothing moves.
                    if (before > units - moved)
                    {
                        _log($"stack {stack} holds {before}, more than the {units - moved} asked, and cannot be split");
                        break;
                    }
                    if (!QuickMove(items, stack, fromOwnerId, toOwnerId)) break;
                    // What is left in the source is what the move did not take.
                    moved += before - LeftIn(items, stack, fromOwnerId);
                    // A whole move ends the loop, since the source stack no longer holds anything
                    // to follow.
                    break;
                }
                if (split == false)
                {
                    _log($"stacking did not move a unit of stack {stack} from {fromOwnerId} to {toOwnerId}");
                    break;
                }

                moved++;
                // The source stack to follow next is the id it did not hold before the split; when
                // every id was there before, NewId gives 0 and the next pass looks up stack 0.
                stack = NewId(IdsOf(items, fromOwnerId, configId), idsBefore);
            }
            // One refresh covers all units moved.
            if (moved > 0) Ac_Brew_RefreshBag.SendAction();
            return moved;
        });

    /// <summary>How much of a stack is still in the given owner's bag after a move.</summary>
    private static int LeftIn(ItemManager items, long instanceId, long ownerId)
    {
        // Gives 0 when the stack is gone, empty or now owned by someone else, so a whole move
        // counts as the full count.
        var left = items.GetItemData(instanceId);
        return left is { ItemCount: > 0 } && left.OwnerId == ownerId ? left.ItemCount : 0;
    }

    /// <summary>
    /// No game or no such furniture also counts as not started, and is logged the same way.
    /// </summary>
    public bool Start(long furnitureId) => Press("start", () =>
    {
        var agents = LoadedGame()?.Agents;
        var barrel = FurnitureOf(agents, furnitureId);
        var started = barrel != null && barrel.OnBrewStart();
        if (!started) _log($"the game did not start barrel {furnitureId}");
        return started;
    });

    public Collected Collect(long furnitureId)
    {
        // Forgotten before the attempt, so the next read looks again even if the collection fails.
        _fullReads.Forget();
        try
        {
            var world = LoadedGame();
            var barrel = FurnitureOf(world?.Agents, furnitureId);
            // No game or no barrel gives nothing collected and no message.
            if (world == null || barrel == null) return new(0, null);
            var role = world.Value.Role.InstanceId;
            // When the game refuses, its own reason is passed on.
            var blocked = barrel.CheckBrewHarvestBlocked(role);
            // A nonzero code means the game refused; its text is passed on, or the generic refusal
            // when that text is blank.
            if (blocked != 0)
                return new(0, NonEmpty(Furniture.GetBrewHarvestBlockedText(blocked)) ?? Texts.CollectRefused.Pick(GameLanguage.IsChinese()));
            // The game's answer is the number moved; the refresh is sent only when something
            // moved.
            var moved = barrel.OnBrewHarvest(role);
            if (moved > 0) Ac_Brew_RefreshBag.SendAction();
            return new(moved, null);
        }
        catch (Exception ex) { ReportOnce("collect", ex); return new(0, null); }
    }

    public void Changed(long furnitureId)
    {
        _fullReads.Forget();
        try
        {
            // Tells the barrel its contents changed; the bag refresh is only sent while the
            // brewing screen is open.
            FurnitureOf(LoadedGame()?.Agents, furnitureId)?.OnBrewBagChanged();
            if (IsBrewScreenOpen()) Ac_Brew_RefreshBag.SendAction();
        }
        catch (Exception ex) { ReportOnce("refresh", ex); }
    }

    public (string Place, int Count)? PutAway(int drinkId)
    {
        _fullReads.Forget();
        try
        {
            if (LoadedGame() is not { } world) return null;
            var config = world.Config;
            var role = world.Role.InstanceId;

            var items = world.World._ItemManager;
            // Where the matching drinks already are, so they are gathered rather than spread further.
            // Barrels and set-apart owners are not places to put drinks away.
            var owners = items?.GetAllAvailableItems(role);
            // The first reachable owner, other than the bag, that already holds this drink; when
            // none does, nothing moves and null is returned, so drinks never go to storage that
            // lacks them.
            long? destination = null;
            for (var i = 0; owners != null && i < owners.Count; i++)
            {
                var stack = owners[i];
                if (stack != null && stack.ItemConfigId == drinkId && stack.OwnerId != role
                    && !IsSetApart(stack.OwnerId) && !Furniture.IsBrewBarrelOwner(stack.OwnerId))
                {
                    destination = stack.OwnerId;
                    break;
                }
            }
            // For example, a bag with drink stacks of 3 and 2 that both move whole gives 5 and the
            // storage's name.
            if (items == null || destination is not { } storage) return null;

            // The stacks to move are listed first, since moving one changes the bag beneath the enumerator.
            var moved = 0;
            var stacks = items.GetItemDataList(role);
            var matching = new List<(long Instance, int Count)>();
            for (var i = 0; stacks != null && i < stacks.Count; i++)
            {
                var stack = stacks[i];
                if (stack != null && stack.ItemConfigId == drinkId)
                    matching.Add((stack.InstanceId, stack.ItemCount));
            }
            foreach (var (instance, count) in matching)
            {
                // A quick move takes a whole stack or none, so what the bag lost is its count less what is left.
                if (items.TryQuickMoveItem(instance, role, storage, true, false))
                    moved += count - LeftIn(items, instance, role);
            }
            if (moved <= 0) return null;
            Ac_Brew_RefreshBag.SendAction();
            // The storage is named through the same cached Places the reads use.
            return (PlacesFor(config, world.Agents, role, GameLanguage.IsChinese()).Name(storage), moved);
        }
        catch (Exception ex)
        {
            ReportOnce("put away", ex);
            return null;
        }
    }

    /// <summary>Whether the brewing screen is open; closed when the game cannot say.</summary>
    public bool IsBrewScreenOpen()
    {
        try
        {
            // No UI system counts as closed.
            var redux = GameSingleton.Existing<ReduxUISystem>();
            return redux != null && redux.IsUIActive(BrewScreen);
        }
        catch (Exception ex) { ReportOnce("brewing screen check", ex); return false; }
    }

    private BrewRead ReadCellar(ReadMode mode)
    {
        // Leaving the game drops everything cached for it, so the next game starts fresh.
        if (LoadedGame() is not { } world) { ForgetGame(); return new BrewRead.NoGame(); }
        var (logicWorld, config, agents, role) = world;
        var isChinese = GameLanguage.IsChinese();
        if (!IsHome(agents)) return new BrewRead.NotReady(Texts.Away.Pick(isChinese));
        if (logicWorld._ItemManager is not { } items) return new BrewRead.NotReady(Texts.ReadFailed.Pick(isChinese));
        // Without a time manager the hour is 0.
        var hour = logicWorld._GameTimeManager?.GetHour() ?? 0;
        var now = UnityEngine.Time.unscaledTime;
        var roleId = role.InstanceId;
        // Barrels reads never look for an open barrel, so they never read contents or preview.
        var open = mode == ReadMode.Barrels ? null : OpenBarrelId();
        var barrels = BarrelFurnitures(agents, open, now);
        // The first barrel gives the drinks the catalog lists.
        var catalog = CatalogFor(config, barrels.Count > 0 ? barrels[0] : null, isChinese, mode);
        if (catalog == null) return new BrewRead.NotReady(Texts.ReadFailed.Pick(isChinese));
        var places = PlacesFor(config, agents, roleId, isChinese);
        // Begins the sweep for modes that read food; the full branch of ReadFood ends it.
        if (mode != ReadMode.Barrels) _stacks.BeginSweep();
        var nowHour = Furniture.GetBrewNowHour();
        var barrelReads = new List<Barrel>(barrels.Count);
        Furniture? openFurniture = null;
        Barrel? openBarrel = null;
        foreach (var furniture in barrels)
        {
            var instance = furniture.InstanceId;
            var barrel = ReadBarrel(items, config, furniture, instance, hour, nowHour, places,
                mode == ReadMode.Full || instance == open);
            if (instance == open) (openFurniture, openBarrel) = (furniture, barrel);
            barrelReads.Add(barrel);
        }
        var everything = false;
        var food = mode == ReadMode.Barrels ? [] : ReadFood(items, config, roleId, hour, now, places, openBarrel, mode == ReadMode.Full, out everything);
        // Rules are refreshed only when the food read covered everything, so cheap reads reuse the
        // last ones.
        var rules = everything || _rules == null ? _rules = ReadRules(config) : _rules;
        // The open barrel id and its preview are given only when that id matched a barrel in the
        // list.
        return new BrewRead.Ready(new Cellar(roleId, rules, catalog, food, barrelReads, openFurniture == null ? null : open,
            openFurniture == null ? Mix.None : Preview(openFurniture), StackingUnits.IsPresent));
    }

    /// <summary>What the cellar holds, and whether this read is all of it or only what a person is holding.</summary>
    private List<Stack> ReadFood(ItemManager items, ConfigManager config, long roleId, int hour,
        float now, Places places, Barrel? open, bool isFull, out bool isEverything)
    {
        // The cheap path, taken by screen reads: it reads the bag first and falls to a full read
        // only when needed.
        if (!isFull)
        {
            // While what is held has not changed and no full read is due, the stock of the last full read
            // stands beside what is held now.
            var held = ReadBag(items, config, roleId, hour, places);
            // The print covers what is held and the open barrel, so a change to either forces a
            // full read.
            var print = StatePrint.OfHeld(held, roleId, open);
            var same = print == _heldPrint;
            _heldPrint = print;
            // With nothing changed and no full read due, the stored stock of the last full read
            // stands beside the current bag.
            if (same && !_fullReads.IsDue(now, hour))
            {
                isEverything = false;
                held.AddRange(_storageStock);
                return held;
            }
        }

        // A full read rebuilds _storageStock and the set-apart answers as it goes.
        var stock = ReadStock(items, config, roleId, hour, places);
        // Pairs with the BeginSweep in ReadCellar.
        _stacks.EndSweep();
        _fullReads.Read(now, hour);
        // Taken from the full stock so that the next cheap read has something to compare its print
        // against.
        _heldPrint = StatePrint.OfHeld(stock, roleId, open);
        isEverything = true;
        return stock;
    }

    private static (BattleLogicWorld World, ConfigManager Config, AgentManager Agents, LeadingRole Role)? LoadedGame()
    {
        // Null while any singleton is missing, and while the world is loading; a missing time
        // manager counts as loaded.
        var world = GameSingleton.Existing<BattleLogicWorld>();
        var config = GameSingleton.Existing<ConfigManager>();
        var agents = world?._AgentManager;
        var role = agents?.GetLeadingRole();
        if (world == null || config == null || agents == null || role == null) return null;
        var time = world._GameTimeManager;
        return time == null || time.WorldStateType != WorldStateType.Loading
            ? (world, config, agents, role) : null;
    }

    private void ForgetGame()
    {
        // Drops every cache tied to the game that was loaded.
        _stacks.Forget();
        _storageStock.Clear();
        _barrelIds.Clear();
        _barrelsFor = 0;
        _fullReads.Forget();
        _places = null;
        _rules = null;
    }

    /// <summary>A barrel's instance id while its sidebar is open, from whichever furniture that sidebar reads.</summary>
    private static long? OpenBarrelId()
    {
        // Null when the screen is closed, when its state is not the brewing state, or when the id
        // is 0 or less.
        var redux = GameSingleton.Existing<ReduxUISystem>();
        var type = BrewScreen;
        if (redux == null || !redux.IsUIActive(type)) return null;
        var state = (redux.GetStateByUI(type) as Il2CppObjectBase)?.TryCast<State_Web_Brew>();
        return state is { CurrentFurnitureId: > 0 } ? state.CurrentFurnitureId : null;
    }

    /// <summary>What the game would say the contents of a barrel amount to.</summary>
    private static Mix Preview(Furniture furniture)
    {
        // For example, maxPortion 4, weightPerMouthful 2 and effectSatiety 3 give Mix(2, 6, 4); a
        // maxPortion of 0 or less gives Mix.None.
        furniture.CalcBrewPreview(out var maxPortion, out var weightPerMouthful, out var effectSatiety,
            out _, out _, out _, out _);
        return maxPortion <= 0 ? Mix.None : new(weightPerMouthful, effectSatiety * weightPerMouthful, maxPortion);
    }

    /// <summary>One barrel, with what it is brewing; its contents only when asked, which is the read the sidebar asks.</summary>
    private Barrel ReadBarrel(ItemManager items, ConfigManager config, Furniture furniture, long id,
        int hour, int nowHour, Places places, bool withContents)
    {
        // A furniture without a brew component reads as state 0 with no result, hours or total.
        var brew = AgentTools.GetAgentComponent<BrewComponent>(furniture);
        var name = places.Name(id);
        IReadOnlyList<Stack> stacks = Array.Empty<Stack>();
        if (withContents)
        {
            var food = new List<Stack>();
            var held = items.GetItemDataList(id);
            for (var i = 0; held != null && i < held.Count; i++)
            {
                var item = held[i];
                if (item == null) continue;
                // Every stack in the barrel is named after the barrel.
                var stack = StackOf(item, config, hour, name);
                if (stack != null) food.Add(stack);
            }
            stacks = food;
        }
        // Clamped so any state the game holds casts to 0, 1 or 2.
        var state = (BarrelState)(brew == null ? 0 : Math.Clamp(brew.State, 0, 2));
        // Remaining hours are asked only while brewing, and are 0 otherwise.
        return new Barrel(id, name, state, furniture.IsBrewLocked(),
            brew?.ResultItemId ?? 0, brew?.ResultCount ?? 0,
            brew != null && state == BarrelState.Brewing ? brew.GetRemainHours(nowHour) : 0, brew?.TotalHours ?? 0,
            stacks);
    }

    /// <summary>Every brewable stack the player can reach, carried or stored, but none in a barrel or set apart.</summary>
    private List<Stack> ReadStock(ItemManager items, ConfigManager config, long roleId, int hour, Places places)
    {
        var all = new List<Stack>();
        var owners = items.GetAllAvailableItems(roleId);
        // Set-apart answers are asked again on every full read, since owners can change between
        // them.
        places.ForgetSetApart();
        // Rebuilt from this read alone, so stacks that left storage drop out.
        _storageStock.Clear();
        for (var i = 0; owners != null && i < owners.Count; i++)
        {
            var item = owners[i];
            if (item == null) continue;
            var owner = item._OwnerId_k__BackingField;
            var carried = owner == roleId;
            // Brewability is checked before the owner, so non-food never causes owner lookups.
            if (!IsBrewable(item, config)) continue;
            // Barrels and set-apart owners hold no food for brewing.
            if (!carried && places.IsSetApartOrBarrel(owner)) continue;
            var stack = StackOf(item, config, hour, places.Name(owner));
            if (stack == null) continue;
            all.Add(stack);
            // Stored stacks are kept for the reads that only look at what is held.
            if (!carried) _storageStock.Add(stack);
        }
        return all;
    }

    /// <summary>What a person is carrying, in the order the bag holds it, its prices and its age from the game.</summary>
    private List<Stack> ReadBag(ItemManager items, ConfigManager config, long roleId, int hour, Places places)
    {
        // The carried set is the bag's, in its own order, never the cellar.
        var carried = new List<Stack>();
        var held = items.GetItemDataList(roleId);
        // Every carried stack bears the bag's name.
        var name = places.Name(roleId);
        for (var i = 0; held != null && i < held.Count; i++)
        {
            var item = held[i];
            if (item == null) continue;
            var stack = StackOf(item, config, hour, name);
            if (stack != null) carried.Add(stack);
        }
        return carried;
    }

    /// <summary>Whether the game would put this stack in a barrel.</summary>
    private bool IsBrewable(ItemData item, ConfigManager config) => item._ItemCount_k__BackingField > 0 && RowOf(config, item._ItemConfigId_k__BackingField).CanBrew;

    /// <summary>One stack with its satiety and morale values from the game, or none when it cannot be brewed.
    /// The hours left are given only for food that spoils.</summary>
    private Stack? StackOf(ItemData item, ConfigManager config, int hour, string place)
    {
        var count = item._ItemCount_k__BackingField;
        var configId = item._ItemConfigId_k__BackingField;
        if (count <= 0) return null;
        var (row, canBrew, spoils) = RowOf(config, configId);
        if (!canBrew || row == null) return null;
        var instanceId = item._InstanceId_k__BackingField;
        var ownerId = item._OwnerId_k__BackingField;
        var uses = item._UseTimes_k__BackingField;
        var maxUses = item._MaxUseTimes_k__BackingField;
        // For example, StartTime 10 and TimeLeft 24 at hour 20 leave 14; food that does not spoil
        // gets null.
        double? hoursLeft = spoils ? item._StartTime_k__BackingField + item._TimeLeft_k__BackingField - hour : null;
        // A remembered stack with the same game state is returned without asking the game for
        // values again.
        if (_stacks.Find(instanceId, configId, uses, maxUses, count, ownerId, place, hoursLeft) is { } remembered)
            return remembered;
        var consumed = Furniture.GetBrewUseTimes(item, row);
        // Values are per unit times the uses the brew takes; satiety is floored at 0, morale may
        // be negative.
        var satiety = Math.Max(0, ItemValueDisplayHelper.GetEffectiveVD(item, row, SatietyValue)) * consumed;
        var morale = ItemValueDisplayHelper.GetEffectiveVD(item, row, MoraleValue) * consumed;
        // Keep stores the stack for later reads and returns it.
        return _stacks.Keep(configId, uses, maxUses, new Stack(instanceId, configId, count, ownerId, place, hoursLeft, satiety, morale));
    }

    private static Rules ReadRules(ConfigManager config)
    {
        // Every setting falls back to the shipped rules when the game gives no value.
        var shipped = Rules.Shipped;
        Furniture.GetEffectiveTierThresholds(out var normalAt, out var goodAt);
        var perBottle = Furniture.GetEffectiveSatietyPerBottle();
        // The bottle limit is truncated to a whole number and, like the satiety per bottle, only
        // used when above zero.
        var maxBottles = (int)Furniture.GetBrewSetting("Brew_MaxBottle", shipped.MaxBottles);
        // Taken from the global setting row's Params2; a missing row gives the shipped value.
        var hourPerSatiety = config.TryGet_Config_GlobalSetting("Brew_HourPerSatiety")?.Params2;
        return new Rules(normalAt, goodAt,
            perBottle > 0 ? perBottle : shipped.PerBottle,
            maxBottles > 0 ? maxBottles : shipped.MaxBottles,
            Furniture.GetBrewSetting("Brew_MinSatiety", (float)shipped.MinSatiety),
            Furniture.GetBrewSetting("Brew_HourBase", (float)shipped.HourBase),
            hourPerSatiety ?? shipped.HourPerSatiety,
            Furniture.GetBrewSetting("Brew_HourMax", (float)shipped.HourMax),
            Furniture.GetBrewTalentRatio(SpeedTalent));
    }

    /// <summary>
    /// The talent whose ratio ReadRules passes on as the last rule.
    /// </summary>
    private const string SpeedTalent = "Buff/AE_BrewSpeedUp";

    private Catalog? CatalogFor(ConfigManager config, Furniture? barrel, bool isChinese, ReadMode mode)
    {
        // A new config object or a language switch gives a new key and therefore a new catalog.
        var key = (config.Pointer, isChinese);
        // A finished catalog for this key and barrel presence is returned at once.
        if (_catalogs.Built(key, barrel != null) is { } hit) return hit;
        var built = _catalogs.For(key, barrel != null, BuildStarter(config, barrel));
        // A full read, and the screen while it has no catalog yet, wait for the build to finish.
        if ((mode == ReadMode.Full || (mode == ReadMode.Screen && built == null)) && _catalogs.IsBuilding)
        {
            // Advance gets a predicate that never reports the slice spent; while it answers
            // nothing, the loop waits on the icon scan, if any, before asking again.
            while (_catalogs.IsBuilding)
            {
                if (_catalogs.Advance(() => false) is { } finished) { LogBuilt(finished); return finished; }
                _iconScan?.Wait();
            }
        }
        return built;
    }

    private Func<CatalogBuild> BuildStarter(ConfigManager config, Furniture? barrel) =>
        () =>
        {
            // The icon scan starts with the first catalog build.
            if (_icons == null && _iconScan == null) _iconScan = WebIcons.StartScan();
            return new CatalogBuild(new Tables(config, barrel, this));
        };

    private void LogBuilt(Catalog catalog) => _log($"read {catalog.Ingredients.Count} brewable foods and {catalog.Drinks.Count} drinks");

    /// <summary>The icon index once its scan has finished; none while it still runs.</summary>
    private IconIndex? IconsIfIn()
    {
        if (_icons != null) return _icons;
        _iconScan ??= WebIcons.StartScan();
        // Returns null while the scan still runs.
        if (!_iconScan.IsCompleted) return null;
        IconIndex icons;
        string note;
        // A failed or cancelled scan leaves an empty index, so icons are not asked again, and its
        // message is logged.
        if (_iconScan.Status != TaskStatus.RanToCompletion)
            (icons, note) = (IconIndex.Empty, "no web icons, foods and dishes will show letters instead: " + _iconScan.Exception?.GetBaseException().Message);
        else
            (icons, note) = _iconScan.Result;
        _icons = icons;
        // The task is dropped once its answer is held, so the note is logged only once.
        _iconScan = null;
        _log(note);
        return _icons;
    }

    private Places PlacesFor(ConfigManager config, AgentManager agents, long roleId, bool isChinese) =>
        _places is { } cached && cached.IsFor(config, agents, roleId, isChinese)
            ? cached : _places = new Places(config, agents, roleId, isChinese);

    /// <summary>One whole stack, which the game moves without asking whether part of it may stay.</summary>
    private bool QuickMove(ItemManager items, long instanceId, long fromOwnerId, long toOwnerId)
    {
        // Forgotten before the attempt, so even a refused move makes the next read look again.
        _fullReads.Forget();
        // The game moves the stack whole or refuses.
        var moved = items.TryQuickMoveItem(instanceId, fromOwnerId, toOwnerId, true, false);
        if (!moved) _log($"the game did not move stack {instanceId} from {fromOwnerId} to {toOwnerId}");
        return moved;
    }

    /// <summary>Every stack of a configured type in an owner's bag, for telling a split from a merge afterwards.</summary>
    private static HashSet<long> IdsOf(ItemManager items, long ownerId, int configId)
    {
        var ids = new HashSet<long>();
        var stacks = items.GetItemDataList(ownerId);
        for (var i = 0; stacks != null && i < stacks.Count; i++)
        {
            var stack = stacks[i];
            // Keeps only stacks of the given item, by instance id.
            if (stack is { ItemConfigId: var config } && config == configId) ids.Add(stack.InstanceId);
        }
        return ids;
    }

    /// <summary>The stack a split created, which is the one the source does not hold before.</summary>
    private static long NewId(HashSet<long> now, HashSet<long> before)
    {
        // For example, before {11, 12} and now {11, 12, 15} give 15; gives 0 when every id was
        // there before.
        foreach (var id in now)
            if (!before.Contains(id)) return id;
        return 0;
    }

    /// <summary>Whether an owner's food is set apart from brewing: excluded from the game's cost pool,
    /// a neighbour's basket, or a stove.</summary>
    private static bool IsSetApart(long ownerId)
    {
        // The cost pool test comes first; furniture is looked up only when it fails, and with no
        // world no furniture matches.
        if (ItemManager.IsExcludedFromCostPool(ownerId)) return true;
        var furniture = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetAgent(ownerId)?.TryCast<Furniture>();
        return IsNeighborBasket(furniture) || IsStove(furniture);
    }

    /// <summary>Whether a furniture cooks.</summary>
    private static bool IsStove(Furniture? furniture) => furniture != null && AgentTools.GetAgentComponent<CookingComponent>(furniture) != null;

    private static bool IsNeighborBasket(Furniture? furniture)
    {
        // A basket id of 0 or less means no furniture counts as a basket.
        var basketId = NeighborRules.GetBasketFurnitureId();
        return furniture != null && basketId > 0 && furniture.AgentConfigId == basketId;
    }

    /// <summary>
    /// Null when agents are missing, the id is unknown or the agent is not furniture.
    /// </summary>
    private static Furniture? FurnitureOf(AgentManager? agents, long furnitureId) => agents?.GetAgent(furnitureId)?.TryCast<Furniture>();

    private int PressCount(string operation, Func<int> press)
    {
        // Forgotten before the action, even if it throws; an exception gives 0.
        _fullReads.Forget();
        try { return press(); } catch (Exception ex) { ReportOnce(operation, ex); return 0; }
    }

    private bool Press(string operation, Func<bool> press)
    {
        // As in PressCount, but an exception gives false.
        _fullReads.Forget();
        try { return press(); } catch (Exception ex) { ReportOnce(operation, ex); return false; }
    }

    /// <summary>
    /// Full reads everything, Screen reads the bag and the open barrel with the stored stock,
    /// Barrels reads barrels alone.
    /// </summary>
    private enum ReadMode { Full, Screen, Barrels }

    /// <summary>The game's own name for an item, with its own rules for where that name was written.</summary>
    private static string ItemName(ConfigManager config, Config_Item item) => Translate(config, item.ItemName) ?? NonEmpty(item.ItemName_Local) ?? NonEmpty(item.ItemName) ?? $"Item {item.ID}";

    /// <summary>An item's web icon if it has one, falling back to its inventory icon.</summary>
    private static string? IconName(Config_Item item) => NonEmpty(item.WebIcon) ?? NonEmpty(item.Icon);

    /// <summary>The item's text in the player's language, which is not always what its own row shows.</summary>
    private static string? Translate(ConfigManager config, string? key)
    {
        // Empty keys give null so callers move on to their next choice.
        if (string.IsNullOrEmpty(key)) return null;
        var text = config.GetLocalTxt(key);
        // The game returns the key itself when it has no text, and that also counts as no
        // translation.
        return string.IsNullOrEmpty(text) || text == key ? null : text;
    }

    /// <summary>
    /// Whitespace counts as empty, so blank names fall through to the next choice.
    /// </summary>
    private static string? NonEmpty(string? text) => string.IsNullOrWhiteSpace(text) ? null : text;

    /// <summary>
    /// Holds the operation names already reported, for the life of this object.
    /// </summary>
    private readonly HashSet<string> _reportedFailures = [];

    private void ReportOnce(string operation, Exception ex)
    {
        // The first failure of each operation is logged with its full exception; later ones are
        // silent.
        if (_reportedFailures.Add(operation))
            _log($"{operation} failed (each kind reported once): {ex}");
    }
}
