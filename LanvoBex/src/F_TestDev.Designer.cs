namespace LanvoBex
{
    partial class F_TestDev
    {
        /// <summary>
        /// Требуемая переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.se_TestLen = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl37 = new DevExpress.XtraEditors.LabelControl();
            this.b_Cancel = new DevExpress.XtraEditors.SimpleButton();
            this.b_Start = new DevExpress.XtraEditors.SimpleButton();
            this.TestTimer = new System.Windows.Forms.Timer(this.components);
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.G_OutPut = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.se_TestLen.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.G_OutPut)).BeginInit();
            this.SuspendLayout();
            // 
            // se_TestLen
            // 
            this.se_TestLen.EditValue = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.se_TestLen.Location = new System.Drawing.Point(164, 25);
            this.se_TestLen.Name = "se_TestLen";
            this.se_TestLen.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.se_TestLen.Properties.Increment = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.se_TestLen.Properties.IsFloatValue = false;
            this.se_TestLen.Properties.Mask.EditMask = "N00";
            this.se_TestLen.Properties.MaxValue = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.se_TestLen.Size = new System.Drawing.Size(65, 20);
            this.se_TestLen.TabIndex = 6;
            // 
            // labelControl37
            // 
            this.labelControl37.Location = new System.Drawing.Point(22, 28);
            this.labelControl37.Name = "labelControl37";
            this.labelControl37.Size = new System.Drawing.Size(123, 13);
            this.labelControl37.TabIndex = 7;
            this.labelControl37.Text = "Длительность теста, мс";
            // 
            // b_Cancel
            // 
            this.b_Cancel.Location = new System.Drawing.Point(498, 22);
            this.b_Cancel.Name = "b_Cancel";
            this.b_Cancel.Size = new System.Drawing.Size(79, 25);
            this.b_Cancel.TabIndex = 56;
            this.b_Cancel.Text = "Прервать";
            this.b_Cancel.Visible = false;
            this.b_Cancel.Click += new System.EventHandler(this.b_Cancel_Click);
            // 
            // b_Start
            // 
            this.b_Start.Location = new System.Drawing.Point(255, 22);
            this.b_Start.Name = "b_Start";
            this.b_Start.Size = new System.Drawing.Size(197, 25);
            this.b_Start.TabIndex = 55;
            this.b_Start.Text = "Старт";
            this.b_Start.Click += new System.EventHandler(this.b_Start_Click);
            // 
            // TestTimer
            // 
            this.TestTimer.Tick += new System.EventHandler(this.TestTimer_Tick);
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add(this.G_OutPut);
            this.groupControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupControl1.Location = new System.Drawing.Point(0, 68);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(615, 270);
            this.groupControl1.TabIndex = 57;
            this.groupControl1.Text = "Результаты теста";
            // 
            // G_OutPut
            // 
            this.G_OutPut.AllowUserToAddRows = false;
            this.G_OutPut.AllowUserToDeleteRows = false;
            this.G_OutPut.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.G_OutPut.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.G_OutPut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.G_OutPut.Location = new System.Drawing.Point(2, 21);
            this.G_OutPut.Name = "G_OutPut";
            this.G_OutPut.ReadOnly = true;
            this.G_OutPut.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.G_OutPut.Size = new System.Drawing.Size(611, 247);
            this.G_OutPut.TabIndex = 0;
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Параметр";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Width = 400;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Значение";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.Width = 170;
            // 
            // Column3
            // 
            this.Column3.HeaderText = "Значение (ожидаемое)";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            this.Column3.Visible = false;
            // 
            // F_TestDev
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(615, 338);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.b_Cancel);
            this.Controls.Add(this.b_Start);
            this.Controls.Add(this.se_TestLen);
            this.Controls.Add(this.labelControl37);
            this.Name = "F_TestDev";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Тестирование";
            ((System.ComponentModel.ISupportInitialize)(this.se_TestLen.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.G_OutPut)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        public DevExpress.XtraEditors.SpinEdit se_TestLen;
        private DevExpress.XtraEditors.LabelControl labelControl37;
        private DevExpress.XtraEditors.SimpleButton b_Cancel;
        private DevExpress.XtraEditors.SimpleButton b_Start;
        private System.Windows.Forms.Timer TestTimer;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private System.Windows.Forms.DataGridView G_OutPut;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
    }
}
