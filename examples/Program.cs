/*
 * Opens SwingAPI on the port path in args[0], prints each event it raises and runs it once through
 * reports, a one-second inventory, a user-memory write and read-back and an ENC brand set. It then
 * prints what the reports brought back, closes the link and shows ProductNumber's four lists in
 * combo boxes.
 */
namespace SwingLibrary.Example
{
	using System;
	using System.Threading;
	using System.Windows.Forms;
	using SwingLibrary.Stubs;

	public static class Program
	{
		/// <summary>
		/// Talks to the reader on the port path given, then shows the product number lists.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			SwingAPI swing = new SwingAPI();
			swing.LogWrite = true;
			// The pump is started and the handlers are attached before opening, so that under Mono
			// the replies to the connection probe are read and no early event is lost.
			DataReceivedPump.Start(swing.port);

			swing.NotifyParameterChanged += delegate (SwingParameter p) { Console.WriteLine("Parameter: {0}", p); };
			swing.NotifyInventory += delegate (string tag) { Console.WriteLine("Tag: {0}", tag); };
			swing.NotifyReadEvent += delegate (ReadEvent e) { Console.WriteLine("Read: {0}", e); };
			swing.NotifyError += delegate (string text) { Console.WriteLine("Error: {0}", text); };
			swing.NotifyButtonEvent += delegate (ButtonEvent b) { Console.WriteLine("Button: {0}", b); };
			swing.NotifyTagFound += delegate (string tag) { Console.WriteLine("Found: {0}", tag); };
			swing.NotifyStatusCheck += delegate (SwingStatusParameter s) { Console.WriteLine("Status: {0}", s); };
			swing.NotifyInventoryBCD += delegate (string code) { Console.WriteLine("Barcode: {0}", code); };

			// Without args[0] this throws before anything is sent; false means the probe got no
			// answer.
			if (!swing.ConnectionOpen(args[0], 30))
			{
				Console.WriteLine("No reader answers on {0}", args[0]);
				return;
			}

			swing.ReportVersion();
			swing.ReportBatteryStatus();
			swing.ReportSerialNumber();
			swing.InventoryStart();
			Thread.Sleep(1000);
			swing.InventoryStop();
			Thread.Sleep(500);

			string uid, data;
			bool written = swing.MemoryWriteSync(SwingAPI.MemoryBank.USER, 0, 2, "12345678");
			bool read = swing.MemoryReadSync(SwingAPI.MemoryBank.USER, 0, 2, out uid, out data);
			bool branded = swing.SetENC_brand("NLB");

			// The Get calls read whatever replies have arrived by now; the sleeps and blocking
			// Sync calls above give the reports time to be answered.
			Console.WriteLine("Version: HW {0}, FW {1}", swing.GetVersionHW(), swing.GetVersionFW());
			Console.WriteLine("Battery: {0} V, {1} %", swing.GetBatteryVolt(), swing.GetBatteryRate());
			Console.WriteLine("Serial number: {0}", swing.GetSerialNumber());
			Console.WriteLine("Memory written: {0}; read: {1}, tag {2}, data {3}", written, read, uid, data);
			Console.WriteLine("Brand set: {0}; read back: {1}", branded, swing.GetENC_brand());
			swing.ConnectionClose();

			Form form = new Form();
			form.Text = "Product number";
			ComboBox[] lists = new ComboBox[4];
			for (int i = 0; i < lists.Length; i++)
			{
				lists[i] = new ComboBox();
				lists[i].SetBounds(10, 10 + i * 30, 200, 24);
				form.Controls.Add(lists[i]);
			}
			ProductNumber.GetModelList(lists[0]);
			ProductNumber.GetCountryList(lists[1]);
			ProductNumber.GetYearList(lists[2]);
			ProductNumber.GetCustomerList(lists[3]);
			Application.Run(form);
		}
	}
}
