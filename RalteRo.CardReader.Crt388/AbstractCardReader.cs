using RalteRo.CardReader;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.CardReader.Crt388
{
    /// <summary>
    /// Base for card readers that route every command through Crt with this reader's Driver.
    /// Subclasses supply the device steps and may release resources in Dispose(bool).
    /// </summary>
    public abstract class AbstractCardReader : ICardReader, IDisposable
    {
        public abstract ICrt Crt { get; protected set; }        
        public abstract IDriver Driver { get; protected set; }
        /// <summary>
        /// Command timeout default -1 
        /// </summary>
        public TimeSpan Timeout;
        /// <summary>
        /// Margin for timeouts
        /// </summary>
        public TimeSpan Margin;
        /// <summary>
        /// Default timeout for all commands
        /// </summary>
        public static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(-1);
        /// <summary>
        /// Default margin for all commands
        /// </summary>
        public static TimeSpan DefaultMargin = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Default timeout for ReaderPresent command
        /// </summary>
        public static TimeSpan ReaderPresentTimeout = TimeSpan.FromSeconds(-1);
        public abstract Task Initialize(CancellationToken cancellationToken);
        public abstract Task<bool> EjectCard(CancellationToken cancellationToken = default);
        public abstract Task<IReadState> ReadTracks(TrackMode mode, TrackSelection trackSelection, CancellationToken cancellationToken = default);
        public abstract Task<bool> Reload(CancellationToken cancellationToken);
        public abstract Task<bool> ReaderPresent(CancellationToken cancellationToken);
        protected bool DisposedValue;

        protected AbstractCardReader(IDriver driver, ICrt crt, TimeSpan timeout, TimeSpan margin = default, bool owned = true)
        {
            // A zero TimeSpan equals default, so a zero timeout or margin cannot be requested; it
            // is replaced by the static defaults.
            if (timeout == default) timeout = DefaultTimeout;
            if (margin == default) margin = DefaultMargin;
            Timeout = timeout;
            Margin = margin;
            Owned = owned;
            // Driver and Crt are abstract, so the derived setters run here, before the derived
            // constructor body has run.
            Driver = driver;
            Crt = crt;
        }

        /// <summary>
        /// Crt must be set before any helper is called, or the call fails with a null reference.
        /// </summary>
        protected Task<IDataPackage> Execute(IDataPackage cmd, CancellationToken cancellationToken) =>
         Crt.Execute(Driver, cmd, cancellationToken);
        /// <summary>
        /// Check whether the command was successfully executed
        /// </summary>
        /// <exception cref="CardReaderException"></exception>
        protected Task<IDataPackage> ExecuteAssert(IDataPackage cmd, CancellationToken cancellationToken) =>
         Crt.ExecuteAssert(Driver, cmd, cancellationToken);
        /// <summary>
        /// Check whether the command was successfully executed
        /// </summary>
        protected Task<bool> ExecuteOk(IDataPackage cmd, CancellationToken cancellationToken) =>
         Crt.ExecuteOk(Driver, cmd, cancellationToken);
        /// <summary>
        /// Convenient command factory facilitator
        /// </summary>
        protected IDataPackage C(byte cm, byte pm, params byte[] data) => Crt.C(cm, pm, data);
        protected virtual void Dispose(bool disposing)
        {
            // DisposedValue makes repeated disposal a no-op, so overrides should check it or call
            // the base. An owned driver is disposed with the reader.
            if (!DisposedValue)
            {
                if (disposing && Owned) Driver?.Dispose();
                DisposedValue = true;
            }
        }

        ~AbstractCardReader()
        {
            // 不要更改此代码。請將清除程式碼放入 'Dispose(bool disposing)' 方法
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // 不要更改此代码。請將清除程式碼放入 'Dispose(bool disposing)' 方法
            GC.SuppressFinalize(this);
            // Finalization is suppressed first, so even if disposal throws, the finalizer will not
            // run it again.
            Dispose(disposing: true);
        }
        /// <summary>
        /// Does nothing by default; derived readers may override it.
        /// </summary>
        public virtual void OnException(Exception ex)
        {
            
        }
        public bool Owned { get; set; }
    }
}
