using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Lesson35
{
    /// <summary>
    /// Listens on one HttpListener prefix and hands each request to the service registered under
    /// the first segment of the path after the prefix; where none is, it answers 404.
    /// </summary>
    public class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, IService> services = new Dictionary<string, IService>();
        private readonly string prefixPath;
        private readonly Thread thread;

        public WebServer(string prefix)
        {
            // "+" is no host name Uri takes, so the path is what follows the authority.
            prefixPath = prefix.Substring(prefix.IndexOf('/', prefix.IndexOf("//") + 2));
            listener.Prefixes.Add(prefix);
            listener.Start();
            thread = new Thread(Serve);
            thread.Start();
        }

        public void AddService(string name, IService service)
        {
            lock (services)
            {
                services[name] = service;
            }
        }

        public void RemoveService(string name)
        {
            lock (services)
            {
                services.Remove(name);
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    // Dispose closed the listener.
                    return;
                }
                // The listener also takes the prefix's path without its last '/', which gives "".
                string absolutePath = context.Request.Url.AbsolutePath;
                string path = absolutePath.Substring(Math.Min(prefixPath.Length, absolutePath.Length));
                IService service;
                lock (services)
                {
                    services.TryGetValue(path.Split('/')[0], out service);
                }
                try
                {
                    if (service == null)
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        service.service(path, context.Request, context.Response);
                    }
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
            thread.Join();
        }
    }
}
