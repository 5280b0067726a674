using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Security.Tests
{
    /// <summary>
    /// Plays the user at the program's windows: logs in through PriraVio.Program with the seed
    /// account, opens a form from HomeForm's button as the user would, and answers each message box
    /// the job shows (the first button), recording its text. The form's page is played by the test,
    /// which calls the form's public methods as the page's script would.
    /// </summary>
    public static class FormHarness
    {
        static readonly Type Program = typeof(PriraVio.HomeForm).Assembly.GetType("PriraVio.Program");
        static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        public static MitaVo.ConfigEntity Config => (MitaVo.ConfigEntity)Program.GetField("configEntity").GetValue(null);

        /// <summary>
        /// Fills Program.configEntity from the settings as Main does and logs in (on the token of the SoftTokenFixture in force).
        /// The machine has the CFCA control installed: its installer registers the class under the 32-bit view, which the
        /// certificate request steps check.
        /// </summary>
        public static void Login()
        {
            Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"WOW6432Node\CLSID\{71BB5253-EF2B-4C5B-85FF-1FD6A03C29A6}").Close();
            foreach (PropertyInfo p in typeof(MitaVo.ConfigEntity).GetProperties().Where(p => p.PropertyType == typeof(string) && SyreRen.Common.ConfigHelper.GetConfigValue(p.Name) != ""))
                p.SetValue(Config, SyreRen.Common.ConfigHelper.GetConfigValue(p.Name));
            if (!(bool)Program.GetMethod("Login").Invoke(null, null)) throw new InvalidOperationException("login failed");
            // Login fills the helper caches in the background; HomeForm's buttons read the plug-in list at once.
            Until(() => ElvaRio.CacheApi.ZhushouNewPlugList()?.data != null);
        }

        /// <summary>Runs job, answering every message box it shows; returns their texts.</summary>
        public static List<string> Run(Action job)
        {
            // Mono's WinForms posts every background completion to the thread that made its first form;
            // the tests run on more than one thread, so completions are posted to this one.
            FieldInfo invoke = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            if (invoke != null && ((Control)invoke.GetValue(null)).InvokeRequired)
            {
                Control control = new Control();
                control.CreateControl();
                invoke.SetValue(null, control);
            }
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            List<string> shown = new List<string>();
            using (Timer timer = new Timer { Interval = 150 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => MessageText.DeclaringType.IsInstanceOfType(f)).ToList())
                    {
                        shown.Add((string)MessageText.GetValue(box));
                        box.AcceptButton?.PerformClick();
                        box.Close();
                    }
                };
                timer.Start();
                job();
                Application.DoEvents();
            }
            return shown;
        }

        /// <summary>Clicks HomeForm's button named text and returns the form it opened (null when it closed itself).</summary>
        public static T Open<T>(string text, string orderId = null) where T : Form
        {
            PriraVio.HomeForm home = Application.OpenForms.OfType<PriraVio.HomeForm>().FirstOrDefault() ?? new PriraVio.HomeForm();
            home.Show();
            if (orderId != null) home.Controls[0].Controls.OfType<TextBox>().First().Text = orderId;
            home.Controls[0].Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
            Application.DoEvents();
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }

        /// <summary>Pumps the message loop until done holds (the forms call the server in the background); false after 60 s.</summary>
        public static bool Until(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(60); !done(); System.Threading.Thread.Sleep(20))
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
            }
            return true;
        }

        /// <summary>Scans the payment QR code the form shows (a data URI) as the payer's phone would; returns the server's answer.</summary>
        public static string Pay(string qr)
        {
            string data = qr.Trim('"');
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(new System.IO.MemoryStream(Convert.FromBase64String(data.Substring(data.IndexOf(',') + 1)))))
            using (System.Net.WebClient web = new System.Net.WebClient())
                return web.UploadString(new ZXing.BarcodeReader { Options = { PureBarcode = true } }.Decode(bitmap).Text, "POST", "");
        }

        /// <summary>Runs pick, answering the file dialog it opens with file, as the user choosing it.</summary>
        public static void Pick(string file, Action pick)
        {
            using (Timer timer = new Timer { Interval = 150 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        FileDialog dialog = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as FileDialog;
                        if (dialog == null) continue;
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = file;
                        typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
                    }
                };
                timer.Start();
                pick();
            }
        }

        /// <summary>The script calls of function the forms made to their pages since mark (a count of ScriptLog.Calls).</summary>
        public static List<Mono.WebKit.ScriptCall> Calls(string function, int mark) => Mono.WebKit.ScriptLog.Calls.Skip(mark).Where(c => c.Function == function).ToList();
    }
}
