/*
 * Runs the game; whenever an exception escapes, it prints the message and restarts by calling Main
 * again, stopping after the eighth exception.
 */
using System;

namespace Weli
{
    public static class Program
    {
        private static int errors = 0;

        [STAThread]
        static void Main()
        {
            try
            {
                using var game = new Weli();
                game.Run();
            }
            catch (Exception e)
            {
                errors++;
                Console.WriteLine(e.Message);

                if (errors < 8)
                    Main();
            }
        }
    }
}
