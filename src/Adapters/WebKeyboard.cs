/*
 * Holds the game's keys back while the page's search field is typed into, and hands them back
 * when typing stops or the screen closes.
 */
using GameCore.HotUpdate;

namespace BrewingHub.Adapters;

/// <summary>
/// The keyboard, as the page claims it for typing.
/// </summary>
internal sealed class WebKeyboard
{
    /// <summary>Whether this page holds the keys now.</summary>
    private bool _isClaimed;

    /// <summary>While claimed, the game's keys do not act on what is typed.</summary>
    public void Claim()
    {
        _isClaimed = true;
        GameInput.IsTextInputActive = true;
    }

    /// <summary>Hands the keys back, only when this page claimed them.</summary>
    public void Release()
    {
        if (!_isClaimed) return;
        _isClaimed = false;
        GameInput.IsTextInputActive = false;
    }
}
