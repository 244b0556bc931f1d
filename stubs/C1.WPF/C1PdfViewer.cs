// Stand-in for ComponentOne's C1PdfViewer (C1.WPF.PdfViewer); not the real one.
using System.IO;
using System.Windows.Controls;

namespace C1.WPF.PdfViewer
{
    /// <summary>
    /// A PDF viewer control. LoadDocument reads the whole stream, so the caller may close it after.
    /// </summary>
    public class C1PdfViewer : Control
    {
        public byte[] Document { get; private set; }

        public void LoadDocument(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            Document = copy.ToArray();
        }
    }
}
