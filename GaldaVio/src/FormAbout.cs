/*
 * Fixed About dialog showing the logo, product name and version; OK, also bound to Enter, closes
 * it returning DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Properties;

namespace GaldaVio {
	public class FormAbout : Form {
		private PictureBox PictureLogo;
		private Label LabelProduct;
		private Button ButtonOk;

		public FormAbout() {
			InitializeComponent();
			LabelProduct.Text = String.Format("{0}\nVersion {1}", Application.ProductName, Application.ProductVersion);
		}

		private void InitializeComponent() {
			this.PictureLogo = new PictureBox();
			this.LabelProduct = new Label();
			this.ButtonOk = new Button();
			// 
			// PictureLogo
			// 
			this.PictureLogo.Image = Resources.TrayToolLogo;
			this.PictureLogo.Location = new Point(12, 12);
			this.PictureLogo.Name = "PictureLogo";
			this.PictureLogo.Size = new Size(64, 64);
			// 
			// LabelProduct
			// 
			this.LabelProduct.Location = new Point(88, 12);
			this.LabelProduct.Name = "LabelProduct";
			this.LabelProduct.Size = new Size(200, 64);
			// 
			// ButtonOk
			// 
			this.ButtonOk.DialogResult = DialogResult.OK;
			this.ButtonOk.Location = new Point(185, 88);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new Size(103, 28);
			this.ButtonOk.Text = "&OK";
			// 
			// FormAbout
			// 
			this.AcceptButton = this.ButtonOk;
			this.ClientSize = new Size(300, 128);
			this.Controls.Add(this.PictureLogo);
			this.Controls.Add(this.LabelProduct);
			this.Controls.Add(this.ButtonOk);
			this.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Info";
		}
	}
}
