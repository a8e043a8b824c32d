using System.Windows;

namespace WxDriver
{

    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Installation waits for pnputil, so the message appears after the import; exit code -1 means pnputil
        /// could not start.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            var helper = new DriverHelper();
            if (!helper.StartInstallDriver())
            {
                Application.Current.Shutdown(-1);
                return;
            }
            MessageBox.Show("驱动安装完成");
            Application.Current.Shutdown();
        }
    }
}
