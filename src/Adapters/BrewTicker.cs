/*
 * A Unity component that calls the current brewing session's Update once per frame, doing nothing
 * while no session is set. An exception from an update is caught and logged once per distinct type
 * and message. Logging stops after twenty distinct failures, with one closing note.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrewingHub.Adapters
{
    /// <summary>
    /// Runs the current brewing session once per frame and keeps a failing update from flooding the log.
    /// </summary>
    public sealed class BrewTicker : MonoBehaviour
    {
        internal static BrewSession Session;
        /// <summary>
        /// Starts as a no-op, so failures before a logger is assigned are dropped silently.
        /// </summary>
        internal static Action<string> Log = _ => { };

        /// <summary>How many distinct update failures are logged before further ones are dropped.</summary>
        private const int MaxReportedFailures = 20;

        /// <summary>Each distinct failure is reported once, up to <see cref="MaxReportedFailures"/>, so a broken update does not repeat every frame.</summary>
        private static readonly HashSet<string> ReportedFailures = new HashSet<string>();

        public BrewTicker(nint pointer) : base(pointer)
        {
        }

        private void Update()
        {
            try
            {
                Session?.Update();
            }
            catch (Exception ex)
            {
                ReportFailure(ex);
            }
        }

        private static void ReportFailure(Exception ex)
        {
            // The key is the exception type's full name plus its message. Add returns false for a
            // repeat, and once the cap of twenty is reached, nothing more is logged or added.
            if (ReportedFailures.Count >= MaxReportedFailures || !ReportedFailures.Add(ex.GetType().FullName + ": " + ex.Message))
            {
                return;
            }

            Log($"update failed (each distinct failure reported once): {ex}");

            // Only the twentieth distinct failure adds this note, since the count cannot grow past
            // the cap.
            if (ReportedFailures.Count == MaxReportedFailures)
            {
                Log($"{MaxReportedFailures} distinct update failures reported; further ones are not logged");
            }
        }
    }
}
