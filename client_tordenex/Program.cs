/*
 * Entry point: loads the config, replacing it with a new saved one if it is missing, unreadable or
 * fails Verify, sets the UI language and resources, then runs MainForm on an STA thread.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using braronix;

namespace client_tordenex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Config config = Common.LoadConfig();
            if (config == null || !config.Verify())
            {
                config = new Config();
                config.Init();
                Common.SaveConfig(config);
            }
            Lang.SetLang(config.Language);
            Lang.SetResource(new ResourceManager("client_tordenex.Lang", typeof(Program).Assembly));
            MessageProcess.Instance.Language = config.Language;
            Application.Run(new MainForm());
        }
    }
}
