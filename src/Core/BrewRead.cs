/*
 * Models a state read as one of three nested outcomes.
 */
namespace BrewingHub.Core;

public abstract record BrewRead
{
    /// <summary>
    /// Private so only nested records can derive.
    /// </summary>
    private BrewRead()
    {
    }

    public sealed record NotReady(string Reason) : BrewRead;

    public sealed record Ready(Cellar Cellar) : BrewRead;

    public sealed record NoGame : BrewRead;
}
