/*
 * Shows a borderless black panel sized to the screen and draws touch feedback directly onto it
 * through one Graphics object that the constructor creates and that Dispose releases. Callers pass
 * touch points to drawCross, which scales them from a 0 to 32767 range into panel pixels.
 * clearScreen wipes the panel and, when GridMode is on, paints a checkerboard. Esc, or the Cancel
 * button, either closes the form or raises EventCatchEsc. F1 and F2 toggle public flags that other
 * code can read.
 */
namespace BriteFen;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class FullScreen : Form
{
	Button button_reset;

	Button button_escape;

	IContainer components;

	public Panel TrackedTouches;

	public Graphics trackedTouchesGfx;

	public bool m_CloseOnEsc;

	bool m_GridMode;

	public int touchPanelHeight;

	public int touchPanelWidth;

	public bool m_PressEsc;

	public bool m_PressF1;

	public bool m_PressF2;

	public string[,] m_MsgXY;

	public int[,] m_MsgPosX1;

	public int[,] m_MsgPosX2;

	public int[,] m_MsgPosY1;

	public int[,] m_MsgPosY2;

	public FullScreen(int screen_W, int screen_H, bool p_CancelVisible, bool PaintLines, int PaintThickness)
	{
		InitializeComponent();
		this.Width = screen_W;
		this.Height = screen_H;
		this.TrackedTouches.Width = screen_W;
		this.TrackedTouches.Height = screen_H;
		// CreateGraphics draws straight onto the panel's current surface, so whatever is drawn
		// here is not kept by the panel's own painting.
		this.trackedTouchesGfx = TrackedTouches.CreateGraphics();
		// Nearest-neighbour interpolation keeps the stretched grid bitmap in DrawGrid as sharp
		// blocks instead of blurred gradients.
		this.trackedTouchesGfx.InterpolationMode = InterpolationMode.NearestNeighbor;
		this.trackedTouchesGfx.PixelOffsetMode = PixelOffsetMode.Half;
		this.trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;

		// At Top -50 the button lies outside the panel and cannot be seen, but it is still the
		// form's CancelButton, so the Esc key still clicks it.
		button_escape.Top = -50;
		m_CloseOnEsc = true;
		// A visible Cancel button switches Esc from closing the form to raising EventCatchEsc; see
		// button_escape_Click.
		if (p_CancelVisible)
		{
			button_escape.Top = 0;
			m_CloseOnEsc = false;
		}
		m_GridMode = false;
		// These are the grid's cells across and down for DrawGrid, which turns a 48 by 96 bitmap
		// into that many checkerboard cells.
		touchPanelWidth = 48;
		touchPanelHeight = 96;
		m_PressF1 = false;
		m_PressF2 = false;
		m_MsgXY = new string[96, 54];
		m_MsgPosX1 = new int[96, 54];
		m_MsgPosX2 = new int[96, 54];
		m_MsgPosY1 = new int[96, 54];
		m_MsgPosY2 = new int[96, 54];
	}

	public FullScreen(int screen_W, int screen_H, bool PaintLines, int PaintThickness)
	{
		InitializeComponent();
		this.Width = screen_W;
		this.Height = screen_H;
		this.TrackedTouches.Width = screen_W;
		this.TrackedTouches.Height = screen_H;
		this.trackedTouchesGfx = TrackedTouches.CreateGraphics();
		this.trackedTouchesGfx.InterpolationMode = InterpolationMode.NearestNeighbor;
		this.trackedTouchesGfx.PixelOffsetMode = PixelOffsetMode.Half;
		this.trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;

		m_CloseOnEsc = true;
		button_escape.Top = -50;
		m_GridMode = false;
		touchPanelWidth = 48;
		touchPanelHeight = 96;
		m_PressF1 = false;
		m_PressF2 = false;
		m_MsgXY = new string[96, 54];
		m_MsgPosX1 = new int[96, 54];
		m_MsgPosX2 = new int[96, 54];
		m_MsgPosY1 = new int[96, 54];
		m_MsgPosY2 = new int[96, 54];
	}

    public event EventHandler EventCatchEsc;

	public FullScreen(int screen_W, int screen_H)
	{
		InitializeComponent();
		this.Width = screen_W;
		this.Height = screen_H;
		this.TrackedTouches.Width = screen_W;
		this.TrackedTouches.Height = screen_H;
		this.trackedTouchesGfx = this.TrackedTouches.CreateGraphics();

		// Unlike the overloads that take PaintLines, this one turns anti-aliasing off.
		trackedTouchesGfx.SmoothingMode = SmoothingMode.None;
		this.trackedTouchesGfx.InterpolationMode = InterpolationMode.NearestNeighbor;
		this.trackedTouchesGfx.PixelOffsetMode = PixelOffsetMode.Half;
		m_CloseOnEsc = true;
		button_escape.Top = -50;
		m_GridMode = false;
		touchPanelWidth = 48;
		touchPanelHeight = 96;
		m_PressF1 = false;
		m_PressF2 = false;
		m_MsgXY = new string[96, 54];
		m_MsgPosX1 = new int[96, 54];
		m_MsgPosX2 = new int[96, 54];
		m_MsgPosY1 = new int[96, 54];
		m_MsgPosY2 = new int[96, 54];
	}

