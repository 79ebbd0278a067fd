/*
 * Wraps another stream and forwards its reads, writes, seeks, timeouts and async calls straight to
 * Parent, with no buffer or position of its own. The wrapper adds lifetime control: Close and
 * Dispose reach Parent only when Owned is true at that moment. So a caller can hand out a stream
 * whose disposal may or may not close the underlying one. Equality, hashing and ToString also come
 * from Parent.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Threading.Tasks;

namespace RalteRo.Util.IO
{
    public class ProxyStream : Stream
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards, so every forwarding member uses
        /// it without a check.
        /// </summary>
        public Stream Parent { get; private set; }


        /// <summary>
        /// Read at close or dispose time rather than at construction. Setting it to false before
        /// closing keeps Parent open; for example, new ProxyStream(s, false) followed by Close
        /// leaves s usable.
        /// </summary>
        public bool Owned { get; set; }

        /// <summary>
        /// Owned defaults to true, so the wrapper closes its parent unless told otherwise.
        /// </summary>
        public ProxyStream(Stream parent, bool owned = true)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            Owned = owned;
            Parent = parent;
        }

        /// <summary>
        /// The IAsyncResult comes from Parent, and EndRead and EndWrite hand it back to Parent, so
        /// each Begin/End pair stays matched on the same stream.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return this.Parent.BeginRead(buffer, offset, count, callback, state);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return this.Parent.BeginWrite(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Capability flags are read from Parent on every call rather than cached, so they follow
        /// any change in the parent's state.
        /// </summary>
        public override bool CanRead
        {
            get { return this.Parent.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.Parent.CanSeek; }
        }

        public override bool CanTimeout
        {
            get { return this.Parent.CanTimeout; }
        }

        public override bool CanWrite
        {
            get { return this.Parent.CanWrite; }
        }

        public override void Close()
        {
            // When Owned is false, only the base close below runs and Parent stays open.
            if (this.Owned)
            {
                this.Parent.Close();
            }
            base.Close();
        }

        /// <summary>
        /// Copies straight from Parent at its current position, bypassing this class's Read, so a
        /// subclass that overrides Read does not change what gets copied.
        /// </summary>
        public override async Task CopyToAsync(Stream destination, int bufferSize, System.Threading.CancellationToken cancellationToken)
        {
            await this.Parent.CopyToAsync(destination, bufferSize, cancellationToken);
        }

        public override ObjRef CreateObjRef(Type requestedType)
        {
            return this.Parent.CreateObjRef(requestedType);
        }

        /// <summary>
        /// The parent is disposed only when Owned is true and not from the finalizer. The base
        /// dispose runs first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Suppressing finalization here means the finalizer does not run Dispose again on a
            // wrapper that has already been disposed.
            GC.SuppressFinalize(this);
            base.Dispose(disposing);
            if (disposing && this.Owned)
            {
                this.Parent.Dispose();
            }
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return this.Parent.EndRead(asyncResult);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            this.Parent.EndWrite(asyncResult);
        }

        /// <summary>
        /// A wrapper equals itself; otherwise equality is taken from the parent, so a wrapper
        /// compares as its parent does. Keep this and GetHashCode forwarding together so hashing
        /// stays consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || this.Parent.Equals(obj);
        }

        public override void Flush()
        {
            this.Parent.Flush();
        }

        public override async Task FlushAsync(System.Threading.CancellationToken cancellationToken)
        {
            await this.Parent.FlushAsync(cancellationToken);
        }

        public override int GetHashCode()
        {
            return this.Parent.GetHashCode();
        }

        public override object InitializeLifetimeService()
        {
            return this.Parent.InitializeLifetimeService();
        }

        public override long Length
        {
            get { return this.Parent.Length; }
        }

        /// <summary>
        /// Position and Seek move Parent's own position, which any other holder of Parent shares.
        /// </summary>
        public override long Position
        {
            get
            {
                return this.Parent.Position;
            }
            set
            {
                this.Parent.Position = value;
            }
        }

        /// <summary>
        /// Returns whatever count Parent returns, including 0 at end of stream; nothing loops to
        /// fill the buffer.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.Parent.Read(buffer, offset, count);
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            return await this.Parent.ReadAsync(buffer, offset, count, cancellationToken);
        }

        /// <summary>
        /// Forwarded as is, so -1 still signals end of stream.
        /// </summary>
        public override int ReadByte()
        {
            return this.Parent.ReadByte();
        }

        /// <summary>
        /// If Parent does not support timeouts, its exception surfaces unchanged; check CanTimeout
        /// first.
        /// </summary>
        public override int ReadTimeout
        {
            get
            {
                return this.Parent.ReadTimeout;
            }
            set
            {
                this.Parent.ReadTimeout = value;
            }
        }

        /// <summary>
        /// The finalizer disposes with disposing false, so the parent, which may be in use or
        /// finalized itself, is left alone.
        /// </summary>
        ~ProxyStream()
        {
           this.Dispose(false);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.Parent.Seek(offset, origin);
        }

        /// <summary>
        /// Changes the length of the underlying stream itself, not a view limited to this wrapper.
        /// </summary>
        public override void SetLength(long value)
        {
            this.Parent.SetLength(value);
        }

        /// <summary>
        /// Logs and debugger text show the wrapped stream's description, not this class.
        /// </summary>
        public override string ToString()
        {
            return this.Parent.ToString();
        }

        /// <summary>
        /// Writes go unbuffered to Parent, so Flush only needs to forward and no data is held in
        /// the wrapper.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.Parent.Write(buffer, offset, count);
        }

        public async override Task WriteAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            await this.Parent.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override void WriteByte(byte value)
        {
            this.Parent.WriteByte(value);
        }

        /// <summary>
        /// Setting this through the wrapper changes Parent's value for all of Parent's users.
        /// </summary>
        public override int WriteTimeout
        {
            get
            {
                return this.Parent.WriteTimeout;
            }
            set
            {
                this.Parent.WriteTimeout = value;
            }
        }
    }
}
