using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace DataServer
{
    /// <summary>
    /// "image" (kind: alert or filter, code): the icon of an alert type or a filter, as PNG bytes:
    /// Images/kind/code.png of the data folder when there is one, else a blank placeholder icon of
    /// the usual size (a transparent 40 x 20 image).
    /// </summary>
    public class ImageHandler : ICommandHandler
    {
        private readonly ServerData _data;

        public ImageHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "image"; }
        }

        public void Handle(Request request)
        {
            string kind = request.Get("kind");
            string code = request.Get("code");
            if ((kind != "alert" && kind != "filter") || code == "")
            {
                request.ReplyError("unknown image: " + kind + " " + code);
                return;
            }
            string path = _data.FilePath("Images", kind, code + ".png");
            if (path != null && File.Exists(path))
            {
                request.Reply(File.ReadAllBytes(path));
                return;
            }
            using (Bitmap blank = new Bitmap(40, 20))
            using (MemoryStream png = new MemoryStream())
            {
                blank.Save(png, ImageFormat.Png);
                request.Reply(png.ToArray());
            }
        }
    }
}
