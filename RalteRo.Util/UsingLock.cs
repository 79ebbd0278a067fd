/*
 * Holds a monitor lock on an object for the life of an instance, for use in a using block: the
 * constructor blocks until the lock is taken, or throws TimeoutException when a timed wait fails,
 * and Dispose releases it. Request, acquisition and release times are recorded, plus the caller's
 * stack trace when the setting is on.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace RalteRo.Util;

public class UsingLock : IDisposable
{
    /// <summary>
    /// Read once at type initialization; a missing setting means false, while a non-boolean value
    /// makes bool.Parse throw.
    /// </summary>
    public static bool RequestStackTrace = bool.Parse(ConfigurationManager.AppSettings["UsingLock.RequestStackTrace"] ?? "false");
    private object _holdingLock;
    private readonly string _requestStackTrace;
    private readonly DateTime _requestLockTime;
    private readonly DateTime _acquiredLockTime;
    private DateTime _releaseLockTime;

    public string RequestStrackTrace => _requestStackTrace;
    public DateTime RequestLockTime => _requestLockTime;
    public DateTime AcquiredLockTime => _acquiredLockTime;
    public DateTime ReleaseLockTime => _releaseLockTime;


    // Constructor, request lock and get started.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UsingLock(object o, TimeSpan timeOut = default)
    {
        _requestLockTime = DateTime.UtcNow;
        _requestStackTrace = RequestStackTrace ? new StackTrace().ToString() : null;

        // TimeSpan.Zero equals default, so it waits without limit through Enter; a negative
        // timeout is clamped to zero, making TryEnter try only once.
        if (timeOut != default)
        {
            if (!System.Threading.Monitor.TryEnter(o, timeOut > TimeSpan.Zero ? timeOut : TimeSpan.Zero))
            {
                throw new TimeoutException();
            }
        }
        else
        {
            System.Threading.Monitor.Enter(o);
        }

        _acquiredLockTime = DateTime.UtcNow;
        _holdingLock = o;
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Dispose(true);
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void Dispose(bool disposing)
    {
        _releaseLockTime = DateTime.UtcNow;
        // The finalizer thread does not own the monitor, so only Dispose exits it.
        if (disposing && _holdingLock != null)
        {
            System.Threading.Monitor.Exit(_holdingLock);
        }
        // Clearing the field makes a second Dispose skip Exit.
        _holdingLock = null;
    }


    ~UsingLock()
    {
        Dispose(false);
    }
}
