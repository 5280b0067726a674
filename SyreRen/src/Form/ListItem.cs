namespace SyreRen.Form
{
    /// <summary>
    /// 下拉框选项：显示Text，带Value
    /// </summary>
    public class ListItem
    {
        public string Value { get; }
        public string Text { get; }

        public ListItem(string value, string text)
        {
            Value = value;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
