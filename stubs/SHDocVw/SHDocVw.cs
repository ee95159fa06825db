// A plain stand-in for Internet Explorer's COM control (SHDocVw), which exists only on Windows.
// It opens no window and renders nothing: a "window" is an object listed in ShellWindows until
// it quits, and Navigate reads the local file for its title and prints one line saying so.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SHDocVw
{
    public enum tagREADYSTATE
    {
        READYSTATE_COMPLETE = 4
    }

    public class Document
    {
        public string Title { get; internal set; }
    }

    public class InternetExplorer
    {
        public InternetExplorer()
        {
            ShellWindows.Add(this);
        }

        public bool FullScreen { get; set; }

        public bool Visible { get; set; }

        public tagREADYSTATE ReadyState { get; private set; }

        public Document Document { get; private set; }

        public void Navigate(string url)
        {
            string text = File.ReadAllText(url);
            int start = text.IndexOf("<title>", StringComparison.OrdinalIgnoreCase);
            int end = start < 0 ? -1 : text.IndexOf("</title>", start, StringComparison.OrdinalIgnoreCase);
            Document = new Document { Title = end < 0 ? "" : text.Substring(start + 7, end - start - 7) };
            ReadyState = tagREADYSTATE.READYSTATE_COMPLETE;
            Console.WriteLine("InternetExplorer stand-in: showing " + url + ", titled \"" + Document.Title + "\"");
        }

        public void Quit()
        {
            ShellWindows.Remove(this);
            Console.WriteLine("InternetExplorer stand-in: window closed");
        }
    }

    /// <summary>The windows open now in this process.</summary>
    public class ShellWindows : IEnumerable
    {
        private static readonly List<InternetExplorer> windows = new List<InternetExplorer>();

        internal static void Add(InternetExplorer ie)
        {
            lock (windows)
            {
                windows.Add(ie);
            }
        }

        internal static void Remove(InternetExplorer ie)
        {
            lock (windows)
            {
                windows.Remove(ie);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (windows)
            {
                return windows.ToArray().GetEnumerator();
            }
        }
    }
}
