using System.Drawing;
using System.Windows.Forms;

namespace AlriRo
{
    /// <summary>
    /// Asks for the key's user PIN. OK returns DialogResult.OK with the entry in Pin.
    /// </summary>
    internal class PinForm : Form
    {
        private TextBox txtPin = new TextBox();

        public string Pin
        {
            get { return txtPin.Text; }
        }

        public PinForm()
        {
            Text = "请输入PIN码";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(280, 100);

            Label lblPin = new Label { Text = "PIN码：", Location = new Point(15, 22), AutoSize = true };
            txtPin.Location = new Point(75, 18);
            txtPin.Width = 185;
            txtPin.PasswordChar = '*';
            Button btnOk = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(100, 60) };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(185, 60) };

            Controls.AddRange(new Control[] { lblPin, txtPin, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }
    }
}
