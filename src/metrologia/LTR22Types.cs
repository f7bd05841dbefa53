using System.Runtime.InteropServices;

namespace metrologia
{
    /// <summary>
    /// Описатель модуля LTR22 (поля читаются по смещениям, см. Module1)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct TLTR22
    {
        /// <summary>
        /// An opaque block handed to native calls by pointer. The tests read the slot as a ushort
        /// at byte offset 10.
        /// </summary>
        public fixed byte Data[10272];
    }

    /// <summary>
    /// Описатель калибровочного стенда TE01 (поля читаются по смещениям, см. Module1)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct TE01
    {
        public fixed byte Data[512];
    }

    /// <summary>
    /// Подключение к модулю: адрес и порт службы LTR, серийный номер крейта, посадочное место модуля
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct TCONTEXT
    {
        /// <summary>
        /// Sequential layout makes declaration order the memory order, so reordering fields moves
        /// every offset.
        /// </summary>
        public uint ServerAddress;
        public ushort ServerPort;
        public ushort Slot;
        public fixed sbyte CrateSerial[16];
    }
}
