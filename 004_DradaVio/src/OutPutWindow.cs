/*
 * Debug output window that appears only when the app setting IsDeBug equals "1". The first read of
 * IsDebugModel loads that setting once and, in debug mode, creates and shows the single window
 * kept in Instance. AddDebugInfo then appends lines to the list box bound to debugInfo.
 */
using RestSharp;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Windows;

namespace DradaVio
{
    /// <summary>
    /// OutPutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OutPutWindow : Window
    {
        public OutPutWindow()
        {
            InitializeComponent();
            this.Loaded += OutPutWindow_Loaded;
        }

        public static bool IsInitial;

        private static bool isDebugModel;

        public static bool IsDebugModel
        {
            get
            {
                FirstInitial();
                return isDebugModel;
            }
        }

        private ObservableCollection<string> debugInfo = new ObservableCollection<string>();

        public static OutPutWindow Instance
        {
            get;
            private set;
        }

        private static void FirstInitial()
        {
            if (!IsInitial)
            {
                // Set before IsDebugModel is read below, so that read returns without running this
                // setup a second time.
                IsInitial = true;
                isDebugModel = ConfigurationManager.AppSettings["IsDeBug"] == "1";
                if (OutPutWindow.IsDebugModel)
                {
                    OutPutWindow win = new OutPutWindow();
                    Instance = win;
                    win.Show();
                }
            }
        }

        private void OutPutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.lb.ItemsSource = debugInfo;
        }

        public static void AddDebugInfo(string s)
        {
            // Runs on the window's dispatcher so callers on any thread can add lines; Instance is
            // null outside debug mode, so callers check IsDebugModel first.
            Instance.Dispatcher.Invoke(() =>
            {
                Instance.debugInfo.Add(s);
            });
        }
    }
}
