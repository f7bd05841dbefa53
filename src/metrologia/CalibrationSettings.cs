using System;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;


namespace metrologia
{
  /// <summary>
  /// Holds the module constants and one static settings struct. Instance methods read and write
  /// that shared struct, so every caller sees the same settings. The XML file sits next to the
  /// executing assembly.
  /// </summary>
  public class CalibrationSettings
  {
    


    /// <summary>
    /// Empty until Instanse() runs. Save and Load fail on an empty path, so call Instanse() first.
    /// </summary>
    static string CalibrationFilePath = "";
    static CalibrationSettings CurrentInstanse;
    
    /// <summary>
    /// Количество каналов модуля
    /// </summary>
    public static int NumChannels = 4;
    
    /// <summary>
    /// Количество диаппазонов модуля
    /// </summary>
    public static int NumRanges = 6;

    /// <summary>
    /// Количество диапазонов частот в режима переменного тока
    /// </summary>
    public static int NumFrequency = 25;

    /// <summary>
    /// Имя проверяемого модуля
    /// </summary>
    public static string ModuleName = "LTR22";

    /// <summary>
    /// Порядок выставления диапазонов модуля
    /// </summary>
    public static int[] RangesByOrder = new int[6] { 3, 2, 1, 0, 5, 4 };

    /// <summary>
    /// Названия верхних пределов диапазонов
    /// </summary>
    public static string[] ModuleRangesNamesByOrders = new string[6] {
                       "0,03 В","0,1 В","0,3 В",
                       "1 В","3 В","10 В"};

    /// <summary>
    /// Номинальные пределы измерений в качестве числа, В
    /// </summary>
    public static double[] ModuleRangeValuesByOrder = new double[6]
        {0.03,0.1,0.3,
         1,3,10};

    /// <summary>
    /// Номинальные пределы измерений в выбранных единицах, мВ
    /// </summary>
    public static double[] ModuleRangeValuesMvByOrder = new double[6]
    { 30,100,300,
    1000,3000,10000};

    /// <summary>
    /// 25 дискрет частоты для переменного тока
    /// </summary>
    public static int[] ModuleFreqDiskr = new int[25]
    { 3472,   3720,   4006,   4340,   4734,  5208,  5580,  5787,  6009,  6510,
      7102,   7440,   7812,   8680,   9765, 10416, 11160, 13020, 15625, 17361,
      19531, 26041,  39062,  52083,  78125};

    /// <summary>
    /// Устанавливает ближайшую доступную частоту модуля, возвращает установленную частоту или 0 при ошибке
    /// </summary>
    public static unsafe double SetFrequency(TLTR22* module,double Frequency)
    {
      // Truncation rounds each divider down, so the candidate frequency rounds up. Example: 39062
      // Hz gives NDIV52 = 2 (Fa = 39062.5) and NDIV26 = 1 (Fb = 52083.3).
      int NDIV52 = (int)(20000000.0 / (128.0 * Frequency * 2.0));
      int NDIV26 = (int)(20000000.0 / (128.0 * Frequency * 3.0));

      // Clamping keeps both dividers in 1..15. They are never zero, so the divisions below are
      // safe, and they fit the byte passed to LTR22_SetFreq.
      if (NDIV52 < 1) NDIV52 = 1;
      if (NDIV52 > 15) NDIV52 = 15;

      if (NDIV26 < 1) NDIV26 = 1;
      if (NDIV26 > 15) NDIV26 = 15;

      int error;

      int N1 = NDIV52; double Fa = 20000000.0 / (N1 * 128 * 2);
      int N2 = NDIV26; double Fb = 20000000.0 / (N2 * 128 * 3);

      bool UseDIV26 = false;
      int n1 = N1;
      // Picks the candidate closer to the request. On a tie, DIV52 is kept because the comparison
      // is strict.
      if (Math.Abs(Frequency - Fa) > Math.Abs(Frequency - Fb)) { UseDIV26 = true; n1 = N2; }

      error = Module1.LTR22_SetFreq(module, UseDIV26, (byte)n1);
      double result;
      // A negative code returns 0 and leaves the requested frequency unapplied.
      if (error < 0) result = 0;
      else
      {
        // The factor is 3 for DIV26 and 2 otherwise, matching Fa and Fb. The result is the
        // frequency actually set, not the one requested.
        Frequency = 20000000.0 / (n1 * 128 * ((UseDIV26 ? 1 : 0) + 2));
        result = Frequency;
      }
      return result;
    }

