/*
 * Starts the program by running the lookup form on an STA thread, as Windows Forms requires.
 */
using System;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("JapaneseToolTests")]

namespace JapaneseTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new LookupForm());
        }
    }
}
