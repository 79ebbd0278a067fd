/*
 * Data contract for one card reading: three raw track byte arrays, an optional TrackTypeHiCo flag
 * and the id of the report that owns it.
 */
using System;
using System.Runtime.Serialization;
using System.Xaml;

namespace RalteRo.LightningRegistration
{
    [KnownType(typeof(System.Xaml.XamlException))]
    [KnownType(typeof(TrackData))]
    [KnownType(typeof(byte[]))]
    [KnownType(typeof(Reports))]
    [DataContract]
    public class TrackData
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public byte[] Track1 { get; set; }
        [DataMember] public byte[] Track2 { get; set; }
        [DataMember] public byte[] Track3 { get; set; }
        [DataMember] public Nullable<bool> TrackTypeHiCo { get; set; }
        [DataMember] public int ReportsId { get; set; }
        /// <summary>
        /// Left out of serialization; ReportsId alone carries the link to the report, so a report
        /// and its tracks do not serialize each other in a loop.
        /// </summary>
        [IgnoreDataMember]
        public virtual Reports Reports { get; set; }
    }
}