	public FullScreen(int screen_W, int screen_H, bool p_CancelVisible)
	{
		InitializeComponent();
		this.Width = screen_W;
		this.Height = screen_H;
		this.TrackedTouches.Width = screen_W;
		this.TrackedTouches.Height = screen_H;
		this.trackedTouchesGfx = TrackedTouches.CreateGraphics();
		trackedTouchesGfx.SmoothingMode = SmoothingMode.None;
		trackedTouchesGfx.InterpolationMode = InterpolationMode.NearestNeighbor;
		trackedTouchesGfx.PixelOffsetMode = PixelOffsetMode.Half;
		// Centres the button horizontally: for a width of 1920, Left = 960 - 37 = 923.
		button_escape.Left = Convert.ToInt16(this.Width / 2 - button_escape.Width / 2);
		button_escape.Top = -50;
		m_CloseOnEsc = true;
		if (p_CancelVisible)
		{
			button_escape.Top = 0;
			m_CloseOnEsc = false;
		}
		m_GridMode = false;
		touchPanelWidth = 48;
		touchPanelHeight = 96;
		m_PressF1 = false;
		m_PressF2 = false;
		m_MsgXY = new string[96, 54];
		m_MsgPosX1 = new int[96, 54];
		m_MsgPosX2 = new int[96, 54];
		m_MsgPosY1 = new int[96, 54];
		m_MsgPosY2 = new int[96, 54];
	}

	/// <summary>
	/// Only affects later calls to clearScreen; setting it does not redraw anything.
	/// </summary>
	public bool GridMode
	{
		get
		{
			return m_GridMode;
		}
		set
		{
			m_GridMode = value;
		}
	}

