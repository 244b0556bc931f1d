// Stand-in for ComponentOne's C1PdfDocument (C1.WPF.Pdf), written over PDFsharp; not the real one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace C1.WPF.Pdf
{
    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1
    }

    public class Font
    {
        private readonly Lazy<XFont> _xFont;

        public Font(string name, double size, PdfFontStyle style)
        {
            _xFont = new Lazy<XFont>(() => new XFont(name, size, (XFontStyleEx)style));
        }

        internal XFont XFont
        {
            get { return _xFont.Value; }
        }
    }

    public class StringFormat
    {
        public HorizontalAlignment Alignment { get; set; }
        public VerticalAlignment LineAlignment { get; set; }
    }

    /// <summary>
    /// A PDF document drawn page by page, in points, origin at the top left of Letter pages.
    /// </summary>
    public class C1PdfDocument
    {
        private PdfDocument _document;
        private XGraphics _graphics;

        static C1PdfDocument()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FallbackFontResolver();
        }

        public C1PdfDocument()
        {
            Clear();
        }

        public Rect PageRectangle
        {
            get { return new Rect(0, 0, _graphics.PageSize.Width, _graphics.PageSize.Height); }
        }

        /// <summary>
        /// Drops every page and starts again with one empty page.
        /// </summary>
        public void Clear()
        {
            _document = new PdfDocument();
            NewPage();
        }

        public void NewPage()
        {
            if (_graphics != null)
                _graphics.Dispose();
            PdfPage page = _document.AddPage();
            page.Size = PageSize.Letter;
            _graphics = XGraphics.FromPdfPage(page);
        }

        public void DrawString(string text, Font font, Color color, Rect rect)
        {
            DrawString(text, font, color, rect, new StringFormat());
        }

        /// <summary>
        /// Draws text wrapped at the width of rect, aligned in it as format says.
        /// </summary>
        public void DrawString(string text, Font font, Color color, Rect rect, StringFormat format)
        {
            // This stub returns nothing and draws every wrapped line, even those below the
            // rectangle's bottom, unlike ComponentOne's C1PdfDocument, which stops at the
            // rectangle and returns the index of the first character it did not print.
            List<string> lines = WrapLines(text, font.XFont, rect.Width);
            double lineHeight = font.XFont.GetHeight();
            double y = rect.Y;
            if (format.LineAlignment == VerticalAlignment.Center)
                y += (rect.Height - lines.Count * lineHeight) / 2;
            else if (format.LineAlignment == VerticalAlignment.Bottom)
                y += rect.Height - lines.Count * lineHeight;

            var brush = new XSolidBrush(ToXColor(color));
            foreach (string line in lines)
            {
                double x = rect.X;
                double width = _graphics.MeasureString(line, font.XFont).Width;
                if (format.Alignment == HorizontalAlignment.Center)
                    x += (rect.Width - width) / 2;
                else if (format.Alignment == HorizontalAlignment.Right)
                    x += rect.Width - width;
                _graphics.DrawString(line, font.XFont, brush, new XRect(x, y, width, lineHeight), XStringFormats.TopLeft);
                y += lineHeight;
            }
        }

        public void DrawRectangle(Color color, Rect rect)
        {
            _graphics.DrawRectangle(new XPen(ToXColor(color), 1), ToXRect(rect));
        }

        public void FillRectangle(Color color, Rect rect)
        {
            _graphics.DrawRectangle(new XSolidBrush(ToXColor(color)), ToXRect(rect));
        }

        /// <summary>
        /// Size of text wrapped at width: the widest line and the height of all lines.
        /// </summary>
        public Size MeasureString(string text, Font font, double width)
        {
            List<string> lines = WrapLines(text, font.XFont, width);
            double widest = 0;
            foreach (string line in lines)
                widest = Math.Max(widest, _graphics.MeasureString(line, font.XFont).Width);
            return new Size(widest, lines.Count * font.XFont.GetHeight());
        }

        /// <summary>
        /// Writes the PDF to stream and leaves the stream open.
        /// </summary>
        public void Save(Stream stream)
        {
            _document.Save(stream, false);
        }

        private List<string> WrapLines(string text, XFont font, double width)
        {
            var lines = new List<string>();
            foreach (string paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                string line = string.Empty;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && _graphics.MeasureString(candidate, font).Width > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }

        private static XColor ToXColor(Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static XRect ToXRect(Rect rect)
        {
            return new XRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Finds the family on the system, else Arial, else the Segoe WP faces that ship with PDFsharp.
        /// </summary>
        private class FallbackFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return PlatformFontResolver.ResolveTypeface(familyName, isBold, isItalic)
                    ?? PlatformFontResolver.ResolveTypeface("Arial", isBold, isItalic)
                    ?? new FontResolverInfo(isBold ? "SegoeWP-Bold" : "SegoeWP", false, isItalic);
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWP-Bold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
            }
        }
    }
}
