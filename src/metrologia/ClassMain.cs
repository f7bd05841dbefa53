/*
 * Starts the Windows Forms application around two zeroed unmanaged buffers: a connection context
 * aimed at the local LTR service in slot 1, and a module structure. CreateMainForm builds both and
 * keeps the form in ThisMainForm before Main runs it.
 */
namespace metrologia
{
    using System.Windows.Forms;

    public class ClassMain
    {
        public static MainForm ThisMainForm;

        //Служба LTR на этом компьютере
        private const uint ServerAddress = 0x7F000001;
        private const ushort ServerPort = 11111;
        private const ushort ModuleSlot = 1;

        [System.STAThread]
        public static void Main()
        {
            Application.Run(CreateMainForm());
        }

        public static unsafe MainForm CreateMainForm()
        {
            TCONTEXT* tc = (TCONTEXT*)Module1.malloc((uint)sizeof(TCONTEXT));
            // Zeroing leaves each context field not assigned below at zero.
            Module1.memset(tc, 0, (uint)sizeof(TCONTEXT));
            tc->ServerAddress = ServerAddress;
            tc->ServerPort = ServerPort;
            tc->Slot = ModuleSlot;
            TLTR22* module = (TLTR22*)Module1.malloc((uint)sizeof(TLTR22));
            Module1.memset(module, 0, (uint)sizeof(TLTR22));
            ThisMainForm = new MainForm(tc, module);
            return ThisMainForm;
        }
    }
}
