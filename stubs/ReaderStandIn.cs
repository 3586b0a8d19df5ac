// Stand-in for the handheld RFID reader, a device that is not rebuilt here. It makes the serial
// port itself: socat links a pseudo-terminal at the given path to this class's pipes. It answers
// the lines SwingAPI sends in the forms that parseRXD and the *Sync methods read, keeps the values
// it is set to, and records every line it hears. Tests may make it say a line unasked, or go
// silent as a reader that is switched off.
namespace SwingLibrary.Stubs
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using System.Threading;

	public class ReaderStandIn : IDisposable
	{
		private static readonly string[] FirstTags = { "3000E2001122", "3000E2003344" };
		private const string TemperatureData = "0A5F";
		private const string Barcode = "8801234567893";

		private readonly Process socat;
		private readonly List<string> heard = new List<string>();
		private readonly Dictionary<string, string> kept = new Dictionary<string, string>();
		private readonly Dictionary<string, string> memory = new Dictionary<string, string>();
		private readonly List<string> tags = new List<string>();

		/// <summary>
		/// While true, the reader hears lines but answers none.
		/// </summary>
		public bool Silent;

		public ReaderStandIn(string portPath)
		{
			this.Reset();

			ProcessStartInfo info = new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} STDIO", portPath));
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.StandardOutputEncoding = Encoding.ASCII;
			this.socat = Process.Start(info);

			Thread listener = new Thread(this.Listen);
			listener.IsBackground = true;
			listener.Start();

			for (int waited = 0; !File.Exists(portPath) && waited < 5000; waited += 50) Thread.Sleep(50);
		}

		/// <summary>
		/// The reader's settings as keys: "p" for ">x p"/">y p", "&lt;v" for "&lt;x v"/"&lt;y v".
		/// </summary>
		public Dictionary<string, string> Kept
		{
			get { return this.kept; }
		}

		public string[] Heard
		{
			get { lock (this.heard) return this.heard.ToArray(); }
		}

		/// <summary>
		/// Sends a line unasked, as the reader does for a button press or a found tag.
		/// </summary>
		public void Say(string line)
		{
			lock (this.socat)
			{
				this.socat.StandardInput.Write(line + "\n");
				this.socat.StandardInput.Flush();
			}
		}

		public void Dispose()
		{
			if (!this.socat.HasExited) this.socat.Kill();
			this.socat.WaitForExit();
		}

		private void Reset()
		{
			string[] firstValues = {
				"0", "0", "1", "0", "3", "0", "4", "0", "5", "30", "6", "0", "7", "0", "8", "NTB100000001",
				"9", "0", "a", "1", "b", "0", "c", "1", "d", "1.0,2.0", "h", "3 20", "i", "60", "k", "8",
				"m", "0", "o", "0", "p", "30", "s", "3", "u", "3", "v", "4.05,95", "w", "0",
				"y", "NL-RM2000", "z", "SWING", "<v", "B1", "<b", "ABC", "<s", "01 12 001110000000",
				"<c", "14 03 000", "<z", "18 02" };

			lock (this.kept)
			{
				this.kept.Clear();
				for (int i = 0; i < firstValues.Length; i += 2) this.kept[firstValues[i]] = firstValues[i + 1];
				this.memory.Clear();
				this.tags.Clear();
				this.tags.AddRange(FirstTags);
			}
		}

		/// <summary>
		/// Lines from the library end in a carriage return; a bare "+" of the dongle's escape has none.
		/// </summary>
		private void Listen()
		{
			StringBuilder line = new StringBuilder();
			int c;

			while ((c = this.socat.StandardOutput.Read()) >= 0)
			{
				if (c == '+' && line.Length == 0)
				{
					this.Hear("+");
				}
				else if (c == '\r')
				{
					this.Hear(line.ToString().Trim());
					line.Length = 0;
				}
				else if (c != '\n')
				{
					line.Append((char)c);
				}
			}
		}

		private void Hear(string line)
		{
			lock (this.heard) this.heard.Add(line);
			if (this.Silent) return;

			lock (this.kept)
			{
				foreach (string answer in this.Answer(line)) this.Say(answer);
			}
		}

		private List<string> Answer(string line)
		{
			List<string> answers = new List<string>();
			string[] words = line.Split(new char[] { ' ' }, 3);
			string[] fields = line.Split(' ');
			string key = words.Length > 1 ? words[1] : string.Empty;
			string value = words.Length > 2 ? words[2] : string.Empty;
			string encKey = "<" + (key == "m" && fields.Length > 2 ? "m " + fields[2] : key);

			if (line.StartsWith("AT"))
			{
				answers.Add("OK");
			}
			else if (line == "7" || line == "8" || line == "9" || line == "+")
			{
			}
			else if (line == "3")
			{
				answers.Add(">a3");
			}
			else if (words[0] == ">x" && key == "v")
			{
				this.Reset();
			}
			else if (words[0] == ">x" && key == "t")
			{
				this.tags.Add(value);
			}
			else if (words[0] == ">x" && key == "l")
			{
				answers.Add(">E00000");
			}
			else if (words[0] == ">x" && key == "h")
			{
				// The "h" report carries the charge mode before the low-battery value.
				this.kept[key] = this.kept[key].Substring(0, 2) + value;
				answers.Add(">h" + this.kept[key]);
			}
			else if (words[0] == ">x" && key.Length > 0)
			{
				this.kept[key] = value;
				answers.Add(">" + key + value);
			}
			else if (line == ">y t")
			{
				foreach (string tag in this.tags) answers.Add(">t" + tag);
			}
			else if (line == ">y n")
			{
				answers.Add(">n" + this.tags.Count);
			}
			else if (words[0] == ">y" && this.kept.ContainsKey(key))
			{
				answers.Add(">" + key + this.kept[key]);
			}
			else if (words[0] == ">w" && fields.Length > 4)
			{
				this.memory[fields[1] + " " + fields[2]] = fields[4];
				answers.Add(">E00000");
			}
			else if (words[0] == ">l" || words[0] == ">s" || words[0] == ">a")
			{
				answers.Add(">E00000");
			}
			else if (words[0] == ">r" && fields.Length > 2)
			{
				string data;
				if (this.tags.Count > 0 && this.memory.TryGetValue(fields[1] + " " + fields[2], out data))
					answers.Add(">R" + this.tags[0] + "M" + data);
				else
					answers.Add(">E10003");
			}
			else if (line == ">f" || line == ">fr")
			{
				answers.Add(">aF");
				foreach (string tag in this.tags) answers.Add(">t" + tag);
				answers.Add(">a3");
			}
			else if (line == ">c")
			{
				this.tags.Clear();
			}
			else if ((line == ">p" || line == ">p 1") && this.tags.Count > 0)
			{
				answers.Add(">R" + this.tags[0] + "M" + TemperatureData);
			}
			else if (line == ">j 0" || line == ">j 1")
			{
				answers.Add(">jF");
				answers.Add(">j" + Barcode);
				answers.Add(">j3");
			}
			else if (words[0] == "<x" && words.Length > 2)
			{
				this.kept[encKey] = value;
				answers.Add(">E00000");
			}
			else if (words[0] == "<y" && this.kept.ContainsKey(encKey))
			{
				answers.Add("<" + key + " " + this.kept[encKey]);
			}
			else
			{
				answers.Add(">E00003");
			}
			return answers;
		}

		/// <summary>
		/// Serves the reader on the port path given, until the program is ended.
		/// </summary>
		public static void Main(string[] args)
		{
			using (new ReaderStandIn(args[0]))
			{
				Console.WriteLine("Reader stand-in on {0}", args[0]);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
