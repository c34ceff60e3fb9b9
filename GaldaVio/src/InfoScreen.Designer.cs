using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio {
	partial class InfoScreen {
		private IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.LabelMessage = new System.Windows.Forms.Label();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelMessage
			// 
			this.LabelMessage.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LabelMessage.Location = new System.Drawing.Point(15, 17);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(288, 405);
			this.LabelMessage.TabIndex = 0;
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Location = new System.Drawing.Point(200, 437);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(103, 28);
			this.ButtonCancel.TabIndex = 1;
			this.ButtonCancel.Text = "&Abbrechen";
			this.ButtonCancel.UseVisualStyleBackColor = true;
			this.ButtonCancel.Visible = false;
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// InfoScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.ButtonCancel);
			this.Controls.Add(this.LabelMessage);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "InfoScreen";
			this.Size = new System.Drawing.Size(320, 480);
			this.ResumeLayout(false);
		}

		#endregion

		private Button ButtonCancel;
		private Label LabelMessage;
	}
}
