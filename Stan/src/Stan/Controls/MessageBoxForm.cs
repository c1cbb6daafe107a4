using System.Windows.Forms;

namespace Stan.Controls
{
    /// <summary>
    /// EXPERIMENTAL. MessageBox, позволяющий задать местоположение MessageBox.
    /// Создает Form с координатами, рассчитанными от родительской Form,
    /// с возможностью задать определенное смещение от текущего места.
    /// Вывод обеспечивается Button.
    /// </summary>
    public class MessageBoxForm : Form
    {
        /// <summary>
        /// Объект button, на котором осуществляется отрисовка текста для вывода
        /// </summary>
        private System.Windows.Forms.Button button;
        /// <summary>
        /// Родительский объект, от которого рассчитывается положение объекта.
        /// </summary>
        private System.Windows.Forms.Form parent;
        /// <summary>
        /// Переменная, задающая управляющие компоненты.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Освобождает используемые ресурсы.
        /// </summary>
        /// <param name="disposing">Флаг разрушения</param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so this branch only runs if it is set
            // somewhere else.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button
            // 
            this.button.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.button.AutoSize = true;
            this.button.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.button.BackColor = System.Drawing.SystemColors.Window;
            this.button.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button.Enabled = false;
            this.button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button.Font = new System.Drawing.Font("Palatino Linotype", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.button.ForeColor = System.Drawing.Color.DarkRed;
            this.button.Location = new System.Drawing.Point(20, 20);
            this.button.Margin = new System.Windows.Forms.Padding(0, 0, 20, 20);
            this.button.Name = "button";
            this.button.Size = new System.Drawing.Size(67, 30);
            this.button.TabIndex = 2;
            this.button.TabStop = false;
            this.button.Text = "button1";
            this.button.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button.UseMnemonic = false;
            this.button.UseVisualStyleBackColor = false;
            // 
            // this
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(116, 52);
            this.Controls.Add(this.button);
            this.Enabled = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBox";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Специализированный конструктор
        /// </summary>
        /// <param name="mess">Текст сообщения</param>
        /// <param name="title">Заголовок MessageBox</param>
        /// <param name="parent">Родительский объект</param>
        /// <param name="num">Позиция MessageBox в списке родителя (-1 - не менять положение)</param>
        public MessageBoxForm(string mess, string title, System.Windows.Forms.Form parent, int num = -1){
            
            // Запоминаем все что надо запомнить :)
            this.parent = parent;
            // InitializeComponent must run first, because the code below uses button.
            InitializeComponent();

            // With -1 the form keeps the position Windows gives it.
            if (num != -1)
                SetLocation(num);
            
            // Рисуем
            this.button.Text = mess;

            this.BackColor = System.Drawing.Color.FromArgb(240, 230, 230);
            this.Text = title;            

            this.button.Enabled=false;

            
            // The form is built hidden and the caller has to show it.
            this.Hide();

            this.button.IsAccessible = false;            
            this.button.Capture = false;
            this.TopLevel = true;
            this.KeyPreview = false;
            this.TopMost = true;            

        }
        
        /// <summary>
        /// Произвести установку позиции MessageBox'а на экран. По умолчанию, устанавливает в число pixels от начала родительного Form по Height.
        /// </summary>
        /// <param name="num">Позиция в списке параметра MessageBox в списке родителя.</param>
        public void SetLocation(int num)
        {
            // Top is 100 plus num times the form's height, so the boxes stack; with Height 52 and
            // num 2, Top is 204.
            if (num != -1)
            {
                // A form placed by Windows ignores Location; Manual keeps the slot's place.
                StartPosition = FormStartPosition.Manual;
                Location = new System.Drawing.Point(parent.Location.X + (parent.Size.Width - this.Size.Width)/2, (this.Height * num) + 100);
            }
        }
    }
}
