namespace Common.view
{
    partial class FieldsTab
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.configureSplitContainer = new System.Windows.Forms.SplitContainer();
            this.actionPAnel = new System.Windows.Forms.Panel();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.exportButton = new System.Windows.Forms.Button();
            this.importButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.revertButton = new System.Windows.Forms.Button();
            this.modbusUserFields = new Common.view.DoubleBufferTableLayout();
            ((System.ComponentModel.ISupportInitialize)(this.configureSplitContainer)).BeginInit();
            this.configureSplitContainer.Panel1.SuspendLayout();
            this.configureSplitContainer.Panel2.SuspendLayout();
            this.configureSplitContainer.SuspendLayout();
            this.actionPAnel.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.SuspendLayout();
            // 
            // configureSplitContainer
            // 
            this.configureSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.configureSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.configureSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.configureSplitContainer.Name = "configureSplitContainer";
            this.configureSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // configureSplitContainer.Panel1
            // 
            this.configureSplitContainer.Panel1.Controls.Add(this.actionPAnel);
            // 
            // configureSplitContainer.Panel2
            // 
            this.configureSplitContainer.Panel2.Controls.Add(this.modbusUserFields);
            this.configureSplitContainer.Size = new System.Drawing.Size(1013, 667);
            this.configureSplitContainer.SplitterDistance = 60;
            this.configureSplitContainer.TabIndex = 17;
            // 
            // actionPAnel
            // 
            this.actionPAnel.Controls.Add(this.groupBox8);
            this.actionPAnel.Controls.Add(this.saveButton);
            this.actionPAnel.Controls.Add(this.revertButton);
            this.actionPAnel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.actionPAnel.Location = new System.Drawing.Point(0, 0);
            this.actionPAnel.Name = "actionPAnel";
            this.actionPAnel.Size = new System.Drawing.Size(1013, 60);
            this.actionPAnel.TabIndex = 0;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.exportButton);
            this.groupBox8.Controls.Add(this.importButton);
            this.groupBox8.Location = new System.Drawing.Point(3, 3);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(95, 56);
            this.groupBox8.TabIndex = 21;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Export / Import";
            // 
            // exportButton
            // 
            this.exportButton.BackgroundImage = global::Common.Properties.Resources.export;
            this.exportButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.exportButton.Location = new System.Drawing.Point(5, 13);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size(40, 40);
            this.exportButton.TabIndex = 19;
            this.exportButton.UseVisualStyleBackColor = true;
            this.exportButton.Click += new System.EventHandler(this.exportParameters);
            // 
            // importButton
            // 
            this.importButton.BackgroundImage = global::Common.Properties.Resources.import;
            this.importButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.importButton.Location = new System.Drawing.Point(50, 13);
            this.importButton.Name = "importButton";
            this.importButton.Size = new System.Drawing.Size(40, 40);
            this.importButton.TabIndex = 20;
            this.importButton.UseVisualStyleBackColor = true;
            this.importButton.Click += new System.EventHandler(this.importButtonClick);
            // 
            // saveButton
            // 
            this.saveButton.BackgroundImage = global::Common.Properties.Resources.save;
            this.saveButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.saveButton.Location = new System.Drawing.Point(148, 16);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(40, 40);
            this.saveButton.TabIndex = 13;
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // revertButton
            // 
            this.revertButton.BackgroundImage = global::Common.Properties.Resources.reversed_rotating_arrow;
            this.revertButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.revertButton.Location = new System.Drawing.Point(104, 16);
            this.revertButton.Name = "revertButton";
            this.revertButton.Size = new System.Drawing.Size(40, 40);
            this.revertButton.TabIndex = 14;
            this.revertButton.UseVisualStyleBackColor = true;
            this.revertButton.Click += new System.EventHandler(this.revertButtonClick);
            // 
            // modbusUserFields
            // 
            this.modbusUserFields.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.modbusUserFields.AutoScroll = true;
            this.modbusUserFields.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.modbusUserFields.ColumnCount = 2;
            this.modbusUserFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 29.60725F));
            this.modbusUserFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70.39275F));
            this.modbusUserFields.Location = new System.Drawing.Point(0, 0);
            this.modbusUserFields.Name = "modbusUserFields";
            this.modbusUserFields.RowCount = 1;
            this.modbusUserFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.modbusUserFields.Size = new System.Drawing.Size(1013, 603);
            this.modbusUserFields.TabIndex = 15;
            this.modbusUserFields.CellPaint += new System.Windows.Forms.TableLayoutCellPaintEventHandler(this.modbusUserFields_CellPaint);
            // 
            // FieldsTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.configureSplitContainer);
            this.Name = "FieldsTab";
            this.Size = new System.Drawing.Size(1013, 667);
            this.configureSplitContainer.Panel1.ResumeLayout(false);
            this.configureSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.configureSplitContainer)).EndInit();
            this.configureSplitContainer.ResumeLayout(false);
            this.actionPAnel.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer configureSplitContainer;
        private System.Windows.Forms.Panel actionPAnel;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Button exportButton;
        private System.Windows.Forms.Button importButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button revertButton;
        private System.Windows.Forms.TableLayoutPanel modbusUserFields;
    }
}