    /// <summary>
    /// Возвращает номер диапазона модуля по его выбранному верхнему пределу, мВ
    /// </summary>
    public static int GetRangeNumberByValue(double RangeValueMv)
    {
      // The value arrays are ordered by index i, and RangesByOrder[i] is the module's own range
      // number. Example: 1000 mV is at index 3, so it returns range 0.
      for (int i = 0; i < ModuleRangeValuesMvByOrder.Length;i++)
        if (ModuleRangeValuesMvByOrder[i] == RangeValueMv) return RangesByOrder[i];

      double DiffRanges = ModuleRangeValuesMvByOrder[0];
      double StepRanges = Math.Abs(DiffRanges - RangeValueMv);

      // Strict '>' keeps the earlier, smaller value on a tie. Example: 2000 mV is 1000 away from
      // both 1000 and 3000, so 1000 wins and the result is range 0.
      for ( int i = 0; i < ModuleRangeValuesMvByOrder.Length; i++)
      if (StepRanges > Math.Abs( ModuleRangeValuesMvByOrder[i] - RangeValueMv))
      {
        DiffRanges = ModuleRangeValuesMvByOrder[i];
        StepRanges = Math.Abs(ModuleRangeValuesMvByOrder[i] - RangeValueMv);
      }
      RangeValueMv = DiffRanges;

      // DiffRanges always comes from the array, so this loop finds it and returns its range
      // number.
      for (int i = 0; i < ModuleRangeValuesMvByOrder.Length; i++)
      if (ModuleRangeValuesMvByOrder[i] == RangeValueMv) return RangesByOrder[i];

      return 0;
    }

    /// <summary>
    /// Private, so the only way to get an instance is Instanse().
    /// </summary>
    CalibrationSettings()
    {
      
    }

    public static CalibrationSettings Instanse()
    {
      if (CurrentInstanse == null)
      {
        CurrentInstanse = new CalibrationSettings();
        // On the first call, the shared struct is reset to defaults with null arrays. Anything
        // assigned before this is lost, and LoadCalibrationSettings has to fill it.
        CalibrationSettingsThis = new CalibrationSettingsStruct();
        CalibrationFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/CalibrationSettings.xml";
      }
      return CurrentInstanse;
    }

    /// <summary>
    /// Overwrites the whole file, because StreamWriter is opened without append.
    /// </summary>
    public void SaveCalibrationSettings()
    {
      XmlSerializer xmlSer = new XmlSerializer(CalibrationSettingsThis.GetType());
      using (StreamWriter filStr = new StreamWriter(CalibrationFilePath))
      {
        xmlSer.Serialize(filStr, CalibrationSettingsThis);
      }
    }

    public void LoadCalibrationSettings()
    {
      // Replaces the entire shared struct. StreamReader throws if the file does not exist.
      XmlSerializer xmlSer = new XmlSerializer(CalibrationSettingsThis.GetType());
      using (StreamReader filStr = new StreamReader(CalibrationFilePath))
      {
        CalibrationSettingsThis = (CalibrationSettingsStruct)xmlSer.Deserialize(filStr);
      }
    }

    /// <summary>
    /// Эелемент хранящий текстовое представления верхнего предела и точность для каждого канала и диапазона модуля
    /// </summary>
    public struct ChannelRangeTextPrecisionStruct
    {
    /// <summary>
    /// XmlSerializer writes these public fields as elements named after them. Renaming a field
    /// leaves old files loading the default value for it.
    /// </summary>
    public string Range;
    public string Precision;
    };
    
    /// <summary>
    /// Элемент хранящий параметры установки диапазона в режиме автокалибровки
    /// </summary>
    public struct AutoCalibrateRangeSettingsStruct
    {
      public double MaximumU_AutoCaliberChannel;
      public double ZeroU_AutoCaliberChannel;
      public double MinimumU_AutoCaliberChannel;
    };
    
    /// <summary>
    /// Иниициализация автокалибровки модуля, частота для проверки при автокалиброке и параметры установки каждого из диапазонов для автокалибровки
    /// </summary>
    public struct AutoCalibrateFreqStruct
    {
      public int AutocalibrationFrequency;
      public AutoCalibrateRangeSettingsStruct[] AutoCalibrateRangeSettings;
    };

