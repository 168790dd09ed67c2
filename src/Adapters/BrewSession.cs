/*
 * Keeps the brewing web page in step with the station and carries out what the page asks. Each
 * Update first drains the queued page commands. Most of them go through Press, which logs the
 * outcome, shows a status line and refreshes at once. It then calls the prepare hook and refreshes
 * when the periodic timer runs out or the screen has just opened or closed. Refresh reads the
 * station and compares each barrel with its last snapshot to announce finished brews, store
 * bottles and start "brew again" barrels, then sends the state to the feed. The sets and maps
 * keyed by furniture id are shared by all of these, and they are cleared when no game is found.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using BrewingHub.Core;
using ExiledToolkit;
using UnityEngine;

namespace BrewingHub.Adapters
{
    /// <summary>
    /// One brewing session: keeps the web page in step with the brewing station and carries out every command the page sends.
    /// </summary>
    internal sealed class BrewSession
    {
        /// <summary>Read while the screen is open.</summary>
        private const float OpenRefreshSeconds = 0.5f;

        /// <summary>Read while the screen is closed, so finished barrels and "brew again" are still noticed.</summary>
        private const float ClosedRefreshSeconds = 5f;

        /// <summary>How often the open screen is asked whether it has closed or reopened, which comes far sooner than the next periodic read.</summary>
        private const float ScreenCheckSeconds = 0.1f;

        private readonly IBrewGame _game;
        private readonly WebPage _page;
        /// <summary>
        /// Given a result item id, this returns the bottle name and count that were stored, or null
        /// when nothing was stored.
        /// </summary>
        private readonly Func<int, (string Name, int Count)?> _putAway;
        private readonly Func<bool> _isBrewScreenOpen;
        /// <summary>
        /// Takes whether the brewing screen is open; Refresh passes that value straight through.
        /// </summary>
        private readonly Func<bool, BrewRead> _readScreen;
        private readonly Action _prepare;
        private readonly StateFeed _feed;
        private readonly WebKeyboard _keyboard = new WebKeyboard();
        private readonly Action<string> _log;

        /// <summary>
        /// Passed by value to every load and add call and into BrewExtras, so a change only reaches
        /// the page when _extras is rebuilt.
        /// </summary>
        private bool _isSpoilingFirst = true;
        private bool _isPuttingAway;
        private BrewExtras _extras;
        /// <summary>
        /// Furniture ids of barrels marked to brew the same thing again once they are collected.
        /// </summary>
        private readonly HashSet<long> _again = new HashSet<long>();
        /// <summary>
        /// The last known strength for each barrel, so a barrel that is already empty can still be
        /// loaded again at the strength it had.
        /// </summary>
        private readonly Dictionary<long, int> _lastTier = new Dictionary<long, int>();
        /// <summary>
        /// The previous snapshot of each barrel. The first time a barrel is seen, it is only
        /// recorded, so that read never counts as a change.
        /// </summary>
        private readonly Dictionary<long, Barrel> _seen = new Dictionary<long, Barrel>();
        /// <summary>
        /// The catalog from the latest Ready read, for StoreBottles, which runs without a cellar.
        /// </summary>
        private Catalog _catalog;
        /// <summary>
        /// Zero means the next Update refreshes at once.
        /// </summary>
        private float _nextRefreshAt;
        private float _nextScreenCheckAt;
        /// <summary>
        /// The open state that HasScreenFlipped saw last; Refresh also uses it to pick the refresh
        /// interval.
        /// </summary>
        private bool _wasScreenOpen;

        public BrewSession(IBrewGame game, WebPage page, Func<int, (string Name, int Count)?> putAway, Func<bool> isBrewScreenOpen, Func<bool, BrewRead> readScreen, Action prepare, Action<string> log)
        {
            _game = game;
            _page = page;
            _putAway = putAway;
            _isBrewScreenOpen = isBrewScreenOpen;
            _readScreen = readScreen;
            _prepare = prepare;
            _feed = new StateFeed(page.Catalog, page.Brew);
            _extras = new BrewExtras(_again, _isSpoilingFirst);
            _log = log;
        }

        private static bool IsChinese => GameLanguage.IsChinese();

        /// <summary>Applies new settings and resends the state, so the page shows them right away.</summary>
        public void UseSettings(bool isSpoilingFirst, bool isPuttingAway)
        {
            _isSpoilingFirst = isSpoilingFirst;
            _isPuttingAway = isPuttingAway;
            _extras = new BrewExtras(_again, _isSpoilingFirst);
            // Sets the refresh time to zero, so the very next Update sends the state with the new
            // extras.
            ForgetSent();
        }

        public void Update()
        {
            // Unscaled time keeps the timers running when the game's time scale is slowed or
            // paused.
            float now = UnityEngine.Time.unscaledTime;
            _page.KeepInstalled(now);

            while (PageMessages.TryTake(out PageCommand command))
            {
                HandleSafely(command);
            }

            _prepare();

            // When the periodic refresh is due, the short-circuit skips HasScreenFlipped, so
            // _wasScreenOpen is only updated on frames where that check actually runs.
            if (now >= _nextRefreshAt || HasScreenFlipped(now))
            {
                Refresh(now);
            }
        }

        /// <summary>Notices the screen closing or reopening well before the next periodic read, so the page follows the game at once.</summary>
        private bool HasScreenFlipped(float now)
        {
            if (now < _nextScreenCheckAt)
            {
                return false;
            }

            // The check is limited to once every 0.1 s, because _isBrewScreenOpen is called no
            // more often than that.
            _nextScreenCheckAt = now + ScreenCheckSeconds;
            bool isOpen = _isBrewScreenOpen();

            if (isOpen == _wasScreenOpen)
            {
                return false;
            }

            _wasScreenOpen = isOpen;

            if (!isOpen)
            {
                // A closed screen gives up the keyboard, so a claim made while typing does not
                // outlast the screen.
                _keyboard.Release();
            }

            return true;
        }

        /// <summary>
        /// Catches failures outside Press, such as an unknown command, so one bad message does not
        /// stop the rest of the queue from being drained.
        /// </summary>
        private void HandleSafely(PageCommand command)
        {
            try
            {
                Handle(command);
            }
            catch (Exception ex)
            {
                _log($"page command {command} failed: {ex}");
                _page.Status(Texts.Failed.Pick(IsChinese), ToastKind.Error);
            }
        }

        private void Handle(PageCommand command)
        {
            switch (command)
            {
                // The page script has (re)started, so the words, the catalog and the last sent
                // state are all dropped, and the next refresh sends everything again.
                case PageCommand.Ready:
                    _log("page script ready");
                    _page.ForgetWords();
                    _feed.ForgetCatalog();
                    ForgetSent();
                    break;
                case PageCommand.NoScript:
                    _page.Install();
                    break;
                case PageCommand.Note note:
                    _log($"page: {note.Text}");
                    break;
                case PageCommand.Focus focus:
                    // While a page field is being typed into, the keyboard is claimed for the
                    // page; otherwise it is handed back.
                    if (focus.IsTyping)
                    {
                        _keyboard.Claim();
                    }
                    else
                    {
                        _keyboard.Release();
                    }

                    break;
                case PageCommand.Load load:
                    Press($"load {load.Tier}", () => LoadOpen(load.Tier));
                    break;
                case PageCommand.Add add:
                    Press($"add {add.ItemId}", () => BrewRun.Add(_game, add.ItemId, _isSpoilingFirst, IsChinese));
                    break;
                case PageCommand.Remove remove:
                    Press($"remove {remove.ItemId}", () => BrewRun.Remove(_game, remove.ItemId, IsChinese));
                    break;
                case PageCommand.Empty _:
                    Press("empty", () => BrewRun.Empty(_game, IsChinese));
                    break;
                case PageCommand.Collect collect:
                    Press($"collect {collect.FurnitureId}", () => BrewRun.Collect(_game, collect.FurnitureId, IsChinese));
                    break;
                case PageCommand.CollectAgain _:
                    Press("collect again", CollectAgain);
                    break;
                case PageCommand.Rebrew rebrew:
                    Press($"again {rebrew.FurnitureId} {rebrew.IsOn}", () => SetAgain(rebrew.FurnitureId, rebrew.IsOn));
                    break;
                default:
                    // HandleSafely catches this, logs it and shows the failed status.
                    throw new InvalidOperationException($"unhandled page command {command}");
            }
        }

        private Pressed LoadOpen(int tier)
        {
            // Loading needs a ready game and an open barrel; otherwise the press is refused with a
            // worded reason.
            if (_game.Read() is not BrewRead.Ready ready)
            {
                return new Pressed(false, Texts.NoGame.Pick(IsChinese));
            }

            Cellar cellar = ready.Cellar;

            if (cellar.OpenId is not long barrelId)
            {
                return new Pressed(false, Texts.NoBarrel.Pick(IsChinese));
            }

            Pressed result = BrewRun.Load(_game, barrelId, tier, _isSpoilingFirst, IsChinese);

            if (result.IsDone)
            {
                // The strength is only remembered on success, so a refused load never replaces the
                // strength a later rebrew would use.
                _lastTier[barrelId] = tier;
            }

            return result;
        }

        /// <summary>Collects the open barrel's brew and puts the same thing on again, with whatever is in hand.</summary>
        private Pressed CollectAgain()
        {
            if (_game.Read() is not BrewRead.Ready ready)
            {
                return new Pressed(false, Texts.NoGame.Pick(IsChinese));
            }

            Cellar cellar = ready.Cellar;

            if (cellar.Open is not Barrel barrel)
            {
                return new Pressed(false, Texts.NoBarrel.Pick(IsChinese));
            }

            // With no strength from the contents or from memory, the brew cannot be repeated, so
            // the press is refused before anything is collected.
            if (TierOf(cellar, barrel) is not int tier)
            {
                return new Pressed(false, Texts.NotDone.Pick(IsChinese));
            }

            // The snapshot is dropped first, so the next Watch sees the barrel as new rather than
            // as a change from Done to Empty, which would store its bottles and start it a second
            // time.
            _seen.Remove(barrel.FurnitureId);

            Pressed collected = BrewRun.Collect(_game, barrel.FurnitureId, IsChinese);

            if (!collected.IsDone)
            {
                return collected;
            }

            string stored = StoreBottles(barrel);
            // For example, "Collected." and "Stored 6 ..." are joined with a space; when nothing
            // was stored, only the collect message is kept.
            string message = stored == null ? collected.Message : $"{collected.Message} {stored}";

            // The combined message goes into the load-and-start call, which produces the final
            // answer shown on the page.
            return BrewRun.LoadAndStart(_game, barrel.FurnitureId, tier, _isSpoilingFirst, IsChinese, message);
        }

        /// <summary>Puts a finished barrel on again, or takes it off, and words the answer.</summary>
        private Pressed SetAgain(long furnitureId, bool isOn)
        {
            if (_game.Read() is not BrewRead.Ready ready)
            {
                return new Pressed(false, Texts.NoGame.Pick(IsChinese));
            }

            Cellar cellar = ready.Cellar;

            if (cellar.BarrelOf(furnitureId) is not Barrel barrel)
            {
                return new Pressed(false, Texts.NoBarrel.Pick(IsChinese));
            }

            // The mark is stored even when the barrel is not finished; Collected acts on it once
            // the barrel empties.
            if (isOn)
            {
                _again.Add(furnitureId);
            }
            else
            {
                _again.Remove(furnitureId);
            }

            // The current strength is remembered now, so a later collection still has a strength
            // to brew with.
            if (TierOf(cellar, barrel) is int tier)
            {
                _lastTier[furnitureId] = tier;
            }

            return new Pressed(true, (isOn ? Texts.AgainOn : Texts.AgainOff).Say(IsChinese, barrel.Name));
        }

        /// <summary>The strength of the brew in the barrel, from what is in it, or the last one remembered for it when it is empty.</summary>
        private int? TierOf(Cellar cellar, Barrel barrel)
        {
            // An empty barrel gives no current strength. The catalog's TierOf can also return null
            // for an item it does not know.
            int? current = barrel.State == BarrelState.Empty ? null : cellar.Catalog.TierOf(barrel.ResultItemId);

            if (current is not int tier)
            {
                // For example, if a barrel was loaded at strength 3 and later emptied, this
                // returns 3; a barrel never seen full returns null.
                return _lastTier.TryGetValue(barrel.FurnitureId, out int remembered) ? remembered : null;
            }

            return tier;
        }

        private void ForgetSent()
        {
            _feed.Forget();
            _nextRefreshAt = 0f;
        }

        private void Refresh(float now)
        {
            bool isOpen = _isBrewScreenOpen();
            // Reads the station with the same open flag that decides below whether a cellar is
            // sent.
            BrewRead read = _readScreen(isOpen);

            // An open screen that cannot brew says why on the page's status line.
            if (isOpen && read is BrewRead.NotReady notReady)
            {
                _page.Status(Texts.NotReady.Say(IsChinese, notReady.Reason), ToastKind.Warning);
            }

            if (read is BrewRead.NoGame)
            {
                // With no game, every per-barrel memory is dropped, so marks and strengths do not
                // carry over to the next game.
                ForgetGame();
            }

            Cellar cellar = (read as BrewRead.Ready)?.Cellar;

            if (cellar != null)
            {
                _catalog = cellar.Catalog;
            }

            // For example, with no cellar, or no open barrel, and the screen last seen closed, the
            // next read is 5 s away; in every other case it is 0.5 s.
            _nextRefreshAt = now + ((cellar == null || cellar.OpenId == null) && !_wasScreenOpen ? ClosedRefreshSeconds : OpenRefreshSeconds);

            // Watch runs even while the screen is closed, so finished barrels and "brew again" are
            // still handled.
            if (cellar != null && Watch(cellar))
            {
                // Something was collected or brewed again: read once more so the state sent now shows it.
                cellar = (_readScreen(isOpen) as BrewRead.Ready)?.Cellar ?? cellar;
            }

            // A closed screen sends null in place of the cellar.
            _feed.Send(isOpen ? cellar : null, _extras);
        }

        /// <summary>Announces barrels that finished, and stores what a barrel emptied under the "brew again" marker brewed with it.</summary>
        /// <returns>Whether a finished barrel was collected now, which asks for a fresh read of the station.</returns>
        private bool Watch(Cellar cellar)
        {
            bool wasCollected = false;

            foreach (Barrel barrel in cellar.Barrels)
            {
                // The strength is recorded on every read of a full barrel, so it is still known
                // after the barrel empties.
                if (barrel.State != BarrelState.Empty && cellar.Catalog.TierOf(barrel.ResultItemId) is int tier)
                {
                    _lastTier[barrel.FurnitureId] = tier;
                }

                if (!_seen.TryGetValue(barrel.FurnitureId, out Barrel before))
                {
                    _seen[barrel.FurnitureId] = barrel;
                    continue;
                }

                // The snapshot is replaced before the checks, so each change is acted on once
                // only.
                _seen[barrel.FurnitureId] = barrel;

                if (before.State == BarrelState.Brewing && barrel.State == BarrelState.Done)
                {
                    TellReady(cellar, barrel);
                }

                // The earlier snapshot is passed, since it is the one that was Done with the
                // finished brew, and the short-circuit calls Collected only on this change.
                if (before.State == BarrelState.Done && barrel.State == BarrelState.Empty && Collected(before))
                {
                    wasCollected = true;
                }
            }

            return wasCollected;
        }

        private void TellReady(Cellar cellar, Barrel barrel)
        {
            // An item missing from the catalog falls back to the generic drink word.
            string drink = cellar.Catalog.Items.TryGetValue(barrel.ResultItemId, out (string Name, string _) item)
                ? item.Name
                : Texts.Drink.Pick(IsChinese);

            Tell(Texts.BarrelReady.Say(IsChinese, barrel.Name, barrel.ResultCount, drink));
        }

        /// <summary>Puts a collected barrel's bottles away and, when the barrel is marked to brew again, starts the same brew.</summary>
        /// <returns>Whether anything was done, which asks for a fresh read of the station.</returns>
        private bool Collected(Barrel before)
        {
            string stored = StoreBottles(before);

            if (stored != null)
            {
                Tell(stored);
            }

            // Without a mark or a remembered strength, the only result is whether bottles were
            // stored.
            if (!_again.Contains(before.FurnitureId) || !_lastTier.TryGetValue(before.FurnitureId, out int tier))
            {
                return stored != null;
            }

            // An empty message is passed, because the outcome is worded through BrewAgainStarted
            // below.
            Pressed result = BrewRun.LoadAndStart(_game, before.FurnitureId, tier, _isSpoilingFirst, IsChinese, "");
            _log($"brew again {before.FurnitureId}: {(result.IsDone ? "done" : "refused")} -> {result.Message}");
            // A refused restart is shown as a warning toast rather than a success.
            Tell(Texts.BrewAgainStarted.Say(IsChinese, before.Name, result.Message), !result.IsDone);
            return true;
        }

        /// <summary>The words for putting a barrel's bottles away, or null when nothing was put away.</summary>
        private string StoreBottles(Barrel barrel)
        {
            // Nothing is stored when storing is off, when the barrel has no result item (id of
            // zero or less), or when _putAway returns null.
            if (!_isPuttingAway || barrel.ResultItemId <= 0 || _putAway(barrel.ResultItemId) is not (string bottle, int count))
            {
                return null;
            }

            // Before the first Ready read _catalog is null, and Catalog.Empty then gives the
            // generic drink word.
            string drink = (_catalog ?? Catalog.Empty).Items.TryGetValue(barrel.ResultItemId, out (string Name, string _) item) ? item.Name : Texts.Drink.Pick(IsChinese);
            return Texts.BottlesStored.Say(IsChinese, count, drink, bottle);
        }

        private void Tell(string text, bool isWarning = false)
        {
            _log(text);
            _page.Toast(text, isWarning ? ToastKind.Warning : ToastKind.Success);
        }

        private void ForgetGame()
        {
            _again.Clear();
            _lastTier.Clear();
            _seen.Clear();
        }

        /// <summary>
        /// Runs one command under a name used in the log. Any exception becomes the failed text.
        /// </summary>
        private void Press(string name, Func<Pressed> press)
        {
            string message;

            try
            {
                Pressed pressed = press();
                message = pressed.Message;
                _log($"{name}: {(pressed.IsDone ? "done" : "refused")} -> {message}");
            }
            catch (Exception ex)
            {
                message = Texts.Failed.Pick(IsChinese);
                _log($"{name} failed: {ex}");
            }

            // Error styling is chosen by comparing the message with the failed text, so a refusal
            // worded the same way is also shown as an error.
            _page.Status(message, message == Texts.Failed.Pick(IsChinese) ? ToastKind.Error : ToastKind.Normal);
            // Refreshes at once, so the page shows the effect of the command without waiting for
            // the timer.
            Refresh(UnityEngine.Time.unscaledTime);
        }
    }
}
