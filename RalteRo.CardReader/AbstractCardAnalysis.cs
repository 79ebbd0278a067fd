/*
 * Collects card reads and turns them into an analysis result. Update parses each raw read state
 * into a Reading and appends it to a shared list. Calculate fixes the card id, splits the reads
 * into high-, low- and undecided-cohesion groups by byte count, and hands all reads to the
 * subclass's EstimateLightning. Result then derives ampere, confidence and completeness from that
 * estimate. Clear empties the reads and resets the id and card type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalteRo.Util.Linq;
using RalteRo.Util.Math;

namespace RalteRo.CardReader
{
	public abstract class AbstractCardAnalysis : ICardAnalysis
	{
		private readonly IList<Reading> _readings;
		private int? _cardId;
		public static double DefaultCardOffset = 1;
		public static double DefaultConductorCrossSection = 10;
		/// <summary>
		/// Standard normal quantile for a two-sided 95% interval.
		/// </summary>
		public static double DefaultConfidenceFactor = 1.95996398454;

		/// <summary>
		/// Null arguments take the static defaults as they are at construction, so later changes to
		/// the defaults leave existing instances untouched.
		/// </summary>
		protected AbstractCardAnalysis(int? cardId = null, double? cardOffset = null,
													 double? conductorCrossSection = null, double? confidenceFactor = null, IList<Reading> readings = null)
		{
			CardId = cardId;
			CardOffset = cardOffset ?? DefaultCardOffset;
			ConductorCrossSection = conductorCrossSection ?? DefaultConductorCrossSection;
			ConfidenceFactor = confidenceFactor ?? DefaultConfidenceFactor;
			_readings = readings ?? new List<Reading>();
		}


		protected IEnumerable<Reading> Readings => _readings;
		private IEnumerable<ICardReadInfo> CardInfos => _readings.Select(x => x.CardReadInfo);
		public double CardOffset { get; set; }
		public double ConductorCrossSection { get; set; }
		public double ConfidenceFactor { get; set; }
		public int? CardType { get; set; }

		#region Iface Implement

		public void Clear() => InnerClear();

		protected void InnerClear()
		{
			_readings.Clear();
			_cardId = null;
			CardType = null;
		}

		public async Task Update(IReadState state)
		{
			// ParseState returns null instead of throwing; ExceptionDispatchInfo rethrows the
			// captured exception with its original stack trace.
			var reading = Reading.ParseState(state, out var ex);
			if (reading == null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
			// Reading CardId makes a null CardReadInfo fail here, before the reading is stored.
			var _ = reading.CardReadInfo.CardId;
			_readings.Add(reading);
		}

		/// <summary>
		/// An id that was set wins; otherwise it is guessed afresh from the current reads on every
		/// get.
		/// </summary>
		public int? CardId { get => _cardId ?? GuessId(); set => _cardId = value; }

		private int? GuessId()
		{
			// Picks the most frequent non-null id. For ids {5,5,7,null,null,null}, the null group
			// is largest but skipped, so 5 is returned; the stable sort keeps the first-seen id on
			// ties.
			var fin = CardInfos.GroupBy(x => x.CardId, (id, infos) => new { id, cnt = infos.Count() })
				.OrderByDescending(x => x.cnt).FirstOrDefault(x => x.id.HasValue);
			return fin?.id;
		}

		protected virtual int HighCohesionLowerBytesLimit() => 20;
		protected virtual bool IsClearlyHighCohesion(Reading r)
		{
			// Needs a positive id, the high-cohesion flag and more than
			// HighCohesionLowerBytesLimit bytes.
			if (r.CardReadInfo is { CardId: > 0, HighCohesion: true })
			{
				return r.Count > HighCohesionLowerBytesLimit();
			}

			return false;
		}

		protected virtual bool IsLowCohesion(Reading r, double estimatedClearlyHighCohesionCount, ICollection<Reading> clearlyHighCohesion)
		{
			if (r.CardReadInfo is { HighCohesion: true }) return false;

			if (r.CardReadInfo is { HighCohesion: false, CardId: > 0 } && r.Count < estimatedClearlyHighCohesionCount) return true;

			// For an estimate of 60, a count of 40 gives 60, not above 60, so the read is low. A
			// count of 41 gives 61.5, so it is not low.
			if (r.Count * 1.5 > estimatedClearlyHighCohesionCount) return false;

			return true;
		}

		protected virtual double EstimateRealReading(IEnumerable<Reading> readings)
		{
			var sortByLen = readings.OrderBy(x => x.Count).ToList();
			var cnt = sortByLen.Count;
			// Sorted indices from cnt/4 to 3*cnt/4 get weight 0.01 and the outer ones 1. For
			// cnt=8, indices 2..6 are damped and 0, 1 and 7 count fully.
			var wts = sortByLen.Select((x, i) => new { weight = i >= cnt / 4 && i <= 3 * cnt / 4 ? .01 : 1d, value = x });
			return wts
				.NanInfKnuthAgg(x => x.value.Count, x => x.weight)
				.Mean();
		}

		protected virtual ILookup<bool?, Reading> ResultsByHighCohesion()
		{
			// The high group's estimated length is the yardstick for the low test. Reads in
			// neither group go under the null key, so each reading lands in exactly one group.
			var highCohesion = _readings.Where(IsClearlyHighCohesion).OrderBy(x => x.Count).ToList();
			var estHighCount = EstimateRealReading(highCohesion);

			var highSet = highCohesion.ToHashSet();
			var lowSet = _readings.Where(x => !highSet.Contains(x))
				.Where(r => IsLowCohesion(r, estHighCount, highSet)).ToHashSet();
			var undefinedSet = _readings.Where(x => !highSet.Contains(x)).Where(x => !lowSet.Contains(x)).ToHashSet();
			return highSet.Select(r => new { high = (bool?)true, r })
			.Concat(lowSet.Select(r => new { high = (bool?)false, r }))
			.Concat(undefinedSet.Select(r => new { high = (bool?)null, r }))
			.ToLookup(x => x.high, x => x.r);
		}

		public virtual int MaxByteCount => 170;

		public IAnalysisResult Calculate()
		{
			// Stores the guessed id so later Updates cannot change it until Clear.
			_cardId = CardId;
			var resultsByHighCohesion = ResultsByHighCohesion();
			var sortedCoHighReadings = resultsByHighCohesion[true].ToList();
			var estCardLen = EstimateRealReading(sortedCoHighReadings);
			var sortedCoLowReadings = resultsByHighCohesion[false].ToList();
			var estPartialLength = EstimateRealReading(sortedCoLowReadings);
			return new Result
			{
				LightningEstimate = EstimateLightning(_readings),
				CardId = CardId,
				RawReadStates = _readings.Select(x => x.RawReadState).ToList()
			};
		}

		public abstract ICardAnalysis SnapshotReadStates();

		protected abstract LightningEstimate EstimateLightning(IEnumerable<Reading> readings);
		#endregion

		protected static double Completeness(IList<double> length, double maxLength)
		{
			// Averages the non-NaN lengths and clamps their ratio to maxLength into [0,1]. For
			// lengths 40, 80 and NaN with a maximum of 100, the result is 0.6. Empty or all-NaN
			// input gives NaN.
			var vals = length.EmptyIfNull().Where(x => !double.IsNaN(x));
			if (!vals.Any()) return double.NaN;
			var average = vals.Average();
			return System.Math.Max(System.Math.Min(1, average / maxLength), 0);
		}

		public class Reading
		{
			private IReadState _readState;

			protected Reading() { }
			public ICardReadInfo CardReadInfo { get; private set; }
			public int Count => Content.Count();
			public IList<byte> Content { get; private set; }

			public IReadState RawReadState => _readState;

			public static Reading ParseState(IReadState readState, out Exception ex)
			{
				try
				{
					var ci = readState.Parse();
					// Payload comes from the read state's element 3; a null payload becomes empty
					// content.
					var content = readState[3].Payload?.ToList() ?? new List<byte>();

					ex = null;
					return new Reading
					{
						_readState = readState,
						CardReadInfo = ci,
						Content = content
					};
				}
				catch (Exception ca)
				{
					ex = ca;
					return null;
				}
			}
		}

		public class LightningEstimate
		{
			public double Quality;
			public double Estimate;
			public double ConfidenceIntervalLowerLimit;
			public double ConfidenceIntervalUpperLimit;
			public double CardLength;
			public IList<double> HiCoLengths;
			public IList<double> LoCoLength;
		}

		public class Result : IAnalysisResult
		{
			public LightningEstimate LightningEstimate
			{
				get;
				set;
			}
			public int? CardId { get; set; }
			public double? Ampere => LightningEstimate?.Estimate;
			/// <summary>
			/// With no positive Ampere, this is the upper limit alone; otherwise it is the
			/// interval's half-width, so 8..12 gives 2.
			/// </summary>
			public double Confidence => Ampere is not > 0 ? LightningEstimate.ConfidenceIntervalUpperLimit
								: (LightningEstimate.ConfidenceIntervalUpperLimit - LightningEstimate.ConfidenceIntervalLowerLimit) / 2;
			public double Quality => LightningEstimate.Quality;
			public double LowCoComplete => Completeness(LightningEstimate.LoCoLength, LightningEstimate.CardLength);
			public double HighCoComplete => Completeness(LightningEstimate.HiCoLengths, LightningEstimate.CardLength);
			public IEnumerable<IReadState> RawReadStates { get; set; }
			public IList<double> EstimateRemainsLowCo => LightningEstimate.LoCoLength?.EmptyIfNull()?.ToList();
			public IList<double> EstimateRemainsHighCo => LightningEstimate.HiCoLengths?.EmptyIfNull()?.ToList();
			public double CardLengthMM => LightningEstimate.CardLength;
		}
	}
}
