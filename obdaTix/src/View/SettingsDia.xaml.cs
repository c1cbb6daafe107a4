/*
 * The constructor fills the controls from the settings object. OkEvent checks the frame count,
 * writes every field back and sets DialogResult to true, which closes the dialog.
 */
using System.Windows;

namespace obdaTix.View
{
    /// <summary>
    /// Диалог общих настроек: OK записывает их в переданный объект, Отмена оставляет его прежним.
    /// </summary>
    public partial class SettingsDia : Window
    {
        private readonly shSetSettings _settings;

        public SettingsDia(shSetSettings settings)
        {
            InitializeComponent();
            _settings = settings;
            tbFrames.Text = settings.amFrames.ToString();
            tbPath.Text = settings.savePath;
            cbExtension.SelectedIndex = settings.saveExtensionIndex;
            chbSaveSetting.IsChecked = settings.saveSetting;
        }

        private void OkEvent(object sender, RoutedEventArgs e)
        {
            int frames;
            // Text that is not an integer, or a count below 1, leaves the dialog open. Nothing has
            // been written yet, so the settings stay as they were.
            if (!int.TryParse(tbFrames.Text, out frames) || frames < 1)
            {
                MessageBox.Show("Число кадров в серии - целое больше нуля", Title);
                return;
            }
            _settings.amFrames = frames;
            _settings.savePath = tbPath.Text;
            _settings.saveExtensionIndex = cbExtension.SelectedIndex;
            // Index 1 gives "bmp". Any other index, including -1 when nothing is selected, gives
            // "tiff", while the raw index is stored as it is.
            _settings.saveExtension = cbExtension.SelectedIndex == 1 ? "bmp" : "tiff";
            // IsChecked is a bool?, so null counts as false.
            _settings.saveSetting = chbSaveSetting.IsChecked == true;
            DialogResult = true;
        }
    }
}
