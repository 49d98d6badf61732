namespace Admitto_Config
{
    internal class Debugging
    {
        // frmMain legt nur eine Instanz an; Debug-Ausgaben gibt es keine.
    }
}
