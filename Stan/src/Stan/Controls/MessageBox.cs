using System;
using System.Windows.Forms;
using System.Windows.Media;

namespace Stan.Controls
{
    /// <summary>
    /// EXPERIMENTAL. MessageBox, позволяющий задать местоположение MessageBox.
    /// Создает WPFWindow с координатами, рассчитанными от заданного родительского окна.
    /// </summary>
    public class MessageBox: System.Windows.Window
    {
        
        /// <summary>
        /// Объект Label с текстом для вывода
        /// </summary>
        private System.Windows.Forms.Label lab;

        /// <summary>
        /// Родительский объект, от которого рассчитывается положение объекта.
        /// </summary>
        private System.Windows.Forms.Form parent;

        /// <summary>
        /// Создает MessageBox заданного текста.
        /// </summary>
        /// <param name="mess">Текст сообщения</param>
        /// <param name="title">Заголовок MessageBox</param>
        /// <param name="parent">Объект, от которого рассчитывается положение MessageBox.</param>
        /// <param name="num">Позиция MessageBox в списке родителя.</param>
        public MessageBox(string mess, string title, System.Windows.Forms.Form parent, int num = -1)
        {
            // Запоминаем все что надо запомнить :)
            this.parent = parent;
            
            // Together with ShowActivated = false below, the window does not take focus from the
            // parent.
            Focusable = false;

            AddText(mess);
            // Убираем рамку
            WindowStyle = System.Windows.WindowStyle.None;
            Title = title;            
            ShowActivated = false;

            // Рисуем
            Background = System.Windows.Media.Brushes.Coral;

            // This WinForms Label is never added to the WPF window. It is used only to measure the
            // text size.
            lab = new System.Windows.Forms.Label();
            FontFamily = new System.Windows.Media.FontFamily("Arial");
            FontSize = 14;
            lab.Font = new System.Drawing.Font("Arial", (float)FontSize);            
            lab.AutoSize = true;
            lab.Text = mess;
            lab.Location = new System.Drawing.Point(0, 0);
            lab.BackColor = System.Drawing.Color.FromArgb(200, 100, 100);
            lab.Enabled = true;
            lab.Visible = true;
            lab.Show();
            // Width and Height are set from the label's measured size; the label and its font are
            // then released.
            Width = lab.Width;
            Height = lab.Height * 3;            
            lab.Font.Dispose();
            lab.Dispose();
            // Центруем на родительской форме
            SetLocation(num);
        }

        /// <summary>
        /// Закрывает MessageBox.
        /// </summary>
        public new void Close()
        {
            base.Close();                       
        }

        /// <summary>
        /// Произвести установку позиции MessageBox'а на экран. По умолчанию, устанавливает в число pixels от начала родительного Form по Height.
        /// </summary>
        /// <param name="num">Позиция в списке параметра MessageBox в списке родителя.</param>
        public void SetLocation(int num)
        {
            // -1 is turned into 0, so the check below always holds and Top is always set; position
            // 0 gives Top = 100.
            if (num == -1) num = 0;

            if (num != -1)
                this.Top = this.Height * num + 100;

            // Left centres the box on the parent; with a parent at X 100 and width 800, and a box
            // 200 wide, Left is 400.
            Left = parent.Location.X + (parent.Size.Width - this.Width)/2;
        }
    }
}
