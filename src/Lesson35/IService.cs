using System.Net;

namespace Lesson35
{
    /// <summary>
    /// A service that the WebServer hands the requests under its name to.
    /// </summary>
    public interface IService
    {
        /// <param name="path">The request's path after the server's prefix, such as "test/OK".</param>
        void service(string path, HttpListenerRequest request, HttpListenerResponse response);
    }
}
