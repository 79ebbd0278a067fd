/*
 * Data contract for one report: card id, dates, measured values, an embedded PDF and the TrackData
 * rows that belong to it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Lists types the DataContractSerializer may meet in member values beyond their declared
    /// types.
    /// </summary>
    [KnownType(typeof(System.Xaml.XamlException))]
    [KnownType(typeof(TrackData))]
    [KnownType(typeof(byte[]))]
    [KnownType(typeof(System.DateTime))]
    [DataContract]
    public class Reports
    {
        public Reports()
        {
            // Starts TrackData as an empty HashSet, so callers can add rows without a null check;
            // the setter can still replace the set.
            this.TrackData = new HashSet<TrackData>();
        }

        [DataMember] public int Id { get; set; }
        [DataMember] public int CardId { get; set; }
        [DataMember] public Nullable<DateTime> Timestamp { get; set; }
        [DataMember] public Nullable<double> Ampere { get; set; }
        [DataMember] public double Distance { get; set; }
        [DataMember] public string Installation { get; set; }
        [DataMember] public int DetectorShape { get; set; }
        [DataMember] public Nullable<double> HighCoComplete { get; set; }
        [DataMember] public Nullable<double> LowCoComplete { get; set; }
        [DataMember] public byte[] PdfFile { get; set; }
        [DataMember] public double Confidence { get; set; }
        [DataMember] public Nullable<System.DateTime> InstallationDate { get; set; }
        [DataMember] public Nullable<System.DateTime> ReplacementDate { get; set; }
        [DataMember] public string OperatorId { get; set; }
        [DataMember] public double DetectorCrossSection { get; set; }
        [DataMember] public string InstallationPlacement { get; set; }
        /// <summary>
        /// TrackData is serialized here, while TrackData.Reports is marked IgnoreDataMember, so the
        /// link from a report to its tracks and back does not recurse.
        /// </summary>
        [DataMember]
        public virtual ICollection<TrackData> TrackData { get; set; }
    }
}
