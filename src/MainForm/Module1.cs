/*
 * Runs a calibration and verification bench. The bench pairs an acquisition module, reached
 * through the LTR22_ functions, with a TE01 signal-source board, reached through the TE01
 * functions, and every step is reported to a log file, a list box and an optional external sink.
 * Each verification routine connects a TE01 source (the slow DC DAC or the fast sine DAC) to the
 * channel inputs, sets the module's sample rate and range, reads samples, and reduces them by
 * averaging or with a radix-2 FFT before comparing the result with a tolerance from
 * CalibrationSettings. Verdicts flow through SetVerificationResult into the static
 * VerificationResult: a call with 0 resets it, and any failing check latches it at -1. Many native
 * structure fields are read and written at fixed byte offsets from the TLTR22 or TE01 pointer, so
 * those offsets must match the native layout. Window updates go through OnWindow, and the loops
 * poll Stopped so the form's RunProcess flag can end a run early.
 */
using System;
using System.Windows.Forms;
using metrologia;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Closes the connection held in a TLTR22 structure. Every LTR22_ import here returns an int
    /// status, and the callers treat 0 as success.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_Close(TLTR22* module);

    /// <summary>
    /// Called on the first module after both modules are started with waitSync true. ProcessPhaze
    /// passes 5000 and raises when the result is not 0.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SyncPhaze(TLTR22* module, uint timeout);

    /// <summary>
    /// ProcessPhaze marks the first module true and the second false before starting them.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SetSyncPriority(
        TLTR22* module, [MarshalAs(UnmanagedType.U1)] bool syncMaster);

    /// <summary>
    /// Fills a zeroed structure from the server address, port, crate serial string and slot.
    /// Initialize takes these from TCONTEXT, and ProcessPhaze copies them out of an already opened
    /// module.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_Open(
        TLTR22* module, uint serverAddress, ushort serverPort, sbyte* crateSerial, ushort slot);

    /// <summary>
    /// Converts raw words from LTR22_Recv into doubles and sets one overflow flag byte per channel.
    /// Verify_Threshold passes calibration off in both flags and uses only the flags.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_ProcessData(
        TLTR22* module, uint* source, double* destination, uint size,
        [MarshalAs(UnmanagedType.U1)] bool calibrateMain,
        [MarshalAs(UnmanagedType.U1)] bool calibrateExtra, byte* overflowFlags);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_ClearBuffer(
        TLTR22* module, [MarshalAs(UnmanagedType.U1)] bool wait);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_StopADC(TLTR22* module);

    /// <summary>
    /// Verify_Threshold treats a positive result as the number of words received and a negative one
    /// as an error.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_Recv(
        TLTR22* module, uint* data, uint* timeMarks, uint size, uint timeout);

    /// <summary>
    /// With waitSync false acquisition starts at once, as in ReadChannels and Verify_Threshold.
    /// ProcessPhaze passes true so both modules wait for LTR22_SyncPhaze.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_StartADC(
        TLTR22* module, [MarshalAs(UnmanagedType.U1)] bool waitSync);

    /// <summary>
    /// GetChannels asks for Count times NumChannels doubles with timeout 5000 and both calibration
    /// flags off, then applies its own calibration.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_GetADCData(
        TLTR22* module, double* data, uint size, uint timeout,
        [MarshalAs(UnmanagedType.U1)] bool calibrateMain,
        [MarshalAs(UnmanagedType.U1)] bool calibrateExtra);

    /// <summary>
    /// range is the index from CalibrationSettings.GetRangeNumberByValue. SetModuleRange calls this
    /// once per channel and then calls LTR22_SetConfig.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SetADCRange(TLTR22* module, byte range, byte channel);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SetFreq(
        TLTR22* module, [MarshalAs(UnmanagedType.U1)] bool baseFrequency, byte divisor);

    /// <summary>
    /// SetModuleRange calls this after the per-channel ranges and the AC flag byte are in the
    /// structure.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LTR22_SetConfig(TLTR22* module);

    /// <summary>
    /// Each TE01 setter in this file first writes its fields into the structure and then calls this
    /// with its own mask word.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01SetConfiguration(TE01* module, ushort mask);

    /// <summary>
    /// Initialize calls this before it writes its default fields.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01ReadCoeffFromEEPROM(TE01* module);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LTR22_IsOpened(TLTR22* module);

    /// <summary>
    /// C runtime functions imported with cdecl. Memory from malloc goes back through free, as the
    /// signal loaders and ProcessPhaze do.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* memset(void* destination, int value, uint count);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static double sin(double x);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static double cos(double x);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static double sqrt(double x);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LTR22_ReadAVRBroaching(
        TLTR22* module, byte* data, uint size, uint address, uint timeout);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LTR22_WriteBroaching(
        TLTR22* module, byte* data, uint size, [MarshalAs(UnmanagedType.U1)] bool firstFlag,
        [MarshalAs(UnmanagedType.U1)] bool secondFlag);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LTR22_GetCalibrovka(TLTR22* module);

    /// <summary>
    /// Blocks the calling thread for the given milliseconds: SetADC_Range waits 3000 and
    /// SetSDAC_Value waits 100.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static void Sleep(uint milliseconds);

    /// <summary>
    /// SetFDAC_Sin copies 20000 entries from EEPROM address 1048576, where LoadEEPROMSygnal writes
    /// the table, to RAM address 0.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01LoadRAMFromEEPROM(
        TE01* module, uint eepromAddress, uint ramAddress, ushort count);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe double modf(double x, double* integerPart);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void free(void* memory);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* malloc(uint size);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static double fabs(double x);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static uint GetTickCount();

    /// <summary>
    /// GetUADC_Val passes null for data and then reads the raw value from the structure at offset
    /// 70.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01GetData(TE01* module, uint* data);

    /// <summary>
    /// The sine loaders write 20000 16-bit words, at address 0 for RAM or 1048576 for EEPROM, with
    /// flags 0.
    /// </summary>
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01WriteMemoryRandom(
        TE01* module, uint address, uint count, ushort* data, uint flags);

    /// <summary>
    /// Signature of the external log sink stored in AddLogUTS.
    /// </summary>
    internal delegate void AddLogUTSDelegate(string message);

    /// <summary>
    /// Внешний приёмник строк журнала, пока не задан - null
    /// </summary>
    internal static AddLogUTSDelegate AddLogUTS;

    /// <summary>
    /// Итог верификации: 0 - пройдена, -1 - ошибка
    /// </summary>
    internal static int VerificationResult;

    /// <summary>
    /// Forwards a line to AddLogUTS when a sink is set; with no sink the call does nothing.
    /// </summary>
    internal static void AddLogMessageUTS(string message)
    {
        if (AddLogUTS != null)
        {
            AddLogUTS(message);
        }
    }

    /// <summary>
    /// Opens the module with the context's connection data and loads its calibration only if the
    /// open succeeded. The result is the first failing status, or 0. The module pointer and a newly
    /// allocated, zeroed TE01 structure are stored in MainForm, and the TE01 is initialized even
    /// when the open failed, so callers must check the returned value.
    /// </summary>
    unsafe internal static int Initialize(TCONTEXT* tc, TLTR22* module)
    {
        int error = LTR22_Open(module, tc->ServerAddress, tc->ServerPort, tc->CrateSerial, tc->Slot);
        if (error == 0)
        {
            error = LTR22_GetCalibrovka(module);
        }
        metrologia.MainForm.module = module;
        metrologia.MainForm.te01 = (TE01*)malloc((uint)sizeof(TE01));
        memset(metrologia.MainForm.te01, 0, (uint)sizeof(TE01));
        Initialize(metrologia.MainForm.te01);
        return error;
    }

    /// <summary>
    /// Marks the verification as failed and hands the exception to the form's error handler. Its
    /// text is shown in the status label when the form and label exist, and it is also forwarded to
    /// the external sink.
    /// </summary>
    internal static void ErrorWork(Exception ex)
    {
        VerificationResult = -1;

        metrologia.MainForm.ErrorWorkProcess.ErrorProcess(ex);
        if ((metrologia.ClassMain.ThisMainForm != null) && (metrologia.ClassMain.ThisMainForm.toolStripStatusLabel1 != null))
        {
            OnWindow(delegate { metrologia.ClassMain.ThisMainForm.toolStripStatusLabel1.Text = ex.ToString(); });
        }
        AddLogMessageUTS(ex.ToString());
    }

    /// <summary>
    /// Окно меняется только в своём потоке: задания идут в своих потоках
    /// </summary>
    internal static void OnWindow(MethodInvoker action)
    {
        // Control.Invoke runs the action on the window thread and waits for it to finish, so log
        // lines and panel updates appear in call order.
        if (metrologia.ClassMain.ThisMainForm.InvokeRequired)
        {
            metrologia.ClassMain.ThisMainForm.Invoke(action);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Writes one line to the log file, appends it to the status list box and forwards it to the
    /// external sink.
    /// </summary>
    internal static void AddLogMessage(string message)
    {
        // Empty messages are dropped before any output.
        if(message=="")
        {
            return;
        }
        metrologia.MainForm.LogFileThis.AddLogMessage(message);
        OnWindow(delegate
        {
            metrologia.ClassMain.ThisMainForm.listBoxCalibrationStatus.Items.Add(message);
            // Selecting the last item keeps the newest line in view.
            metrologia.ClassMain.ThisMainForm.listBoxCalibrationStatus.SelectedIndex = (metrologia.ClassMain.ThisMainForm.listBoxCalibrationStatus.Items.Count-1);
        });
        AddLogMessageUTS(message);
    }

    /// <summary>
    /// Value 0 resets the stored result to passed, and 3 latches it to -1. Any other value, such as
    /// 1, leaves it unchanged, so one failing check keeps -1 until the next reset. The panel
    /// receives Value in every case.
    /// </summary>
    internal static void SetVerificationResult(int Value)
    {
        if(Value==3)
        {
            VerificationResult = -1;
        }
        if (Value == 0)
        {
            VerificationResult = 0;
        }
        OnWindow(delegate { metrologia.ClassMain.ThisMainForm.SetPanelVerifyStatus(Value); });
    }

    /// <summary>
    /// Builds the row of strings for the frequency-response window: sample rate, generator
    /// frequency, range in volts, then one value per channel. With ValuesIdeal each value is
    /// 20·log10(real/ideal) in dB; for example, real 0.9 against ideal 1.0 gives -0.915. Without
    /// ValuesIdeal the raw values are shown. With ValuesReal null the row passed on is null. The
    /// window is updated only when no external sink is set.
    /// </summary>
    unsafe internal static void UpdateAFCLogWondow(double[] ValuesReal, double[] ValuesIdeal, double Frequency, double FreqDiskr, double Range_mV)
    {
        int i;
        string[] tempStrings = null;
        double[] ValuesRelative = null;
        if (ValuesReal != null)
        {
            ValuesRelative = new double[ValuesReal.Length];
            // Three header cells plus one per channel, so seven cells hold four channels.
            tempStrings = new string[7];
            tempStrings[0] = FreqDiskr.ToString("f1");
            tempStrings[1] = Frequency.ToString("f1");
            // The range is shown in volts with two decimals; for example, 10000 mV gives "+/-10.00
            // В".
            tempStrings[2] = "+/-" + (Range_mV / 1000d).ToString("f2") + " В";

            for (i = 0; i < ValuesRelative.Length; i++)
            {
                if (ValuesIdeal != null)
                {
                    ValuesRelative[i] = 20d * Math.Log10(ValuesReal[i] / ValuesIdeal[i]);
                    tempStrings[i + 3] = ValuesRelative[i].ToString("f3");
                }
                else
                {
                    tempStrings[i + 3] = ValuesReal[i].ToString("f3");
                }
            }
        }

        if (AddLogUTS == null)
        {
            OnWindow(delegate { metrologia.ClassMain.ThisMainForm.UpdateAFCLogWindowUpdate(tempStrings); });
        }
    }

    /// <summary>
    /// Writes 1.0 into the six floats at bytes 24 to 44 of every frequency and channel block, the
    /// same floats GetCalibVolts uses as multipliers. Blocks start at byte 660 of the structure,
    /// 2400 bytes apart per channel and 96 bytes apart per frequency.
    /// </summary>
    unsafe internal static void SetDefaultFactoryCalib(TLTR22* module)
    {
        int channel;
        int freq;

        for (freq = 0; freq < CalibrationSettings.NumFrequency; freq++)
        {
            for (channel = 0; channel < CalibrationSettings.NumChannels; channel++)
            {
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 24) = 1f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 28) = 1f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 32) = 1f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 36) = 1f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 40) = 1f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 44) = 1f;
            }
        }
    }

    /// <summary>
    /// Uses the same block layout as SetDefaultFactoryCalib and writes six fixed floats into bytes
    /// 72 to 92 of every frequency and channel block.
    /// </summary>
    unsafe internal static void SetDefaultUserCalib(TLTR22* module)
    {
        int channel;
        int freq;
        for (freq = 0; freq < CalibrationSettings.NumFrequency; freq++)
        {
            for (channel = 0; channel < CalibrationSettings.NumChannels; channel++)
            {
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 72) = 0.030517578f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 76) = 0.009155273f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 80) = 0.0030517578f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 84) = 0.00091552734f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 88) = 0.30517578f;
                *(float*)(((long)module) + 660 + (channel * 2400) + (freq * 96) + 92) = 0.091552734f;
            }
        }
    }

    /// <summary>
    /// Converts a code to mV using the given channel's calibration block for the frequency index
    /// stored as an int at byte 56 of the structure.
    /// </summary>
    unsafe internal static double GetCalibVolts(TLTR22* module, double RangeAmp, int NumChannel, double NumPset)
    {
        double temp;
        // The range index number selects the multiplier at byte 24+4·number and the addend at byte
        // 4·number. These are the slots AutoCalibrateADC writes as block[6+number] and
        // block[number].
        temp = NumPset * *(float*)(((long)module) + 660 + (NumChannel * 2400) + (*(int*)(((long)module) + 56) * 96) + 24 + (CalibrationSettings.GetRangeNumberByValue(RangeAmp) * 4)) + *(float*)(((long)module) + 660 + (NumChannel * 2400) + (*(int*)(((long)module) + 56) * 96) + (CalibrationSettings.GetRangeNumberByValue(RangeAmp) * 4));
        // Scales by range over 32768; for example, code 16384 with multiplier 1 and addend 0 on a
        // 10000 mV range gives 5000 mV.
        temp = temp * RangeAmp / 32768.0;

        return temp;
    }

    /// <summary>
    /// Clamps to signed 16 bits; for example, 40000 becomes 32767 and -40000 becomes -32768.
    /// </summary>
    internal static int RangeADCPset(int Value)
    {
        Value = Math.Min(Value, 32767);
        Value = Math.Max(Value, -32768);
        return Value;
    }

    /// <summary>
    /// Subtracts, in place, the midpoint of the largest and smallest values in
    /// Values[BeginNum..BeginNum+Length-1], not the mean. For 3, 5, 9 the midpoint is 6 and the
    /// values become -3, -1, 3.
    /// </summary>
    internal static void Remove_DC(double[] Values, int BeginNum, int Length)
    {
        int i;
        int num;
        double d;
        double v;
        // The starting bounds of ±10,000,000 are replaced as soon as a sample falls inside them.
        v = -10000000.0;
        d = 10000000.0;
        for (i = BeginNum; i < (Length + BeginNum); i++)
        {
			v = Values[i] > v ? Values[i] : v;
			d = Values[i] < d ? Values[i] : d;
        }
        v = (v + d) / 2d;
        for (num = 0; num < Length; num++)
        {
           Values[num + BeginNum] = Values[num + BeginNum] - v;
        }
    }

    /// <summary>
    /// Reorders Re into bit-reversed order for n a power of two, with j holding i with its bits
    /// reversed. Swapping only when i&lt;j exchanges each pair once; for n = 8 it swaps 1 with 4
    /// and 3 with 6.
    /// </summary>
    internal static void binreversRe(int n, double[] Re, double[] Im)
    {
        int i, j, k;
        j = 0;
        for (i = 0; i < n - 1; i++)
        {
            if (i < j)
            {
                double temp = Re[j];
                Re[j]= Re[i];
                Re[i]=temp;
            }
            // Adds one to j in reversed bit order: it clears set bits from the top down, then sets
            // the first clear one.
            k = n >> 1;
            while (k <= j)
            {
                j = j - k;
                k = k >> 1;
            }
            j = j + k;
        }
    }

    /// <summary>
    /// Applies the same permutation as binreversRe to Im. base_fft calls both, so the two arrays
    /// are reordered alike.
    /// </summary>
    internal static void binreversIm(int n, double[] Re, double[] Im)
    {
        int i, j, k;
        j = 0;
        for (i = 0; i < n - 1; i++)
        {
            if (i < j)
            {
                double temp = Im[j];
                Im[j] = Im[i];
                Im[i] = temp;
            }
            k = n >> 1;
            while (k <= j)
            {
                j = j - k;
                k = k >> 1;
            }
            j = j + k;
        }
    }

    /// <summary>
    /// In-place radix-2 transform of n = 2^r points after the bit reversal. Stage i combines pairs
    /// k = 2^(i-1) apart within groups of p2 = 2k.
    /// </summary>
    internal static void base_fft(int r, int n, double[] Re, double[] Im)
    {
        int i, j;
        double a, b, d;
        int ind1, ind2, k;
        int p2;

        binreversRe(n, Re, Im);
        binreversIm(n, Re, Im);

        for (i = 1, p2 = 1; i <= r; i++)
        {
            k = p2;
            p2 <<= 1;
            a = 1;
            b = 0;
            double wx, wy, c, s;
            // The twiddle a+ib starts at 1 and is rotated by π/k after each j through the
            // recurrence at the end of the loop, so sin and cos are called once per stage.
            c = cos(Math.PI / k);
            s = sin(Math.PI / k);

            for (j = 0; j < k; j++)
            {
                for (ind1 = j; ind1 < n; ind1 = ind1 + p2)
                {
                    ind2 = ind1 + k;
                    // Multiplies the upper element by a+ib, then forms upper = lower − product and
                    // lower = lower + product.
                    wx = Re[ind2] * a - Im[ind2] * b;
                    wy = Re[ind2] * b + Im[ind2] * a;
                    Re[ind2] = Re[ind1];
                    Im[ind2] = Im[ind1];
                    Re[ind1] += wx;
                    Im[ind1] += wy;
                    Re[ind2] -= wx;
                    Im[ind2] -= wy;
                }
                d = a * c - b * s;
                b = a * s + b * c;
                a = d;
            }
        }		
    }

    /// <summary>
    /// Copies the first n samples into Re, divides them by n, zeroes Im and transforms. A length
    /// that is not a power of two is cut down: 5000 gives log2 12.29, n = 4096 and 12 stages.
    /// Because of the 1/n scale, a sine of amplitude A shows magnitude A/2 in its bin, which
    /// GetHarmonic doubles back.
    /// </summary>
    internal static void cfft(double[] ar, int n, double[] Re, double[] Im)
    {
        int i;
        double p2 = Math.Log(n, 2);
        if((p2-(int)p2)>0)
        {
            n = (int)Math.Pow(2,(int)p2);
        }

        Array.Copy(ar,0,Re,0,n);

        for (i = 0; i < n; i++)
        {
			Re[i] = Re[i] / n;
			Im[i] = 0;
        }

        // The integer part of the logarithm is the stage count for the cut length.
        base_fft((int)p2, n, Re, Im);
    }

    internal static double sqrtl(double _X)
    {
        return sqrt(_X);
    }

    /// <summary>
    /// Reads the board coefficients, writes default fields (10000 and -10000 at bytes 36 and 34,
    /// 4000 at byte 42, zero frequency at byte 84, zero DC level at byte 82), then applies them
    /// with mask 0xff00.
    /// </summary>
    unsafe internal static void Initialize(TE01* te01)
    {

        TE01ReadCoeffFromEEPROM(te01);

        *(short*)(((long)te01) + 36) = 10000;
        *(short*)(((long)te01) + 34) = -10000;
        *(sbyte*)(((long)te01) + 33) = 0;
        *(sbyte*)(((long)te01) + 41) = 0;
        *(sbyte*)(((long)te01) + 44) = 0;
        *(short*)(((long)te01) + 42) = 4000;
        *((double*)(((long)te01) + 84)) = 0.0;
        *(short*)(((long)te01) + 82) = 0;


        TE01SetConfiguration(te01, 0xff00);
    }

    /// <summary>
    /// Returns 1 when the byte at offset 50 equals the compared value, and 0 otherwise.
    /// SetFDAC_DCValue and SetFDAC_Sin use the higher output mode only when this returns 1.
    /// </summary>
    unsafe internal static int Check_TE01A11(TE01* te01)
    {
        int result;

		if (*(byte*)(((long)te01) + 50) == 0x17)
		{
		    result = 1;
		}
		else
		{
		    result = 0;
		}

		return result;
    }

    /// <summary>
    /// Reads one raw U ADC value and converts it by range as raw·span/2^24 − span/2. It then
    /// applies the per-range multiplier at byte 92+8·index and the addend at byte 132+8·index. With
    /// span 500 (index 2), a raw 8388608 gives 250 − 250 = 0 before correction.
    /// </summary>
    unsafe internal static int GetUADC_Val(TE01* te01, double* val)
    {
        int error;
        double d, d2;
        // The status of TE01GetData is returned, but the conversion runs regardless.
        error = TE01GetData(te01, null);
		d2 = *(uint*)(((long)te01) + 70);

        d = 0.0;

        // The range index written by SetADC_Range selects the span; an index above 4 leaves the
        // span at 0.
        switch (*(byte*)(((long)te01) + 41))
        {
            case 0:
				d = 24400.0;
                break;

            case 1:
				d = 12200.0;
                break;

            case 2:
				d = 500.0;
                break;

            case 3:
				d = 125.0;
                break;

            case 4:
				d = 31.25;
                break;
        }

        d2 = ((d2 * d) / 16777216.0);
        d2 -= (d/2);
		d2 = ((d2 * *(double*)(((long)te01) + 92 + *(byte*)(((long)te01) + 41) * 8)) + *(double*)(((long)te01) + 132 + *(byte*)(((long)te01) + 41) * 8));
		*val = d2;

        return error;
    }

    /// <summary>
    /// Picks the most sensitive range whose limits hold both bounds with 10% headroom, stores its
    /// index at byte 41, applies it and waits 3 s. For 200 mV the bound becomes 220, which fails
    /// the 62.5 limit and passes 250, so the index is 2. Beyond ±12200 no branch matches and the
    /// index stays 0.
    /// </summary>
    unsafe internal static void SetADC_Range(TE01* te01, double WaitMin, double WaitMax)
    {
       WaitMin = WaitMin*1.1d;
       WaitMax = WaitMax * 1.1d;

       int n=0;
        if ((WaitMax < 15.625) && (WaitMin > -15.625))
        {
            n = 4;
        }
        else if ((WaitMax < 62.5) && (WaitMin > -62.5))
        {
            n = 3;
        }
        else if ((WaitMax < 250.0) && (WaitMin > -250.0))
        {
            n = 2;
        }
        else if ((WaitMax < 6100.0) && (WaitMin > -6100.0))
        {
            n = 1;
        }
        else if ((WaitMax < 12200.0) && (WaitMin > -12200.0))
        {
            n = 0;
        }

        *(sbyte*)(((long)te01) + 41) = (sbyte)n;
		TE01SetConfiguration(te01,8192);
		Sleep(3000);
    }

    /// <summary>
    /// Packs the connections into byte 52 (channel 1 in bits 0-1, channel 2 in bits 2-3, gnd32 in
    /// bits 4-5) and voltmeter_connection into byte 53. Each is masked to two bits, then applied
    /// with mask 32768.
    /// </summary>
    unsafe internal static void SetAModule_Config(TE01* te01, int ch1_connection, int ch2_connection, int gnd32_connection, int voltmeter_connection)
    {
        *(sbyte*)(((long)te01) + 52) = (sbyte)((ch1_connection & 3) | ((gnd32_connection & 3) << 4));

        // A channel 2 value of 2 is stored as 0.
        if (ch2_connection == 2)
        {
            ch2_connection = 0;
        }

        *(sbyte*)((long)te01 + 52) = (sbyte)(*(byte*)((long)te01 + 52) | ((ch2_connection & 3) << 2));
        *(sbyte*)(((long)te01) + 53) = (sbyte)(voltmeter_connection & 3);


        TE01SetConfiguration(te01, 32768);
    }

    /// <summary>
    /// Stores inputs in byte 54 and applies it with the same mask as SetAModule_Config; the
    /// routines here always pass 0.
    /// </summary>
    unsafe internal static void SetExt_Inputs(TE01* pte01, int inputs)
    {
        *(sbyte*)(((long)pte01) + 54) = (sbyte)inputs;

        TE01SetConfiguration(pte01, 32768);
    }

    /// <summary>
    /// Builds a 20000-point, one-period sine table in a 40000-byte malloc buffer and writes it to
    /// board address 0. It returns -3 if malloc fails and the write status for type 0; any other
    /// type returns 0 without writing.
    /// </summary>
    unsafe internal static int LoadRAMSygnal(TE01* te01, int Sygnal_Type)
    {
        int i;
        ushort* table;
        int result = 0;

        table = (ushort*)malloc(40000);

        if (table != null)
        {

            switch (Sygnal_Type)
            {
                case 0:
                    // Each point is sin·0x7fff truncated, kept to 16 bits and offset by 0x8000
                    // with 16-bit wrap: +1 gives 65535, 0 gives 32768 and -1 gives 1. The divisor
                    // 19999 makes the last point, i = 19999, land on 2π again.
                    for (i = 0; i < 20000; i++)
                    {
                        *(table + i) = (ushort)((((uint)(int)(sin(((i * 2) * Math.PI) / 19999.0) * 0x7fff)) & 0xffff) + 0x8000);
                    }
                    result = TE01WriteMemoryRandom(te01, 0, 20000, table, 0);
                    break;
            }
            // The buffer is freed on every path once malloc has succeeded.
            free(table);
        }
        else
        {
            result = -3;
        }

        return result;
    }

    /// <summary>
    /// Writes the same table as LoadRAMSygnal, but at address 1048576, from which SetFDAC_Sin
    /// copies it to RAM.
    /// </summary>
    unsafe internal static int LoadEEPROMSygnal(TE01* te01, int Sygnal_Type)
    {
        int i;
        ushort* table;
        int result = 0;

        table = (ushort*)malloc(40000);

        if (table != null)
        {
            switch (Sygnal_Type)
            {
                case 0:
                    for (i = 0; i < 20000; i++)
                    {
                        *(table + i) = (ushort)(((uint)(int)(sin(((i * 2) * Math.PI) / 19999.0) * 0x7fff) & 0xffff) + 0x8000);
                    }
                    result = TE01WriteMemoryRandom(te01, 1048576, 20000, table, 0);
                    break;
            }
            free(table);
        }
        else
        {
            result = -3;
        }

        return result;
    }

    /// <summary>
    /// Picks a slow DAC range index from |val|: 0 above 4096, 1 up to 4096, 2 up to 250, and 3 for
    /// exactly 0. It applies that range's multiplier at byte 300+8·index and addend at byte
    /// 332+8·index, then turns the value into a 16-bit code offset around 32768.
    /// </summary>
    unsafe internal static int SetSDAC_Value(TE01* pte01, double val)
    {
        int result = 0;
        double d2;
        double d = abs(val);
        if (d == 0.0)
        {
            result = 3;
        }
        else if (d <= 250.0)
        {
            result = 2;
        }
        else if (d <= 4096)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }

        val = (val * *(double*)(((long)pte01) + 300 + result * 8)) + *(double*)(((long)pte01) + 332 + result * 8);

        d2 = 0.0;

        switch (result)
        {
            case 0:
                d2 = 20000.0;
                break;

            case 1:
                d2 = 8192.0;
                break;

            case 2:
				d2 = 500.0;
                break;

            case 3:
				d2 = 0.0;
                break;
        }

        // The code is val·65536/span + 32768. With coefficients 1 and 0, val 100 takes index 2 and
        // span 500, giving 45875.2, which is stored as 45875.
        d = val * 0x10000 / d2;
		d += 32768.0;

		// The code is clamped to 0..65535 before the cast.
		if(d>0)
		{
			val = d;
		}
		else
		{
			val = 0;
		}

		if(val>65535)
		{
			val = 65535;
		}

        // The index goes to byte 38 and the code to the two bytes from byte 39.
        ushort code = (ushort)(((uint)val) & 0xffff);
        *(sbyte*)(((long)pte01) + 38) = (sbyte)result;
		*(ushort*)(((long)pte01) + 39) = code;

        // Waits 100 ms only when the configuration call succeeds.
        result = TE01SetConfiguration(pte01, 4096);
        if (result == 0)
        {
            Sleep(100);
        }

        return result;
    }

    /// <summary>
    /// Stores the source selection at byte 44 and applies it; ConnectSlowDAC passes 3 or 0.
    /// </summary>
    unsafe internal static int SetUADC_Config(TE01* te01, int Source)
    {
        *(sbyte*)(((long)te01) + 44) = (sbyte)Source;
        int result = TE01SetConfiguration(te01, 40960);
        return result;
    }

    internal static double abs(double _X)
    {
        return fabs(_X);
    }

    /// <summary>
    /// Optionally switches the range around expected, which costs a 3 s wait, then averages count
    /// readings. With count 0 it computes 0.0/0 and returns NaN.
    /// </summary>
    unsafe internal static double GetUADC_Val(TE01* te01, int count, bool setRange, double expected)
    {
        int i;
        double val;
        double sum = 0.0;

        if (setRange)
        {
            SetADC_Range(te01, expected, expected);
        }
        for (i = 0; i < count; i++)
        {
            GetUADC_Val(te01, &val);
            sum += val;
        }
        return sum / count;
    }

    /// <summary>
    /// Sets Value as a DC level in the short at byte 82, with output mode 2 when UseMhzExit is set
    /// and Check_TE01A11 returns 1, and mode 0 otherwise.
    /// </summary>
    unsafe internal static int SetFDAC_DCValue(TE01* te01, int Value, bool UseMhzExit)
    {
        *(sbyte*)(((long)te01) + 33) = (sbyte)((UseMhzExit && (Check_TE01A11(te01) == 1)) ? 2 : 0);
        *(short*)(((long)te01) + 82) = (short)Value;

        return TE01SetConfiguration(te01, 0x4000);
    }

    /// <summary>
    /// Запускает синус на быстром ЦАП: таблица в ОЗУ стенда (или через EEPROM), частота, Гц, и амплитуда, мВ
    /// </summary>
    unsafe internal static int SetFDAC_Sin(TE01* te01, double Frequency, double Amplitude, bool UseEEPROM, bool UseMhzExit)
    {
        int result;

        // With UseEEPROM the table goes through EEPROM and is then copied into RAM; otherwise it
        // is written straight to RAM. Any failing status returns before the output is set up.
        if (UseEEPROM)
        {
            result = LoadEEPROMSygnal(te01, 0);
            if (result == 0)
            {
                result = TE01LoadRAMFromEEPROM(te01, 1048576, 0, 20000);
            }
        }
        else
        {
            result = LoadRAMSygnal(te01, 0);
        }
        if (result != 0)
        {
            return result;
        }

        *(sbyte*)(((long)te01) + 33) = (sbyte)((UseMhzExit && (Check_TE01A11(te01) == 1)) ? 3 : 1);
        *(short*)(((long)te01) + 42) = 20000;
        *(short*)(((long)te01) + 82) = 0;
        *(double*)(((long)te01) + 84) = Frequency;
        *(double*)(((long)te01) + 176) = Amplitude;

        // Mode 3 or 1 (the higher only under the same condition as SetFDAC_DCValue), table length
        // 20000 to match the loaded table, DC level 0, frequency at byte 84 and amplitude at byte
        // 176 are written above and applied with mask 0x4000.
        return TE01SetConfiguration(te01, 0x4000);
    }

    /// <summary>
    /// Синус из настроек на входах каналов
    /// </summary>
    unsafe internal static void StartSygnal(TE01* te01, double Frequency, double Amplitude)
    {
        // SendArrayRAM_ACVerification true sends the table straight to RAM, and false goes through
        // EEPROM. Any non-zero status becomes an exception.
        int error = SetFDAC_Sin(te01, Frequency, Amplitude, !CalibrationSettings.CalibrationSettingsThis.SendArrayRAM_ACVerification, CalibrationSettings.CalibrationSettingsThis.UseHighBandModeOnFastDAC);
        if (error != 0)
        {
            throw new Exception("Не запускается генерация быстрого ЦАП " + error.ToString());
        }
    }

    /// <summary>
    /// Медленный ЦАП на входы каналов (Differential: U+ и U-, на входе удвоенное напряжение),
    /// АЦП U на выход ЦАП внутри TE01 или на клеммы, соединённые со входами
    /// </summary>
    unsafe internal static void ConnectSlowDAC(TE01* te01, bool Differential)
    {
        // Channel 1 is always connected with 1, and channel 2 follows Differential. The U ADC
        // source and voltmeter_connection switch together on this setting: 3 and 0 inside, 0 and 1
        // otherwise.
        bool inside = CalibrationSettings.CalibrationSettingsThis.UseInternalConnectADC_DAC_TE01;

        SetExt_Inputs(te01, 0);
        SetAModule_Config(te01, 1, Differential ? 1 : 0, 0, inside ? 0 : 1);
        SetUADC_Config(te01, inside ? 3 : 0);
    }

    /// <summary>
    /// Выбран ли диапазон, мВ, в comboBoxAutogenerationRanges
    /// </summary>
    internal static bool RangeSelected(double Range_mV)
    {
        int selected = metrologia.ClassMain.ThisMainForm.comboBoxAutogenerationRanges.SelectedIndex;

        // Index 0, or -1 when nothing is chosen, means all ranges. Otherwise entry index−1 of
        // ModuleRangeValuesMvByOrder must equal Range_mV exactly.
        return (selected <= 0) || (CalibrationSettings.ModuleRangeValuesMvByOrder[selected - 1] == Range_mV);
    }

    /// <summary>
    /// Частота дискретизации, выбранная в comboBoxVerificationFreq, иначе Frequency
    /// </summary>
    internal static double SelectedFrequency(double Frequency)
    {
        ComboBox combo = metrologia.ClassMain.ThisMainForm.comboBoxVerificationFreq;

        // Index 0 means no override. Any other item is parsed as a number with the current
        // culture.
        if (combo.SelectedIndex > 0)
        {
            return double.Parse(combo.SelectedItem.ToString());
        }
        return Frequency;
    }

    /// <summary>
    /// The long loops poll this and return once the form's RunProcess flag is false.
    /// </summary>
    internal static bool Stopped()
    {
        return !metrologia.ClassMain.ThisMainForm.RunProcess;
    }

    /// <summary>
    /// Ближайшая к Frequency частота с целым числом периодов в Count отсчётах
    /// </summary>
    internal static double CoherentFrequency(double Frequency, double FreqDiskr, int Count)
    {
        // Rounds to a whole number of periods in Count samples, at least one. At 10000 Hz, 4096
        // samples and 1000 Hz, 409.6 periods round to 410, giving 1000.977 Hz, so GetHarmonic's
        // bin falls exactly on the tone.
        return Math.Max(1.0, Math.Round(Frequency * Count / FreqDiskr)) * FreqDiskr / Count;
    }

    /// <summary>
    /// Диапазон, мВ, всех каналов и режим входа (AC - без постоянной составляющей)
    /// </summary>
    unsafe internal static void SetModuleRange(TLTR22* module, double Range_mV, bool AC)
    {
        int i;
        int error = 0;

        *(byte*)(((long)module) + 40) = (byte)(AC ? 1 : 0);
        // The AC flag goes into byte 40 before the ranges are set. The loop stops at the first
        // failing channel, and the configuration is sent only when all channels succeeded; any
        // failure raises.
        for (i = 0; (i < CalibrationSettings.NumChannels) && (error == 0); i++)
        {
            error = LTR22_SetADCRange(module, (byte)CalibrationSettings.GetRangeNumberByValue(Range_mV), (byte)i);
        }
        if (error == 0)
        {
            error = LTR22_SetConfig(module);
        }
        if (error != 0)
        {
            throw new Exception("Не устанавливается диапазон модуля " + error.ToString());
        }
    }

    /// <summary>
    /// Count отсчётов каждого канала запущенного модуля: коды или, с Calibrate, мВ
    /// </summary>
    unsafe internal static double[][] GetChannels(TLTR22* module, int Count, double Range_mV, bool Calibrate)
    {
        int i, ch;
        int error;
        // Samples arrive interleaved by channel, with sample i of channel ch at i·NumChannels+ch.
        // Acquisition must already be running.
        double[] data = new double[Count * CalibrationSettings.NumChannels];
        double[][] result = new double[CalibrationSettings.NumChannels][];

        fixed (double* p = data)
        {
            error = LTR22_GetADCData(module, p, (uint)data.Length, 5000, false, false);
        }
        if (error != 0)
        {
            throw new Exception("Не принимаются данные модуля " + error.ToString());
        }
        for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
        {
            result[ch] = new double[Count];
            for (i = 0; i < Count; i++)
            {
                // With Calibrate each code goes through GetCalibVolts using the module's current
                // frequency block; otherwise raw values are kept.
                result[ch][i] = Calibrate ? GetCalibVolts(module, Range_mV, ch, data[i * CalibrationSettings.NumChannels + ch]) : data[i * CalibrationSettings.NumChannels + ch];
            }
        }
        return result;
    }

    unsafe internal static double[][] ReadChannels(TLTR22* module, int Count, double Range_mV, bool Calibrate)
    {
        // Starts without waiting for sync, and the finally block stops acquisition even when
        // GetChannels raises.
        int error = LTR22_StartADC(module, false);

        if (error != 0)
        {
            throw new Exception("Не запускается сбор данных модуля " + error.ToString());
        }
        try
        {
            return GetChannels(module, Count, Range_mV, Calibrate);
        }
        finally
        {
            LTR22_StopADC(module);
        }
    }

    /// <summary>
    /// Амплитуда и фаза (радианы) составляющей частоты Frequency в отсчётах (cfft)
    /// </summary>
    internal static double GetHarmonic(double[] Values, double Frequency, double FreqDiskr, out double Phase)
    {
        int n = Values.Length;
        // Bin index of Frequency. For a coherent frequency it is a whole number, for example 410
        // for 1000.977 Hz at 10000 Hz and 4096 points.
        int k = (int)Math.Round(Frequency * n / FreqDiskr);
        double[] Re = new double[n];
        double[] Im = new double[n];

        cfft(Values, n, Re, Im);
        Phase = Math.Atan2(Im[k], Re[k]);
        // Doubles the bin magnitude because cfft scales by 1/n, so a 100 mV sine gives 50 in its
        // bin and 100 here. Phase is atan2(Im, Re) in radians.
        return 2d * sqrtl(Re[k] * Re[k] + Im[k] * Im[k]);
    }

    /// <summary>
    /// Коды диапазона в режиме DC: для каждого канала среднее при каждом напряжении медленного ЦАП,
    /// напряжения по АЦП U в Reference
    /// </summary>
    unsafe internal static double[,] MeasureDC(TE01* te01, TLTR22* module, double Range_mV, double[] Voltage, bool Calibrate, double[] Reference)
    {
        int i, ch, j;
        double[][] data;
        // Rows are channels and columns are voltage steps.
        double[,] result = new double[CalibrationSettings.NumChannels, Voltage.Length];

        // Stopped ends the loop early and leaves later columns at 0, so callers test Stopped
        // before using the result.
        for (i = 0; (i < Voltage.Length) && !Stopped(); i++)
        {
            SetSDAC_Value(te01, Voltage[i]);
            // The reference is the average of 10 U ADC readings with the range chosen around the
            // set voltage, so each step includes the 3 s range wait.
            Reference[i] = GetUADC_Val(te01, 10, true, Voltage[i]);
            data = ReadChannels(module, 1024, Range_mV, Calibrate);
            for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
            {
                for (j = 0; j < data[ch].Length; j++)
                {
                    // Mean of 1024 samples, accumulated as a sum of value/length.
                    result[ch, i] += data[ch][j] / data[ch].Length;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// For each configured frequency the form allows and each selected range, sets the range in DC
    /// mode and applies the minimum, zero and maximum voltages. It fits each channel's codes to the
    /// reference codes to get a multiplier and an addend, and writes them into the calibration
    /// block of the current frequency in the module structure.
    /// </summary>
    unsafe internal static void AutoCalibrateADC(TE01* te01, TLTR22* module)
    {
        int f, r, ch, i;
        int number;
        double range, mx, my, sxx, sxy, scale, offset;
        double[] reference = new double[3];
        double[] voltage = new double[3];
        double[,] codes;
        float* block;
        CalibrationSettings.AutoCalibrateFreqStruct[] freqs = CalibrationSettings.CalibrationSettingsThis.AutoCalibrateSettings.AutoCalibrateFreq;

        // The single-ended slow DAC connection is kept for all frequencies.
        ConnectSlowDAC(te01, false);
        for (f = 0; f < freqs.Length; f++)
        {
            // A frequency chosen in the form skips all the others.
            if (SelectedFrequency(freqs[f].AutocalibrationFrequency) != freqs[f].AutocalibrationFrequency)
            {
                continue;
            }
            CalibrationSettings.SetFrequency(module, freqs[f].AutocalibrationFrequency);
            for (r = 0; r < CalibrationSettings.NumRanges; r++)
            {
                range = CalibrationSettings.ModuleRangeValuesMvByOrder[r];
                if (!RangeSelected(range))
                {
                    continue;
                }
                AddLogMessage("Автокалибровка: частота " + freqs[f].AutocalibrationFrequency.ToString() + " Гц, диапазон " + CalibrationSettings.ModuleRangesNamesByOrders[r]);
                SetModuleRange(module, range, false);
                voltage[0] = freqs[f].AutoCalibrateRangeSettings[r].MinimumU_AutoCaliberChannel;
                voltage[1] = freqs[f].AutoCalibrateRangeSettings[r].ZeroU_AutoCaliberChannel;
                voltage[2] = freqs[f].AutoCalibrateRangeSettings[r].MaximumU_AutoCaliberChannel;
                codes = MeasureDC(te01, module, range, voltage, false, reference);
                if (Stopped())
                {
                    return;
                }

                // Приведение кодов к эталону АЦП U методом наименьших квадратов: код эталона = scale * код + offset
                number = CalibrationSettings.GetRangeNumberByValue(range);
                for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
                {
                    mx = my = sxx = sxy = 0.0;
                    for (i = 0; i < 3; i++)
                    {
                        mx += codes[ch, i] / 3.0;
                        // Each reference voltage becomes a code as mV·32768/range; for example,
                        // 250 mV on a 1000 mV range is 8192.
                        my += reference[i] * 32768.0 / range / 3.0;
                    }
                    for (i = 0; i < 3; i++)
                    {
                        sxx += (codes[ch, i] - mx) * (codes[ch, i] - mx);
                        sxy += (codes[ch, i] - mx) * (reference[i] * 32768.0 / range - my);
                    }
                    // Least squares over three points. Codes -30000, 0, 30000 against reference
                    // codes -30100, 10, 30120 give mx 0, my 10, scale 1.8066e9/1.8e9 = 1.00367 and
                    // offset 10.
                    scale = sxy / sxx;
                    offset = my - scale * mx;
                    // Uses the same block base as GetCalibVolts: block[6+number] is byte
                    // 24+4·number and block[number] is byte 4·number.
                    block = (float*)(((long)module) + 660 + (ch * 2400) + (*(int*)(((long)module) + 56) * 96));
                    block[6 + number] = (float)scale;
                    block[number] = (float)offset;
                    AddLogMessage("  канал " + (ch + 1).ToString() + ": K = " + scale.ToString("f6") + ", Z = " + offset.ToString("f6"));
                }
            }
        }
    }

    /// <summary>
    /// Resets the result, then for every selected range of DCParameters applies each voltage
    /// through the slow DAC. It measures calibrated mV and checks the difference from the U ADC
    /// reference as a percentage of the range.
    /// </summary>
    unsafe internal static void VerifyCalibrateADC_DC(TE01* te01, TLTR22* module)
    {
        int r, ch, i;
        double error;
        double[] reference;
        double[,] values;
        CalibrationSettings.RangeParametersStruct rp;
        CalibrationSettings.DCParametersStruct p = CalibrationSettings.CalibrationSettingsThis.DCParameters;

        SetVerificationResult(0);
        ConnectSlowDAC(te01, false);
        // The rate actually set is returned and used in the log.
        double fs = CalibrationSettings.SetFrequency(module, SelectedFrequency(p.FrequencyDiskretization));
        for (r = 0; r < p.RangeParameters.Length; r++)
        {
            rp = p.RangeParameters[r];
            if (!RangeSelected(rp.Range))
            {
                continue;
            }
            SetModuleRange(module, rp.Range, false);
            reference = new double[rp.Voltage.Length];
            values = MeasureDC(te01, module, rp.Range, rp.Voltage, true, reference);
            if (Stopped())
            {
                return;
            }
            for (i = 0; i < rp.Voltage.Length; i++)
            {
                for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
                {
                    // Error as a percentage of the range: 500.5 mV measured against a 500.0
                    // reference on a 1000 mV range is 0.05%.
                    error = (values[ch, i] - reference[i]) / rp.Range * 100.0;
                    AddLogMessage("DC " + fs.ToString() + " Гц, диапазон " + rp.Range.ToString() + " мВ, канал " + (ch + 1).ToString() + ": задано " + rp.Voltage[i].ToString() + " мВ, АЦП U " + reference[i].ToString("f4") +
                        " мВ, измерено " + values[ch, i].ToString("f4") + " мВ, погрешность " + error.ToString("f4") + " % (допуск " + rp.MaxError.ToString() + " %)");
                    // One verdict per channel and voltage; any failure latches -1.
                    SetVerificationResult((abs(error) <= rp.MaxError) ? 1 : 3);
                }
            }
        }
    }

    /// <summary>
    /// Checks overflow detection: for each selected range and voltage, drives the inputs
    /// differentially and records one block of raw words. Each channel's overflow flag is then
    /// compared with the expectation derived from the range.
    /// </summary>
    unsafe internal static void Verify_Threshold(TE01* te01, TLTR22* module)
    {
        int r, i, ch, n, code;
        bool expected;
        double u;
        uint[] words = new uint[4096];
        double[] values = new double[4096];
        byte[] overflow = new byte[CalibrationSettings.NumChannels];
        CalibrationSettings.RangeParametersStruct rp;
        CalibrationSettings.DCParametersStruct p = CalibrationSettings.CalibrationSettingsThis.ThresholdParameters;

        SetVerificationResult(0);
        ConnectSlowDAC(te01, true);
        CalibrationSettings.SetFrequency(module, SelectedFrequency(p.FrequencyDiskretization));
        for (r = 0; r < p.RangeParameters.Length; r++)
        {
            rp = p.RangeParameters[r];
            if (!RangeSelected(rp.Range))
            {
                continue;
            }
            SetModuleRange(module, rp.Range, false);
            for (i = 0; i < rp.Voltage.Length; i++)
            {
                if (Stopped())
                {
                    return;
                }
                u = rp.Voltage[i];
                // The differential connection doubles the input, so half the target goes to the
                // DAC.
                SetSDAC_Value(te01, u / 2.0);
                code = (int)(u * 32768.0 / rp.Range);
                // Overflow is expected when the ideal code falls outside 16 bits: 1200 mV on a
                // 1000 mV range gives 39321, which clamps to 32767, so overflow is expected.
                expected = RangeADCPset(code) != code;
                // n carries the StartADC status, then the Recv word count, then the ProcessData
                // status. Recv runs only after a 0 start status, and ProcessData only when n is
                // positive.
                n = LTR22_StartADC(module, false);
                fixed (uint* w = words)
                fixed (double* v = values)
                fixed (byte* o = overflow)
                {
                    if (n == 0)
                    {
                        n = LTR22_Recv(module, w, null, (uint)words.Length, 1000);
                    }
                    if (n > 0)
                    {
                        n = LTR22_ProcessData(module, w, v, (uint)n, false, false, o);
                    }
                }
                // Acquisition is stopped before the error check, so a failed read still stops it.
                LTR22_StopADC(module);
                if (n < 0)
                {
                    throw new Exception("Не принимаются данные модуля " + n.ToString());
                }
                for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
                {
                    AddLogMessage("Переполнение, диапазон " + rp.Range.ToString() + " мВ, канал " + (ch + 1).ToString() + ": подано " + u.ToString() + " мВ, переполнение " + ((overflow[ch] != 0) ? "есть" : "нет") + ", ожидалось " + (expected ? "есть" : "нет"));
                    // Passes when the flag matches the expectation in either direction.
                    SetVerificationResult(((overflow[ch] != 0) == expected) ? 1 : 3);
                }
            }
        }
    }

    /// <summary>
    /// Checks AC amplitude accuracy for each sample-rate set, generator frequency, selected range
    /// and voltage. A fast-DAC sine is measured on every channel, and its harmonic is compared with
    /// the set amplitude in percent.
    /// </summary>
    unsafe internal static void VerifyCalibrateADC_AC(TE01* te01, TLTR22* module)
    {
        const int Count = 4096;
        int a, g, r, e, i, ch;
        double fs, f, u, amplitude, error, maxError, phase;
        double[][] data;
        CalibrationSettings.ACParametersStruct p;
        CalibrationSettings.RangeParametersStructAC rp;
        CalibrationSettings.ACParametersStruct[] ac = CalibrationSettings.CalibrationSettingsThis.ACParameters;

        SetVerificationResult(0);
        SetExt_Inputs(te01, 0);
        // Channel 1 connection 2 with the rest 0, the same connection Verify_SNR, Verify_AFC and
        // StartPhazeSygnal use.
        SetAModule_Config(te01, 2, 0, 0, 0);
        for (a = 0; a < ac.Length; a++)
        {
            p = ac[a];
            // Here the form's frequency choice filters the parameter sets rather than replacing
            // the rate.
            if (SelectedFrequency(p.FrequencyDiskretization) != p.FrequencyDiskretization)
            {
                continue;
            }
            fs = CalibrationSettings.SetFrequency(module, p.FrequencyDiskretization);
            for (g = 0; g < p.FrequencyGenerationParameters.Length; g++)
            {
                f = CoherentFrequency(p.FrequencyGenerationParameters[g].Frequency, fs, Count);
                for (r = 0; r < p.RangeParameters.Length; r++)
                {
                    rp = p.RangeParameters[r];
                    if (!RangeSelected(rp.Range))
                    {
                        continue;
                    }
                    maxError = 0.0;
                    // The tolerance comes from the entry with the same range for this generator
                    // frequency. With no match it stays 0, so only an exact amplitude passes.
                    for (e = 0; e < p.FrequencyGenerationParameters[g].RangeParametersError.Length; e++)
                    {
                        if (p.FrequencyGenerationParameters[g].RangeParametersError[e].Range == rp.Range)
                        {
                            maxError = p.FrequencyGenerationParameters[g].RangeParametersError[e].MaxError;
                            break;
                        }
                    }
                    // AC input mode.
                    SetModuleRange(module, rp.Range, true);
                    for (i = 0; i < rp.Voltage.Length; i++)
                    {
                        if (Stopped())
                        {
                            return;
                        }
                        u = rp.Voltage[i];
                        StartSygnal(te01, f, u);
                        data = ReadChannels(module, Count, rp.Range, true);
                        for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
                        {
                            amplitude = GetHarmonic(data[ch], f, fs, out phase);
                            // Percent of the set amplitude: 99.5 mV measured for 100 mV set is
                            // -0.5%.
                            error = (amplitude - u) / u * 100.0;
                            AddLogMessage("AC " + fs.ToString("f0") + " Гц, генерация " + f.ToString("f1") + " Гц, диапазон " + rp.Range.ToString() + " мВ, канал " + (ch + 1).ToString() + ": амплитуда " + u.ToString() +
                                " мВ, измерено " + amplitude.ToString("f4") + " мВ, погрешность " + error.ToString("f4") + " % (допуск " + maxError.ToString() + " %)");
                            SetVerificationResult((abs(error) <= maxError) ? 1 : 3);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Callback for MeasureSygnal; it receives the actual rate, the generator frequency, the range
    /// settings and the calibrated channel data.
    /// </summary>
    internal delegate void SygnalMeasure(double FreqDiskr, double Frequency, CalibrationSettings.RangeParametersStruct rp, double[][] data);

    /// <summary>
    /// Для каждой частоты генерации и выбранного диапазона настроек: синус амплитуды Voltage[0] на входах,
    /// вход в режиме AC, Count отсчётов каждого канала в мВ
    /// </summary>
    unsafe internal static void MeasureSygnal(TE01* te01, TLTR22* module, CalibrationSettings.ParametersStructOverall p, int Count, SygnalMeasure measure)
    {
        int g, r;
        double f;
        CalibrationSettings.RangeParametersStruct rp;

        // The form's rate overrides the one in the settings when chosen.
        double fs = CalibrationSettings.SetFrequency(module, SelectedFrequency(p.FrequencyDiskretization));
        for (g = 0; g < p.FrequencyGeneration.Length; g++)
        {
            f = CoherentFrequency(p.FrequencyGeneration[g], fs, Count);
            for (r = 0; r < p.RangeParameters.Length; r++)
            {
                rp = p.RangeParameters[r];
                if (!RangeSelected(rp.Range))
                {
                    continue;
                }
                if (Stopped())
                {
                    return;
                }
                SetModuleRange(module, rp.Range, true);
                StartSygnal(te01, f, rp.Voltage[0]);
                // Reads right after starting the sine, with the AC input and range set above.
                measure(fs, f, rp, ReadChannels(module, Count, rp.Range, true));
            }
        }
    }

    /// <summary>
    /// Signal-to-noise check run through MeasureSygnal with 4096 points per channel.
    /// </summary>
    unsafe internal static void Verify_SNR(TE01* te01, TLTR22* module)
    {
        const int Count = 4096;
        // Shared by all calls of the delegate and overwritten by cfft each time.
        double[] Re = new double[Count];
        double[] Im = new double[Count];

        SetVerificationResult(0);
        SetExt_Inputs(te01, 0);
        SetAModule_Config(te01, 2, 0, 0, 0);
        MeasureSygnal(te01, module, CalibrationSettings.CalibrationSettingsThis.SNRParameters, Count, delegate(double fs, double f, CalibrationSettings.RangeParametersStruct rp, double[][] data)
        {
            int ch, j;
            // Bin of the generator frequency, a whole number because of CoherentFrequency.
            int k = (int)Math.Round(f * Count / fs);
            double signal, noise, snr;

            for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
            {
                // Сигнал - бины генерации, шум - все остальные до половины частоты дискретизации
                Remove_DC(data[ch], 0, Count);
                cfft(data[ch], Count, Re, Im);
                signal = noise = 0.0;
                // Bins within two of k count as signal; the other bins from 0 to Count/2 count as
                // noise.
                for (j = 0; j <= Count / 2; j++)
                {
                    if (Math.Abs(j - k) <= 2)
                    {
                        signal += Re[j] * Re[j] + Im[j] * Im[j];
                    }
                    else
                    {
                        noise += Re[j] * Re[j] + Im[j] * Im[j];
                    }
                }
                // Power ratio in dB: signal power 10000 against noise 1 gives 40 dB. Here MaxError
                // holds the minimum allowed.
                snr = 10.0 * Math.Log10(signal / noise);
                AddLogMessage("SNR " + fs.ToString("f0") + " Гц, генерация " + f.ToString("f1") + " Гц, диапазон " + rp.Range.ToString() + " мВ, канал " + (ch + 1).ToString() + ": амплитуда " + rp.Voltage[0].ToString() +
                    " мВ, сигнал/шум " + snr.ToString("f2") + " дБ (не менее " + rp.MaxError.ToString() + " дБ)");
                SetVerificationResult((snr >= rp.MaxError) ? 1 : 3);
            }
        });
    }

    /// <summary>
    /// Common-mode rejection check with connection 0, 0, 1, 0; it compares the applied amplitude
    /// with what each channel shows.
    /// </summary>
    unsafe internal static void Verify_SinFaz(TE01* te01, TLTR22* module)
    {
        SetVerificationResult(0);
        SetExt_Inputs(te01, 0);
        SetAModule_Config(te01, 0, 0, 1, 0);
        MeasureSygnal(te01, module, CalibrationSettings.CalibrationSettingsThis.SinFazParameters, 4096, delegate(double fs, double f, CalibrationSettings.RangeParametersStruct rp, double[][] data)
        {
            int ch;
            double amplitude, rejection, phase;

            for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
            {
                amplitude = GetHarmonic(data[ch], f, fs, out phase);
                // 1000 mV applied and 1 mV seen gives 60 dB.
                rejection = 20.0 * Math.Log10(rp.Voltage[0] / amplitude);
                AddLogMessage("Синфазная помеха " + fs.ToString("f0") + " Гц, генерация " + f.ToString("f1") + " Гц, диапазон " + rp.Range.ToString() + " мВ, канал " + (ch + 1).ToString() + ": подано " + rp.Voltage[0].ToString() +
                    " мВ, на выходе " + amplitude.ToString("f5") + " мВ, подавление " + rejection.ToString("f2") + " дБ (не менее " + rp.MaxError.ToString() + " дБ)");
                SetVerificationResult((rejection >= rp.MaxError) ? 1 : 3);
            }
        });
    }

    /// <summary>
    /// Frequency response over AFC_DC or AFC_AC. For each selected range it steps through the
    /// generator frequencies at amplitude Voltage[0] and records each channel's level in dB against
    /// that amplitude. The largest absolute level per range is then checked against MaxError.
    /// </summary>
    unsafe internal static void Verify_AFC(TE01* te01, TLTR22* module, bool DC)
    {
        const int Count = 4096;
        int r, g, ch;
        double fs, f, phase, deviation;
        string mode = DC ? "DC" : "AC";
        double[] real = new double[CalibrationSettings.NumChannels];
        double[] ideal = new double[CalibrationSettings.NumChannels];
        double[] level = new double[CalibrationSettings.NumChannels];
        double[][] data;
        CalibrationSettings.RangeParametersStruct rp;
        CalibrationSettings.ParametersStructOverall p = DC ? CalibrationSettings.CalibrationSettingsThis.AFC_DC : CalibrationSettings.CalibrationSettingsThis.AFC_AC;

        SetVerificationResult(0);
        // Passes a null row to the window before measuring.
        UpdateAFCLogWondow(null, null, 0, 0, 0);
        SetExt_Inputs(te01, 0);
        SetAModule_Config(te01, 2, 0, 0, 0);
        fs = CalibrationSettings.SetFrequency(module, SelectedFrequency(p.FrequencyDiskretization));
        for (r = 0; r < p.RangeParameters.Length; r++)
        {
            rp = p.RangeParameters[r];
            if (!RangeSelected(rp.Range))
            {
                continue;
            }
            // The AC flag is the inverse of DC.
            SetModuleRange(module, rp.Range, !DC);
            deviation = 0.0;
            for (g = 0; g < p.FrequencyGeneration.Length; g++)
            {
                if (Stopped())
                {
                    return;
                }
                f = CoherentFrequency(p.FrequencyGeneration[g], fs, Count);
                StartSygnal(te01, f, rp.Voltage[0]);
                data = ReadChannels(module, Count, rp.Range, true);
                for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
                {
                    if (DC)
                    {
                        // With the DC input the offset reaches the samples, so it is removed
                        // first.
                        Remove_DC(data[ch], 0, Count);
                    }
                    real[ch] = GetHarmonic(data[ch], f, fs, out phase);
                    ideal[ch] = rp.Voltage[0];
                    level[ch] = 20.0 * Math.Log10(real[ch] / ideal[ch]);
                    // deviation restarts at 0 for each range and keeps the worst value over
                    // channels and frequencies.
                    deviation = Math.Max(deviation, abs(level[ch]));
                }
                UpdateAFCLogWondow(real, ideal, f, fs, rp.Range);
                // The line reads level[0] through level[3].
                AddLogMessage("АЧХ на " + mode + " " + fs.ToString("f0") + " Гц, генерация " + f.ToString("f1") + " Гц, диапазон " + rp.Range.ToString() + " мВ: " + level[0].ToString("f3") + " " +
                    level[1].ToString("f3") + " " + level[2].ToString("f3") + " " + level[3].ToString("f3") + " дБ");
            }
            AddLogMessage("АЧХ на " + mode + ", диапазон " + rp.Range.ToString() + " мВ: наибольшее отклонение " + deviation.ToString("f3") + " дБ (допуск " + rp.MaxError.ToString() + " дБ)");
            // One verdict per range.
            SetVerificationResult((deviation <= rp.MaxError) ? 1 : 3);
        }
    }

    /// <summary>
    /// Сравнение фаз по вкладке "Дополнительно": частота дискретизации и режим входа модуля,
    /// диапазон - выбранный, иначе 10 В
    /// </summary>
    unsafe internal static double SetPhazeModule(TLTR22* module, out double Range_mV)
    {
        metrologia.MainForm form = metrologia.ClassMain.ThisMainForm;
        int selected = form.comboBoxAutogenerationRanges.SelectedIndex;

        // With no choice (index ≤ 0) the last entry of ModuleRangeValuesMvByOrder is used.
        Range_mV = CalibrationSettings.ModuleRangeValuesMvByOrder[(selected > 0) ? selected - 1 : CalibrationSettings.NumRanges - 1];
        // The rate comes from the comboBoxPhazeDiskFreq text, and the rate actually set is
        // returned.
        double fs = CalibrationSettings.SetFrequency(module, double.Parse(form.comboBoxPhazeDiskFreq.Text));
        // A checked checkBoxPhazeACDC gives DC input, and GetPhazes then removes the offset.
        SetModuleRange(module, Range_mV, !form.checkBoxPhazeACDC.Checked);
        return fs;
    }

    /// <summary>
    /// Синус частоты генерации вкладки "Дополнительно" с амплитудой в половину диапазона на входах каналов
    /// </summary>
    unsafe internal static double StartPhazeSygnal(TE01* te01, double FreqDiskr, double Range_mV)
    {
        // Coherent for PhazeCount points, so the phase is read from an exact bin.
        double f = CoherentFrequency((double)metrologia.ClassMain.ThisMainForm.numericUpDownPhazeGenFreq.Value, FreqDiskr, PhazeCount());

        SetExt_Inputs(te01, 0);
        SetAModule_Config(te01, 2, 0, 0, 0);
        // Amplitude is half the range, for example 5000 mV for 10000.
        StartSygnal(te01, f, Range_mV / 2.0);
        return f;
    }

    /// <summary>
    /// Число точек фурье преобразования: степень двойки, которую преобразует cfft (как округляет поле по Enter)
    /// </summary>
    internal static int PhazeCount()
    {
        // Rounds the field down to a power of two: 5000 gives 4096.
        return (int)Math.Pow(2d, (int)Math.Log((double)metrologia.ClassMain.ThisMainForm.numericUpDownNumPhiriePsets.Value, 2d));
    }

    /// <summary>
    /// Фаза каждого канала на частоте генерации, градусы
    /// </summary>
    internal static double[] GetPhazes(double[][] data, double Frequency, double FreqDiskr)
    {
        int ch;
        double[] result = new double[CalibrationSettings.NumChannels];

        for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
        {
            if (metrologia.ClassMain.ThisMainForm.checkBoxPhazeACDC.Checked)
            {
                Remove_DC(data[ch], 0, data[ch].Length);
            }
            GetHarmonic(data[ch], Frequency, FreqDiskr, out result[ch]);
            // Converts radians to degrees; the amplitude result is discarded.
            result[ch] = result[ch] * 180.0 / Math.PI;
        }
        return result;
    }

    internal static double PhazeDifference(double Phaze, double PhazeBase)
    {
        double d = Phaze - PhazeBase;
        // Wraps to the range -180..180: 350 − 10 = 340 becomes -20.
        return d - 360.0 * Math.Round(d / 360.0);
    }

    /// <summary>
    /// Logs the phase of channels 2 and up relative to channel 1 on one module. Errors go to
    /// ErrorWork instead of propagating.
    /// </summary>
    unsafe internal static void ProcessPhazeOneModule(TE01* te01, TLTR22* module)
    {
        int ch;
        double range, fs, f;
        double[] phazes;

        try
        {
            fs = SetPhazeModule(module, out range);
            f = StartPhazeSygnal(te01, fs, range);
            phazes = GetPhazes(ReadChannels(module, PhazeCount(), range, true), f, fs);
            for (ch = 1; ch < CalibrationSettings.NumChannels; ch++)
            {
                AddLogMessage("Фаза, генерация " + f.ToString("f1") + " Гц, дискретизация " + fs.ToString("f1") + " Гц: канал " + (ch + 1).ToString() + " - канал 1 = " + PhazeDifference(phazes[ch], phazes[0]).ToString("f4") + " град");
            }
        }
        catch (Exception ex)
        {
            ErrorWork(ex);
        }
    }

    /// <summary>
    /// Opens the module in the next slot and starts both modules synchronized, with the first as
    /// master. It logs, per channel, the phase of the second module minus the first.
    /// </summary>
    unsafe internal static void ProcessPhaze(TE01* te01, TLTR22* module)
    {
        int ch;
        int error;
        double range, f;
        double[] phazes, phazes2;
        TLTR22* second = (TLTR22*)malloc((uint)sizeof(TLTR22));

        // Zeroed before LTR22_Open; freed in the finally block.
        memset(second, 0, (uint)sizeof(TLTR22));
        // Второй модуль - на следующем месте того же крейта
        error = LTR22_Open(second, *(uint*)(((long)module) + 4), *(ushort*)(((long)module) + 8), (sbyte*)(((long)module) + 12), (ushort)(*(ushort*)(((long)module) + 10) + 1));
        try
        {
            if (error == 0)
            {
                error = LTR22_GetCalibrovka(second);
            }
            if (error != 0)
            {
                throw new Exception("Не открывается второй модуль " + error.ToString());
            }
            double fs = SetPhazeModule(module, out range);
            // The second module gets the same rate, range and mode, and range is overwritten with
            // the same value.
            SetPhazeModule(second, out range);
            f = StartPhazeSygnal(te01, fs, range);
            // Both modules start with waitSync true, the second one first. LTR22_SyncPhaze on the
            // master must then return 0.
            LTR22_SetSyncPriority(module, true);
            LTR22_SetSyncPriority(second, false);
            LTR22_StartADC(second, true);
            LTR22_StartADC(module, true);
            error = LTR22_SyncPhaze(module, 5000);
            if (error != 0)
            {
                throw new Exception("Модули не запускаются синхронно " + error.ToString());
            }
            // Uses GetChannels rather than ReadChannels because acquisition is already running on
            // both modules.
            phazes = GetPhazes(GetChannels(module, PhazeCount(), range, true), f, fs);
            phazes2 = GetPhazes(GetChannels(second, PhazeCount(), range, true), f, fs);
            for (ch = 0; ch < CalibrationSettings.NumChannels; ch++)
            {
                AddLogMessage("Фаза, генерация " + f.ToString("f1") + " Гц, дискретизация " + fs.ToString("f1") + " Гц: канал " + (ch + 1).ToString() + ", модуль 2 - модуль 1 = " + PhazeDifference(phazes2[ch], phazes[ch]).ToString("f4") + " град");
            }
        }
        catch (Exception ex)
        {
            ErrorWork(ex);
        }
        finally
        {
            // Stops both modules and closes and frees the second on every path, including a failed
            // open.
            LTR22_StopADC(module);
            LTR22_StopADC(second);
            LTR22_Close(second);
            free(second);
        }
    }
}
