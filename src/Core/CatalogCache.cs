/*
 * Holds one finished catalog with the key and drinks need it was built for, plus at most one
 * running CatalogBuild wrapped in a SlicedJob. For starts or restarts that job and returns what is
 * already built. Advance drives the job each tick and, on completion, promotes its result to the
 * serving catalog. Drop abandons the job but keeps the finished catalog.
 */
using System.Collections.Generic;

namespace BrewingHub.Core;

/// <summary>
/// The catalog's whole cache: the last complete catalog with the key it was built for,
/// and the resumable build that is running, if any.
/// </summary>
public sealed class CatalogCache<TKey>
{
    private static readonly EqualityComparer<TKey> Same = EqualityComparer<TKey>.Default;

    private Catalog? _built;
    private TKey _builtKey;
    private bool _builtWithDrinks;

    private CatalogBuild? _build;
    private SlicedJob? _job;
    private TKey _jobKey;
    private bool _jobWithDrinks;

    /// <summary>True while a build is in flight.</summary>
    public bool IsBuilding => _job is not null;

    /// <summary>
    /// The last build's result while it still serves the key and still meets the
    /// need; null otherwise. Starts nothing.
    /// </summary>
    public Catalog? Built(TKey key, bool needsDrinks) =>
        _built is not null && Same.Equals(_builtKey, key)
        && (_builtWithDrinks || !needsDrinks)
            ? _built
            : null;

    /// <summary>
    /// The catalog to serve, starting or continuing the resumable build. A key change
    /// or a need for drinks the running build lacks restarts it.
    /// </summary>
    public Catalog? For(TKey key, bool needsDrinks, Func<CatalogBuild> start)
    {
        Catalog? built = Built(key, needsDrinks);
        if (built is not null) return built;

        // A running job that already has drinks keeps running for a caller that does not need
        // them.
        if (_job is null || !Same.Equals(_jobKey, key)
            || (needsDrinks && !_jobWithDrinks))
        {
            _build = start();
            _job = new SlicedJob(_build.Steps());
            _jobKey = key;
            _jobWithDrinks = needsDrinks;
        }
        // This may be a catalog for an earlier key, or null before any build has finished.
        return _built; // the last complete catalog keeps serving while one is rebuilding
    }

    /// <summary>
    /// Drive the job for one tick within the given slice budget. Returns the catalog when
    /// the build completes (and becomes the serving one), null otherwise. A job that fails
    /// Drops and rethrows.
    /// </summary>
    public Catalog? Advance(Func<bool> isSliceSpent)
    {
        if (_job is null || _build is null) return null;

        bool done;
        try { done = _job.Advance(isSliceSpent); }
        catch { Drop(); throw; }
        if (!done) return null;

        _built = _build.Result;
        _builtKey = _jobKey;
        _builtWithDrinks = _jobWithDrinks;
        _job = null;
        _build = null;
        return _built;
    }

    public void Drop()
    {
        _job = null;
        _build = null;
    }
}
