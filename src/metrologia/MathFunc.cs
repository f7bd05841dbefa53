/*
 * Declares MathFunc, an empty class with no members.
 */
namespace metrologia
{
    using System.Windows.Forms;

    public class MathFunc
    {
    }
}