	public void InitializeComponent()
	{
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FullScreen));
		this.button_reset = new Button();
		this.button_escape = new Button();
		this.TrackedTouches = new Panel();
		this.TrackedTouches.SuspendLayout();
		this.SuspendLayout();
		this.button_reset.Location = new Point(3, -38);
		this.button_reset.Name = "button_reset";
		this.button_reset.Size = new Size(65, 23);
		this.button_reset.TabIndex = 0;
		this.button_reset.Text = "reset";
		this.button_reset.UseVisualStyleBackColor = true;
		this.button_reset.Click += new EventHandler(this.button_reset_Click);
		this.button_escape.DialogResult = DialogResult.Cancel;
		this.button_escape.Location = new Point(396, 0);
		this.button_escape.Name = "button_escape";
		this.button_escape.Size = new Size(75, 23);
		this.button_escape.TabIndex = 1;
		this.button_escape.Text = "Cancel";
		this.button_escape.UseVisualStyleBackColor = true;
		this.button_escape.Click += new EventHandler(this.button_escape_Click);
		this.TrackedTouches.BackColor = Color.Black;
		this.TrackedTouches.BackgroundImageLayout = ImageLayout.None;
		this.TrackedTouches.Controls.Add(this.button_reset);
		this.TrackedTouches.Controls.Add(this.button_escape);
		this.TrackedTouches.Location = new Point(0, 0);
		this.TrackedTouches.Name = "TrackedTouches";
		this.TrackedTouches.Size = new Size(896, 504);
		this.TrackedTouches.TabIndex = 51;
		this.AcceptButton = this.button_reset;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.CancelButton = this.button_escape;
		this.ClientSize = new Size(906, 519);
		base.Controls.Add(this.TrackedTouches);
		this.FormBorderStyle = FormBorderStyle.None;
		this.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
		this.KeyPreview = true;
		base.Name = "FullScreen";
		this.Text = "FullScreen";
		base.KeyDown += new KeyEventHandler(this.FullScreen_KeyDown);
		this.TrackedTouches.ResumeLayout(false);
		base.ResumeLayout(false);
	}

	private void button_reset_Click(object sender, EventArgs e)
	{
		clearScreen();
	}

	private void button_escape_Click(object sender, EventArgs e)
	{
		// When true, sets m_PressEsc so polling code can see the close, then releases the Graphics
		// before closing.
		if (m_CloseOnEsc)
		{
			m_PressEsc = true;
			this.trackedTouchesGfx?.Dispose();
			Close();
		}
		else
		{
			EventCatchEsc?.Invoke(this, EventArgs.Empty);
		}
	}

	public void drawCross(Point p_Cross)
	{
		int num = 40;
		Pen pen = null;
		Brush brush = null;
		Font font = null;
		pen = new Pen(Brushes.White);
		pen.Width = 1f;
		Point point = default(Point);
		Point point2 = default(Point);
		Rectangle rectangle = default(Rectangle);
		Point point3 = default(Point);
		// The x range 0..32767 maps to the panel width. For X = 16383 and width 1920, the centre
		// is 31455360 / 32767 = 959, so the horizontal line runs from 929 to 989.
		point3.X = p_Cross.X * this.TrackedTouches.Width / 32767 - (num / 2 + 10);
		// Convert.ToUInt16 throws OverflowException for values below 0 or above 65535. The
		// converted points therefore need the cross near enough to the centre that no end falls
		// below zero.
		point3.Y = (int)Convert.ToUInt16(p_Cross.Y * this.TrackedTouches.Height / 32767);
		point.X = (int)Convert.ToUInt16(p_Cross.X * this.TrackedTouches.Width / 32767 + (num / 2 + 10));
		point.Y = (int)Convert.ToUInt16(p_Cross.Y * this.TrackedTouches.Height / 32767);
		point2.X = (int)Convert.ToUInt16(p_Cross.X * this.TrackedTouches.Width / 32767);
		point2.Y = p_Cross.Y * this.TrackedTouches.Height / 32767 - (num / 2 + 10);
		Point point4 = default(Point);
		point4.X = (int)Convert.ToUInt16(p_Cross.X * this.TrackedTouches.Width / 32767);
		point4.Y = (int)Convert.ToUInt16(p_Cross.Y * this.TrackedTouches.Height / 32767 + (num / 2 + 10));
		this.trackedTouchesGfx.DrawLine(pen, point2, point4);
		this.trackedTouchesGfx.DrawLine(pen, point3, point);
		// point3.X + 10 and point2.Y + 10 are the centre minus 20, so the 40 by 40 ellipse is
		// centred on the touch point.
		rectangle = new Rectangle(point3.X + 10, point2.Y + 10, num, num);
		Rectangle rect = rectangle;
		this.trackedTouchesGfx.DrawEllipse(pen, rect);
		font = new Font("Arial", 10f);
		brush = new SolidBrush(Color.White);
		// Prints the scaled pixel coordinates to the lower right of the cross.
		this.trackedTouchesGfx.DrawString(string.Concat(new string[]
		{
			"(",
			point2.X.ToString(),
			", ",
			point3.Y.ToString(),
			")"
		}), font, brush, Convert.ToSingle(point.X), Convert.ToSingle(point4.Y));
		pen.Dispose();
		font.Dispose();
		brush.Dispose();
	}

	public void clearScreen()
	{
		trackedTouchesGfx.Flush();
		// Clears the whole panel. The grid is then redrawn on top when GridMode is on.
		trackedTouchesGfx.Clear(Color.Empty);
		if (m_GridMode)
		{
			DrawGrid();
		}
	}

	private void DrawGrid()
	{
		// Bitmap rejects a zero size, so a zero width or height becomes 1.
		int rows = (this.touchPanelHeight == 0) ? 1 : this.touchPanelHeight;
		int columns = (this.touchPanelWidth == 0) ? 1 : this.touchPanelWidth;
		Bitmap bitmap = new Bitmap(columns, rows);
		for (int row = 0; row < rows; row++)
		{
			for (int column = 0; column < columns; column++)
			{
				// Equals 1 exactly when row and column have the same parity. Those cells get the
				// darker grey (40), and the others get 100, giving a checkerboard.
				if (row % 2 * (column % 2) + (row + 1) % 2 * ((column + 1) % 2) == 1)
				{
					bitmap.SetPixel(column, row, Color.FromArgb(255, 40, 40, 40));
				}
                else
				{
					bitmap.SetPixel(column, row, Color.FromArgb(255, 100, 100, 100));
				}
			}
		}
		this.trackedTouchesGfx.SmoothingMode = SmoothingMode.None;
		// Stretches the small bitmap over the whole form. With 48 columns on a 1920-wide form,
		// each cell is 40 pixels wide.
		this.trackedTouchesGfx.DrawImage(bitmap, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
		bitmap.Dispose();
	}

	private void FullScreen_KeyDown(object sender, KeyEventArgs e)
	{
		// KeyPreview lets the form see F1 and F2 even when a button has focus. Each press flips
		// the flag.
		if (e.KeyCode == Keys.F1)
		{
			this.m_PressF1 = !this.m_PressF1;
		}
		else if (e.KeyCode == Keys.F2)
		{
			this.m_PressF2 = !this.m_PressF2;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				if (components != null)
				{
					components.Dispose();
				}
				// Releases the Graphics created in the constructor along with the form.
				this.trackedTouchesGfx?.Dispose();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
