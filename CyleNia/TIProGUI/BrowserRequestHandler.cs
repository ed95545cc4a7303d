using CefSharp;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The request handler of the program's browsers: pages load as they ask.
    /// </summary>
    public class BrowserRequestHandler : IRequestHandler
    {
    }
}
