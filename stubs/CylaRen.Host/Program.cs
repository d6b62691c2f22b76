// The host: stands in for the Android head (MainActivity) and the platform's renderers, so the
// app runs headless here. It starts the app, prints the screen as text, and reads typed touches
// from standard input, one a line, printing the screen again after each. EOF ends it.
using System;
using CylaRen.Host.Platform;

namespace CylaRen.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            HeadlessApp app;
            try
            {
                app = AndroidHead.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine("! the app failed to start: " + e);
                return 1;
            }

            Console.WriteLine(HeadlessApp.Help());
            Console.Write(app.Do("show"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Console.Write(app.Do(line));
            }

            return 0;
        }
    }
}
