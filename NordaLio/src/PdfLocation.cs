using iTextSharp.text.pdf.parser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NordaLio
{
    public class PdfLocation : LocationTextExtractionStrategy
    {
        public List<XTextChunk> LocationResult = new List<XTextChunk>();
        public List<XTextInfo> TextLocationInfo = new List<XTextInfo>();
        //重写iText中进行渲染文本的方法
        public override void RenderText(TextRenderInfo renderInfo)
        {
            LineSegment segment = renderInfo.GetBaseline();
            XTextChunk myPoint = new XTextChunk(renderInfo.GetText(),
                    segment.GetStartPoint(),
                    segment.GetEndPoint(),
                    renderInfo.GetSingleSpaceWidth(),
                    renderInfo.GetAscentLine(),
                    renderInfo.GetDescentLine());
            //此处可将渲染的文本用自定义的XTextChunk对象保存。
            this.LocationResult.Add(myPoint);
        }
        //根据获得的结果和关键词，对比得到结果
        public void SearchKeywords(string sKeyword)
        {
            var iLength = sKeyword.Length;
            List<char> lsChars = sKeyword.ToList();
            //结果集排序
            this.LocationResult.Sort();
            this.TextLocationInfo.Clear();
            XTextInfo KeywordTextInfoCopy = new XTextInfo();
            if (this.LocationResult != null && this.LocationResult.Any())
            {
                for (int i = 0; i < this.LocationResult.Count; i++)
                {
                    if (this.LocationResult[i].Text == lsChars[0].ToString())
                    {
                        KeywordTextInfoCopy = new XTextInfo();
                        if (iLength > 1)
                        {
                            for (int i2 = 0; i2 < lsChars.Count; i2++)
                            {
                                if (i + i2 < this.LocationResult.Count && this.LocationResult[i + i2].Text == lsChars[i2].ToString())
                                {
                                    KeywordTextInfoCopy.appendText(this.LocationResult[i + i2]);
                                }
                            }
                        }
                        else
                        {
                            KeywordTextInfoCopy.appendText(this.LocationResult[i]);
                        }

                        if (KeywordTextInfoCopy.Text.Contains(sKeyword))
                        {
                            this.TextLocationInfo.Add(KeywordTextInfoCopy);
                            break;
                        }
                    }
                }
            }

        }
    }
    //存储渲染文本的对象，本例中存储了字符的行首、行尾信息，表达文本的方向向量、字符之间的边缘间距以及字符高度等信息。
    public class XTextChunk : IComparable, ICloneable
    {
        /// <summary>
        /// Gets or sets the ascent line.
        /// </summary>
        /// <value>The ascent line.</value>
        public LineSegment AscentLine { get; set; }

        /// <summary>
        /// Gets or sets the decent line.
        /// </summary>
        /// <value>The decent line.</value>
        public LineSegment DecentLine { get; set; }

        /// <summary>
        /// Gets or sets a vector representing the orientation of the text.
        /// </summary>
        /// <value>The orientation vector.</value>
        public Vector OrientationVector { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the space width of each character.
        /// </summary>
        /// <value>The Word Space width.</value>
        public float CharSpaceWidth { get; set; }

        /// <summary>
        /// Gets or sets the distance parallel start.
        /// </summary>
        /// <value>The distance parallel start.</value>
        public float DistParallelStart { get; set; }

        /// <summary>
        /// Gets or sets the distance parallel end.
        /// </summary>
        /// <value>The distance parallel end.</value>
        public float DistParallelEnd { get; set; }

        /// <summary>
        /// Gets or sets the distance perpendicular.
        /// </summary>
        /// <value>The distance perpendicular.</value>
        public int DistPerpendicular { get; set; }

        /// <summary>
        /// Gets or sets the orientation magnitude.
        /// </summary>
        /// <value>The orientation magnitude.</value>
        public int OrientationMagnitude { get; set; }

        /// <summary>
        /// Gets or sets the start location.
        /// </summary>
        /// <value>The start location.</value>
        public Vector StartLocation { get; set; }

        /// <summary>
        /// Gets or sets the end location.
        /// </summary>
        /// <value>The end location.</value>
        public Vector EndLocation { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XTextChunk"/> class.
        /// </summary>
        /// <param name="txt">The TXT.</param>
        /// <param name="startLoc">The start loc.</param>
        /// <param name="endLoc">The end loc.</param>
        /// <param name="charSpaceWidth">Width of the char space.</param>
        /// <param name="ascentLine">The ascent line.</param>
        /// <param name="decentLine">The decent line.</param>
        public XTextChunk(string txt, Vector startLoc, Vector endLoc, float charSpaceWidth,
            LineSegment ascentLine, LineSegment decentLine)
        {
            Text = txt;
            StartLocation = startLoc;
            EndLocation = endLoc;
            CharSpaceWidth = charSpaceWidth;
            AscentLine = ascentLine;
            DecentLine = decentLine;

            OrientationVector = (EndLocation.Subtract(StartLocation)).Normalize();
            OrientationMagnitude = (int)(Math.Atan2(OrientationVector[Vector.I2], OrientationVector[Vector.I1]) * 1000);

            //平行于矢量OrientationVector的垂直直线的距离
            Vector origin = new Vector(0.0f, 0.0f, 1);
            DistPerpendicular = (int)(StartLocation.Subtract(origin)).Cross(OrientationVector)[Vector.I3];

            DistParallelStart = OrientationVector.Dot(StartLocation);
            DistParallelEnd = OrientationVector.Dot(EndLocation);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            var clone = new XTextChunk(Text, StartLocation, EndLocation, CharSpaceWidth, AscentLine, DecentLine);
            return clone;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="obj"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="obj"/>. Greater than zero This instance follows <paramref name="obj"/> in the sort order.
        /// </returns>
        /// <exception cref="System.Exception">
        /// obj 参数为空
        /// or
        /// XTextChunk为空
        /// </exception>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                throw new Exception("obj参数为空");
            }

            XTextChunk rhs = obj as XTextChunk;
            if (rhs != null)
            {
                if (this == rhs)
                {
                    return 0;
                }

                // Not strictly required, but this will typically make the comparisons much faster when texts are not on the same orientation.
                // Also, it will guarantee that text that reads LtoR will get ordered before text that reads. TtoB or BtoT
                int result = OrientationMagnitude - rhs.OrientationMagnitude;
                if (result != 0)
                {
                    return result;
                }

                result = DistPerpendicular - rhs.DistPerpendicular;
                if (result != 0)
                {
                    return result;
                }

                result = (DistParallelStart < rhs.DistParallelStart) ? -1 : 1;
                return result;
            }
            else
            {
                throw new Exception("XTextChunk为空");
            }
        }
    }

    public class XTextInfo
    {
        /// <summary>
        /// Gets or sets the chunk top left.
        /// </summary>
        /// <value>The chunk top left.</value>
        public Vector TopLeft { get; set; }
        /// <summary>
        /// Gets or sets the chunk bottom right.
        /// </summary>
        /// <value>The chunk bottom right.</value>
        public Vector BottomRight { get; set; }


        /// <summary>
        /// Gets or sets the chunk inline text.
        /// </summary>
        /// <value>The chunk inline text.</value>
        public string Text { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="XTextInfo"/> class.
        /// </summary>
        /// <param name="initialXTextChunk">The initial x text chunk.</param>
        public XTextInfo(XTextChunk initialXTextChunk)
        {
            TopLeft = initialXTextChunk.AscentLine.GetStartPoint();
            BottomRight = initialXTextChunk.DecentLine.GetEndPoint();
            Text = initialXTextChunk.Text;
        }

        public XTextInfo()
        { }

        /// <summary>
        /// Appends the text.
        /// </summary>
        /// <param name="additionalXTextChunk">The additional x text chunk.</param>
        public void appendText(XTextChunk additionalXTextChunk)
        {
            this.BottomRight = additionalXTextChunk.DecentLine.GetEndPoint();
            if (this.TopLeft == null)
                this.TopLeft = additionalXTextChunk.AscentLine.GetStartPoint();
            this.Text += additionalXTextChunk.Text;
        }

    }
}
