using CefSharp;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The keyboard handler of the program's browsers: keys go to the page.
    /// </summary>
    public class MyKeyboardHandler : IKeyboardHandler
    {
    }
}
