/*
 * A label that does not flicker when its text changes: it paints through a double buffer, and
 * setting the text it already shows does not repaint it.
 */
using System.Windows.Forms;

public class StableLabel : Label {
    public StableLabel() { DoubleBuffered = true; }
    public override string Text { get => base.Text; set { if (base.Text != value) base.Text = value; } }
}
