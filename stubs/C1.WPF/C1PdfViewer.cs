// Stand-in for ComponentOne's C1PdfViewer (C1.WPF.PdfViewer); not the real one. No served package
// renders a PDF in a WPF control, so the document is handed on to the system's PDF viewer.
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;

namespace C1.WPF.PdfViewer
{
    /// <summary>
    /// A PDF viewer control. LoadDocument writes the whole stream to a temporary .pdf file and opens
    /// it with the shell, so the caller may close the stream after.
    /// </summary>
    public class C1PdfViewer : Control
    {
        public void LoadDocument(Stream stream)
        {
            var fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            using (var file = File.Create(fileName))
            {
                stream.CopyTo(file);
            }

            Process.Start(fileName);
        }
    }
}
