/*
 * Serves the .html pages of the first argument's folder, or the current directory, at
 * /lesson/html/ on port 8192 until Enter is pressed.
 */
using System;
using System.IO;

namespace Lesson35
{
    class Program
    {
        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            using (WebServer server = new WebServer("http://+:8192/lesson/"))
            {
                server.AddService("html", new HtmlViewer(folder));
                Console.WriteLine("http://127.0.0.1:8192/lesson/html/ lists the pages; press Enter to stop.");
                // Leaving the using block disposes the server, which closes its listener and waits
                // for its thread to end.
                Console.ReadLine();
            }
        }
    }
}
