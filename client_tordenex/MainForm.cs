/*
 * Main window: a list of info lines, a clear button and a modal print preview, with the server
 * connection opened once the window is shown. MessageProcess raises its events off the UI thread,
 * so every handler passes its work to the UI thread. Info and shake go through BeginInvoke, which
 * returns at once. The preview goes through Invoke, which waits so it can return whether the page
 * was printed.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using braronix;

/** 主窗口：显示信息，预览打印，连接服务器 */

namespace client_tordenex
{
    class MainForm : Form
    {
        private ListBox _info_list;

        public MainForm()
        {
            Text = Lang.GetString("main_title") + " " + Common.VERSION_TORDENEX;
            Size = new Size(480, 360);

            _info_list = new ListBox();
            _info_list.Dock = DockStyle.Fill;
            Button clear_button = new Button();
            clear_button.Text = Lang.GetString("main_clear");
            clear_button.Dock = DockStyle.Bottom;
            // Clear goes to MessageProcess; MessageTests expects it to move pending rows in
            // message.sqlite from status 0 to 3.
            clear_button.Click += delegate { MessageProcess.Instance.Clear(); };
            Controls.Add(_info_list);
            Controls.Add(clear_button);

            //处理线程的事件，控件只在界面线程上操作
            MessageProcess process = MessageProcess.Instance;
            process.OnInfo += delegate(string info, string msg)
            {
                BeginInvoke((MethodInvoker)delegate { _info_list.Items.Add(Lang.GetString(info) + " " + msg); });
            };
            process.OnShake += delegate
            {
                BeginInvoke((MethodInvoker)delegate
                {
                    WindowState = FormWindowState.Normal;
                    Activate();
                });
            };
            process.OnShowPrintPreview += delegate(PrintDocument pd)
            {
                // The processing thread blocks here until the modal preview closes, so it gets the
                // real printed flag back.
                return (bool)Invoke(new ShowPrintPreview_Handler(show_print_preview), pd);
            };

            // Connecting on Shown rather than in the constructor means the window handle exists
            // before any command arrives, since BeginInvoke throws on a form without one; Connect
            // runs on the UI thread, so the window waits for it.
            Shown += delegate
            {
                if (!SocketHelp.Instance.Connect())
                {
                    Common.Alert("server_connect_error");
                }
            };
        }

        //模态预览窗口：打印后返回true，未打印关闭返回false
        private bool show_print_preview(PrintDocument pd)
        {
            bool printed = false;
            Form preview = new Form();
            preview.Text = pd.DocumentName;
            preview.Size = new Size(640, 800);
            PrintPreviewControl preview_control = new PrintPreviewControl();
            preview_control.Document = pd;
            preview_control.Dock = DockStyle.Fill;
            Button print_button = new Button();
            print_button.Text = Lang.GetString("main_print");
            print_button.Dock = DockStyle.Top;
            print_button.Click += delegate
            {
                pd.PrintController = new StandardPrintController(); //预览控件留下的是预览控制器
                pd.Print();
                printed = true;
                preview.Close();
            };
            preview.Controls.Add(preview_control);
            preview.Controls.Add(print_button);
            // ShowDialog blocks until the preview closes; closing it without the button leaves
            // printed false.
            preview.ShowDialog(this);
            preview.Dispose();
            return printed;
        }
    }
}
