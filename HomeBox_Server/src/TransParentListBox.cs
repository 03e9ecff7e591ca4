/*
 * Two ListBox subclasses that paint their own items. The selected item gets a solid blue fill with
 * white text, and every other item is drawn in ForeColor over whatever shows through the
 * transparent background. A change of selection invalidates the control, so OnPaint redraws the
 * highlight. The two classes differ only in horizontal alignment: TransParentListBox2 centers text
 * both ways, while TransParentListBox centers only vertically.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace HomeBox_Server
{
    public class TransParentListBox2 : System.Windows.Forms.ListBox
    {
        public TransParentListBox2()
        {
            // UserPaint makes the control route drawing through OnPaint below, replacing the
            // default item drawing. SupportsTransparentBackColor allows BackColor to be set to a
            // transparent color.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Forces a full repaint so the previously selected item loses its blue fill; otherwise
            // the old highlight could remain on screen.
            this.Invalidate();
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Captured once so the loop can skip the selected item, which is already drawn in
            // white. When nothing is selected this is -1, no index matches, and every item is
            // drawn plainly.
            int index = SelectedIndex;
            //draw selected text
            if (this.SelectedItem != null)
            {
                Rectangle rtg = GetItemRectangle(SelectedIndex);
                // Opaque blue (alpha 255) used as the selection background.
                Color c = Color.FromArgb(255, 49, 143, 211);
                SolidBrush b = new SolidBrush(c);
                e.Graphics.FillRectangle(b, rtg);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString(this.GetItemText(Items[this.SelectedIndex]),
                    this.Font, Brushes.White, GetItemRectangle(SelectedIndex), format);
                b.Dispose();
                format.Dispose();
            }

            //draw unselected text
            for (int j = 0; j < Items.Count; ++j)
            {
                if (j != index)
                {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                    SolidBrush fore = new SolidBrush(ForeColor);
                    e.Graphics.DrawString(this.GetItemText(Items[j]),
                        Font, fore, GetItemRectangle(j), format);
                    fore.Dispose();
                    format.Dispose();
                }
            }

            base.OnPaint(e);
        }
    }

    public class TransParentListBox : System.Windows.Forms.ListBox
    {
        public TransParentListBox()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            this.Invalidate();
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int index = SelectedIndex;
            //draw selected text
            if (this.SelectedItem != null)
            {
                Rectangle rtg = GetItemRectangle(SelectedIndex);
                Color c = Color.FromArgb(255, 49, 143, 211);
                SolidBrush b = new SolidBrush(c);
                e.Graphics.FillRectangle(b, rtg);
                StringFormat format = new StringFormat();
                // Only vertical centering is set, so text stays at the default near (left)
                // horizontal alignment, unlike TransParentListBox2.
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString(this.GetItemText(Items[this.SelectedIndex]),
                    this.Font, Brushes.White, GetItemRectangle(SelectedIndex), format);
                b.Dispose();
                format.Dispose();
            }

            //draw unselected text
            for (int j = 0; j < Items.Count; ++j)
            {
                if (j != index)
                {
                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    SolidBrush fore = new SolidBrush(ForeColor);
                    e.Graphics.DrawString(this.GetItemText(Items[j]),
                        Font, fore, GetItemRectangle(j), format);
                    fore.Dispose();
                    format.Dispose();
                }
            }

            base.OnPaint(e);
        }
    }
}
