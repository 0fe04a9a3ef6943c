// Stand-in for the bought Janus ExplorerBar control: only what MainForm calls. Each visible group
// shows its text and each visible item a flat button (icon or image, text) that raises ItemClick.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Janus.Windows.ExplorerBar
{
    public enum BorderStyle { None }
    public enum VisualStyle { Outlook2007 }

    public class VisualStyleAreas
    {
        public VisualStyle BackgroundStyle { get; set; }
    }

    public class ExplorerBarItem
    {
        public Icon Icon { get; set; }
        public Image Image { get; set; }
        public string Key { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ExplorerBarItemCollection : List<ExplorerBarItem>
    {
        public ExplorerBarItem this[string key] => this.First(item => item.Key == key);
    }

    public class ExplorerBarGroup
    {
        public bool Expandable { get; set; }
        public ExplorerBarItemCollection Items { get; } = new ExplorerBarItemCollection();
        public string Key { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(ExplorerBarItem item) { Item = item; }
        public ExplorerBarItem Item { get; }
    }

    public delegate void ItemEventHandler(object sender, ItemEventArgs e);

    public class ExplorerBar : FlowLayoutPanel, ISupportInitialize
    {
        public ExplorerBar()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoScroll = true;
        }

        public new BorderStyle BorderStyle { get; set; }
        public Color FlatBorderColor { get; set; }
        public List<ExplorerBarGroup> Groups { get; } = new List<ExplorerBarGroup>();
        public VisualStyleAreas VisualStyleAreas { get; } = new VisualStyleAreas();
        public event ItemEventHandler ItemClick;

        public void BeginInit() { }

        /// <summary>Builds the visible groups and items once they are all set.</summary>
        public void EndInit()
        {
            foreach (var group in Groups.Where(g => g.Visible))
            {
                Controls.Add(new Label { Text = group.Text, Font = new Font(Font, FontStyle.Bold), AutoSize = true, Margin = new Padding(6, 8, 3, 2) });
                foreach (var item in group.Items.Where(i => i.Visible))
                {
                    var button = new Button { Name = item.Key, Text = item.Text, FlatStyle = FlatStyle.Flat, Width = 190, Height = 22, Margin = new Padding(3, 1, 3, 1), TextAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText };
                    button.FlatAppearance.BorderSize = 0;
                    button.Image = item.Image ?? item.Icon?.ToBitmap();
                    button.Click += (sender, e) => ItemClick?.Invoke(this, new ItemEventArgs(item));
                    Controls.Add(button);
                }
            }
        }
    }
}
