using System.Windows;

namespace PririZo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            WindowHooks.SetFocusCurrent(() =>
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
            });
            Closed += (sender, e) => WindowHooks.Release();
        }

        public string CurrentAppName
        {
            get { return Title; }
            set { Title = value; }
        }
    }
}
