// Stand-in for the .NET Framework's DataReceived event, which Mono never raises on Linux. While the
// port is open and bytes wait, a thread calls Mono's internal SerialPort.OnDataReceived, as the
// framework's own event thread does on Windows. It starts only under Mono.
namespace SwingLibrary.Stubs
{
	using System;
	using System.IO.Ports;
	using System.Reflection;
	using System.Threading;

	public static class DataReceivedPump
	{
		public static void Start(SerialPort port)
		{
			if (Type.GetType("Mono.Runtime") == null) return;

			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", flags, null,
				new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
			object[] args = { typeof(SerialDataReceivedEventArgs).GetConstructor(flags, null,
				new Type[] { typeof(SerialData) }, null).Invoke(new object[] { SerialData.Chars }) };

			Thread pump = new Thread(delegate ()
			{
				while (true)
				{
					try
					{
						if (port.IsOpen && port.BytesToRead > 0) raise.Invoke(port, args);
					}
					catch (Exception)
					{
						// The port was closed between the check and the read.
					}
					Thread.Sleep(10);
				}
			});
			pump.IsBackground = true;
			pump.Start();
		}
	}
}
