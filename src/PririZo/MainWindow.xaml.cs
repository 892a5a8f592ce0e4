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
        }

        public string CurrentAppName
        {
            get { return Title; }
            set { Title = value; }
        }
    }
}
