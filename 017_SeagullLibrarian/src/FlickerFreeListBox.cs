using System;
using System.Drawing;
using System.Windows.Forms;


namespace Seagull.Librarian
{
    /// <summary>
    /// This eliminates the black-flickering background to scrolling items in a ListBox only if you
    /// set both the ControlStyle.UserPaint and ControlStyle.DoubleBuffer attributes to true.
    /// </summary>
    internal class FlickerFreeListBox : ListBox
    {
        public FlickerFreeListBox()
        {
            // UserPaint routes all painting through OnPaint below. OptimizedDoubleBuffer draws
            // off-screen, so the erased background is never shown on its own.
            SetStyle( ControlStyles.UserPaint |
                       ControlStyles.ResizeRedraw |
                       ControlStyles.OptimizedDoubleBuffer,
                       true );
            // OwnerDrawFixed gives every row the same height and makes OnDrawItem responsible for
            // drawing each row.
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // set the correct colors of the item within the listbox
            // and that it draws the item onto the listbox's Graphics context...
            if (Items.Count > 0)
            {
                // DrawBackground uses the state passed in, so selected rows get the highlight
                // background.
                e.DrawBackground();
                e.Graphics.DrawString( Items[e.Index].ToString(),
                                            e.Font,
                                            new SolidBrush( ForeColor ),
                                            new PointF( e.Bounds.X, e.Bounds.Y ) );
            }
            base.OnDrawItem( e );
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // this class only works if this Region object is declared
            // this is the area that needs to be repainted, we don't touch
            // the items that don't need to be repainted...
            Region itemsRegion = new Region( e.ClipRectangle );

            // we need to fill in the gray as this is the back of the control
            e.Graphics.FillRegion( new SolidBrush( BackColor ), itemsRegion );
            // iterate through the list and draw each one if
            // they fall under the update Region...
            if (Items.Count > 0)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    Rectangle itemRect = GetItemRectangle( i );
                    // Only rows that overlap the invalidated area are redrawn. Rows outside it
                    // keep their current pixels.
                    if (e.ClipRectangle.IntersectsWith( itemRect ) == true)
                    {
                        // The row's selection state is worked out here because OnDrawItem is
                        // called directly rather than by the ListBox.
                        if (IsIndexSelected( i ) == true)
                        {
                            OnDrawItem( new DrawItemEventArgs( e.Graphics,
                                                         Font, itemRect, i,
                                                         DrawItemState.Selected, ForeColor,
                                                         BackColor ) );
                        }
                        else
                        {
                            OnDrawItem( new DrawItemEventArgs( e.Graphics,
                                                         Font, itemRect, i,
                                                         DrawItemState.Default, ForeColor,
                                                         BackColor ) );
                        }
                        itemsRegion.Complement( itemRect );
                    }
                }
            }
            base.OnPaint( e );
        }
        public bool IsIndexSelected(int index)
        {
            // With SelectionMode.None, and any other mode not listed, no index counts as selected.
            switch (SelectionMode)
            {
                case System.Windows.Forms.SelectionMode.One:
                    return this.SelectedIndex == index;
                case System.Windows.Forms.SelectionMode.MultiSimple:
                case System.Windows.Forms.SelectionMode.MultiExtended:
                    return this.SelectedIndices.Contains( index );
            }
            return false;
        }
    }
}
