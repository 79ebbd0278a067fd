/*
 * Maps a track selection to the reader's track parameter byte. Checks run from Multi through pairs
 * to single tracks, and the first flag present wins, with '0' when none is.
 */
using RalteRo.CardReader;

namespace RalteRo.CardReader.Crt388
{
    public static class TrackIdExtensions
    {
        public static byte ToByteCrt388(this TrackSelection trackId)
        {
            return (byte)(
                trackId.HasFlag(TrackSelection.Multi) ? '7' :
                trackId.HasFlag(TrackSelection.Track1And2) ? '4' :
                trackId.HasFlag(TrackSelection.Track2And3) ? '5' :
                trackId.HasFlag(TrackSelection.Track1And3) ? '6' :
                trackId.HasFlag(TrackSelection.Track1) ? '1' :
                trackId.HasFlag(TrackSelection.Track2) ? '2' :
                trackId.HasFlag(TrackSelection.Track3) ? '3' :
                '0');
        }
        /// <summary>
        /// Same as ToByteCrt388 except tracks 2 and 3 map to '6' and tracks 1 and 3 to '5', the
        /// reverse of the Crt388 codes.
        /// </summary>
        public static byte ToByteCrt310(this TrackSelection trackId)
        {
            return (byte)(
                trackId.HasFlag(TrackSelection.Multi) ? '7' :
                trackId.HasFlag(TrackSelection.Track1And2) ? '4' :
                trackId.HasFlag(TrackSelection.Track2And3) ? '6' :
                trackId.HasFlag(TrackSelection.Track1And3) ? '5' :
                trackId.HasFlag(TrackSelection.Track1) ? '1' :
                trackId.HasFlag(TrackSelection.Track2) ? '2' :
                trackId.HasFlag(TrackSelection.Track3) ? '3' :
                '0');
        }
    }
}
