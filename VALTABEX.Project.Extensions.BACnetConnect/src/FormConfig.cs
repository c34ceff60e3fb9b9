using System;
using System.Windows.Forms;

namespace VALTABEX.Project.Extensions.BACnetConnect
{
    /// <summary>
    /// Shows the settings of the controller for editing; "Save" writes them to the .config file.
    /// They take effect at the next start.
    /// </summary>
    public class FormConfig : Form
    {
        public FormConfig(Controller controller)
        {
            Text = "BACnet2B-CON";
            Width = 480;
            Height = 640;
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = controller.Settings };
            var save = new Button { Text = "Save", Dock = DockStyle.Bottom };
            save.Click += (sender, e) =>
            {
                if (controller.Settings.SaveToFile())
                {
                    Close();
                }
            };
            Controls.Add(grid);
            Controls.Add(save);
        }
    }
}
