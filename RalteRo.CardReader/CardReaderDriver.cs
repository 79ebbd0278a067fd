using NLog;
using NLog.Fluent;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace RalteRo.CardReader
{

    public interface ICardReaderDriver
    {
        /// <summary>
        /// Initialize and maintains the connection to the cardreader.
        /// In case of an error connecting the cardreader. The <see cref="AnalysisException"/>-Event is fired and the method tries to reconnect after a short delay.
        /// </summary>
        /// <param name="getCardReader">Function that provides a new openend cardreader. In case of an exception the method will retry after a short delay</param>
        /// <param name="updateCardIdDecision">Optional function to decide if an otherwise aborting CardId change should not be considered an abort condition. <see cref="CardIdUpdateDecision"/></param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Task</returns>
        Task DriveReadings(Func<Task<ICardReader>> getCardReader, Func<ICardReadInfo, ICardAnalysis, Task<CardIdUpdateDecision>> updateCardIdDecision, CancellationToken cancellationToken);

        ICardAnalysis CardAnalysis { get; }

        event EventHandler<CardAnalysisUpdatedEventArgs> AnalysisUpdated;
        event EventHandler<CardAnalysisExceptionEventArgs> AnalysisException;
    }

    public class CardReaderDriver : ICardReaderDriver
    {
        public double EjectConfidence { get; set; }
        public int MaxTries { get; set; }
        public NLog.LogLevel ExceptionLogLevel { get; set; }
        public ICardAnalysis CardAnalysis { get; protected set; }
        public TimeSpan DelayBetweenReadings = TimeSpan.FromSeconds(1);
        public Logger Logger = LogManager.GetCurrentClassLogger();

        public CardReaderDriver(ICardAnalysis cardAnalysis, double? ejectConfidence = null, int? maxTries = null)
        {
            CardAnalysis = cardAnalysis;
            EjectConfidence = ejectConfidence ?? DefaultEjectConfidence;
            MaxTries = maxTries ?? DefaultMaxTries;
            ExceptionLogLevel = DefaultExceptionLogLevel;
        }


        protected IAnalysisResult CachedResult;
        /// <summary>
        /// Lazily computed; DoReadings clears CachedResult after each reading, so the next access
        /// recalculates from the updated analysis.
        /// </summary>
        public IAnalysisResult Result => (CachedResult ?? (CachedResult = CardAnalysis.Calculate()));

        /// <summary>
        /// Initialize and maintains the connection to the cardreader.
        /// In case of an error connecting the cardreader. The <see cref="AnalysisException"/>-Event is fired and the method tries to reconnect after <see cref="DelayBetweenReadings"/>.
        /// </summary>
        /// <param name="getCardReader">Function that provides a new openend cardreader. In case of an exception the method will retry after <see cref="DelayBetweenReadings"/></param>
        /// <param name="updateCardIdDecision">Optional function to decide if an otherwise aborting CardId change should not be considered an abort condition. <see cref="CardIdUpdateDecision"/></param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Task</returns>
        public async Task DriveReadings(Func<Task<ICardReader>> getCardReader, Func<ICardReadInfo, ICardAnalysis, Task<CardIdUpdateDecision>> updateCardIdDecision, CancellationToken cancellationToken)
        {
            // Never returns normally; only a cancelled token ends it, by an exception. Any other
            // failure, including a fresh reader connection, is reported through AnalysisException
            // and retried after DelayBetweenReadings.
            while (true)
            {
                try
                {
                    await InnerDriveReadings(getCardReader, updateCardIdDecision, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException ex)
                {
                    // A cancellation without a cancelled token (for example a reader
                    // timeout) counts as an ordinary reading error and is retried.
                    if (cancellationToken.IsCancellationRequested) throw;
                    else OnException(ex, CardAnalysis);
                }
                catch (Exception ex)
                {
                    OnException(ex, CardAnalysis);
                }

                // retry after 1 seconds
                await Task.Delay(DelayBetweenReadings).ConfigureAwait(false);
            }
        }

        public event EventHandler<CardAnalysisUpdatedEventArgs> AnalysisUpdated;
        protected virtual void OnAnalysisUpdated() => AnalysisUpdated?.Invoke(this, new CardAnalysisUpdatedEventArgs(CardAnalysis));

        public event EventHandler<CardAnalysisExceptionEventArgs> AnalysisException;

        /// <summary>
        /// The event is raised in finally, so subscribers are notified even if logging throws.
        /// </summary>
        public virtual void OnException(Exception ex, ICardAnalysis ca)
        {
            try
            {
                Logger.Log(ExceptionLogLevel).Message("Exception reading card").Exception(ex).Write();
            }
            finally
            {
                AnalysisException?.Invoke(this, new CardAnalysisExceptionEventArgs(CardAnalysis, ex));
            }
        }

        public event EventHandler<CardReadEventArgs> CardRead;
        public virtual void OnCardRead(IReadState readstate)
        {
            Logger.Log(LogLevel.Debug).Message("Card reading: {0}", readstate).Property("readState", readstate).Property("readState.Success", readstate.Success).Write();
            CardRead?.Invoke(this, new CardReadEventArgs(readstate));
        }

        protected async Task ReportPending(params IReadState[] readStates)
        {
            await ReportPending((IEnumerable<IReadState>)readStates).ConfigureAwait(false);
        }

        protected async Task ReportPending(IEnumerable<IReadState> readStates)
        {
            foreach (var x in readStates)
            {
                await CardAnalysis.Update(x).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets one reader and then reads and ejects cards until an exception leaves the loop; the
        /// reader is then disposed and the outer loop asks getCardReader for a new reader.
        /// </summary>
        protected async Task InnerDriveReadings(Func<Task<ICardReader>> getCardReader, Func<ICardReadInfo, ICardAnalysis, Task<CardIdUpdateDecision>> updateCardIdDecision, CancellationToken cancellationToken)
        {
            using var cr = await getCardReader().ConfigureAwait(false);

            while (true)
            {
                await DoReadings(cr, updateCardIdDecision, cancellationToken).ConfigureAwait(false);
                await cr.EjectCard(cancellationToken).ConfigureAwait(false);

                await Task.Delay(DelayBetweenReadings, cancellationToken).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Returns 0 when no successful reading was got after all tries and 1 when a reading was
        /// processed. Throws NotSupportedException when the card id changed and the decision is
        /// Abort.
        /// </summary>
        public virtual async Task<int> DoReadings(ICardReader cr, Func<ICardReadInfo, ICardAnalysis, Task<CardIdUpdateDecision>> updateCardIdDecision, CancellationToken cancellationToken)
        {
            #region Failsave 
            // The do-while with tries++ < maxTries makes up to MaxTries + 1 read attempts.
            var maxTries = MaxTries;
            var tries = 0;
            
            #endregion

            cancellationToken.ThrowIfCancellationRequested();
            IReadState readState;
            do
            {
                // No delay before the first attempt, only between retries.
                if (tries >= 1)
                {
                    await Task.Delay(DelayBetweenReadings, cancellationToken).ConfigureAwait(false);
                }

                readState = await cr.ReadTracks(TrackMode.Binary, TrackSelection.All,  cancellationToken).ConfigureAwait(false);
                if (readState != null && readState.Success )
                {
                    break;
                }
            } while (tries++ < maxTries);

            if (readState == null || !readState.Success)
            {
                return 0;
            }


            OnCardRead(readState);

            var i = readState.Parse();

            // Read before CachedResult is reset, so it holds the card id from before this reading.
            var oldCardId = Result.CardId;
            var cardId = i.CardId;

            CachedResult = null;

            // A change only counts when both ids are known; a reading without a decoded id is
            // added to the current analysis.
            if (cardId != null
                && oldCardId != null
                && cardId != oldCardId)
            {
                // With no callback, a changed card id always aborts.
                var decision = updateCardIdDecision == null ? CardIdUpdateDecision.Abort : await updateCardIdDecision(i, CardAnalysis).ConfigureAwait(false);

                switch (decision)
                {
                    case CardIdUpdateDecision.Abort:
                        // The analysis is cleared before throwing, so the next card starts from an
                        // empty analysis.
                        CardAnalysis.Clear();
                        throw new NotSupportedException($"Inconsistent card Ids {cardId} and {oldCardId}");

                    case CardIdUpdateDecision.ClearAndContinue:
                        CardAnalysis.Clear();
                        await ReportPending(readState).ConfigureAwait(false);
                        break;

                    case CardIdUpdateDecision.MixCardIds:
                        await ReportPending(readState).ConfigureAwait(false);
                        break;

                    case CardIdUpdateDecision.Ignore:
                        // The reading is discarded; InnerDriveReadings ejects the card again after
                        // this returns.
                        await cr.EjectCard(cancellationToken).ConfigureAwait(false);
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }
            else
            {
                await ReportPending(readState);
            }

            // Raised on every processed reading, including Ignore, even though the analysis may be
            // unchanged.
            OnAnalysisUpdated();

            return 1;
        }

        public static double DefaultEjectConfidence = 0.9;
        public static int DefaultMaxTries = 5;
        public static LogLevel DefaultExceptionLogLevel = LogLevel.Info;
    }

    /// <summary>
    /// How DoReadings treats a reading whose card id differs from the one already in the analysis.
    /// </summary>
    public enum CardIdUpdateDecision
    {
        Abort,
        ClearAndContinue,
        MixCardIds,
        Ignore
    }
}