    /// <summary>
    /// Параметр автокалибровки модуля для разных частот вычесленные из частоты дискретизации
    /// </summary>
    public struct AutoCalibrateSettingsStruct
    {
      public int Div52;
      public int Div26;
      public int Div19;
      public AutoCalibrateFreqStruct[] AutoCalibrateFreq;
    };
    
    /// <summary>
    /// Параметры проверки в режиме постоянного тока для измерение абсолютной и приведённой погрешности для каждого диапазона модуля
    /// </summary>
    public struct RangeParametersStruct
    {
      public double Range;
      public double MaxError;
      public double [] Voltage;
    }
      
    public struct DCParametersStruct
    {
      public double FrequencyDiskretization;
      public RangeParametersStruct[] RangeParameters;
    };

    /// <summary>
    /// Параметры проверки в режиме переменного тока для измерение абсолютной и приведённой погрешности для каждого диапазона модуля и на разных частотах проверки
    /// </summary>
    public struct RangeParametersStructACError
    {
      public double Range;
      public double MaxError;
    }

    /// <summary>
    /// Параметры проверки в режиме переменного тока на разных частотах проверки 
    /// </summary>
    public struct ACParametersFrequencyGeneration
    {
      public double Frequency;
      public RangeParametersStructACError[] RangeParametersError;
    }    

    /// <summary>
    /// Параметры проверки в режиме переменного тока
    /// </summary>
    public struct RangeParametersStructAC
    {
      public double Range;
      public double[] Voltage;
    }
      
    public struct ACParametersStruct
    {
      public double FrequencyDiskretization;
      public ACParametersFrequencyGeneration[] FrequencyGenerationParameters;
      public RangeParametersStructAC[] RangeParameters;
    };

    /// <summary>
    /// Тестовые параметры проверки, такие как шум, неравномерность АЧХ и т.д.
    /// </summary>
    public struct ParametersStructOverall
    {
      //обшие параметры для частороты  прверки
      public double FrequencyDiskretization;
      public double[] FrequencyGeneration;    
      public RangeParametersStruct[] RangeParameters;
    }

  /// <summary>
  /// Параметры проверки модуля
  /// </summary>
  public struct CalibrationSettingsStruct
    {
      /// <summary>
      /// Параметр для включения проверки с помощью таблиц для переменного тока
      /// </summary>
      public bool SendArrayRAM_ACVerification;

      /// <summary>
      /// Признак использования внутреннего соединения АЦП и ЦАП TE01
      /// </summary>
      public bool UseInternalConnectADC_DAC_TE01;
      
      /// <summary>
      /// Разрешить ли использовать для прямого сигнала с быстрого ЦАП выходной буфер до 1 Мгц
      /// </summary>
      public bool UseHighBandModeOnFastDAC;

      /// <summary>
      /// Таблица диапазонов и точности
      /// </summary>
      public ChannelRangeTextPrecisionStruct[] ChannelTextPrecision;
      
      /// <summary>
      /// Параметры автокалибровки
      /// </summary>      
      public AutoCalibrateSettingsStruct AutoCalibrateSettings;

      /// <summary>
      /// Параметры проверки в постоянном режиме
      /// </summary>
      public DCParametersStruct DCParameters;

      /// <summary>
      /// Параметры проверки в переменном режиме для разных диапазонов и частот
      /// </summary>
      public ACParametersStruct [] ACParameters;

      /// <summary>
      /// Параметры установок и проверки отношения сигнал/шум
      /// </summary>
      public ParametersStructOverall SNRParameters;
      
      public ParametersStructOverall SinFazParameters;

      /// <summary>
      /// Параметры установки и проверки переменного режима
      /// </summary>
      public ParametersStructOverall AFC_AC;

      /// <summary>
      /// Параметры установки и проверки для постоянного режима
      /// </summary>
      public ParametersStructOverall AFC_DC;

      /// <summary>
      /// Параметры установки и проверки для порогового напряжения
      /// </summary>
      public DCParametersStruct ThresholdParameters;
    }
      
    /// <summary>
    /// Структура CalibrationSettings
    /// </summary>
    public static CalibrationSettingsStruct CalibrationSettingsThis;

  }
}
