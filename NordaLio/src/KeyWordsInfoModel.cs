/*
 * Pairs a page number with an iTextSharp Rectangle giving a keyword's position;
 * KeyWordsSignatureContainer uses these pairs to place extra signature widgets.
 */
using iTextSharp.text;

namespace NordaLio
{
    /// <summary>
    /// 关键字类
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public class KeyWordsInfoModel
    {
        public KeyWordsInfoModel(int i, Rectangle rectangle)
        {
            this.page = i;
            this.rect = rectangle;
        }
        /// <summary>
        /// 所在页数
        /// </summary>
        public int page { get; set; }
        /// <summary>
        /// 在页面上的位置大小
        /// </summary>
        public Rectangle rect { get; set; }
    }
}
