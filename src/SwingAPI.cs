namespace SwingLibrary
{
	using System;
	using System.Text;
	using System.IO.Ports;
	using System.Threading;
	using System.Timers;
	using System.Windows.Forms;

    /// <summary>
    /// Each instance owns one SerialPort and one set of cached device settings; the caches change
    /// only when the device reports a value or when some setters and sync methods store it
    /// themselves.
    /// </summary>
    public class SwingAPI
    {
		//Parameter
        private BuzzerVolume _BuzzerVolume;
        /// <summary>
        /// The version, name and model fields stay null until the device answers with 'D', 'Y' or
        /// 'Z' lines, so their getters return null before the first report.
        /// </summary>
        private string _VersionHW;
        private string _VersionFW;
        private string _DeviceName;
        private string _ModelNumber;

		/// <summary>
		/// Raised after parseRXD stores a reported value; the argument says which setting changed,
		/// so a handler can call the matching Get method to read it.
		/// </summary>
		public event ParameterDelegate NotifyParameterChanged;
		/// <summary>
		/// Receives the upper-cased text after the two-character prefix of both 'R' and 'T' lines.
		/// </summary>
		public event DataDelegate NotifyInventory;
		public event ButtonDelegate NotifyButtonEvent;
		/// <summary>
		/// Receives an ErrorDiscription entry for '&gt;E' replies, or a fixed text when a write
		/// times out in SendPacket.
		/// </summary>
		public event DataDelegate NotifyError;
		public event DataDelegate NotifyTagFound;
		public event StatusDelegate NotifyStatusCheck;
		public event ReadDelegate NotifyReadEvent;
		public event DataDelegate NotifyInventoryBCD;

		/// <summary>
		/// Created in the constructor and kept for the object's lifetime; only its name and open
		/// state change across ConnectionOpen and ConnectionClose.
		/// </summary>
		public SerialPort port = null;
		/// <summary>
		/// Set true by port_DataReceived on every non-empty line; the waiting methods clear it
		/// before sending and then poll it.
		/// </summary>
		private bool response_received = false;
		/// <summary>
		/// Indexed by the numeric value of ErrorCode, so the 21 entries must stay in the same order
		/// as that enum. For example a reply of '&gt;E10003' parses to E10003, value 7, which
		/// selects "No tag reply".
		/// </summary>
		public string[] ErrorDiscription = {"No Error",
											"Invalid protocol",
											"Invalid parameter",
											"Unknown command",
											"Operation failed",
											"Handle mismatch",
											"CRC error",
											"No tag reply",
											"Invalid password",
											"Zero kill password",
											"Tag lost",
											"Command format error",
											"Read count invalid",
											"Out of retries",
											"Operation failed",
											"General error",
											"No memory",
											"Memory locked",
											"Insufficient power",
											"Unkown error",
											"Tag sync end"};

		////-------------------------------------------------////
		private ContinuousMode _ContinuousMode = ContinuousMode.CONTINUOUS;
		/// <summary>
		/// These defaults stand until the device reports its own settings; the setters compare new
		/// values with them and skip sending when they are equal.
		/// </summary>
		private InventoryMode _InventoryMode = InventoryMode.INVENTORY_NORMAL;
		private TagReportMode _TagReportMode = TagReportMode.TRIGGER;
		private ChargingMode _ChargingMode = ChargingMode.DISCHARGING;
		private InventoryStatusMode _InventoryStatusMode = InventoryStatusMode.WAIT_STATUS;
		private LCDControlMode _LCDControlMode = LCDControlMode.SWING;
		private SwingMode _SwingMode = SwingMode.RFID;
		private BarcodeType _BarcodeType = BarcodeType.NONE;
        private Session _Session = Session.Session0;
		private Language _Language = Language.English;
		private Flag _Flag = Flag.A;
		////mode, status------------------------------------////

		////-------------------------------------------------////
		private int _RFPower = 30;
        /// <summary>
        /// Power and find values are compared by their setters, but most of these setters don't
        /// store the new value; it changes only when the device reports back with 'P', '5', 'K' or
        /// 'U', or when SetRFPowerSync sees its reply.
        /// </summary>
        private int _WritePower = 30;
		private int _FindStepUnit = 3;
		private int _FindThreshold = 8;
		/// <summary>
		/// Replaced by each 'V' battery reply, either taken from the device or computed from the
		/// voltage in parseRXD.
		/// </summary>
		private int _Battery_rate = 100;
		/// <summary>
		/// Stored as the raw reply text from letters '2' and '3', not as numbers.
		/// </summary>
		private string _EPC_bit_Length = "256";
		private string _Max_tag_count = "0";
		/// <summary>
		/// Updated from characters 2 and 3 of an 'H' reply.
		/// </summary>
		private int _Lowbatt = 50;
		////Set value---------------------------------------////

		////-------------------------------------------------////

		private double _Battery_volt = 4.1;
		/// <summary>
		/// Updated from an 'N' reply.
		/// </summary>
		private int _TagCount = 0;
		/// <summary>
		/// Battery percentage at or below which a discharging device raises BatteryWarning; the
		/// two-argument ConnectionOpen overload replaces it.
		/// </summary>
		private int _BatteryWarning_rate = 25;
		private DateTime _StartTime = DateTime.Now;
		/// <summary>
		/// Placeholder text until an '8' reply stores the device serial, which also decides
		/// _BarcodeType.
		/// </summary>
		private string _SerialNumber = "NOT_YET_DEF!";
		private int _CustomerCode = 0;
		// Enabling
		private Boolean _FlashLock = false;
		/// <summary>
		/// Changed by SetMenuEnable directly and by 'A' replies carrying 0 or 1.
		/// </summary>
		private Boolean _MenuEnable = true;

		//--------------------------------------------------//
		private Boolean _SwingOnLineCheck = false;

		//--------------------------------------------------//
		private int _InventoryTimeout = 60;

		//--------------------------------------------------//
		private int sec_no_rx = 0;
		/// <summary>
		/// True only after a successful handshake; the watchdog timer clears it after six silent
		/// seconds while the port itself stays open.
		/// </summary>
		private Boolean connection_online = false;
		/// <summary>
		/// When false, Log returns before touching the file system.
		/// </summary>
		private Boolean logWrite = false;
		/// <summary>
		/// While true, port_DataReceived stores '&gt;' and '&lt;' lines in last_rx_packet instead
		/// of parsing them, so a waiting method can see its reply.
		/// </summary>
		private Boolean request_send = false;
        /// <summary>
        /// Holds only the newest parked line; a later line overwrites an earlier one before the
        /// poller reads it.
        /// </summary>
        private string last_rx_packet = string.Empty;

		/// <summary>
		/// Cached ENC settings; each Set and Get ENC method replaces the matching field after a
		/// successful exchange.
		/// </summary>
		private string _enc_version = "B1";
		private string _enc_brand = "ABC";
		/// <summary>
		/// The default style field matches the shape GetENC_style parses: offset 1, length 12, a
		/// 12-character mask.
		/// </summary>
		private ENCFieldInformation _enc_field_style = new ENCFieldInformation(1,12,"001110000000");
		private ENCFieldInformation _enc_field_color = new ENCFieldInformation(14, 3, "000");
		private ENCFieldInformation _enc_field_size = new ENCFieldInformation(18, 2, string.Empty);

		/// <summary>
		/// Each of the five permission arguments of LockTag is sent as this enum's integer value.
		/// </summary>
		public enum AccessPermissionType
		{
			ACCESSIBLE                = 0,
			ALWAYS_ACCESSIBLE         = 1,
			SECURED_ACCESSIBLE        = 2,
			ALWAYS_NOT_ACCESSIBLE     = 3,
			NO_CHANGE			= 4
		}
		public enum BarcodeType
		{
			NONE      = 0,
			B1D       = 1,
			B2D       = 2
		}
		public enum BuzzerVolume
		{
			VIBRATION = 0,
			MUTE      = 1,
			MIN			= 2,
			NORMAL     = 3,
			MAX        = 4
		}
		public enum ChargingMode
		{
			ERROR     = 0,
			CHARGING  = 1,
			FULL      = 2,
			DISCHARGING = 3
		}
		public enum ContinuousMode
		{
			SINGLE     = 0,
			CONTINUOUS = 1
		}
        /// <summary>
        /// The device reports errors as '&gt;E' plus a code; parsing "E" plus that code
        /// case-insensitively yields these names, and the value indexes ErrorDiscription.
        /// </summary>
        public enum ErrorCode
        {
            E00000 = 0,     //No Error
            E00001 = 1,     //Invalid protocol
            E00002 = 2,     //Invalid parameter
            E00003 = 3,     //Unknown command
            E00004 = 4,     //Operation failed

            E10001 = 5,     //Handle mismatch
            E10002 = 6,     //CRC error
            E10003 = 7,     //No tag reply
            E10004 = 8,		//Invalid password
            E10005 = 9,		//Zero kill password
            E10006 = 10,	//Tag lost
            E10007 = 11,	//Command format error
            E10008 = 12,	//Read count invalid
            E10009 = 13,	//Out of retries
            E1FFFF = 14,	//Operation failed

			E20000 = 15,	//General error
			E20003 = 16,	//No memory
			E20004 = 17,	//Memory locked
			E2000B = 18,	//Insufficient power
			E2000F = 19,    //Unkown error

            E40000 = 20,    //Tag sync end            
        }
		public enum Flag
		{
			A = 0,
			B = 1
		}
		public enum InventoryMode
		{
			INVENTORY_NORMAL     = 0,
			INVENTORY_WITHMEMORY = 1,
			SEARCH_SINGLE        = 2,
			SEARCH_MULTI         = 3,
			SEARCH_WILDCARD      = 4,
			SEARCH_LED_TAG		 = 5
		}
        public enum InventoryStatusMode
        {
            WAIT_STATUS     = 0,
            ON_INVENTORY    = 1
        }
        public enum LCDControlMode
        {
            SWING = 0,
            HOST_COUNT = 1,
            HOST_TEXT = 2
        }
        public enum Language
        {
            English = 0,
            Chinese = 1,
            Japanese = 2
        }
		/// <summary>
		/// The integer values are sent as the bank field of the read, write and select commands.
		/// </summary>
		public enum MemoryBank
		{
			RESERVED = 0,
			EPC      = 1,
			TID      = 2,
			USER     = 3
		}
        /// <summary>
        /// parseRXD case '4' maps only replies 0 to 3, so SessionDefault is never set from a device
        /// report.
        /// </summary>
        public enum Session
        {
			Session0 = 0,
			Session1 = 1,
			Session2 = 2,
			Session3 = 3,
			SessionDefault = 4
        }
		/// <summary>
		/// Values are sent by SetSwingMode and decoded by parseRXD case '6'.
		/// </summary>
		public enum SwingMode
		{
			RFID        = 0,
			TEMPERATURE = 1,
			BCD         = 2,
			ENC			= 3
		}
		public enum TagReportMode
		{
			TRIGGER = 0,
			ALWAYS  = 1
		}

        /// <summary>
        /// Sets only the baud rate here; the port name is set and the port opened in
        /// ConnectionOpen, and the timer is created stopped and started only after a successful
        /// handshake.
        /// </summary>
        public SwingAPI()
        {
            port = new SerialPort();
            port.BaudRate = 115200;

            timer_one_sec = new System.Timers.Timer();
            timer_one_sec.Interval = 1000;
            timer_one_sec.Elapsed += new ElapsedEventHandler(timer_one_sec_Elapsed);
            sec_no_rx = 0;
        }

        /// <summary>
        /// Switches file logging in Log on or off.
        /// </summary>
        public Boolean LogWrite
		{
			get { return logWrite; }
			set { logWrite = value; }
		}

        private System.Timers.Timer timer_one_sec;

        //  Some more properties
        public string PortName
        {
            get { return port.PortName; }
        }

        /// <summary>
        /// Reports the handshake and watchdog state, not port.IsOpen; after the watchdog fires this
        /// is false while the port can still be open.
        /// </summary>
        public Boolean IsOpen
        {
            get { return connection_online; }
        }


        //  Open the COM connection...
        public bool ConnectionOpen(string portName)
        {
            // Opens portName, sends a battery query and waits up to ten 100 ms polls for bytes; a
            // reply containing '>' marks the device online, otherwise the port is closed again and
            // false is returned. Exceptions from opening the port propagate to the caller.
            bool retVal = false;


            try
            {
                // Closing first also unhooks port_DataReceived, so reopening never leaves the
                // handler subscribed twice.
                if (port.IsOpen) 
                { 
                    ConnectionClose(); 
                }

                port.PortName = portName;

                port.Open();
                if (port.IsOpen)
                {
                    string responseLine = string.Empty;

                    int timeout = 1000;

                    // The handler isn't hooked yet, so this reply is read directly below rather
                    // than through port_DataReceived; SendPacketSync clears stale input first.
                    bool sent = this.SendPacketSync(">y v");
                    Console.WriteLine("TX ok: " + sent.ToString());

                    // One spare byte past the port's buffer size; unused bytes stay zero and are
                    // decoded as NUL characters, which doesn't affect the '>' test.
                    byte[] buffer = new byte[port.ReadBufferSize + 1];
                    // Polls every 100 ms for up to 1000 ms and stops at the first moment any bytes
                    // are waiting.
                    while(timeout > 0)
                    {

                        System.Threading.Thread.Sleep(100);


                        timeout -= 100;

                        if(port.BytesToRead > 0)
                        {
                            // Reads whatever has arrived at that moment, which may be only part of
                            // the reply.
                            port.Read(buffer, 0, port.ReadBufferSize);
                            break;
                        }
                    }

                    responseLine = Encoding.ASCII.GetString(buffer);

                    // Only the presence of a '>' anywhere in the bytes is tested, not which reply
                    // it is.
                    if (responseLine.Contains(">"))
            	    {
                        // Hooked only after the handshake, so unsolicited lines are parsed from
                        // here on.
                        port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);

                        connection_online = retVal = true;

                        timer_one_sec.Start();
            	    }
                    else
                    {
                        // A silent or unrecognised port is closed, leaving the handler unhooked
                        // and the timer stopped.
                        port.Close();
                    }

                    // Set after the handshake, so the handshake write used the port's earlier
                    // timeout; later writes that take longer than 500 ms throw TimeoutException,
                    // which SendPacket reports through NotifyError.
                    port.WriteTimeout = 500;
                }

                

            }
            catch
            {
                // Rethrows unchanged, so callers see the serial port's own exceptions, such as a
                // missing or busy port name.
                throw;
            }

            return retVal;

        }
        /// <summary>
        /// Stores the warning threshold before connecting, so the first battery reply is already
        /// judged against it.
        /// </summary>
        public bool ConnectionOpen(string portName, int batteryWarningRate)
        {
            _BatteryWarning_rate = batteryWarningRate;
            return ConnectionOpen(portName);
        }

        //  Close the COM connection...
        public bool ConnectionClose()
        {
            try
            {
                // The timer is stopped before the port closes so the watchdog can't send a battery
                // query to a closed port.
                timer_one_sec.Stop();
                port.Close();

                connection_online = false;

                // Removing a handler that was never added does nothing, so this is harmless after
                // a failed handshake.
                port.DataReceived -= port_DataReceived;

            }
            catch
            {
                throw;
            }

            // Returns true when the port ended up closed.
            return !port.IsOpen;
        }

        /// <summary>
        /// Watchdog driven by the one-second timer; port_DataReceived resets sec_no_rx on every
        /// line, so the counts below measure seconds of silence.
        /// </summary>
        private void timer_one_sec_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Once the link has been marked down, the timer keeps firing but does nothing until
            // ConnectionOpen sets the flag again.
            if (connection_online == false) return;

            if (_SwingOnLineCheck)
            {
                // Counting happens only while the online check is enabled; disabling it freezes
                // the count at its last value.
                sec_no_rx++;


                // After three silent seconds a battery query is sent to provoke a reply that
                // resets the count.
                if (sec_no_rx == 3)
                {
                    if (_SwingOnLineCheck) ReportBatteryStatus();
                }

                // After six silent seconds the link is marked down and PowerDown is raised once;
                // the counter restarts at zero.
                if (sec_no_rx == 6) //no response
                {
                    if (_SwingOnLineCheck)
                    {
                        connection_online = false;
                        NotifyParameter(SwingParameter.PowerDown);
                    }
                    sec_no_rx = 0;

                }
            }
        }

        /// <summary>
        /// Public form always appends a carriage return after trimming.
        /// </summary>
        public bool SendPacket(string tx_packet)
        {
            return SendPacket(tx_packet, true);
        }

        /// <summary>
        /// Discarding unread input first keeps an older reply from being mistaken for the answer to
        /// this command.
        /// </summary>
        public bool SendPacketSync(string tx_packet)
        {
            this.port.DiscardInBuffer();
            return SendPacket(tx_packet);
        }

        /// <summary>
        /// Trims the packet and, when linefeeder is true, appends a carriage return; for example "
        /// &gt;y v " becomes "&gt;y v\r". Returns false without writing when the port is closed.
        /// </summary>
        private bool SendPacket(string tx_packet, bool linefeeder)
        {
            try
            {
                if (!port.IsOpen) return false;

                string sdata = linefeeder? string.Format("{0}\r", tx_packet.Trim()) : tx_packet.Trim();

                System.Console.WriteLine("TXD: {0}", sdata);
                // Log writes only when LogWrite is on; the console line is written regardless.
                Log(string.Format("TXD: {0}", sdata));

                port.Write(sdata);
            }
            catch (TimeoutException)
            {
                // Write timeouts are reported through NotifyError and turned into a false return;
                // any other exception is rethrown to the caller.
                if (NotifyError != null) NotifyError("전송실패");
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }
         
        /// <summary>
        /// Waits in 100 ms steps until port_DataReceived reports any non-empty line or
        /// timeout_millisecond has passed; it doesn't look at what the line says. For example 3000
        /// ms allows thirty checks.
        /// </summary>
        private bool WaitAck(int timeout_millisecond)
        {
            if (!port.IsOpen) return false;

            bool received = false;
            int accmlms = 0;

            int   ackIntval = 100; // 100ms
            // Cleared before waiting so a line received before the call doesn't end the wait
            // immediately.
            response_received = false;

            while (true)
            {
                if (response_received)
                {
                    received = true;
                    break; // wait until response_received from serialport_Receivers
                }
                Thread.Sleep(ackIntval);  // delay 100 msec
                accmlms += ackIntval;
                if (accmlms >= timeout_millisecond)
                {
                    break;
                }
            }
            return received;
        }

        /// <summary>
        /// The send result is discarded, so a closed port or a write timeout is silent to the
        /// caller apart from NotifyError.
        /// </summary>
        public void SendUserPacket(string txt)
        {

            SendPacket(txt);

        }

        /// <summary>
        /// The dongle methods send AT commands and wait up to 3 s for any reply; the wait result is
        /// ignored, so they return normally even when nothing answers.
        /// </summary>
        public void DongleInit()
        {
            this.SendPacket("AT");
            this.WaitAck(3000);
        }

        public void DongleReset()
        {
            this.SendPacket("ATZ");

            this.WaitAck(3000);
		}

        public void DongleConnect()
        {
            this.SendPacket("ATD");

            this.WaitAck(3000);
		}

		/// <summary>
		/// The address is appended directly after ATD with no separator.
		/// </summary>
		public void DongleConnect(string BTMAC)
        {
            this.SendPacket(string.Format("ATD{0}", BTMAC));

            this.WaitAck(3000);
		}
     
        /// <summary>
        /// The three bare '+' characters are sent without carriage returns so they arrive back to
        /// back as "+++" before the hang-up command.
        /// </summary>
        public void DongleDisconnect()
        {
            this.SendPacket("+", false);
            this.SendPacket("+", false);
            this.SendPacket("+", false);

            this.WaitAck(3000);

            // A second three-second wait gives the dongle time to answer the hang-up.
            this.SendPacket("ATH");

            this.WaitAck(3000);
		}
        /// <summary>
        /// The string argument is written as given, so the caller must supply the password already
        /// padded to the width the device expects.
        /// </summary>
        public void AccessPwdSet(string accesspwd)
        {
            this.SendPacket(string.Format(">a {0:D08}", accesspwd));
        }
        /// <summary>
        /// Fire-and-forget: like most commands here, any reply is handled later by parseRXD.
        /// </summary>
        public void TagListClear()
        {
            this.SendPacket(">c");
        }
        /// <summary>
        /// Tags found are reported as 'R' or 'T' lines through NotifyInventory; start and stop
        /// arrive as 'A' lines through NotifyReadEvent.
        /// </summary>
        public void InventoryStart()
        {
            this.SendPacket(">f");
            this.Log("============InventoryStart");
        }
        /// <summary>
        /// Same start command with an extra 'r'; results arrive through the same events as
        /// InventoryStart.
        /// </summary>
        public void InventoryStartRSSI()
        {
            this.SendPacket(">fr");
            this.Log("============InventoryStartRSSI");
        }

        public void ReportAllInformation()
        {
            this.SendPacket(">i");
        }
        /// <summary>
        /// Barcode results arrive as 'J' lines and are raised through NotifyInventoryBCD, with 'F'
        /// and '3' mapped to start and stop.
        /// </summary>
        public void BarcodeRead()
        {
            this.SendPacket(">j 0");
        }
        public void BarcodeEncoding()
        {
            this.SendPacket(">j 1");
        }
        /// <summary>
        /// Uses the same letter as LockTag but without arguments.
        /// </summary>
        public void Memory_Look()
        {
            this.SendPacket(">l");
            this.Log("============MemoryLook");
        }
        /// <summary>
        /// The string is written as given; the device's answer, if any, is cached by parseRXD case
        /// '2'.
        /// </summary>
        public void EpcBitLengthSet(string epclength)
        {
            this.SendPacket(string.Format(">m {0:D03}", epclength));
        }
        /// <summary>
        /// Pads to six digits, for example 42 becomes "&gt;n 000042".
        /// </summary>
        public void Send_count(int count)
        {
            this.SendPacket(string.Format(">n {0:D06}", count));
        }
        public void ReportTempData()
        {
            this.SendPacket(">p");
        }
        /// <summary>
        /// Sends a temperature read ("&gt;p 1" when large_memory is set) and polls about 1500
        /// times, 1 ms or more each, for a line containing '&gt;E' or '&gt;R'. An error or a
        /// timeout returns false with both outputs empty.
        /// </summary>
        public bool ReportTempDataSync(bool large_memory,out string uid, out string data)
        {
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            // While set, the reply is parked in last_rx_packet instead of being parsed and raised
            // as an inventory event.
            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            if (large_memory) this.SendPacketSync(">p 1"); else this.SendPacketSync(">p");

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains(">R"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            // WaitTime passes 1500 only when the loop gave up without a matching line.
            if (WaitTime > 1500)
            {
                uid = string.Empty;
                data = string.Empty;
                return false;
            }

            if (rxData.Contains(">E"))
            {
                uid = string.Empty;
                data = string.Empty;
                return false;
            }

            // Drops the two-character prefix and splits at 'M': for example ">R0123M4567" gives
            // uid "0123" and data "4567". A reply with no 'M' throws IndexOutOfRangeException out
            // of this method.
            rxData = rxData.Substring(2);
            string[] rxDataArr = rxData.Split('M');
            uid = rxDataArr[0];
            data = rxDataArr[1];
            return true;
        }
        /// <summary>
        /// Formats each number to at least two digits, for example USER, 2, 4 gives "&gt;r 03 02
        /// 04"; the reply is later parsed as an 'R' line and raised through NotifyInventory.
        /// </summary>
        public void MemoryRead(MemoryBank bank, int offset, int count)
        {
            this.SendPacket(string.Format(">r {0:D02} {1:D02} {2:D02}", (int)bank, offset, count));
        }
        /// <summary>
        /// Same command as MemoryRead, but waits about 1500 polls for '&gt;E' or '&gt;R' and splits
        /// an 'R' reply at 'M' into uid and data, like ReportTempDataSync.
        /// </summary>
        public bool MemoryReadSync(MemoryBank bank, int offset, int count, out string uid, out string data)
        {
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            this.SendPacketSync(string.Format(">r {0:D02} {1:D02} {2:D02}", (int)bank, offset, count));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains(">R"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500)
            {
                uid = string.Empty;
                data = string.Empty;
                return false;
            }

            // Computed for every reply but used only on the error path below.
            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (rxData.Contains(">E"))
            {
                uid = string.Empty;
                data = string.Empty;
                // An error code that isn't a member of ErrorCode makes Enum.Parse throw
                // ArgumentException, which leaves this method uncaught.
                ErrorCode ecode = (ErrorCode)Enum.Parse(typeof(ErrorCode), string.Format("E{0}", errMsg), true);
                int errCode = (int)ecode;
                if (this.NotifyError != null) this.NotifyError(ErrorDiscription[errCode]);
                return false;
            }

            rxData = rxData.Substring(2);

            string[] rxDataArr = rxData.Split('M');

            uid = rxDataArr[0];
            data = rxDataArr[1];
            return true;
        }

		/// <summary>
		/// The bank goes out as two hex digits, which for banks 0 to 3 looks the same as decimal;
		/// the data string is written as given.
		/// </summary>
		public void SelectTarget(MemoryBank bank, int offset, int count, string data)
		{
			this.SendPacket(string.Format(">s {0:X02} {1:D02} {2:D02} {3:D02}", 
													(int)bank, 
													offset, 
													count,
													data));
		}

        /// <summary>
        /// Waits about 3000 polls for a '&gt;E' line only and returns true just when its code is
        /// 00000; any other line is ignored, and a timeout or error code returns false.
        /// </summary>
        public bool SelectTargetSync(MemoryBank bank, int offset, int count, string data)
        {
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            this.SendPacketSync(string.Format(">s {0:X02} {1:D02} {2:D02} {3:D02}", 
													(int)bank, 
													offset, 
													count,
													data));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 3000)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 3000) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();                  
            // Success is reported by the device as an error line carrying the zero code.
            if (errMsg.Equals("00000")) return true;

            return false;
        }
		/// <summary>
		/// "MAX" is sent as zero; any other text is converted to a 16-bit integer and padded to
		/// five digits, for example "250" becomes "&gt;t 00250". Non-numeric text throws
		/// FormatException and values above 32767 throw OverflowException.
		/// </summary>
		public void MaxCountSet(string epclength)
		{
            if (epclength.Equals("MAX"))
            {
                this.SendPacket(string.Format(">t 00000"));
            }
            else
            {
                this.SendPacket(string.Format(">t {0:D05}", Convert.ToInt16(epclength)));
            }
		}

		/// <summary>
		/// Same layout as SelectTarget: the bank as two hex digits, offset and count padded to two
		/// digits, data as given.
		/// </summary>
		public void MemoryWrite(MemoryBank bank, int offset, int count, string data)
        {
			
			this.SendPacket(string.Format(">w {0:X02} {1:D02} {2:D02} {3:D02}", 
													(int)bank, 
													offset, 
													count,
													data));
		}

        /// <summary>
        /// Sends a write and waits about 1200 polls for a '&gt;E' line; true only for code 00000,
        /// with a timeout or any other code returning false.
        /// </summary>
        public bool MemoryWriteSync(MemoryBank bank, int offset, int count, string data)
        {
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            this.SendPacketSync(string.Format(">w {0:X02} {1:D02} {2:D02} {3:D02}", 
													(int)bank, 
													offset, 
													count,
													data));

            // Gives the device an extra 10 ms before polling starts.
            System.Threading.Thread.Sleep(10);
            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1200)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1200) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            // The code is parsed and reported through NotifyError before the success test, so
            // handlers also receive "No Error" after a successful write; an unknown code throws
            // ArgumentException out of this method.
            ErrorCode ecode = (ErrorCode)Enum.Parse(typeof(ErrorCode), string.Format("E{0}", errMsg), true);
            int errCode = (int)ecode;
            if (this.NotifyError != null) this.NotifyError(ErrorDiscription[errCode]);
            if (errMsg.Equals("00000")) return true;

            return false;
        }
		/// <summary>
		/// The cache is updated before sending, so after one call a repeat with the same flag sends
		/// nothing even if the device never confirmed it.
		/// </summary>
		public void SetFlag(Flag flag)
		{
			if (_Flag == flag) return;
			_Flag = flag;
			this.SendPacket(string.Format(">x 0 {0}", (int)flag));
		}
        /// <summary>
        /// The number is sent unchecked; parseRXD case '1' maps replies 0, 1 and 2 back to
        /// Language.
        /// </summary>
        public void setLanguage(int Language)
        {
            this.SendPacket(string.Format(">x 1 {0}", Language));
        }
        public void SetSession(int session)
        {
            this.SendPacket(string.Format(">x 4 {0}", session));
        }
        /// <summary>
        /// Skips only when equal to the cache, and the cache isn't written here, so repeated calls
        /// send again until a '5' reply updates _WritePower.
        /// </summary>
        public void SetWritePower(int attenuation)
        {
            if (_WritePower == attenuation) return;
            this.SendPacket(string.Format(">x 5 {0}", attenuation));
        }
		/// <summary>
		/// Cached before sending, like SetFlag.
		/// </summary>
		public void SetSwingMode(SwingMode mode)
		{
			if (_SwingMode == mode) return;
			_SwingMode = mode;
			this.SendPacket(string.Format(">x 6 {0}", (int)mode));
		}
		public void SetFlashLock(Boolean flash_lock)
		{
			this.SendPacket(string.Format(">x 7 {0}", flash_lock ? 1 : 0));
		}
		/// <summary>
		/// Sends the first 12 characters; a shorter string makes Substring throw
		/// ArgumentOutOfRangeException before anything is sent.
		/// </summary>
		public void SetSerialNumber(string snumber)
		{
			this.SendPacket(string.Format(">x 8 {0}", snumber.Substring(0, 12)));
		}
		public void SetCustomerCode(int code)
		{
			this.SendPacket(string.Format(">x 9 {0}", code));
		}
		/// <summary>
		/// Sends first, then caches the new value without waiting for a reply.
		/// </summary>
		public void SetMenuEnable(Boolean enabled)
		{
			this.SendPacket(string.Format(">x a {0}", enabled ? 1 : 0));
			_MenuEnable = enabled;
		}
		/// <summary>
		/// Skips when equal to the cache and caches after sending.
		/// </summary>
		public void SetTagReportMode(TagReportMode mode)
		{	
			if (mode == _TagReportMode) return;
			this.SendPacket(string.Format(">x b {0}", (int)mode));
			_TagReportMode = mode;
		}
		/// <summary>
		/// Sends the same command as SetTagReportMode without the equality check, so it always
		/// writes and always updates the cache.
		/// </summary>
		public void SetTagSelectMode(TagReportMode mode)
		{	
			this.SendPacket(string.Format(">x b {0}", (int)mode));
			_TagReportMode = mode;
		}
        /// <summary>
        /// Skips when equal to the cache and caches after sending; GetContinuousSync can refresh
        /// the cache from the device.
        /// </summary>
        public void SetContinuous(ContinuousMode mode)
        {	
			if (mode == _ContinuousMode) return;
			this.SendPacket(string.Format(">x c {0}", (int)mode));
			_ContinuousMode = mode;
		}
		/// <summary>
		/// Both carrier commands use subcommand 'd', with 1 for on and 0 for off.
		/// </summary>
		public void CarrierOn()
		{
			this.SendPacket(string.Format(">x d 1"));
		}
		public void CarrierOff()
		{
			this.SendPacket(string.Format(">x d 0"));
		}
		/// <summary>
		/// Sends subcommand 'e' with 99 in place of a channel number; ChannelFix sends the caller's
		/// channel unpadded.
		/// </summary>
		public void ChannelHopping()
		{
			this.SendPacket(string.Format(">x e 99"));
		}
		public void ChannelFix(int channel)
		{
			this.SendPacket(string.Format(">x e {0}", channel));
		}
		/// <summary>
		/// The device's value comes back in 'H' replies, which parseRXD stores in _Lowbatt.
		/// </summary>
		public void SetLowbatt(int Lowbatt)
		{
			this.SendPacket(string.Format(">x h {0}", Lowbatt));
		}
		/// <summary>
		/// Cached before sending and skipped when unchanged.
		/// </summary>
		public void SetInventoryTimeout(int timeout)
		{
			if (_InventoryTimeout == timeout ) return;
			_InventoryTimeout = timeout;
			this.SendPacket(string.Format(">x i {0}", timeout));
		}
		/// <summary>
		/// Like SetRFPower, this compares against the cache but leaves updating it to the device's
		/// 'K' report.
		/// </summary>
		public void SetFindThreshold(int dBm)
		{
			if (_FindThreshold == dBm) return;
			this.SendPacket(string.Format(">x k {0}", dBm));
		}
		/// <summary>
		/// Sends the index padded to three digits, for example 7 becomes "007", and waits about
		/// 3000 polls for a '&gt;E' line; true only for code 00000.
		/// </summary>
		public Boolean AddSearchTargetUID(int index, string UID)
		{
			int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            this.SendPacketSync(string.Format(">x l {0:D3} {1}", index, UID));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 3000)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 3000) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (errMsg.Equals("00000")) return true;
            return false;
				}
        /// <summary>
        /// Unlike the two-argument form, this sends the index unpadded and appends NAME after the
        /// UID.
        /// </summary>
        public Boolean AddSearchTargetUID(int index, string UID, string NAME)
		{
			int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            this.SendPacketSync(string.Format(">x l {0} {1} {2}", index, UID, NAME));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 3000)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 3000) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (errMsg.Equals("00000")) return true;
            return false;
        }
        /// <summary>
        /// Sends the same subcommand as AddSearchTargetUID with 'c' in place of an index,
        /// fire-and-forget.
        /// </summary>
        public void ClearSearchTargetList()
        {
            this.SendPacket(">x l c");
        }
        /// <summary>
        /// Cached before sending and skipped when unchanged.
        /// </summary>
        public void SetInventoryMode(InventoryMode mode)
        {
            if (_InventoryMode == mode) return;
			_InventoryMode = mode;
			this.SendPacket(string.Format(">x m {0}", (int)mode));
		}
		/// <summary>
		/// Always sends and caches, padding bank, offset and length to two digits, for example EPC,
		/// 2, 6 gives "&gt;x m 1 01 02 06".
		/// </summary>
		public void SetInventoryMode(InventoryMode mode, MemoryBank bank, int offset, int length)
        {
			_InventoryMode = mode;
			this.SendPacket(string.Format(">x m {0} {1:D02} {2:D02} {3:D02}", (int)mode, (int)bank, offset, length));
		}
		/// <summary>
		/// Cached before sending and skipped when unchanged.
		/// </summary>
		public void SetLCDControlMode(LCDControlMode mode)
		{
			if (_LCDControlMode == mode) return;
			_LCDControlMode = mode;
			this.SendPacket(string.Format(">x o {0}", (int)mode));
		}
		/// <summary>
		/// Compares with the cache but doesn't store the new value; the device's 'P' report or
		/// SetRFPowerSync updates _RFPower.
		/// </summary>
		public void SetRFPower(int attenuation)
		{
			if (_RFPower == attenuation) return;
			this.SendPacket(string.Format(">x p {0}", attenuation));
		}
        /// <summary>
        /// Returns true at once when the cache already matches; otherwise sends and polls about
        /// 1500 times for a line containing lowercase "&gt;p", caching the value only when it
        /// appears.
        /// </summary>
        public Boolean SetRFPowerSync(int attenuation)
        {
            if (_RFPower == attenuation) return true;

            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            Boolean successed = true;

            this.SendPacketSync(string.Format(">x p {0}", attenuation));

            while (true)
            {
                Thread.Sleep(1);
                // Parked lines are not upper-cased, so this match is case-sensitive, unlike
                // parseRXD.
                if (this.last_rx_packet.Contains(">p"))
                {
                    _RFPower = attenuation;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) successed = false;
            return successed;
        }
		/// <summary>
		/// Sends subcommand 'q' with 99; QFixed sends the caller's value instead.
		/// </summary>
		public void QDynamic()
		{
			this.SendPacket(string.Format(">x q 99"));
		}
		public void QFixed(int value)
		{
			this.SendPacket(string.Format(">x q {0}", value));
		}
		public void SetRSSIMode(int value)
		{
			this.SendPacket(string.Format(">x r {0}", value));
		}
		/// <summary>
		/// Compares with the cache but doesn't store it; an 'S' report or SetBuzzerVolumeSync
		/// updates _BuzzerVolume.
		/// </summary>
		public void SetBuzzerVolume(BuzzerVolume volume)
        {
			if (volume == _BuzzerVolume) return;
			this.SendPacket(string.Format(">x s {0}", (int)volume));
		}
        /// <summary>
        /// Same pattern as SetRFPowerSync, matching a lowercase "&gt;s" line and caching the volume
        /// only when it appears.
        /// </summary>
        public Boolean SetBuzzerVolumeSync(BuzzerVolume volume)
        {
            if (volume == _BuzzerVolume) return true;

            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            Boolean successed = true;

            this.SendPacketSync(string.Format(">x s {0}", (int)volume));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">s"))
                {
                    _BuzzerVolume = volume;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) successed = false;
            return successed;
        }
        public void TagListAdd(string UID)
        {
            this.SendPacket(string.Format(">x t {0}", UID));
        }
        public void SetFindStepUnit(int step)
		{
			if (_FindStepUnit == step) return;
			this.SendPacket(string.Format(">x u {0}", step));
		}
		/// <summary>
		/// Only the device is reset; the cached fields here keep their values until the device
		/// reports new ones.
		/// </summary>
		public void FactoryReset()
		{
			this.SendPacket(string.Format(">x v"));
		}
		public void SetLCDCount(int count)
		{
			this.SendPacket(string.Format(">x x 0 {0:D5}", count));
		}
		/// <summary>
		/// Text longer than 16 characters is cut to its first 16 before sending.
		/// </summary>
		public void SetLCDText(int line, string text)
		{
			string str = text.Length <= 16 ? text : text.Substring(0, 16);
			this.SendPacket(string.Format(">x x {0} {1}", line, str));
		}
        /// <summary>
        /// Answered by a '6' line, which parseRXD maps to SwingMode.
        /// </summary>
        public void ReportSwingMode()
        {
            this.SendPacket(">y 6");
      	}
		public void SetDeviceName(string DeviceName)
		{
			this.SendPacket(string.Format(">x z {0}", DeviceName));
		}
        /// <summary>
        /// Returns the cache only; GetContinuousSync asks the device.
        /// </summary>
        public ContinuousMode GetContinuous()
        {
            return _ContinuousMode;
        }
        /// <summary>
        /// Waits up to about 1000 polls for any line, whether or not it answers this request. On a
        /// timeout last_rx_packet is still empty, so Substring throws. A reply that is not
        /// a number makes int.Parse throw.
        /// </summary>
        public ContinuousMode GetContinuousSync()
        {
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;

            this.SendPacket(">y c");

            while (!this.response_received)
            {
                Thread.Sleep(1);
                WaitTime++;
                if (WaitTime == 1000)
                {
                    break;
                }
            }

            this.request_send = false;

            string msg = this.last_rx_packet.Substring(2).ToUpper().Trim();

            // Storing the parsed value keeps GetContinuous consistent with this answer.
            _ContinuousMode = (ContinuousMode)int.Parse(msg);


            return _ContinuousMode;
        }
		/// <summary>
		/// The Get methods from here on return cached fields without talking to the device; call
		/// the matching Report method and wait for NotifyParameterChanged to refresh them.
		/// </summary>
		public TagReportMode GetTagReportMode()
		{
			
			return _TagReportMode;
		}
		public InventoryStatusMode GetInventoryStatus()
		{
			return _InventoryStatusMode;
		}
		public SwingAPI.BuzzerVolume GetBuzzerVolume()
		{
			return _BuzzerVolume;
		}
		public int GetRFPower()
		{
			return _RFPower;
		}
		public int GetWritePower()
		{
			return _WritePower;
		}
		public int GetFindStepUnit()
		{
			return _FindStepUnit;
		}
		public int GetFindThreshold()
		{
			return _FindThreshold;
		}
		/// <summary>
		/// Filled from the first character of an 'H' reply.
		/// </summary>
		public SwingAPI.ChargingMode GetChargeMode()
		{
			return _ChargingMode;
		}
		public double GetBatteryVolt()
		{
			return _Battery_volt;
		}
		/// <summary>
		/// Either reported by the device or computed from the voltage in parseRXD case 'V'.
		/// </summary>
		public int GetBatteryRate()
		{
			return _Battery_rate;
		}
        public Session GetSession()
        {
            return _Session;
        }
		public Language GetLanguage()
		{
			return _Language;
		}
		public SwingAPI.Flag GetFlag()
		{
			return _Flag;
		}
		public string GetEPC_bit_langth()
		{
			return _EPC_bit_Length;
		}
		public string GetMax_tag_count()
		{
			return _Max_tag_count;
		}
		public int GetLowbatt()
		{
			return _Lowbatt;
		}
		public SwingAPI.InventoryMode GetInventoryMode()
		{
			return _InventoryMode;
		}
		public string GetVersionHW()
		{
			return _VersionHW;
		}
		public string GetVersionFW()
		{
			return _VersionFW;
		}
		public string GetDeviceName()
		{
			return _DeviceName;
		}
		public string GetModelNumber()
		{
			return _ModelNumber;
		}
		public int GetTagCount()
		{
			return _TagCount;
		}
		public int GetInventoryTimeout()
		{
			return _InventoryTimeout;
		}
		public SwingMode GetSwingMode()
		{
			return _SwingMode;
		}
		/// <summary>
		/// Derived from the first four characters of the serial number in parseRXD case '8'.
		/// </summary>
		public SwingAPI.BarcodeType GetBarcodeType()
		{
			return _BarcodeType;
		}
        public SwingAPI.LCDControlMode GetLCDControlMode()
        {
            return _LCDControlMode;
        }

        /// <summary>
        /// Sends a bare "3" with a carriage return; the device's stop notice arrives as an 'A' or
        /// 'J' line.
        /// </summary>
        public Boolean InventoryStop()
        {
            Boolean ret = this.SendPacket("3");
            this.Log("============InventoryStop");
            return ret;
        }

        /// <summary>
        /// Each permission goes out as its integer value followed by the password as given, for
        /// example all ACCESSIBLE with "00000000" gives "&gt;l 0 0 0 0 0 00000000".
        /// </summary>
        public void LockTag(AccessPermissionType killpwd, AccessPermissionType accesspwd,
                            AccessPermissionType epc, AccessPermissionType tid,
                            AccessPermissionType user, string pwd)
        {
            this.SendPacket(string.Format(">l {0} {1} {2} {3} {4} {5}",
                                (int)killpwd,
                                (int)accesspwd,
                                (int)epc,
                                (int)tid,
                                (int)user,
                                pwd));
        }


        /// <summary>
        /// Sends a bare "9" with a carriage return, with no '&gt;' prefix.
        /// </summary>
        public void BluetoothFactoryReset()
        {
            this.SendPacket("9");
        }
        public string GetSerialNumber()
        {
            return _SerialNumber;
        }

        /// <summary>
        /// Report methods only send a query; the answer arrives later in port_DataReceived and,
        /// when no waiting call is pending, parseRXD stores it and raises NotifyParameterChanged.
        /// </summary>
        public void ReportFlag()
        {
            this.SendPacket(">y 0");
        }
        public void ReportLanguage()
        {
            this.SendPacket(">y 1");
        }
        public void ReportMaxTagCount()
        {
            this.SendPacket(">y 3");
        }
        public void ReportSession()
        {
            this.SendPacket(">y 4");
        }
        public void ReportWritePower()
        {
            this.SendPacket(">y 5");
        }
        /// <summary>
        /// Sends the same query as ReportSerialNumber, because the '8' reply both stores the serial
        /// and derives the barcode type from it.
        /// </summary>
        public void ReportBarcodeType()
        {
            this.SendPacket(">y 8");
        }
        public void ReportFlashLock()
        {
            this.SendPacket(">y 7");
        }
        public void ReportSerialNumber()
        {
            this.SendPacket(">y 8");
        }
        public void ReportCustomerCode()
        {
            this.SendPacket(">y 9");
        }
        public void ReportMenuEnable()
        {
            this.SendPacket(">y a");
        }
        public void ReportTagReportMode()
        {
            this.SendPacket(">y b");
        }
        public void ReportContinuous()
        {
            this.SendPacket(">y c");
        }
        public void ReportVersion()
        {
            this.SendPacket(">y d");
        }
        /// <summary>
        /// Both this and Reportlowbatt send the same query, because one 'H' reply carries the
        /// charging mode and the low-battery value together.
        /// </summary>
        public void ReportChargeMode()
        {
            this.SendPacket(">y h");
        }
		public void Reportlowbatt()
		{
			this.SendPacket(">y h");
		}
		public void ReportInventoryTimeout()
		{
			this.SendPacket(">y i");
		}
        public void ReportFindThreshold()
        {
            this.SendPacket(">y k");
      	}
        public void ReportInventoryMode()
        {
            this.SendPacket(">y m");
      	}

        public void ReportTagCount()
        {
            this.SendPacket(">y n");
      	}

        public void ReportLCDControlMode()
        {
            this.SendPacket(">y o");
      	}
        public void ReportRFPower()
        {
            this.SendPacket(">y p");
      	}
		public void ReportQ()
		{
			this.SendPacket(">y q");
		}
        public void ReportBuzzerVolume()
        {
            this.SendPacket(">y s");
      	}

        public void ReportTagList()
        {
            this.SendPacket(">y t");
      	}
        public void ReportFindStepUnit()
        {
            this.SendPacket(">y u");
      	}
        /// <summary>
        /// Also sent by the watchdog timer after three silent seconds; the '&gt;v' replies are left
        /// out of the logs.
        /// </summary>
        public void ReportBatteryStatus()
        {
            this.SendPacket(">y v");
      	}
        /// <summary>
        /// Answered by a 'W' line, stored as InventoryStatusMode.
        /// </summary>
        public void InventoryStatus()
        {
            this.SendPacket(">y w");
      	}
		public void ReportModelNumber()
		{
			this.SendPacket(">y y");
		}
		public void ReportDeviceName()
		{
			this.SendPacket(">y z");
		}
		public int GetCustomerCode()
		{
			return _CustomerCode;
		}
		public Boolean GetFlashLock()
		{
			return _FlashLock;
		}
		public Boolean GetMenuEnable()
		{
			return _MenuEnable;
		}
		/// <summary>
		/// Turns the watchdog in timer_one_sec_Elapsed on or off; it counts silence only while this
		/// is true.
		/// </summary>
		public void SetSwingOnLineCheck(Boolean enabled)
		{
			_SwingOnLineCheck = enabled;
        }
		public Boolean GetSwingOnLineCheck()
		{
			return _SwingOnLineCheck;
		}
        /// <summary>
        /// Both signal commands are bare digits sent with a carriage return.
        /// </summary>
        public void MakeBeep()
		{
			this.SendPacket("7");
		}
		public void MakeVibration()
		{
			this.SendPacket("8");
		}


        /// <summary>
        /// Runs on the serial port's receive thread. It reads complete lines while bytes remain
        /// and, for each non-empty one, resets the watchdog, flags a reply, and either parks it for
        /// a waiting method or parses it.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                while (this.port.BytesToRead > 0)
                {
                    // ReadLine blocks until the port's NewLine sequence arrives, so a partial line
                    // waits here until it completes.
                    string rxData = this.port.ReadLine().Trim();

                    if (rxData.Length > 0)
                    {
                        // Battery replies are skipped in the console and file logs because the
                        // watchdog requests them repeatedly.
                        if (!rxData.StartsWith(">v"))
                        {
                            System.Console.WriteLine("RXD: {0}", rxData);
                            this.Log(string.Format("RXD: {0}", rxData));
                        }

                        // Any non-empty line counts, even one that is neither '>' nor '<' and goes
                        // nowhere else.
                        this.response_received = true;

                        if (rxData.StartsWith(">") || rxData.StartsWith("<"))
                        {
                            // While a waiting method is pending nothing is parsed, so unsolicited
                            // events arriving during that wait are not raised.
                            if (this.request_send == true) 
                                this.last_rx_packet = rxData;
                            else
                            {
                                // Lines starting with '<' are used only by the waiting ENC methods
                                // and are dropped otherwise.
                                if (rxData.StartsWith(">")) this.parseRXD(rxData);
                            }
                        }

                        this.sec_no_rx = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                this.Log(string.Format("ERROR: {0}", ex.Message));
            }
        }

		/// <summary>
		/// These helpers raise their events only when a handler is attached.
		/// </summary>
		private void NotifyParameter(SwingParameter type)
		{
			if (NotifyParameterChanged != null) NotifyParameterChanged(type);
		}
        private void NotifyButton(ButtonEvent type)
        {
            if (NotifyButtonEvent != null) NotifyButtonEvent(type);
		}
		private void NotifyStatus(SwingStatusParameter type)
		{
			if (NotifyStatusCheck != null) NotifyStatusCheck(type);
		}
        private void NotifyReadStatus(ReadEvent type)
        {
            if (NotifyReadEvent != null) NotifyReadEvent(type);
		}
        /// <summary>
        /// Uses the second character, upper-cased, as the selector and the rest, upper-cased and
        /// trimmed, as the payload; for example "&gt;P25" sets _RFPower to 25 and raises RFPower.
        /// Any exception, such as a non-numeric payload, is swallowed, so a bad line leaves the
        /// fields set before it failed.
        /// </summary>
        private void parseRXD(string packet)
        {
            try
            {
                string cmd = packet.Substring(1, 1).ToUpper();
                string msg = packet.Substring(2).ToUpper().Trim();

                string[] arrVersion;

                ErrorCode ecode;
                int errCode;

                switch (cmd)
                {
					// Payload F and 3 map to read start and stop; 0 and 1 set the menu flag; any
					// other payload is only logged.
					case("A"):
						if(msg.Equals("F"))
						{
							NotifyReadStatus(ReadEvent.START);
						}
						else if (msg.Equals("3"))
						{
							NotifyReadStatus(ReadEvent.STOP);
						}
						else if (msg.Equals("0"))
						{
							this._MenuEnable = false;
							NotifyParameter(SwingParameter.MenuEnable);
						}
						else if (msg.Equals("1"))
						{
							this._MenuEnable = true;
							NotifyParameter(SwingParameter.MenuEnable);
						}
						this.Log("============ " + packet);
						break;
                    case ("B"):
                        this._TagReportMode = (TagReportMode)int.Parse(msg);
                        NotifyParameter(SwingParameter.TagReportMode);
                        break;
                    case ("C"):
                        this._ContinuousMode = (ContinuousMode)int.Parse(msg);
                        NotifyParameter(SwingParameter.ContinuousMode);
                        break;
                    // The payload is split at commas into hardware and firmware versions; without
                    // a comma the hardware version is stored and the missing index throws, so no
                    // notification is raised.
                    case ("D"):
                        arrVersion = System.Text.RegularExpressions.Regex.Split(msg, ",");
                        this._VersionHW = arrVersion[0];
                        this._VersionFW = arrVersion[1];
                        NotifyParameter(SwingParameter.Version);
                        break;
                    // Builds "E" plus the code for Enum.Parse; for example "2000B" becomes E2000B,
                    // value 18, "Insufficient power". Unknown codes throw and are swallowed, so no
                    // error is raised.
                    case ("E"):
                        ecode = (ErrorCode)Enum.Parse(typeof(ErrorCode), string.Format("E{0}", msg), true);
                        errCode = (int)ecode;
                        if (this.NotifyError != null) this.NotifyError(ErrorDiscription[errCode]);

                        break;
                    // Payloads "1 3" and "1 4" are the two clear buttons; every other payload is
                    // reported as FN.
                    case ("F"):
						if(msg.Equals("1 3"))NotifyButton(ButtonEvent.TAGLISTCLEAR);
						else if(msg.Equals("1 4"))NotifyButton(ButtonEvent.SEARCH_LIST_CLEAR);
						else NotifyButton(ButtonEvent.FN);
						break;
                    case ("G"):
                        if (this.NotifyTagFound != null) this.NotifyTagFound(msg);
                        break;
                    // The first character is the charging mode and characters 2 and 3 the
                    // low-battery value, for example "3 25" gives DISCHARGING and 25; the
                    // character between them isn't checked.
                    case ("H"):
                        this._ChargingMode = (ChargingMode)int.Parse(msg.Substring(0, 1));
                        this._Lowbatt = int.Parse(msg.Substring(2, 2));
                        NotifyParameter(SwingParameter.ChargingStatus);
                        break;
					case ("I"):
						this._InventoryTimeout = int.Parse(msg);
                        NotifyParameter(SwingParameter.InventoryTimeout);
						break;
                    // Same start and stop markers as 'A'; anything else is barcode data for
                    // NotifyInventoryBCD.
                    case ("J"):
						if(msg.Equals("F"))
						{
							NotifyReadStatus(ReadEvent.START);
						}
						else if(msg.Equals("3"))
						{
							NotifyReadStatus(ReadEvent.STOP);
						}
						else
						{
                            if (this.NotifyInventoryBCD != null) this.NotifyInventoryBCD(msg);
						}
						this.Log("============ " + packet);

                        break;
                    case ("K"):
                        this._FindThreshold = int.Parse(msg);
						NotifyParameter(SwingParameter.FindThreshold);
                        break;
                    // Only "01" is recognised; other payloads are silently ignored.
                    case ("L"):
                        switch (msg)
						{
							case("01"):
								NotifyStatus(SwingStatusParameter.InitLoadingEnd);
								break;
						}
                        break;
                    case ("M"):
                        this._InventoryMode = (InventoryMode)int.Parse(msg);
                        NotifyParameter(SwingParameter.InventoryMode);
                        break;

                    case ("N"):
                        this._TagCount = int.Parse(msg);
                        NotifyParameter(SwingParameter.TagCount);
                        break;
                    case ("O"):
                        this._LCDControlMode = (LCDControlMode)int.Parse(msg);
                        NotifyParameter(SwingParameter.LCDControlMode);
                        break;
                    case ("P"):
                        this._RFPower = int.Parse(msg);
                        NotifyParameter(SwingParameter.RFPower);
                        break;

                    // Raises PowerOff without changing any field.
                    case ("Q"):
						NotifyParameter(SwingParameter.PowerOff);
						break;
                    // Both 'R' and 'T' lines are raised through NotifyInventory with the same
                    // payload format.
                    case ("R"):
                        if (this.NotifyInventory != null) this.NotifyInventory(msg);
                        break;
                    case ("S"):
                        this._BuzzerVolume = (BuzzerVolume)int.Parse(msg);
                        NotifyParameter(SwingParameter.BuzzerVolume);
                        break;
                    case ("T"):
                        if (this.NotifyInventory != null) this.NotifyInventory(msg);
                        break;
                    case ("U"):
                        this._FindStepUnit = int.Parse(msg);
                        NotifyParameter(SwingParameter.FindStepUnit);
                        break;
                    // Takes "voltage,rate" when the device sends both, otherwise derives the rate
                    // from the voltage alone.
                    case ("V"):
                        if (msg.Contains(","))
                        {
                            string[] sub = System.Text.RegularExpressions.Regex.Split(msg, ",");
                            this._Battery_volt = double.Parse(sub[0]);
                            this._Battery_rate = int.Parse(sub[1]);
                        }
                        else
                        {
                            // Voltages of 4.1 or more count as full.
                            this._Battery_volt = double.Parse(msg);
                            if (this._Battery_volt >= 4.1)
                            {
                                this._Battery_rate = 100;
                            }
                            else
                            {
                                // Linear scale with 3.35 V as zero and 0.007 V per percent,
                                // truncated: 3.85 V gives 0.5 / 0.007 = 71.4, stored as 71.
                                // Voltages below 3.35 give a negative rate.
                                this._Battery_rate = (int)((_Battery_volt - 3.35) / 0.007);
                            }
                        }
                        
                        NotifyParameter(SwingParameter.BatteryStatus);

                        // Warns only while discharging and at or below the threshold, for example
                        // 25 % with the default of 25; it warns again on every such reply.
                        if (_Battery_rate <= this._BatteryWarning_rate && _ChargingMode == ChargingMode.DISCHARGING)
                        {
                            NotifyStatus(SwingStatusParameter.BatteryWarning);
                        }
                        break;
                    case ("W"):
                        this._InventoryStatusMode = (InventoryStatusMode) int.Parse(msg);
                        NotifyParameter(SwingParameter.InventoryStatus);
                        break;
					// 'X' lines are accepted and ignored.
					case ("X"):
						break;
					case ("Y"):
                        this._ModelNumber = msg;
                        NotifyParameter(SwingParameter.ModelNumber);
						break;
					case ("Z"):
                        this._DeviceName = msg;
                        NotifyParameter(SwingParameter.DeviceName);
                        break;
                    // Payloads other than 0 or 1 leave the flag unchanged but still raise the
                    // notification.
                    case ("0"): // Falg
                        if(msg.Equals("0"))
						{
                            this._Flag = Flag.A;
						}
                        else if (msg.Equals("1"))
                        {
                            this._Flag = Flag.B;
                        }
                        NotifyParameter(SwingParameter.Flag);
                        break;
                    // Same pattern as the flag: unknown payloads keep the old language and still
                    // notify.
                    case ("1"): // language
                        if (msg.Equals("0"))
						{
                            this._Language = Language.English;
						}
                        else if (msg.Equals("1"))
						{
                            this._Language = Language.Chinese;
						}
                        else if (msg.Equals("2"))
						{
                            this._Language = Language.Japanese;
						}
						NotifyParameter(SwingParameter.Language);
						break;
					// Stored as raw text; MaxCountSet and EpcBitLengthSet send values but don't
					// update these fields.
					case ("2"):
						this._EPC_bit_Length = msg;
						NotifyParameter(SwingParameter.EPC_bit_length);
						break;
					case ("3"):
						this._Max_tag_count = msg;
						NotifyParameter(SwingParameter.Max_tag_max_count);
						break;
                    case ("4"): // Session
						if(msg.Equals("0"))
						{
							this._Session = Session.Session0;
						}
						else if (msg.Equals("1"))
						{
							this._Session = Session.Session1;
						}
						else if (msg.Equals("2"))
						{
							this._Session = Session.Session2;
						}
						else if (msg.Equals("3"))
						{
							this._Session = Session.Session3;
						}
                        NotifyParameter(SwingParameter.Session);
                        break;
                    case ("5"):
                        this._WritePower = int.Parse(msg);
                        NotifyParameter(SwingParameter.WritePower);
						break;
					// Payloads 0 to 3 map to SwingMode; others leave the mode unchanged and still
					// notify.
					case ("6"): // Swing Mode
						if(msg.Equals("0"))
						{
							this._SwingMode = SwingMode.RFID;
						}
						else if(msg.Equals("1"))
						{
							this._SwingMode = SwingMode.TEMPERATURE;
						}
						else if (msg.Equals("2"))
						{
							this._SwingMode = SwingMode.BCD;
						}
						else if (msg.Equals("3"))
						{
							this._SwingMode = SwingMode.ENC;
						}
						NotifyParameter(SwingParameter.SwingMode);
						break;
					// Any payload other than "1" counts as unlocked.
					case ("7"): // Flash_Lock
                        this._FlashLock = msg.Equals("1") ? true : false;
                        NotifyParameter(SwingParameter.FlashLock);
                        break;
                    // The serial is stored and announced before the prefix check, so a serial
                    // shorter than four characters is still kept, while its Substring throws and
                    // leaves the barcode type unchanged.
                    case ("8"):
                        this._SerialNumber = msg;
                        NotifyParameter(SwingParameter.SerialNumber);

                        // Prefixes NTA1 and NTB1 mean a 1D reader, NTA2 and NTB2 a 2D reader,
                        // anything else none.
                        switch (msg.Substring(0, 4))
                        {
                            case ("NTB1"):
                        		this._BarcodeType = BarcodeType.B1D;
                                break;
							case ("NTA1"):
								this._BarcodeType = BarcodeType.B1D;
								break;
                            case ("NTB2"):
                        		this._BarcodeType = BarcodeType.B2D;
                                break;
							case ("NTA2"):
								this._BarcodeType = BarcodeType.B2D;
								break;
							default:
                        		this._BarcodeType = BarcodeType.NONE;
							break;
                        }
                        NotifyParameter(SwingParameter.BarcodeType);
                        break;
                    case ("9"):
                        this._CustomerCode = int.Parse(msg);
                        NotifyParameter(SwingParameter.CustomerCode);
                        break;
                    // Unknown selectors are printed and logged, not raised.
                    default:
                        Console.WriteLine("Unparsed RXD: {0}, {1}", cmd, msg);
                        this.Log(string.Format("Unparsed RXD: {0}, {1}", cmd, msg));
                        break;
                }
            }
            catch
            {
                ;
            }
        }

		/// <summary>
		/// Accepts only a two-character hexadecimal string, which is parsed just to validate it,
		/// then waits about 1500 polls for a '&gt;E' line; on code 00000 the string is cached as
		/// the ENC version.
		/// </summary>
		public Boolean SetENC_version(string version)
		{
            this.last_rx_packet = string.Empty;

            this.response_received = false;

            int WaitTime = 0;

            string rxData = string.Empty;

            int val = 0;

            // Length and hex checks run before request_send is set, so an early false return
            // leaves the receive handler in its normal parsing state.
            if (version.Length != 2) return false;

            try { val = int.Parse(version, System.Globalization.NumberStyles.HexNumber); }
            catch { return false; }

            this.request_send = true;

            // The string is written as given, after a '<' prefix that marks the ENC command set.
            this.SendPacketSync(string.Format("<x v {0:X02}",version));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();                  
            if (errMsg.Equals("00000"))
            {

                _enc_version = string.Format("{0:X02}", version);

                return true;
            }

            return false;
		}


        /// <summary>
        /// Asks the device for its ENC version and returns it, or null on an error line, a timeout,
        /// or a reply whose value isn't exactly two characters.
        /// </summary>
        public string GetENC_version()
        {
            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;


            int WaitTime = 0;

            string rxData = string.Empty;

            this.SendPacketSync("<y v");

            // The loop ends on the first received line of any kind or after about 1000 polls; if
            // that line didn't match, rxData stays empty and null is returned.
            while (!this.response_received)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains("<v"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1000) break;
            }

            this.request_send = false;


            if (rxData.Contains(">E")) return null;

            if (rxData.Contains("<v"))
            {
                // Skips the "<v" prefix and one separator character, so "<v B1" yields "B1".
                string msg = rxData.Substring(3).ToUpper().Trim();
                if (msg.Length == 2)
                    _enc_version = msg;
                else
                    return null;
            }
            else
                return null;


            return _enc_version;
        }

        /// <summary>
        /// Forces the brand to three characters before sending: "ABCD" becomes "ABC" and "AB"
        /// becomes "AB0"; the cache is updated only when the device answers with code 00000.
        /// </summary>
        public Boolean SetENC_brand(string brand)
        {
            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;

            int WaitTime = 0;

            string rxData = string.Empty;

            string code = "000";

            if (brand.Length > 3)
                code = brand.Substring(0, 3);
            else if (brand.Length < 3)
                code = brand.PadRight(3, '0');
            else
                code = brand;

            this.SendPacketSync(string.Format("<x b {0}", code));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (errMsg.Equals("00000"))
            {
                _enc_brand = code;

                return true;
            }

            return false;
        }


        /// <summary>
        /// Same pattern as GetENC_version, accepting a '&lt;b' reply whose value is exactly three
        /// characters.
        /// </summary>
        public string GetENC_brand()
        {
            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;


            int WaitTime = 0;

            string rxData = string.Empty;

            this.SendPacketSync("<y b");

            while (!this.response_received)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains("<b"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1000) break;
            }

            this.request_send = false;

            if (rxData.Contains(">E")) return null;

            if (rxData.Contains("<b"))
            {
                string msg = rxData.Substring(3).ToUpper().Trim();
                if (msg.Length == 3)
                    _enc_brand = msg;
                else
                    return null;
            }
            else
                return null;


            return _enc_brand;    
        }

		/// <summary>
		/// Fits the mask to the given length, then sends offset and length padded to two digits; on
		/// code 00000 the style field is cached.
		/// </summary>
		public Boolean SetENC_style(int offset, int length, string mask)
		{
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            string str = "000000000000000000";
            // Longer masks are cut and shorter ones padded with '0': with length 12, "0011"
            // becomes "001100000000".
            if (mask.Length > length)
                str = mask.Substring(0, length);
            else if (mask.Length < length)
                str = mask.PadRight(length, '0');
                
            else
                str = mask;

            this.SendPacketSync(string.Format("<x s {0:D2} {1:D2} {2}", offset, length, str));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (errMsg.Equals("00000"))
            {
                _enc_field_style = new ENCFieldInformation(offset, length, str);
                return true;
            }
            return false;
		}


        /// <summary>
        /// Parses a '&lt;s' reply of offset, length and mask separated by single spaces, for
        /// example "&lt;s 01 12 001110000000" gives 1, 12 and the mask. Any other field count
        /// returns null, and a non-numeric offset or length throws FormatException to the caller.
        /// </summary>
        public ENCFieldInformation GetENC_style()
        {
            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;


            int WaitTime = 0;

            string rxData = string.Empty;

            this.SendPacket("<y s");

            while (!this.response_received)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains("<s"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1000) break;
            }

            this.request_send = false;


            if (rxData.Contains(">E")) return null;

            if (rxData.Contains("<s"))
            {
                string str = rxData.Substring(3).ToUpper().Trim();
                string[] split_string = str.Split(' ');

                if (split_string.Length != 3) return null;

                int offset = int.Parse(split_string[0]);
                int length = int.Parse(split_string[1]);
                string mask = split_string[2];

                _enc_field_style = new ENCFieldInformation(offset, length, mask);
            }
            else
                return null;




            return _enc_field_style;
        }

        /// <summary>
        /// Unlike style, the color mask must already be exactly three characters. Otherwise it
        /// returns false without sending.
        /// </summary>
        public Boolean SetENC_color(int offset, int length, string mask)
		{
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.response_received = false;
           
            string rxData = string.Empty;

            if (mask.Length != 3) return false;

            // Set only after the length check, so the early false return doesn't leave lines
            // parked instead of parsed.
            this.request_send = true;

            this.SendPacketSync(string.Format("<x c {0:D2} {1:D2} {2}", offset, length, mask));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (errMsg.Equals("00000"))
            {
                _enc_field_color = new ENCFieldInformation(offset, length, mask);
                return true;
            }
            return false;
		}


        /// <summary>
        /// Same parsing as GetENC_style for a '&lt;c' reply.
        /// </summary>
        public ENCFieldInformation GetENC_color()
        {
            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;


            int WaitTime = 0;

            string rxData = string.Empty;

            this.SendPacket("<y c");

            while (!this.response_received)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains("<c"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1000) break;
            }

            this.request_send = false;


            if (rxData.Contains(">E")) return null;

            if (rxData.Contains("<c"))
            {
                string str = rxData.Substring(3).ToUpper().Trim();
                string[] split_string = str.Split(' ');

                if (split_string.Length != 3) return null;

                int offset = int.Parse(split_string[0]);
                int length = int.Parse(split_string[1]);
                string mask = split_string[2];

                _enc_field_color = new ENCFieldInformation(offset, length, mask);
            }
            else
                return null;




            return _enc_field_color;
        }

        /// <summary>
        /// Sends offset and length padded to two digits; the size field has no mask, so an empty
        /// mask is cached on success.
        /// </summary>
        public Boolean SetENC_size(int offset, int length)
		{
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            this.SendPacketSync(string.Format("<x z {0:D2} {1:D2}", offset, length));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (errMsg.Equals("00000"))
            {
                _enc_field_size = new ENCFieldInformation(offset, length, string.Empty);
                return true;
            }
            return false;
		}

        /// <summary>
        /// Expects exactly two space-separated numbers after "&lt;z"; any other count returns null.
        /// </summary>
        public ENCFieldInformation GetENC_size()
        {
            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;


            int WaitTime = 0;

            string rxData = string.Empty;

            this.SendPacket("<y z");

            while (!this.response_received)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains("<z"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1000) break;
            }

            this.request_send = false;


            if (rxData.Contains(">E")) return null;

            if (rxData.Contains("<z"))
            {
                string str = rxData.Substring(3).ToUpper().Trim();
                string[] split_string = str.Split(' ');

                if (split_string.Length != 2) return null;

                int offset = int.Parse(split_string[0]);
                int length = int.Parse(split_string[1]);

                _enc_field_size = new ENCFieldInformation(offset, length, string.Empty);
            }
            else
                return null;




            return _enc_field_size;        
        }


        /// <summary>
        /// Sends the index padded to two digits followed by both values as given, and returns true
        /// only for a '&gt;E' reply with code 00000; nothing is cached.
        /// </summary>
        public bool SetENC_map(int index, string HEX, string BCD_value)
        {
            int WaitTime = 0;
            this.last_rx_packet = string.Empty;


            this.request_send = true;
            this.response_received = false;
           
            string rxData = string.Empty;

            this.SendPacketSync(string.Format("<x m {0:D2} {1} {2}", index, HEX, BCD_value));

            while (true)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1500)
                {
                    break;
                }
            }

            this.request_send = false;


            if (WaitTime > 1500) return false;

            string errMsg = rxData.Substring(2).ToUpper().Trim();
            if (errMsg.Equals("00000")) return true;
            return false;        
        }

        /// <summary>
        /// Returns a new ENCMapInformation built from a '&lt;m' reply of index, hex and BCD fields,
        /// or null on error, timeout or a wrong field count; unlike the other ENC getters it keeps
        /// no cache.
        /// </summary>
        public ENCMapInformation GetENC_map(int index)
        {

            ENCMapInformation ret_value = null;

            this.last_rx_packet = string.Empty;

            this.request_send = true;
            this.response_received = false;

            int WaitTime = 0;

            string rxData = string.Empty;

            this.SendPacket(string.Format("<y m {0:D2}",index));

            while (!this.response_received)
            {
                Thread.Sleep(1);
                if (this.last_rx_packet.Contains(">E") || this.last_rx_packet.Contains("<m"))
                {
                    rxData = this.last_rx_packet;
                    break;
                }
                if (WaitTime++ > 1000) break;
            }

            this.request_send = false;

            if (rxData.Contains(">E")) return null;

            if (rxData.Contains("<m"))
            {
                string str = rxData.Substring(3).ToUpper().Trim();
                string[] split_string = str.Split(' ');

                if (split_string.Length != 3) return null;

                int id = int.Parse(split_string[0]);
                string hex = split_string[1];
                string bcd = split_string[2];


                ret_value = new ENCMapInformation(id, hex, bcd);
            }
            else
                return null;

            return ret_value;        
        }

        /// <summary>
        /// Formats the local time with seconds and a colon-separated three-digit millisecond part,
        /// for example 7 ms becomes ":007".
        /// </summary>
        private string GetDateTime()
        {
            DateTime dt = System.DateTime.Now;
            return dt.ToString("yyyy-MM-dd HH:mm:ss") + ":" + dt.Millisecond.ToString("000");
		}
        /// <summary>
        /// Appends one timestamped line to a per-day file under a Logs folder beside the
        /// application, creating the folder and file as needed; every I/O error is swallowed so
        /// logging never interrupts the serial work.
        /// </summary>
        private void Log(string str)
        {

            string sFilePath = System.Windows.Forms.Application.StartupPath + "\\Logs\\Log" + DateTime.Today.ToString("yyyyMMdd") + ".log";
            string sPathName = System.Windows.Forms.Application.StartupPath + "\\Logs";

            try
            {
                // The paths are built before this check, but nothing is written when logging is
                // off.
                if (!logWrite) return;

                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(sPathName);
                if (!dir.Exists) System.IO.Directory.CreateDirectory(sPathName);

                System.IO.FileInfo file = new System.IO.FileInfo(sFilePath);
                // A missing file is created with CreateText, which also writes this line into it.
                if (!file.Exists)
                {
                    using (System.IO.StreamWriter w = System.IO.File.CreateText(sFilePath))
                    {
                        string logText = string.Format("[{0}] : {1}", this.GetDateTime(), str);
                        w.WriteLine(logText);
                        w.Close();
                    }
                }


                // AppendText adds to the end of the file for the same day.
                using (System.IO.StreamWriter w = System.IO.File.AppendText(sFilePath))
                {
                    string logText = string.Format("[{0}] : {1}", this.GetDateTime(), str);
                    w.WriteLine(logText);
                    w.Close();
                }
            }
            catch
            {

            }
        }

    }
}
