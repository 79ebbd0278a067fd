/*
 * Finds serial ports and wraps them as drivers. ScanPorts is an endless sequence: each pass opens
 * every listed port at 9600 baud with XOn/XOff, RTS, DTR and one-second timeouts. It yields a
 * completed task per port that opened, logs the rest, then blocks the thread for a second before
 * scanning again. SerialPortDriver forwards reads and writes to the port's stream, opening it
 * first if closed.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using NLog.Fluent;

namespace RalteRo.CardReader.Crt388
{
	public static class SerialDriver
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public static TimeSpan ScanExceptionLogSpan = TimeSpan.FromMinutes(1);

		/// <summary>
		/// The sequence never ends by itself; callers stop by ceasing enumeration, e.g. with Take.
		/// </summary>
		public static IEnumerable<Task<IDriver>> ScanPorts(CancellationToken cancellationToken = default(CancellationToken))
		{
			while (true)
			{
				string[] ports = SerialPort.GetPortNames();
				foreach (string port in ports)
				{
					IDriver deviceOrNull = null;
					try
					{
						var p = new SerialPort(port)
						{
							RtsEnable = true,
							DtrEnable = true,
							Handshake = Handshake.XOnXOff,
							BaudRate = 9600,
							ReadTimeout = 1000,
							WriteTimeout = 1000,
						};
						p.Open();
						deviceOrNull = new SerialPortDriver(p, owned: true);
					}
					catch (Exception e)
					{
						Logger.Log(LogLevel.Error)
							.Message("Failed to create port representation for port: {0}", port)
							.Exception(e)
							.Write();
					}

					if (deviceOrNull != null)
					{
						yield return Task.FromResult(deviceOrNull);
					}
				}

				Thread.Sleep(TimeSpan.FromSeconds(1));
			}
		}

		public class SerialPortDriver : IDriver
		{
			public bool Owned
			{
				get;
				set;
			}

			public void Dispose()
			{
				// A driver made with owned false leaves the port to its owner.
				if (Owned)
				{
					Port.Dispose();
				}
			}

			public SerialPort Port;

			public SerialPortDriver(SerialPort port, bool owned)
			{
				Port = port;
				Owned = owned;
			}

			void EnsureOpen()
			{
				// Lazy open
				if (!Port.IsOpen)
				{
					Port.Open();
				}
			}

			public async Task<int> ReadAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
			{
				EnsureOpen();
				// May return fewer bytes than count, as the stream read can.
				return await Port.BaseStream.ReadAsync(buffer, index, count, cancellationToken).ConfigureAwait(false);
			}

			public async Task WriteAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
			{
				EnsureOpen();
				await Port.BaseStream.WriteAsync(buffer, index, count, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
