/*
 * Sends each message to BepInEx's log and, while IsFileOn is set, to the mod's own file with a
 * timestamp. HookFailure.Is picks Error or Info as the BepInEx level. The file is opened on the
 * first write after it is switched on, then kept open and appended to. A failed write closes it,
 * and the next write opens it again. Only the file part runs under _gate.
 */
using BepInEx.Logging;
using BrewingHub.Core;

namespace BrewingHub.Adapters;

// Writes the mod's own log file, created next to the game's.

internal sealed class BrewLog
{
    private readonly ManualLogSource _bepinex;
    private readonly string _path;
    private readonly object _gate = new();
    private StreamWriter? _file;
    /// <summary>
    /// Turns only the file on or off; BepInEx gets every message either way. Switching it off does
    /// not close a file that is already open.
    /// </summary>
    public bool IsFileOn { get; set; }

    public BrewLog(ManualLogSource bepinex, string path)
    {
        _bepinex = bepinex;
        _path = path;
    }

    // Everything in the mod's log goes through here: to BepInEx's log, and to
    // the mod's own file while that is on.
    public void Write(string message)
    {
        try
        {
            // Error, not Info: the level is what puts "[Error" on a bracket a
            // failure is searched for by, and "[Info" on one it is not.
            if (HookFailure.Is(message)) _bepinex.LogError(message);
            else _bepinex.LogInfo(message);
        }
        catch (Exception)
        {
            // A failed log write must not break the caller.
        }

        WriteFileOnly(message);
    }

    // A line for the mod's own file only, kept out of the game's log.
    public void WriteFileOnly(string message)
    {
        if (!IsFileOn) return;
        // _gate keeps both the lazy open and the writes from interleaving across threads. The time
        // is local, with milliseconds.
        lock (_gate) AppendToFile($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
    }

    // A write that fails is dropped - the log is diagnostics, and a diagnostics
    // write must never break the behaviour it is recording.
    private void AppendToFile(string line)
    {
        try
        {
            // Null on the first write, and again after any failure, so a write that fails once can
            // succeed later.
            _file ??= OpenFile();
            _file.WriteLine(line);
        }
        catch (Exception)
        {
            CloseFile();
        }
    }

    // Shared, so the file can be read while the game is running.
    private StreamWriter OpenFile()
    {
        // FileMode.Append creates the file if it is missing, and AutoFlush pushes each line to
        // disk as it is written.
        return new StreamWriter(new FileStream(_path, FileMode.Append,
            FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
    }

    // The next write reopens the file.
    private void CloseFile()
    {
        try
        {
            _file?.Dispose();
        }
        catch (Exception)
        {
            // Closing is best effort.
        }

        _file = null;
    }
}
