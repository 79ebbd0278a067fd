/*
 * Flag set selecting which card tracks to read, with helpers that turn a selection into track
 * numbers and count them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.CardReader
{
    [Flags]
    public enum TrackSelection
    {
        None = 0,
        Track1 = 2,
        Track2 = 4,
        Track3 = 8,
        Track1And2 = Track1|Track2,
        Track2And3 = Track2|Track3,
        Track1And3 = Track1|Track3,
        /// <summary>
        /// Multi and All both equal 14, so no flag check can tell them apart.
        /// </summary>
        Multi = Track1|Track2|Track3,
        All = Track1|Track2|Track3
    }

    public static class TrackIdExtensions
    {
        /// <summary>
        /// Yields the numbers in ascending order, for example 2 and 3 for Track2And3; None yields
        /// nothing.
        /// </summary>
        public static IEnumerable<int> EnumerateTrack(this TrackSelection trackId)
        {
            if (trackId.HasFlag(TrackSelection.Track1)) yield return 1;
            if (trackId.HasFlag(TrackSelection.Track2)) yield return 2;
            if (trackId.HasFlag(TrackSelection.Track3)) yield return 3;
        }

        /// <summary>
        /// Counts the selected tracks, so All gives 3 and None gives 0.
        /// </summary>
        public static int Count(this TrackSelection trackId) => trackId.EnumerateTrack().Count();
    }
}
