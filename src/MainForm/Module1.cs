using System;
using System.Windows.Forms;
using metrologia;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

internal partial class Module1
{
    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_Close(TLTR22* module);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SyncPhaze(TLTR22* module, uint timeout);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SetSyncPriority(
        TLTR22* module, [MarshalAs(UnmanagedType.U1)] bool syncMaster);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_Open(
        TLTR22* module, uint serverAddress, ushort serverPort, sbyte* crateSerial, ushort slot);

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

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_Recv(
        TLTR22* module, uint* data, uint* timeMarks, uint size, uint timeout);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_StartADC(
        TLTR22* module, [MarshalAs(UnmanagedType.U1)] bool waitSync);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_GetADCData(
        TLTR22* module, double* data, uint size, uint timeout,
        [MarshalAs(UnmanagedType.U1)] bool calibrateMain,
        [MarshalAs(UnmanagedType.U1)] bool calibrateExtra);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SetADCRange(TLTR22* module, byte range, byte channel);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern public static unsafe int LTR22_SetFreq(
        TLTR22* module, [MarshalAs(UnmanagedType.U1)] bool baseFrequency, byte divisor);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LTR22_SetConfig(TLTR22* module);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01SetConfiguration(TE01* module, ushort mask);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01ReadCoeffFromEEPROM(TE01* module);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe int LTR22_IsOpened(TLTR22* module);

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

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public extern static void Sleep(uint milliseconds);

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

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01GetData(TE01* module, uint* data);

