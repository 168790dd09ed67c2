/*
 * Stand-in for ExiledToolkit, a plug-in this one depends on: the toast kinds and the toast call.
 * A toast is handed to whoever listens (a host prints it).
 */
namespace ExiledToolkit;

/// <summary>How a toast or status line is styled.</summary>
public enum ToastKind { Normal, Success, Warning, Error }

/// <summary>Short messages shown over the game.</summary>
public static class Toast
{
    /// <summary>Raised for each toast with its source, text and kind.</summary>
    public static event Action<string, string, ToastKind>? Shown;

    public static void Show(string source, string text, ToastKind kind = ToastKind.Normal) => Shown?.Invoke(source, text, kind);
}
