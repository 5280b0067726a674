// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser (PdfReaderContentParser,
// LocationTextExtractionStrategy, TextRenderInfo, LineSegment, Vector), which
// iTextSharp.LGPLv2.Core lacks. The text positions come from PdfPig: the letters of one show-text
// operation make one TextRenderInfo, as iText 5 reports them.
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.io;
using PigDocument = UglyToad.PdfPig.PdfDocument;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;

namespace iTextSharp.text.pdf.parser
{
    public class PdfReaderContentParser
    {
        private readonly PdfReader reader;

        public PdfReaderContentParser(PdfReader reader) { this.reader = reader; }

        /// <summary>Hands the text drawn on page pageNumber (1-based) to the listener, one show-text operation at a time.</summary>
        public E ProcessContent<E>(int pageNumber, E renderListener) where E : LocationTextExtractionStrategy
        {
            IRandomAccessSource source = reader.SafeFile.CreateSourceView();
            byte[] bytes = new byte[source.Length];
            source.Get(0, bytes, 0, bytes.Length);
            using (PigDocument document = PigDocument.Open(bytes))
            {
                List<Letter> run = new List<Letter>();
                foreach (Letter letter in document.GetPage(pageNumber).Letters)
                {
                    if (run.Count > 0 && run[0].TextSequence != letter.TextSequence)
                    {
                        renderListener.RenderText(new TextRenderInfo(run));
                        run = new List<Letter>();
                    }
                    run.Add(letter);
                }
                if (run.Count > 0)
                    renderListener.RenderText(new TextRenderInfo(run));
            }
            return renderListener;
        }
    }

    public class LocationTextExtractionStrategy
    {
        public virtual void RenderText(TextRenderInfo renderInfo) { }
    }

    public class TextRenderInfo
    {
        private readonly Letter first;
        private readonly Letter last;
        private readonly string text;

        public TextRenderInfo(List<Letter> letters)
        {
            first = letters[0];
            last = letters[letters.Count - 1];
            text = string.Concat(letters.Select(l => l.Value));
        }

        public string GetText() => text;

        public LineSegment GetBaseline() => new LineSegment(ToVector(first.StartBaseLine), ToVector(last.EndBaseLine));

        public LineSegment GetAscentLine() =>
            new LineSegment(ToVector(first.GlyphRectangleLoose.TopLeft), ToVector(last.GlyphRectangleLoose.TopRight));

        public LineSegment GetDescentLine() =>
            new LineSegment(ToVector(first.GlyphRectangleLoose.BottomLeft), ToVector(last.GlyphRectangleLoose.BottomRight));

        /// <summary>The advance of a space in this text's font and size, in user space.</summary>
        public float GetSingleSpaceWidth()
        {
            var font = first.GetFont();
            return font == null ? 0 : (float)(font.GetBoundingBox(' ').Width * font.GetFontMatrix().A * first.PointSize);
        }

        private static Vector ToVector(PdfPoint p) => new Vector((float)p.X, (float)p.Y, 1);
    }

    public class LineSegment
    {
        private readonly Vector startPoint;
        private readonly Vector endPoint;

        public LineSegment(Vector startPoint, Vector endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        public Vector GetStartPoint() => startPoint;

        public Vector GetEndPoint() => endPoint;
    }

    public class Vector
    {
        public const int I1 = 0;
        public const int I2 = 1;
        public const int I3 = 2;

        private readonly float[] vals;

        public Vector(float x, float y, float z) { vals = new[] { x, y, z }; }

        public float this[int index] => vals[index];

        public Vector Subtract(Vector v) => new Vector(vals[I1] - v[I1], vals[I2] - v[I2], vals[I3] - v[I3]);

        public Vector Cross(Vector by) => new Vector(
            vals[I2] * by[I3] - vals[I3] * by[I2],
            vals[I3] * by[I1] - vals[I1] * by[I3],
            vals[I1] * by[I2] - vals[I2] * by[I1]);

        public float Dot(Vector with) => vals[I1] * with[I1] + vals[I2] * with[I2] + vals[I3] * with[I3];

        public Vector Normalize()
        {
            float l = (float)Math.Sqrt(Dot(this));
            return new Vector(vals[I1] / l, vals[I2] / l, vals[I3] / l);
        }

        public override string ToString() => vals[I1] + "," + vals[I2] + "," + vals[I3];
    }
}
