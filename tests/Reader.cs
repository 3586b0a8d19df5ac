namespace SwingLibrary.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;
	using SwingLibrary.Stubs;
	using Xunit;

	/// <summary>
	/// A SwingAPI joined as a caller joins it to a reader stand-in of its own, over a fresh
	/// pseudo-terminal, recording every event it raises as "Kind value".
	/// </summary>
	public sealed class Reader : IDisposable
	{
		/// <summary>
		/// Bumped with Interlocked for each instance; together with the process Id it keeps every
		/// Reader's pseudo-terminal path distinct.
		/// </summary>
		private static int count;
		private readonly List<string> events = new List<string>();

		public readonly string Path;
		public readonly ReaderStandIn StandIn;
		public readonly SwingAPI Swing = new SwingAPI();

		public Reader(bool open = true)
		{
			this.Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
				string.Format("swing{0}-{1}", Process.GetCurrentProcess().Id, Interlocked.Increment(ref count)));
			this.StandIn = new ReaderStandIn(this.Path);
			DataReceivedPump.Start(this.Swing.port);

			this.Swing.NotifyParameterChanged += p => this.Record("Parameter " + p);
			this.Swing.NotifyInventory += d => this.Record("Inventory " + d);
			this.Swing.NotifyButtonEvent += b => this.Record("Button " + b);
			this.Swing.NotifyError += d => this.Record("Error " + d);
			this.Swing.NotifyTagFound += d => this.Record("Found " + d);
			this.Swing.NotifyStatusCheck += s => this.Record("Status " + s);
			this.Swing.NotifyReadEvent += e => this.Record("Read " + e);
			this.Swing.NotifyInventoryBCD += d => this.Record("Barcode " + d);

			// Passing false lets a test set Silent, or open with other ConnectionOpen arguments,
			// before the first open.
			if (open) Assert.True(this.Swing.ConnectionOpen(this.Path));
		}

		public string[] Events
		{
			get { lock (this.events) return this.events.ToArray(); }
		}

		/// <summary>
		/// Waits until actual() gives the value expected, then asserts it.
		/// </summary>
		public static void Expect<T>(T expected, Func<T> actual, int milliseconds = 3000)
		{
			// Polls every 20 ms, so 3000 ms allows 150 checks; the final Assert calls actual()
			// again so a timeout reports the last value seen.
			for (int waited = 0; !Equals(expected, actual()) && waited < milliseconds; waited += 20) Thread.Sleep(20);
			Assert.Equal(expected, actual());
		}

		public void Hears(params string[] lines)
		{
			// Except lists the wanted lines not yet heard; waiting for an empty join means all
			// have arrived, though order and repeats are not checked.
			Expect("", () => string.Join(" | ", lines.Except(this.StandIn.Heard)));
		}

		public void Raised(params string[] wanted)
		{
			Expect("", () => string.Join(" | ", wanted.Except(this.Events)));
		}

		public int Count(string wanted)
		{
			return this.Events.Count(e => e == wanted);
		}

		public void Dispose()
		{
			// Closes the API side before socat is killed.
			this.Swing.ConnectionClose();
			this.StandIn.Dispose();
		}

		private void Record(string e)
		{
			lock (this.events) this.events.Add(e);
		}
	}
}
