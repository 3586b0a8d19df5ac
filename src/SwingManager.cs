/*
 * Declares enums for device parameters, status notices, read start and stop, and button events,
 * plus delegate types that hand one of those values, or a data string, to a handler; there is no
 * logic here.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SwingLibrary
{
    /// <summary>
    /// The fixed GUID and ComVisible expose this enum to COM under a stable identity; members take
    /// values from 0 in declared order, so reordering changes what COM callers receive.
    /// </summary>
    [Guid("00A1F6B6-2490-44A1-82BC-4030A35BCE2D")]
    [ComVisible(true)]
    public enum SwingParameter
    {
        ContinuousMode,
        InventoryMode,
        TagReportMode,
        BuzzerVolume,
        ChargingStatus,
        BatteryStatus,
        RFPower,
        FindStepUnit,
        FindThreshold,
        Version,
        TagCount,
        PowerOff,
        LCDControlMode,
        InventoryTimeout,
        DeviceName,
        ModelNumber,
        PowerDown,
        InventoryStatus,
        SwingMode,
        BarcodeType,
        SerialNumber,
        CustomerCode,
        FlashLock,
        MenuEnable,
        WritePower,
        Flag,
        Language,
        EPC_bit_length,
        Max_tag_max_count,
        Session
    }

    public enum SwingStatusParameter
    {
        BatteryWarning,
        InitLoadingEnd
    }

    public enum ReadEvent
    {
        START,
        STOP
    }

    public delegate void ReadDelegate(ReadEvent readEvent);
    public delegate void ParameterDelegate(SwingParameter parameterType);
    public delegate void StatusDelegate(SwingStatusParameter parameterType);

    public enum ButtonEvent
    {
        READSTART,
        READSTOP,
        TAGLISTCLEAR,
        FN,
        SEARCH_LIST_CLEAR
    };
    public delegate void ButtonDelegate(ButtonEvent buttonType);
    public delegate void DataDelegate(string data);
}
