using System.Drawing;
using System.Windows.Forms;

namespace PeerSpriteViewer
{
	/// <summary>
	/// Button that redraws its own caption after the system paint, shifted down and to the right.
	/// </summary>
	public class EllipsisButton : System.Windows.Forms.Button
	{
		// Catches the Windows WM_PAINT message, and repaints the
		// button with the text slightly offset (i.e. Move the text right,down)

		protected override void WndProc (ref Message m)
		{
			base.WndProc (ref m);  // Allow normal handling to occur

			// This drawing runs after base.WndProc, so the custom text lands on top of the
			// standard face.
			if (m.Msg == 15 || m.Msg == 133)  // WM_PAINT or WM_NCPAINT
			{
				// Load the object responsible for the on-screen drawing
				Graphics Draw = this.CreateGraphics();

				// Load the brushes that will paint the button and text
				SolidBrush BackBrush = new SolidBrush (BackColor);
				SolidBrush FontBrush;

				// The 2-pixel inset on the fill keeps the border painted by the base control.
				if (Enabled)    // Draw enabled button text
				{
					FontBrush = new SolidBrush (ForeColor);

					// Paint the button face over the existing text
					Draw.FillRectangle(BackBrush,ClientRectangle.Left + 2, 
						ClientRectangle.Top + 2, 
						ClientRectangle.Width - 4, 
						ClientRectangle.Height - 4);

					// Draw the button text offset
					Draw.DrawString(Text, Font, FontBrush, 1, 3);
				}
				
				// Draw disabled button text with a shadow like effect
				else
				{
					FontBrush = new SolidBrush (Color.FromKnownColor(KnownColor.ControlDark));
					SolidBrush FontBrush2 = new SolidBrush (Color.FromKnownColor(KnownColor.ControlLightLight));

					// Paint the button face over the existing text
					Draw.FillRectangle(BackBrush,ClientRectangle.Left + 2, 
						ClientRectangle.Top + 2, 
						ClientRectangle.Width - 4, 
						ClientRectangle.Height - 4);

					Draw.DrawString(Text, Font, FontBrush, 1, 3);
					// A light copy one pixel lower and to the right of the dark one gives the
					// shadowed disabled look.
					Draw.DrawString(Text, Font, FontBrush2, 2, 4);
					FontBrush2.Dispose();
				}
				FontBrush.Dispose();
				BackBrush.Dispose();
				Draw.Dispose();
			}
		}
	}
}
