namespace SwingLibrary.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using Xunit;

	public class SwingAPITests
	{
		[Fact]
		public void ConnectionOpenProbesTheReaderAndReopensWithoutDoubleHandling()
		{
			using (Reader r = new Reader())
			{
				// The Reader opened once already; this reopen sends a second >y v probe, and those
				// two are the only lines heard.
				Assert.True(r.Swing.ConnectionOpen(r.Path, 30));
				Assert.True(r.Swing.IsOpen);
				Assert.Equal(r.Path, r.Swing.PortName);
				Assert.Equal(new[] { ">y v", ">y v" }, r.StandIn.Heard);

				// One RFPower event after reopening shows replies are handled once; the 300 ms
				// sleep gives a doubled event time to appear.
				r.Swing.ReportRFPower();
				r.Raised("Parameter RFPower");
				System.Threading.Thread.Sleep(300);
				Assert.Equal(1, r.Count("Parameter RFPower"));

				Assert.True(r.Swing.ConnectionClose());
				Assert.False(r.Swing.IsOpen);
			}
		}

		[Fact]
		public void ConnectionOpenReturnsFalseWhenNothingAnswers()
		{
			using (Reader r = new Reader(false))
			{
				// Set before opening: the >y v probe is still heard, but unanswered it makes
				// ConnectionOpen give false and leave the port closed.
				r.StandIn.Silent = true;
				Assert.False(r.Swing.ConnectionOpen(r.Path));
				Assert.False(r.Swing.IsOpen);
				r.Hears(">y v");
			}
		}

		[Fact]
		public void InventoryReportsTagsBetweenStartAndStop()
		{
			using (Reader r = new Reader())
			{
				SwingAPI s = r.Swing;
				s.InventoryStart();
				r.Raised("Read START", "Inventory 3000E2001122", "Inventory 3000E2003344", "Read STOP");
				Assert.True(s.InventoryStop());

				s.InventoryStartRSSI();
				s.TagListClear();
				s.TagListAdd("3000E2005566");
				s.ReportTagCount();
				Reader.Expect(1, s.GetTagCount);
				s.ReportTagList();
				r.Raised("Inventory 3000E2005566");

				s.Memory_Look();
				// Counts go out as six digits: 000005.
				s.Send_count(5);
				r.Hears("3", ">fr", ">c", ">x t 3000E2005566", ">l", ">n 000005");
			}
		}

		[Fact]
		public void ReaderSettingsAreSentParsedAndReportedBack()
		{
			using (Reader r = new Reader())
			{
				SwingAPI s = r.Swing;
				s.SetFlag(SwingAPI.Flag.B);
				s.setLanguage(2);
				s.SetSession(3);
				s.SetWritePower(20);
				s.SetFlashLock(true);
				s.SetSerialNumber("NTB212345678");
				s.SetCustomerCode(2);
				s.SetMenuEnable(false);
				s.SetTagReportMode(SwingAPI.TagReportMode.ALWAYS);
				s.SetContinuous(SwingAPI.ContinuousMode.SINGLE);
				s.SetLowbatt(15);
				s.SetInventoryTimeout(30);
				s.SetRFPower(25);
				s.SetBuzzerVolume(SwingAPI.BuzzerVolume.MAX);
				s.SetDeviceName("Reader1");
				Reader.Expect("READER1", s.GetDeviceName);
				Assert.Equal(SwingAPI.Flag.B, s.GetFlag());
				Assert.Equal(SwingAPI.Language.Japanese, s.GetLanguage());
				Assert.Equal(SwingAPI.Session.Session3, s.GetSession());
				Assert.Equal(20, s.GetWritePower());
				Assert.True(s.GetFlashLock());
				Assert.Equal("NTB212345678", s.GetSerialNumber());
				// The barcode type is never set directly: it follows the serial number, with
				// NTB212345678 giving B2D and the reset NTB100000001 giving B1D.
				Assert.Equal(SwingAPI.BarcodeType.B2D, s.GetBarcodeType());
				Assert.Equal(2, s.GetCustomerCode());
				Assert.False(s.GetMenuEnable());
				Assert.Equal(SwingAPI.TagReportMode.ALWAYS, s.GetTagReportMode());
				Assert.Equal(SwingAPI.ContinuousMode.SINGLE, s.GetContinuous());
				Assert.Equal(15, s.GetLowbatt());
				Assert.Equal(30, s.GetInventoryTimeout());
				Assert.Equal(25, s.GetRFPower());
				Assert.Equal(SwingAPI.BuzzerVolume.MAX, s.GetBuzzerVolume());

				Assert.True(s.SetRFPowerSync(20));
				Assert.Equal(20, s.GetRFPower());
				Assert.True(s.SetBuzzerVolumeSync(SwingAPI.BuzzerVolume.MIN));
				Assert.Equal(SwingAPI.BuzzerVolume.MIN, s.GetBuzzerVolume());
				Assert.Equal(SwingAPI.ContinuousMode.SINGLE, s.GetContinuousSync());

				s.FactoryReset();
				s.ReportFlag();
				s.ReportLanguage();
				s.ReportMaxTagCount();
				s.ReportSession();
				s.ReportWritePower();
				s.ReportFlashLock();
				s.ReportSerialNumber();
				s.ReportCustomerCode();
				s.ReportMenuEnable();
				s.ReportTagReportMode();
				s.ReportContinuous();
				s.ReportVersion();
				s.ReportChargeMode();
				s.Reportlowbatt();
				s.ReportInventoryTimeout();
				s.ReportFindThreshold();
				s.ReportInventoryMode();
				s.ReportLCDControlMode();
				s.ReportRFPower();
				s.ReportBuzzerVolume();
				s.ReportFindStepUnit();
				s.InventoryStatus();
				s.ReportModelNumber();
				s.ReportDeviceName();
				Reader.Expect("SWING", s.GetDeviceName);
				Assert.Equal(SwingAPI.Flag.A, s.GetFlag());
				Assert.Equal(SwingAPI.Language.English, s.GetLanguage());
				Assert.Equal("0", s.GetMax_tag_count());
				Assert.Equal(SwingAPI.Session.Session0, s.GetSession());
				Assert.Equal(30, s.GetWritePower());
				Assert.False(s.GetFlashLock());
				Assert.Equal("NTB100000001", s.GetSerialNumber());
				Assert.Equal(SwingAPI.BarcodeType.B1D, s.GetBarcodeType());
				Assert.Equal(0, s.GetCustomerCode());
				Assert.True(s.GetMenuEnable());
				Assert.Equal(SwingAPI.TagReportMode.TRIGGER, s.GetTagReportMode());
				Assert.Equal(SwingAPI.ContinuousMode.CONTINUOUS, s.GetContinuous());
				Assert.Equal(new[] { "1.0", "2.0" }, new[] { s.GetVersionHW(), s.GetVersionFW() });
				Assert.Equal(SwingAPI.ChargingMode.DISCHARGING, s.GetChargeMode());
				Assert.Equal(20, s.GetLowbatt());
				Assert.Equal(60, s.GetInventoryTimeout());
				Assert.Equal(8, s.GetFindThreshold());
				Assert.Equal(SwingAPI.InventoryMode.INVENTORY_NORMAL, s.GetInventoryMode());
				Assert.Equal(SwingAPI.LCDControlMode.SWING, s.GetLCDControlMode());
				Assert.Equal(30, s.GetRFPower());
				Assert.Equal(SwingAPI.BuzzerVolume.NORMAL, s.GetBuzzerVolume());
				Assert.Equal(3, s.GetFindStepUnit());
				Assert.Equal(SwingAPI.InventoryStatusMode.WAIT_STATUS, s.GetInventoryStatus());
				Assert.Equal("NL-RM2000", s.GetModelNumber());
				// Raised collects every event since the test began; BarcodeType is listed although
				// no report call of its own was made for it.
				r.Raised(new[] { "Flag", "Language", "Max_tag_max_count", "Session", "WritePower", "FlashLock",
					"SerialNumber", "BarcodeType", "CustomerCode", "MenuEnable", "TagReportMode", "ContinuousMode",
					"Version", "ChargingStatus", "InventoryTimeout", "FindThreshold", "InventoryMode",
					"LCDControlMode", "RFPower", "BuzzerVolume", "FindStepUnit", "InventoryStatus", "ModelNumber",
					"DeviceName" }.Select(p => "Parameter " + p).ToArray());

				s.SetTagSelectMode(SwingAPI.TagReportMode.TRIGGER);
				s.MaxCountSet("150");
				s.MaxCountSet("MAX");
				s.EpcBitLengthSet("128");
				s.ChannelHopping();
				s.ChannelFix(5);
				s.QDynamic();
				s.QFixed(4);
				s.ReportQ();
				s.CarrierOn();
				s.CarrierOff();
				s.SetRSSIMode(1);
				s.ReportAllInformation();
				// Hopping and dynamic Q go out as 99 under the keys that carry a fixed channel or
				// Q; MAX goes out as count 00000.
				r.Hears(">x b 0", ">t 00150", ">t 00000", ">m 128", ">x e 99", ">x e 5", ">x q 99", ">x q 4", ">y q",
					">x d 1", ">x d 0", ">x r 1", ">i");
			}
		}

		[Fact]
		public void ReportSwingModeAndReportBarcodeTypeAskTheirOwnQuestions()
		{
			using (Reader r = new Reader())
			{
				// These settings are changed behind the API's back, so ENC mode and B2D can only
				// come from questions these two reports send themselves.
				r.StandIn.Kept["6"] = "3";
				r.StandIn.Kept["8"] = "NTB212345678";
				r.Swing.ReportSwingMode();
				r.Raised("Parameter SwingMode");
				Assert.Equal(SwingAPI.SwingMode.ENC, r.Swing.GetSwingMode());
				r.Swing.ReportBarcodeType();
				r.Raised("Parameter BarcodeType");
				Assert.Equal(SwingAPI.BarcodeType.B2D, r.Swing.GetBarcodeType());
			}
		}

		[Fact]
		public void TagMemoryIsWrittenReadSelectedAndLocked()
		{
			using (Reader r = new Reader())
			{
				SwingAPI s = r.Swing;
				string uid, data;
				Assert.True(s.MemoryWriteSync(SwingAPI.MemoryBank.USER, 2, 2, "ABCD1234"));
				r.Raised("Error No Error");
				Assert.True(s.MemoryReadSync(SwingAPI.MemoryBank.USER, 2, 2, out uid, out data));
				Assert.Equal(new[] { "3000E2001122", "ABCD1234" }, new[] { uid, data });

				s.MemoryWrite(SwingAPI.MemoryBank.EPC, 4, 1, "5566");
				// The plain read raises the reply unsplit, with uid and data joined by M.
				s.MemoryRead(SwingAPI.MemoryBank.EPC, 4, 1);
				r.Raised("Inventory 3000E2001122M5566");

				Assert.True(s.SelectTargetSync(SwingAPI.MemoryBank.EPC, 2, 6, "3000E2001122"));
				s.SelectTarget(SwingAPI.MemoryBank.TID, 0, 2, "E200");
				s.LockTag(SwingAPI.AccessPermissionType.ACCESSIBLE, SwingAPI.AccessPermissionType.ALWAYS_ACCESSIBLE,
					SwingAPI.AccessPermissionType.SECURED_ACCESSIBLE, SwingAPI.AccessPermissionType.ALWAYS_NOT_ACCESSIBLE,
					SwingAPI.AccessPermissionType.NO_CHANGE, "00001234");
				s.AccessPwdSet("00001234");
				// Banks go out as two digits, EPC 01 and TID 02, then offset and count; the lock
				// sends five permission numbers, then the password.
				r.Hears(">w 01 04 01 5566", ">r 01 04 01", ">s 01 02 06 3000E2001122", ">s 02 00 02 E200",
					">l 0 1 2 3 4 00001234", ">a 00001234");
			}
		}

		[Fact]
		public void MemoryReadSyncOfNothingWrittenFailsWithNoTagReply()
		{
			using (Reader r = new Reader())
			{
				string uid, data;
				Assert.False(r.Swing.MemoryReadSync(SwingAPI.MemoryBank.USER, 0, 2, out uid, out data));
				Assert.Equal(new[] { "Error No tag reply" }, r.Events);
			}
		}

		[Fact]
		public void TagSearchTargetsAreSetAndFoundTagsReported()
		{
			using (Reader r = new Reader())
			{
				SwingAPI s = r.Swing;
				Assert.True(s.AddSearchTargetUID(1, "3000E2001122"));
				Assert.True(s.AddSearchTargetUID(2, "3000E2003344", "BOX"));
				s.ClearSearchTargetList();
				s.SetFindThreshold(5);
				s.SetFindStepUnit(2);
				s.SetInventoryMode(SwingAPI.InventoryMode.SEARCH_SINGLE);
				s.SetInventoryMode(SwingAPI.InventoryMode.SEARCH_MULTI, SwingAPI.MemoryBank.USER, 0, 4);
				r.Hears(">x l 001 3000E2001122", ">x l 2 3000E2003344 BOX", ">x l c", ">x m 2", ">x m 3 03 00 04");
				Reader.Expect(5, s.GetFindThreshold);
				Reader.Expect(2, s.GetFindStepUnit);

				// An unasked >g line is raised as Found with its UID.
				r.StandIn.Say(">g3000E2001122");
				r.Raised("Found 3000E2001122");
			}
		}

		[Fact]
		public void TemperatureDataIsSplitIntoUidAndData()
		{
			using (Reader r = new Reader())
			{
				string uid, data;
				// Both requests get >R, the first tag, M and the data: ReportTempData raises it
				// whole, while the Sync call with true sends >p 1 and splits it.
				r.Swing.ReportTempData();
				r.Raised("Inventory 3000E2001122M0A5F");
				Assert.True(r.Swing.ReportTempDataSync(true, out uid, out data));
				Assert.Equal(new[] { "3000E2001122", "0A5F" }, new[] { uid, data });
				r.Hears(">p", ">p 1");
			}
		}

		[Fact]
		public void BarcodeReadRaisesStartCodeAndStop()
		{
			using (Reader r = new Reader())
			{
				r.Swing.BarcodeRead();
				r.Raised("Read START", "Barcode 8801234567893", "Read STOP");
				r.Swing.BarcodeEncoding();
				r.Hears(">j 0", ">j 1");
			}
		}

		[Fact]
		public void EncSettingsAreReadBackAsSet()
		{
			using (Reader r = new Reader())
			{
				SwingAPI s = r.Swing;
				Assert.True(s.SetENC_version("B2"));
				Assert.Equal("B2", s.GetENC_version());
				Assert.True(s.SetENC_brand("NL"));
				// Stored values come back unchanged, so the 0 after NL and the mask padded to
				// length 6 come from SwingAPI.
				Assert.Equal("NL0", s.GetENC_brand());
				Assert.True(s.SetENC_style(2, 6, "0011"));
				ENCFieldInformation field = s.GetENC_style();
				Assert.Equal(new object[] { 2, 6, "001100" }, new object[] { field.offset, field.length, field.mask });
				Assert.True(s.SetENC_color(15, 3, "111"));
				field = s.GetENC_color();
				Assert.Equal(new object[] { 15, 3, "111" }, new object[] { field.offset, field.length, field.mask });
				Assert.True(s.SetENC_size(20, 2));
				field = s.GetENC_size();
				Assert.Equal(new object[] { 20, 2 }, new object[] { field.offset, field.length });
				Assert.True(s.SetENC_map(5, "1A", "26"));
				ENCMapInformation map = s.GetENC_map(5);
				Assert.Equal(new object[] { 5, "1A", "26" }, new object[] { map.index, map.HEX, map.BCD_value });
			}
		}

		[Fact]
		public void EventsStillArriveAfterEncReadsRefusedEncSetsAndAContinuousTimeout()
		{
			using (Reader r = new Reader())
			{
				Assert.Equal("B1", r.Swing.GetENC_version());
				r.StandIn.Say(">t3000E2001122");
				r.Raised("Inventory 3000E2001122");
				// Between a blocking ENC read, two sets that give false and a timeout, unasked >t
				// lines must still reach Inventory.
				Assert.False(r.Swing.SetENC_color(14, 3, "0000"));
				r.StandIn.Say(">t3000E2003344");
				r.Raised("Inventory 3000E2003344");
				Assert.False(r.Swing.SetENC_version("G1"));
				r.StandIn.Say(">t3000E2005566");
				r.Raised("Inventory 3000E2005566");
				r.StandIn.Silent = true;
				// Unanswered, GetContinuousSync throws instead of returning a value.
				Assert.Throws<ArgumentOutOfRangeException>(() => r.Swing.GetContinuousSync());
				r.StandIn.Say(">t3000E2007788");
				r.Raised("Inventory 3000E2007788");
			}
		}

		[Fact]
		public void BatteryStatusAndButtonReportsRaiseTheirEvents()
		{
			using (Reader r = new Reader())
			{
				SwingAPI s = r.Swing;
				s.ReportBatteryStatus();
				r.Raised("Parameter BatteryStatus");
				// The reset '4.05,95' gives 4.05 V and 95 %; the unasked >v3.70 carries no rate,
				// so its 50 % comes from SwingAPI.
				Assert.Equal(new object[] { 4.05, 95 }, new object[] { s.GetBatteryVolt(), s.GetBatteryRate() });
				r.StandIn.Say(">v3.70");
				Reader.Expect(50, s.GetBatteryRate);
				Assert.Equal(3.70, s.GetBatteryVolt());
				r.StandIn.Say(">h1 20");
				// Charge mode 1 in '>h1 20' reads as CHARGING.
				Reader.Expect(SwingAPI.ChargingMode.CHARGING, s.GetChargeMode);

				r.StandIn.Say(">l01");
				r.StandIn.Say(">f1 3");
				r.StandIn.Say(">f1 4");
				r.StandIn.Say(">f0");
				r.StandIn.Say(">q");
				// The unasked lines >l01, >f1 3, >f1 4, >f0 and >q give these five events in
				// order.
				r.Raised("Status InitLoadingEnd", "Button TAGLISTCLEAR", "Button SEARCH_LIST_CLEAR", "Button FN",
					"Parameter PowerOff");
				// Opened without a rate, 50 % raises no warning here.
				Assert.Equal(0, r.Count("Status BatteryWarning"));
			}
		}

		[Fact]
		public void BatteryWarningIsRaisedAtTheRateGivenWhileDischargingOnly()
		{
			using (Reader r = new Reader(false))
			{
				SwingAPI s = r.Swing;
				// Opened with 60, the rate the test's name refers to: 50 % from >v3.70 while
				// discharging raises a warning; after >h1 reports charging, the same line raises
				// only BatteryStatus.
				Assert.True(s.ConnectionOpen(r.Path, 60));
				r.StandIn.Say(">v3.70");
				r.Raised("Status BatteryWarning");
				Assert.Equal(50, s.GetBatteryRate());

				r.StandIn.Say(">h1 20");
				r.StandIn.Say(">v3.70");
				Reader.Expect(2, () => r.Count("Parameter BatteryStatus"));
				Assert.Equal(1, r.Count("Status BatteryWarning"));
			}
		}

		[Fact]
		public void OnlineCheckQueriesThenPowersDownASilentReader()
		{
			using (Reader r = new Reader())
			{
				r.StandIn.Silent = true;
				// With no answers, the test waits for a second >y v probe from the online check,
				// then for the port to close and PowerDown.
				r.Swing.SetSwingOnLineCheck(true);
				Assert.True(r.Swing.GetSwingOnLineCheck());
				Reader.Expect(2, () => r.StandIn.Heard.Count(line => line == ">y v"), 5000);
				Reader.Expect(false, () => r.Swing.IsOpen, 5000);
				r.Raised("Parameter PowerDown");
			}
		}

		[Fact]
		public void LcdAndSignalsAreSent()
		{
			using (Reader r = new Reader())
			{
				SwingAPI s = r.Swing;
				s.SetLCDControlMode(SwingAPI.LCDControlMode.HOST_TEXT);
				s.SetLCDCount(5);
				s.SetLCDText(1, "ABCDEFGHIJKLMNOPQRST");
				s.MakeBeep();
				s.MakeVibration();
				s.BluetoothFactoryReset();
				// The count goes out as five digits, text is cut to 16 characters, and beep,
				// vibration and Bluetooth reset are bare 7, 8 and 9, which get no answer.
				r.Hears(">x o 2", ">x x 0 00005", ">x x 1 ABCDEFGHIJKLMNOP", "7", "8", "9");
				r.Raised("Parameter LCDControlMode");
				Assert.Equal(SwingAPI.LCDControlMode.HOST_TEXT, s.GetLCDControlMode());
			}
		}

		[Fact]
		public void DongleCommandsAreSentInOrder()
		{
			using (Reader r = new Reader())
			{
				r.Swing.DongleInit();
				r.Swing.DongleReset();
				r.Swing.DongleConnect();
				r.Swing.DongleConnect("001122334455");
				r.Swing.DongleDisconnect();
				// Skip(1) drops the opening probe; each + of the escape is heard alone, as it has
				// no carriage return.
				Assert.Equal(new[] { "AT", "ATZ", "ATD", "ATD001122334455", "+", "+", "+", "ATH" }, r.StandIn.Heard.Skip(1));
			}
		}

		[Fact]
		public void UserPacketIsSentAsGiven()
		{
			using (Reader r = new Reader())
			{
				// Sent verbatim, the packet is echoed as >p12 and parsed like any RF power reply.
				r.Swing.SendUserPacket(">x p 12");
				Reader.Expect(12, r.Swing.GetRFPower);
			}
		}

		[Fact]
		public void LogWriteAppendsSentAndReceivedLinesButNoBatteryReports()
		{
			using (Reader r = new Reader())
			{
				// Ticks make the name unique, so the lines checked come from this run though the
				// day's log may hold earlier ones.
				string name = "LOG" + DateTime.Now.Ticks;
				r.Swing.LogWrite = true;
				r.Swing.ReportBatteryStatus();
				r.Swing.SetDeviceName(name);
				Reader.Expect(name, r.Swing.GetDeviceName);

				// There is one log file a day under Logs beside the program, with TXD: marking
				// sent lines and RXD: received ones; battery replies (>v) are left out.
				string log = File.ReadAllText(Path.Combine(Application.StartupPath, "Logs",
					"Log" + DateTime.Today.ToString("yyyyMMdd") + ".log"));
				Assert.Contains("TXD: >x z " + name, log);
				Assert.Contains("RXD: >z" + name, log);
				Assert.DoesNotContain("RXD: >v", log);
			}
		}
	}
}