    [DllImport("*", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TE01WriteMemoryRandom(
        TE01* module, uint address, uint count, ushort* data, uint flags);

    internal delegate void AddLogUTSDelegate(string message);

    /// <summary>
    /// Внешний приёмник строк журнала, пока не задан - null
    /// </summary>
    internal static AddLogUTSDelegate AddLogUTS;

    /// <summary>
    /// Итог верификации: 0 - пройдена, -1 - ошибка
    /// </summary>
    internal static int VerificationResult;

    internal static void AddLogMessageUTS(string message)
    {
        if (AddLogUTS != null)
        {
            AddLogUTS(message);
        }
    }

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

    internal static void ErrorWork(Exception ex)
    {
        VerificationResult = -1;

        metrologia.MainForm.ErrorWorkProcess.ErrorProcess(ex);
        if ((metrologia.ClassMain.ThisMainForm != null) && (metrologia.ClassMain.ThisMainForm.toolStripStatusLabel1 != null))
        {
            metrologia.ClassMain.ThisMainForm.toolStripStatusLabel1.Text = ex.ToString();
        }
        AddLogMessageUTS(ex.ToString());
    }

    internal static void AddLogMessage(string message)
    {
        if(message=="")
        {
            return;
        }
        metrologia.MainForm.LogFileThis.AddLogMessage(message);
        metrologia.ClassMain.ThisMainForm.listBoxCalibrationStatus.Items.Add(message);
        metrologia.ClassMain.ThisMainForm.listBoxCalibrationStatus.SelectedIndex = (metrologia.ClassMain.ThisMainForm.listBoxCalibrationStatus.Items.Count-1);
        AddLogMessageUTS(message);
    }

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
        metrologia.ClassMain.ThisMainForm.SetPanelVerifyStatus(Value);
    }

    unsafe internal static void UpdateAFCLogWondow(double[] ValuesReal, double[] ValuesIdeal, double Frequency, double FreqDiskr, double Range_mV)
    {
        int i;
        string[] tempStrings = null;
        double[] ValuesRelative = null;
        tempStrings = null;
        if (ValuesReal != null)
        {
            ValuesRelative = new double[ValuesReal.Length];
            tempStrings = new string[7];
            double temp, temp2, temp3, temp4;
            tempStrings[0] = FreqDiskr.ToString("f1");
            tempStrings[1] = Frequency.ToString("f1");
            temp3 = Range_mV / 1000d;
            tempStrings[2] = "+/-" + temp3.ToString("f2") + " В";

            for (i = 0; i < ValuesRelative.Length; i++)
            {
                if (ValuesIdeal != null)
                {
                    ValuesRelative[i] = 20d * Math.Log10(ValuesReal[i] / ValuesIdeal[i]);
                    temp4 = ValuesRelative[i];
                    tempStrings[i + 3] = temp4.ToString("f3");
                }
                else
                {
                    temp = ValuesReal[i];
                    tempStrings[i + 3] = temp.ToString("f3");
                }
            }
        }

        if (AddLogUTS == null)
        {
            metrologia.ClassMain.ThisMainForm.UpdateAFCLogWindowUpdate(tempStrings);
        }
    }

    unsafe internal static void SetDefaultFactoryCalib(TLTR22* module)
    {
        int i;
        int num;

        for (num = 0; num < 25; num++)
        {
            for (i = 0; i < 4; i++)
            {
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x18) = 1f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x1c) = 1f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x20) = 1f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x24) = 1f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 40) = 1f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x2c) = 1f;
            }
        }
    }

    unsafe internal static void SetDefaultUserCalib(TLTR22* module)
    {
        int i;
        int num;
        for (num = 0; num < 25; num++)
        {
            for (i = 0; i < 4; i++)
            {
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x48) = (float)0.030517578f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x4c) = (float)0.009155273f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 80) = (float)0.0030517578f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x54) = (float)0.00091552734f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x58) = (float)0.30517578f;
                *(float*)(((long)module) + 660 + (i * 2400) + (num * 96) + 0x5c) = (float)0.091552734f;
            }
        }
    }

    unsafe internal static double GetCalibVolts(TLTR22* module, double RangeAmp, int NumChannel, double NumPset)
    {
        double temp;
        double result;
        temp = NumPset * *(float*)(((long)module) + 660 + (NumChannel * 2400) + (*(int*)(((long)module) + 56) * 96) + 24 + (CalibrationSettings.GetRangeNumberByValue(RangeAmp) * 4)) + *(float*)(((long)module) + 660 + (NumChannel * 2400) + (*(int*)(((long)module) + 56) * 96) + (CalibrationSettings.GetRangeNumberByValue(RangeAmp) * 4));
        temp = temp * RangeAmp / 32768.0;

        result = temp;
        return result;
    }

    internal static int RangeADCPset(int Value)
    {
        Value = Math.Min(Value, 32767);
        Value = Math.Max(Value, -32768);
        int result = Value;
        return result;
    }

    internal static void Remove_DC(double[] Values, int BeginNum, int Length)
    {
        int i;
        int num;
        double d;
        double v;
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

        return;   
    }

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
            k = n >> 1;
            while (k <= j)
            {
                j = j - k;
                k = k >> 1;
            }
            j = j + k;
        }
    }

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
            c = cos(Math.PI / k);
            s = sin(Math.PI / k);

            for (j = 0; j < k; j++)
            {
                for (ind1 = j; ind1 < n; ind1 = ind1 + p2)
                {
                    ind2 = ind1 + k;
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

        base_fft((int)p2, n, Re, Im);
    }

    internal static double sqrtl(double _X)
    {
        double result = sqrt(_X);

        return result;
    }

    unsafe internal static void Initialize(TE01* te01)
    {

        TE01ReadCoeffFromEEPROM(te01);

        *(short*)(((long)te01) + 36) = (short)10000;
        *(short*)(((long)te01) + 34) = (short)(-10000);
        *(sbyte*)(((long)te01) + 33) = (sbyte)0;
        *(sbyte*)(((long)te01) + 41) = (sbyte)0;
        *(sbyte*)(((long)te01) + 44) = (sbyte)0;
        *(short*)(((long)te01) + 42) = (short)4000;
        *((double*)(((long)te01) + 84)) = 0.0;
        *(short*)(((long)te01) + 82) = 0;


        TE01SetConfiguration(te01, 0xff00);
    }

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

    unsafe internal static int GetUADC_Val(TE01* te01, double* val)
    {
        int error;
        double d, d2;
        error = TE01GetData(te01, null);
		d2 = (double)(*(uint*)(((long)te01) + 70));

        d = 0.0;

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

        return;
    }

    unsafe internal static void SetAModule_Config(TE01* te01, int ch1_connection, int ch2_connection, int gnd32_connection, int voltmeter_connection)
    {
        *(sbyte*)(((long)te01) + 52) = (sbyte)((ch1_connection & 3) | ((gnd32_connection & 3) << 4));

        if (ch2_connection == 2)
        {
            ch2_connection = 0;
        }

        *(sbyte*)((long)te01 + 52) = (sbyte)(*(byte*)((long)te01 + 52) | ((ch2_connection & 3) << 2));
        *(sbyte*)(((long)te01) + 53) = (sbyte)(voltmeter_connection & 3);


        TE01SetConfiguration(te01, 32768);
    }

    unsafe internal static void SetExt_Inputs(TE01* pte01, int inputs)
    {
        *(sbyte*)(((long)pte01) + 54) = (sbyte)inputs;

        TE01SetConfiguration(pte01, 32768);
    }

    unsafe internal static int LoadRAMSygnal(TE01* te01, int Sygnal_Type)
    {
        int i;
        ushort* numPtr;
        int result = 0;
        int result2;
        int num3 = 20000;

        numPtr = (ushort*)malloc(40000);

        if (numPtr != null)
        {

            switch (Sygnal_Type)
            {
                case 0:
                    for (i = 0; i < 20000; i++)
                    {
                        *((ushort*)(numPtr + i)) = (ushort)((((uint)(int)(sin(((i * 2) * Math.PI) / 19999.0) * 0x7fff)) & 0xffff) + 0x8000);
                    }
                    result = TE01WriteMemoryRandom(te01, 0, 20000, numPtr, 0);
                    break;
            }
            free(numPtr);
        }
        else
        {
            result = -3;
        }

        result2 = result;
        return result2;
    }

    unsafe internal static int LoadEEPROMSygnal(TE01* te01, int Sygnal_Type)
    {
        int i;
        ushort* numPtr;
        int result = 0;
        int result2;
        int num3 = 20000;

        numPtr = (ushort*)malloc(40000);

        if (numPtr != null)
        {
            switch (Sygnal_Type)
            {
                case 0:
                    for (i = 0; i < 20000; i++)
                    {
                        *((ushort*)(numPtr + i)) = (ushort)(((uint)(int)(sin(((i * 2) * Math.PI) / 19999.0) * 0x7fff) & 0xffff) + 0x8000);
                    }
                    result = TE01WriteMemoryRandom(te01, 1048576, 20000, numPtr, 0);
                    break;
            }
            free(numPtr);
        }
        else
        {
            result = -3;
        }

        result2 = result;
        return result2;
    }

    unsafe internal static int SetSDAC_Value(TE01* pte01, double val)
    {
        int result = 0;
        int result2;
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

        d = val * 0x10000 / d2;
		d += 32768.0;

		if(d>0)
		{
			val = d;
		}
		else
		{
			val = 0;
		}

		if(val<65535)
		{
			val = val;
		}
		else
		{
			val = 65535;           
		}

        ushort num2 = (ushort)(((uint)val) & 0xffff);
        *(sbyte*)(((long)pte01) + 38) = (sbyte)result;
		*(ushort*)(((long)pte01) + 39) = num2;

        result = TE01SetConfiguration(pte01, 4096);
        if (result == 0)
        {
            Sleep(100);
        }

        result2 = result;
        return result2;
    }

    unsafe internal static int SetUADC_Config(TE01* te01, int Source)
    {
        *(sbyte*)(((long)te01) + 44) = (sbyte)Source;
        int result = TE01SetConfiguration(te01, 40960);
        return result;
    }

    internal static double abs(double _X)
    {
        double result = fabs(_X);
        return result;
    }

    unsafe internal static void AutoCalibrateADC(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("автокалибровка");
    }

    unsafe internal static void VerifyCalibrateADC_DC(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("верификация DC");
    }

    unsafe internal static void VerifyCalibrateADC_AC(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("верификация AC");
    }

    unsafe internal static void Verify_SNR(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("проверка SNR");
    }

    unsafe internal static void Verify_SinFaz(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("проверка синфазной помехи");
    }

    unsafe internal static void Verify_AFC(TE01* te01, TLTR22* module, bool DC)
    {
        throw new NotImplementedException("проверка АЧХ");
    }

    unsafe internal static void Verify_Threshold(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("проверка переполнений");
    }

    unsafe internal static void ProcessPhaze(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("сравнение фаз двух модулей");
    }

    unsafe internal static void ProcessPhazeOneModule(TE01* te01, TLTR22* module)
    {
        throw new NotImplementedException("сравнение фаз каналов");
    }

    unsafe internal static double GetUADC_Val(TE01* te01, int count, bool setRange, double expected)
    {
        throw new NotImplementedException("АЦП U");
    }

    unsafe internal static int SetFDAC_DCValue(TE01* te01, int Value, bool UseMhzExit)
    {
        throw new NotImplementedException("быстрый ЦАП");
    }
}
