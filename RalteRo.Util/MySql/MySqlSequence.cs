/*
 * Hands out increasing long values from a named row in a MySQL table, reserving them in blocks so
 * most calls need no database round trip. Next serves values from memory until the local block is
 * used up. It then advances the stored reservation with a compare-and-set UPDATE, which only
 * succeeds if the row still holds the value this instance last saw; on a miss it rereads the row
 * and tries again. All database work runs in a serializable transaction through
 * _retryInTransactionAsync, which rebuilds command and connection after a failure and asks Backoff
 * whether to go on. The prepared UPDATE and its connection stay cached in _cmd until Dispose.
 */
using MySql.Data.MySqlClient;
using RalteRo.Util.Linq;
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace RalteRo.Util.MySql
{
    public class MySqlSequence : ISequence, IDisposable
    {
        /// <summary>
        /// Calls on one instance are serialized by this single-slot semaphore; coordination between
        /// instances or processes rests only on the value stored in the row.
        /// </summary>
        SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Prepared UPDATE reused across reservations; it is replaced when a retry rebuilds it and
        /// released by SafeDisposeCmd.
        /// </summary>
        MySqlCommand _cmd;
        Func<CancellationToken, Task<MySqlConnection>> _connectionFactory;
        /// <summary>
        /// Exclusive upper bound of the local block: values below it are returned without touching
        /// the database. It is also the old value the UPDATE expects to find in the row.
        /// </summary>
        long _reservation;
        /// <summary>
        /// Last value handed out; a negative value means the row has not been read yet, so the
        /// first Next call initializes from the table.
        /// </summary>
        long _next;
        string _updateString, _insertString, _selectString;
        string _valueArgumentName;
        string _sequenceArgumentName;
        string _oldReservationArgumentName;
        string _sequenceName;
        /// <summary>
        /// Kept positive because the constructor assigns through the ReserveInterval setter, so a
        /// zero or negative size already fails at construction.
        /// </summary>
        int _reserveInterval;

        /// <summary>
        /// With the defaults, the row named global in t_sequence is advanced 100000 values at a
        /// time.
        /// </summary>
        public MySqlSequence(Func<CancellationToken, Task<MySqlConnection>> connectionFactory, int reserveInterval = 100000, string sequenceName = "global", string tableName = "t_sequence", string sequenceColumnName = "seq_id", string valueColumnName = "seq_reserved", long next = -1)
                    : this(connectionFactory, reserveInterval, sequenceName, tableName, sequenceColumnName, valueColumnName, "@seq_id", "@value", "@oldvalue", next)
        { }

        /// <summary>
        /// Create a MySql based sequence.
        /// </summary>
        /// <param name="connectionFactory">Provides the connection to use to retrieve and reserve the sequence values</param>
        /// <param name="reserveInterval">The size of values to reserve on each interval</param>
        /// <param name="updateSql">The statement moving the reservation forward</param>
        /// <param name="insertSql">The statement creating a new sequence entry</param>
        /// <param name="selectSql">The statement reading the current reservation</param>
        /// <param name="sequenceArgumentName">The parameter name of the sequence identifier</param>
        /// <param name="valueArgumentName">The parameter name of the new reservation</param>
        /// <param name="oldReservationArgumentName">The parameter name of the previous reservation</param>
        /// <param name="next">If next is not negative, it is expected that we control the next sequential value and always find a sequence entry when reading the table.  (e.g. reserved entries have been pre-initialized, and this client instance is the only one allowed to request next values).  This avoids an initial select when grabbing the first value.</param>
        protected MySqlSequence(Func<CancellationToken, Task<MySqlConnection>> connectionFactory, int reserveInterval, 
            string updateSql, string insertSql, string selectSql, 
            string sequenceArgumentName, string valueArgumentName, string oldReservationArgumentName, long next = -1)
        {
            // The SQL strings are used as given, so their placeholders must match the three
            // parameter names, which are later used to bind values and to look parameters up on
            // the cached command.
            _connectionFactory = connectionFactory;
            ReserveInterval = reserveInterval;
            _updateString = updateSql;
            _insertString = insertSql;
            _selectString = selectSql;
            _sequenceArgumentName = sequenceArgumentName;
            _valueArgumentName = valueArgumentName;
            _oldReservationArgumentName = oldReservationArgumentName;
            _next = next;
        }
        /// <summary>
        /// Table and column names are interpolated into the SQL text because identifiers cannot be
        /// bound; the sequence name and all values go in as parameters.
        /// </summary>
        protected MySqlSequence(Func<CancellationToken, Task<MySqlConnection>> connectionFactory, int reserveInterval, 
            string sequenceName, string tableName, string sequenceColumnName, string valueColumnName, 
            string sequenceArgumentName, string valueArgumentName, string oldReservationArgumentName, 
            long next = -1)
            : this(connectionFactory, reserveInterval, 
                  MakeUpdateString(tableName, sequenceArgumentName, sequenceColumnName, valueColumnName, valueArgumentName, oldReservationArgumentName),
                  MakeInsertString(tableName, sequenceArgumentName, sequenceColumnName, valueColumnName, valueArgumentName),
                  MakeSelectString(tableName, sequenceArgumentName, sequenceColumnName, valueColumnName),
                  sequenceArgumentName, valueArgumentName, oldReservationArgumentName, next)
        {
            _sequenceName = sequenceName;
        }

        /// <summary>
        /// The extra condition on the old reservation makes this a compare-and-set: of two clients
        /// advancing from the same stored value, at most one can match the row, and the other sees
        /// zero affected rows.
        /// </summary>
        protected static string MakeUpdateString(string tableName, string sequenceArgumentName, string nameColumnName, string valueColumnName, string argumentName, string oldReservationArgumentName)
        {
            return $"UPDATE {tableName} SET {valueColumnName} = {argumentName} WHERE {nameColumnName} = {sequenceArgumentName} and {valueColumnName} = {oldReservationArgumentName}";
        }
        /// <summary>
        /// Runs only when the select finds no row for the sequence name, inside the same
        /// transaction as that select.
        /// </summary>
        protected static string MakeInsertString(string tableName, string sequenceArgumentName, string nameColumnName, string valueColumnName, string argumentName)
        {
            return $"INSERT INTO {tableName} ({nameColumnName},{valueColumnName}) VALUES ({sequenceArgumentName}, {argumentName})";
        }
        /// <summary>
        /// _nextInitialize reads just the first column of the first row this returns.
        /// </summary>
        protected static string MakeSelectString(string tableName, string sequenceArgumentName, string nameColumnName, string valueColumnName)
        {
            return $"SELECT {valueColumnName} FROM {tableName} WHERE {nameColumnName} = {sequenceArgumentName}";
        }
        public int ReserveInterval
        {
            get
            {
                return _validateReserveInterval(_reserveInterval);
            }
            set
            {
                _reserveInterval = _validateReserveInterval(value);
            }
        }
        /// <summary>
        /// Zero is rejected along with negatives, so every reservation moves the stored value
        /// forward.
        /// </summary>
        int _validateReserveInterval(int v)
        {
            if (v <= 0)
                throw new InvalidOperationException("Refusing to increment sequence reservation in steps < 0");
            return v;
        }
        /// <summary>
        /// Also catches overflow: incrementing long.MaxValue wraps to a negative value, as can
        /// current + ReserveInterval, and both fail here instead of producing a negative sequence
        /// value.
        /// </summary>
        long _validateNext(long v)
        {
            if (v < 0)
                throw new InvalidOperationException("Refusing to use sequence with negative value");
            return v;
        }
        /// <summary>
        /// Next is the value Next() increments from; Reserved is the exclusive bound up to which
        /// values may be served locally.
        /// </summary>
        struct InitResult
        {
            public long Next, Reserved;
        }

        /// <summary>
        /// Values from one instance increase but need not be contiguous: after another client moves
        /// the row, the sequence resumes after the value stored there.
        /// </summary>
        public async Task<long> Next(CancellationToken cancellationToken = default)
        {
            using (await _semaphore.UsingAsync(cancellationToken))
            {
                // Handle initialization
                if (_next < 0)
                {
                    // Example: with no row and _next at -1, the insert stores 100000 and returns
                    // Next 0, so this call returns 1 and later calls serve up to 99999 from
                    // memory.
                    var r = await _nextInitialize(cancellationToken);
                    _next = r.Next;
                    _reservation = r.Reserved;
                }

                // Retrieve max reserved sequence
                long next = _validateNext(Interlocked.Increment(ref _next));
                // Example: after reading an existing row holding 100000, next is 100001, which is
                // not below 100000, so the call goes on to reserve a new block.
                if (next < _reservation)
                    return next;

                // retrieve sequence with available value; when another client moved the row
                // first, restart from the reservation it stored
                while (!await _reserveAfter(next, cancellationToken))
                {
                    // After a reread, Next and Reserved both equal the stored value v, so the
                    // increment yields v + 1, which goes back to _reserveAfter with v as the
                    // expected old value.
                    var r = await _nextInitialize(cancellationToken);
                    _next = r.Next;
                    _reservation = r.Reserved;
                    next = _validateNext(Interlocked.Increment(ref _next));
                }
                // _reserveAfter has moved _reservation to next + ReserveInterval, so the following
                // calls serve the values after next up to that bound minus one.
                return next;
            }
        }

        /// <summary>
        /// Hands back the command of the successful attempt so the caller can either cache it or
        /// release it with its transaction and connection.
        /// </summary>
        public class Result<T>
        {
            public MySqlCommand Command;
            public T Value;
        }

        async Task<InitResult> _nextInitialize(CancellationToken cancellationToken)
        {
            // Passing a null command makes the retry loop build a new select on a fresh connection
            // for every attempt.
            var r0 = await _retryInTransactionAsync(null, ct => _cmdFactory((conn,_) => Task.FromResult(new MySqlCommand(_selectString, conn)), cancellationToken), async (cmd, ct) =>
            {
                cmd.Parameters.AddWithValue(_sequenceArgumentName, _sequenceName);

                using (var r = await cmd.ExecuteReaderAsync(CommandBehavior.SingleResult, ct))
                {
                    if (!r.Read())
                    {
                        // At this point we are responsible for insert of a new sequence
                        r.Close(); 
                        // Example: _next at -1 gives next 0 and reserved ReserveInterval; a
                        // positive _next, as when this runs from the retry loop in Next, is kept
                        // and the new block starts there.
                        long next = _next <= 0 ? 0 : _next, reserved = next + this.ReserveInterval;

                        // The reader was closed first because a MySqlConnection cannot run a
                        // second command while a reader is open; the insert shares the select's
                        // connection and transaction.
                        using (MySqlCommand insert = new MySqlCommand(_insertString, cmd.Connection, cmd.Transaction))
                        {
                            insert.Parameters.AddWithValue(_sequenceArgumentName, _sequenceName);
                            insert.Parameters.AddWithValue(_valueArgumentName, reserved);
                            if (await insert.ExecuteNonQueryAsync(ct) <= 0)
                                throw new InvalidOperationException("Insert did not generate rows?");
                        }

                        return new InitResult { Next = next, Reserved = reserved };
                    }
                    else
                    {
                        // Already initialized sequence.
                        long v = r.GetInt64(0);
                        // Setting Next equal to Reserved means the first value after this always
                        // triggers a reservation update rather than trusting a bound another
                        // client may also be using.
                        return new InitResult { Next = v, Reserved = v };
                    }
                }
            }, IsolationLevel.Serializable, cancellationToken);

            // The select command is not cached; its transaction, connection and the command itself
            // are released once the value is read.
            var command = r0.Command;
            command.Transaction.SafeDispose();
            command.Connection.SafeDispose();
            command.SafeDispose();

            return r0.Value;
        }

        /// <summary>
        /// retryNumber is 1 after the first failure; failures 1 to 3 wait 100 ms each, and the
        /// fourth throws with the failure as inner exception, so the base rule allows at most four
        /// attempts.
        /// </summary>
        public virtual async Task Backoff(Exception cause, int retryNumber, CancellationToken cancellationToken)
        {
            if (retryNumber > 3)
            {
                throw new InvalidOperationException("Aborting reservation", cause);
            }
            await Task.Delay(TimeSpan.FromSeconds(.1), cancellationToken);
        }

        async Task<bool> _reserveAfter(long current, CancellationToken cancellationToken)
        {
            // Example: with current 100001 and interval 100000, the row is moved to 200001 if it
            // still holds the current _reservation.
            long reserveTo = _validateNext(current + ReserveInterval);
            // The cached command is reused when present; the factory below only runs when it is
            // null, on the first reservation or after a failed attempt.
            var r0 = await _retryInTransactionAsync(_cmd, ct => _cmdFactory((conn, _) =>
            {
                // Releases any previously cached command and its connection before a new one
                // replaces it.
                SafeDisposeCmd();
                var cmd = new MySqlCommand(_updateString, conn);
                cmd.Parameters.AddWithValue(_sequenceArgumentName, _sequenceName);
                // Placeholder values let Prepare register the parameters once; the real values are
                // set on every attempt below.
                cmd.Parameters.AddWithValue(_valueArgumentName, 0L);
                cmd.Parameters.AddWithValue(_oldReservationArgumentName, 0L);
                cmd.Prepare();
                return Task.FromResult(cmd);
            }, cancellationToken), async (cmd, ct) =>
            {
                cmd.Parameters[_valueArgumentName].Value = reserveTo;
                cmd.Parameters[_oldReservationArgumentName].Value = _reservation;
                return 
                await cmd.ExecuteNonQueryAsync(ct);
            }, IsolationLevel.Serializable, cancellationToken);

            // Caches the command of the successful attempt, which is a new one if a failure forced
            // a rebuild.
            _cmd = r0.Command;
            // When zero rows are affected, another client moved the row and nothing was reserved.
            if (r0.Value > 0)
                _reservation = reserveTo;
            return r0.Value > 0;
        }

        /// <summary>
        /// Runs act inside a new transaction until it commits, creating the command with makeCmd
        /// whenever none is held, and returns the value together with the command that succeeded.
        /// </summary>
        async Task<Result<T>> _retryInTransactionAsync<T>(MySqlCommand cmd, Func<CancellationToken, Task<MySqlCommand>> makeCmd, Func<MySqlCommand, CancellationToken, Task<T>> act, IsolationLevel isolationLevel = IsolationLevel.Unspecified, CancellationToken cancellationToken = default)
        {
            int retry = 0;
            Exception error = null;
            var value = default(T);
            // An unspecified isolation level is promoted to Serializable, so every call runs
            // serializable.
            if (isolationLevel == IsolationLevel.Unspecified)
                isolationLevel = IsolationLevel.Serializable;

            for (; ; )
            {
                try
                {
                    if (cmd == null)
                        cmd = await makeCmd(cancellationToken);

                    var conn = cmd.Connection;
                    // The transaction is begun on the command's own connection; leaving this block
                    // without Commit disposes the transaction, which rolls it back.
                    using (MySqlTransaction trans = conn.BeginTransaction(isolationLevel))
                    {
                        value = await act(cmd, cancellationToken);
                        trans.Commit();
                    }

                    break;
                }
                catch (Exception ex)
                {
                    error = ex;
                    // The command and its connection are disposed after a failure, and makeCmd
                    // opens a fresh connection on the next attempt.
                    cmd?.Connection.SafeDispose();
                    cmd.SafeDispose();
                    cmd = null;
                    // The count feeds Backoff, which decides whether the next attempt happens.
                    ++retry;
                }
                // Reached only after a failure, since success breaks out first; a cancelled token
                // also ends the loop here, because Task.Delay throws when its token is cancelled.
                if (error != null)
                    await Backoff(error, retry, cancellationToken);
            }

            return new Result<T> { Command = cmd, Value = value };
        }
        async Task<MySqlCommand> _cmdFactory(Func<MySqlConnection, CancellationToken, Task<MySqlCommand>> makeCmd, CancellationToken cancellationToken)
        {
            // The opened connection passes to the returned command, and callers later release it
            // through the command's Connection property.
            var conn = await (await _connectionFactory(cancellationToken)).EnsureOpenAsync(cancellationToken);

            try
            {
                return await makeCmd(conn, cancellationToken);
            }
            catch
            {
                // Rethrows the original exception unchanged while the finally disposes the
                // connection that makeCmd did not take over.
                try { throw; }
                finally { conn.Dispose(); }
            }
        }
        void SafeDisposeCmd()
        {
            // The lock guards against Dispose running at the same time as a rebuild; _cmd is
            // cleared in finally so that a dispose which throws still leaves no reference to the
            // released command.
            lock (this)
            {
                if (_cmd != null)
                {
                    try
                    {
                        _cmd.Transaction.SafeDispose();
                        _cmd.Connection.SafeDispose();

                        _cmd.Dispose();
                    }
                    finally
                    {
                        _cmd = null;
                    }

                }
            }
        }
        /// <summary>
        /// Releases the cached UPDATE command together with its transaction and connection.
        /// </summary>
        public void Dispose()
        {
            SafeDisposeCmd();
        }
    }
}
