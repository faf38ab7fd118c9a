using System.ComponentModel;
using System.Windows.Forms;

namespace DayNightMode
{
    public partial class NotifyIconWrapper
    {
        //★Declare variables from NotifyIcons
        private IContainer components;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem_Exit;

        //★Create instance
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconWrapper));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Day/Night:Day Mode";
            this.notifyIcon1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDown);
            this.notifyIcon1.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { 
            this.toolStripMenuItem_Exit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(113, 48);
            // 
            // toolStripMenuItem_Exit
            // 
            this.toolStripMenuItem_Exit.Name = "toolStripMenuItem_Exit";
            this.toolStripMenuItem_Exit.Size = new System.Drawing.Size(112, 22);
            this.toolStripMenuItem_Exit.Text = DayNightMode.Properties.Resources.Exit;
            this.contextMenuStrip1.ResumeLayout(false);
        }

        private void notifyIcon1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            notifyIcon1.MouseDown -= notifyIcon1_MouseDown;
            if (e.Button == MouseButtons.Left)
            {
                if (!StaticDefine.DispWindow)
                {
                    StaticDefine.Win = new MainWindow(this);
                    StaticDefine.Win.Topmost = true;
                    StaticDefine.Win.Show();
                    StaticDefine.Win.Top = 0;
                    StaticDefine.Win.Topmost = false;
                    StaticDefine.DispWindow = true;
                }
                else
                {
                    StaticDefine.Win.Close();
                    StaticDefine.DispWindow = false;
                }
            }
            notifyIcon1.MouseDown += notifyIcon1_MouseDown;
        }
    }
}
