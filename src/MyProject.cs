namespace Admitto_Config.My
{
    internal static class MyProject
    {
        public static readonly MyForms Forms = new MyForms();

        internal sealed class MyForms
        {
            // die Standardinstanz des Formulars, die Main startet
            public Admitto_Config.frmMain frmMain
            {
                get
                {
                    return Admitto_Config.frmMain.DefInstance;
                }
            }
        }
    }
}
