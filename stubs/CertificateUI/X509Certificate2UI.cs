// Stand-in for Windows' certificate selection dialog (System.Security's X509Certificate2UI, not
// implemented by Mono): a plain WinForms list of the collection's certificates with OK and Cancel.
using System.Linq;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public enum X509SelectionFlag
    {
        SingleSelection = 0,
    }

    public static class X509Certificate2UI
    {
        /// <summary>Lets the user pick one certificate of certificates; OK gives it, Cancel an empty collection.</summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form form = new Form { Text = title, Width = 640, Height = 280, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false })
            {
                ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
                list.Columns.Add("使用者", 200);
                list.Columns.Add("颁发者", 160);
                list.Columns.Add("序列号", 140);
                list.Columns.Add("有效期至", 100);
                foreach (X509Certificate2 cert in certificates)
                    list.Items.Add(new ListViewItem(new[] { cert.GetNameInfo(X509NameType.SimpleName, false), cert.GetNameInfo(X509NameType.SimpleName, true), cert.SerialNumber, cert.NotAfter.ToString("yyyy-MM-dd") }) { Tag = cert });
                if (list.Items.Count > 0) list.Items[0].Selected = true;
                Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                buttons.Controls.AddRange(new Control[] { ok, cancel });
                form.Controls.Add(list);
                form.Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Visible = !string.IsNullOrEmpty(message) });
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(Control.FromHandle(hwndParent)) == DialogResult.OK)
                    selected.AddRange(list.SelectedItems.Cast<ListViewItem>().Select(i => (X509Certificate2)i.Tag).ToArray());
            }
            return selected;
        }
    }
}
