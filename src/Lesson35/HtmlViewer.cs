using System;
using System.IO;
using System.Net;

namespace Lesson35
{
    /// <summary>
    /// Lists the .html pages of one folder as links and shows the one asked for in a full-screen
    /// Internet Explorer window on this machine; asking for the list again closes that window.
    /// </summary>
    public class HtmlViewer : IService
    {
        private readonly string root;
        private SHDocVw.InternetExplorer ie;

        public HtmlViewer(string root)
        {
            this.root = root;
        }

        public void service(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            int separator = path.IndexOf('/');
            string file = separator < 0 ? "" : Uri.UnescapeDataString(path.Substring(separator + 1));
            if (file.Length == 0)
            {
                if (ie != null)
                {
                    ie.Quit();
                    ie = null;
                }
                // Without a trailing separator the links are relative to the prefix, so they
                // carry the service's name.
                WriteList(response, separator < 0 ? path + "/" : "");
                return;
            }
            string fullPath = Path.GetFullPath(Path.Combine(root, file));
            // Only a file directly in root is shown, not one in another folder.
            if (Path.GetFileName(file) != file || !File.Exists(fullPath))
            {
                response.StatusCode = 404;
                return;
            }
            if (ie == null)
            {
                ie = new SHDocVw.InternetExplorer();
                ie.FullScreen = true;
                ie.Visible = true;
            }
            ie.Navigate(fullPath);
            WriteList(response, "");
        }

        private void WriteList(HttpListenerResponse response, string linkBase)
        {
            string[] files = Directory.GetFiles(root, "*.html");
            Array.Sort(files, StringComparer.Ordinal);
            response.StatusCode = 200;
            response.ContentType = "text/html; charset=utf-8";
            using (StreamWriter sw = new StreamWriter(response.OutputStream))
            {
                sw.Write("<html><body><a href=\"" + linkBase + "\">list</a><ul>");
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    sw.Write("<li><a href=\"" + linkBase + name + "\">" + name + "</a></li>");
                }
                sw.Write("</ul></body></html>");
            }
        }
    }
}
