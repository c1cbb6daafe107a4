using obdaTix.ViewModel;
using System.Windows;

namespace obdaTix.View
{
    /// <summary>
    /// Логика взаимодействия для ChoiceCamView.xaml
    /// </summary>
    public partial class ChoiceCamWindowView : Window
    {
        /// <summary>
        /// Window for choosing a camera. Its layout comes from the XAML alone.
        /// </summary>
        public ChoiceCamWindowView()
        {
            InitializeComponent();
        }
    }
}
