namespace metrologia
{
    using System.Windows.Forms;

    public class ClassMain
    {
        public static MainForm ThisMainForm;
    }
}
