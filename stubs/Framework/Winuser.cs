// Stand-in for the host program's framework: the Windows message numbers that its UI code filters.
namespace Agilent.InstrDiag.UI
{
    public static class Winuser
    {
        public const int WM_KEYDOWN = 0x0100;
    }
}
