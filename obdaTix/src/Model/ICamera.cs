using System.Collections.Generic;
using System.Windows.Controls;
using obdaTix.ViewModel;

namespace obdaTix.Model
{
    /// <summary>
    /// Камера, как её видят модели представления: настоящая, эмулятор или файл изображения.
    /// </summary>
    public interface ICamera
    {
        List<Setting> GetSettings();
        void SetSetting(Setting setting, bool unitOnly = false);
        void Start();
        void Stop();
        void SoftSync();
        void SetQueueAndSemaInModel(DataCollection dataCollection);
        void GetFullFrameSize(out int w, out int h);
        bool isColorCam();
        void SetUI(Control ui);
    }
}
