/*
 * Runs a full-screen Mu Torere board game for two sides. Each side is either a person tapping
 * pieces or a computer player at one of three search depths, and the settings are kept in a
 * five-line text file beside the program. The first paint shows a splash image and an intro sound,
 * loads the setup bitmaps and starts a game; later paints redraw the current page (game, rules or
 * setup) into the off-screen bitmap screenoff and copy it to the window. On the game page, a tap
 * either picks a menu item on the ring above the board or moves a person's piece by pmove's rule.
 * For the computer's turn, a 200 ms timer starts a worker thread whose negamax search works on a
 * copy of the board and passes the chosen move back to the form's thread through cpumove. The
 * flags paused, status and cpumoving together decide when the computer may move and when a menu
 * tap may change the page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Drawing.Imaging;
using System.IO;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;

namespace Mutorere
{
	public partial class Mutorere: System.Windows.Forms.Form
	{
		/// <summary>
		/// Name of the settings file, joined to INIPath when reading and writing.
		/// </summary>
		private string inifile = "mutorere.ini";

		private enum Flags	// PlaySound Flags
		{
			SND_SYNC = 0x0000,	// play synchronously (default)
			SND_ASYNC = 0x0001,	// play asynchronously
			SND_NODEFAULT = 0x0002,	// don't use default sound
			SND_MEMORY = 0x0004,	// lpszSoundName points to a memory file
			SND_LOOP = 0x0008,	// loop the sound until next sndPlaySound
			SND_NOSTOP = 0x0010,	// don't stop any currently playing sound
			SND_NOWAIT = 0x00002000,	// don't wait if the driver is busy
			SND_ALIAS = 0x00010000,	// name is a registry alias
			SND_ALIAS_ID = 0x00110000,	// alias is a predefined id
			SND_FILENAME = 0x00020000,	// name is file name
			SND_RESOURCE = 0x00040004,	// name is resource name or atom
		}

		private string MessageBoxCaption = "Mutorere";

		/// <summary>
		/// Client size, set by resize; the game page measures tap distances and menu angles from
		/// the centre of this area.
		/// </summary>
		private int ScreenWidth = -1;
		private int ScreenHeight = -1;

		private String INIPath;

		private bool sound = true;

		/// <summary>
		/// Top-left corner of the 240 px playing field, centred in the client area by resize; every
		/// field image and setup box is placed relative to it.
		/// </summary>
		private int fieldleft = -1;
		private int fieldtop = -1;
		private int formleft = 0;
		private int formtop = 0;
		private int formwidth = -1;
		private int formheight = -1;

		/// <summary>
		/// Set once the splash screen and bitmaps have been shown and loaded; until then OnPaint
		/// runs the start-up sequence instead of drawing a page.
		/// </summary>
		private bool loaded = false;
		/// <summary>
		/// Set while a menu page is open; it stops moveit from starting a computer search.
		/// </summary>
		private bool paused = false;
		/// <summary>
		/// True from the moment moveit starts a search thread until cpumove has played the move or
		/// the no-move message has been shown; it keeps searches from overlapping, and the menu
		/// handlers wait on it.
		/// </summary>
		private bool cpumoving = false;

		/// <summary>
		/// Side to move, 1 or 2; domove flips it after each move.
		/// </summary>
		private int Player;

		/// <summary>
		/// Each side is "H" for a person or "C" for the computer; levels are 0, 1 or 2 and become
		/// search depths 0, 4 or 8 in cpusearch.
		/// </summary>
		private string player1;
		private string player2;
		private int player1level;
		private int player2level;

		/// <summary>
		/// Nine points, index 0 the centre and 1..8 the ring; 0 is empty, 1 and 2 are the two
		/// sides. initgame places eight pieces, and a move only shifts a piece into the empty
		/// point, so exactly one point is empty at any time.
		/// </summary>
		private int[] Board;
		/// <summary>
		/// Screen centre of each board point as [index, 0]=x and [index, 1]=y, filled by resize.
		/// </summary>
		private int[,] pieces;

		private Random randomnumber = new Random();
		/// <summary>
		/// Current page: "game", "rules" or "setup"; drawscreen and OnMouseDown branch on it.
		/// </summary>
		private string page = "game";

		/// <summary>
		/// "play" while moves are allowed, "done" once the side to move has no legal move.
		/// </summary>
		private string status = "";

		/// <summary>
		/// Working copies edited on the setup page; they replace the live settings only when Play
		/// is tapped, and Cancel discards them.
		/// </summary>
		private string setup_player1;
		private string setup_player2;
		private int setup_player1level;
		private int setup_player2level;
		private bool setup_sound;

		private Rectangle box_ball1;
		private Rectangle box_ball2;

		private Bitmap bmp_cpu;
		private Bitmap bmp_human;
		private Bitmap bmp_easy;
		private Bitmap bmp_medium;
		private Bitmap bmp_hard;
		private Bitmap bmp_play;
		private Bitmap bmp_cancel;
		private Bitmap bmp_soundon;
		private Bitmap bmp_soundoff;

		/// <summary>
		/// Hit boxes on the setup page. Each choice bitmap holds two states side by side, one box
		/// width apart: the left half is drawn for the selected state and the right half for the
		/// unselected one.
		/// </summary>
		private Rectangle box_cpu1;
		private Rectangle box_cpu2;
		private Rectangle box_human1;
		private Rectangle box_human2;
		private Rectangle box_easy1;
		private Rectangle box_easy2;
		private Rectangle box_medium1;
		private Rectangle box_medium2;
		private Rectangle box_hard1;
		private Rectangle box_hard2;
		private Rectangle box_play;
		private Rectangle box_cancel;
		private Rectangle box_sound;

		private ImageAttributes imageAttributes = new ImageAttributes();
		/// <summary>
		/// Off-screen buffer that each page is drawn into before being copied to the window in one
		/// call; resize replaces it whenever the client size changes.
		/// </summary>
		private static Bitmap screenoff;

		private System.Windows.Forms.Timer timer;

		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Move click in WAV form, read once from the embedded resources and played from memory by
		/// domove.
		/// </summary>
		private byte[] move_sound;

		//
		// Constructor
		//
		public Mutorere()
		{
			// The timer and menu must exist before ReadSetup and any paint.
			InitializeComponent();
			// CodeBase cut after its last backslash gives the program's folder with the trailing
			// separator. If there is no backslash, LastIndexOf returns -1, the prefix is empty and
			// the settings file is taken relative to the current folder.
			INIPath = Assembly.GetExecutingAssembly().GetName().CodeBase;
			INIPath = INIPath.Substring(0, INIPath.LastIndexOf("\\")+1);

			// Resources are named after the assembly, so each lookup adds the assembly name as a
			// prefix to the file name.
			Stream get_sound = Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name+".move.wav");
			move_sound = new byte[get_sound.Length];
			get_sound.Read(move_sound, 0, (int) get_sound.Length);
			// Played asynchronously from memory on every move, so it is pinned for good.
			GCHandle.Alloc(move_sound, GCHandleType.Pinned);

			// Loads player types, levels and sound before the first paint, because initgame uses
			// player1 to choose the starting layout.
			ReadSetup();

			// Pure red, used as both the low and high key, becomes transparent in every draw that
			// passes imageAttributes, so sprites show the board beneath them.
			imageAttributes.SetColorKey(System.Drawing.Color.FromArgb(255, 0, 0), System.Drawing.Color.FromArgb(255, 0, 0));
		}

		//
		// The main entry point for the application.
		//
		static void Main()
		{
			// If a window titled "Mu Torere" already exists, it is brought to the front and no new
			// instance is started.
			IntPtr hWnd = FindWindow(null, "Mu Torere");
			if (hWnd != IntPtr.Zero)
			{
				SetForegroundWindow(hWnd);
			}
			else
			{
				Application.Run(new Mutorere());
			}
		}

		//
		// FindWindow
		//
		[DllImport("coredll", EntryPoint="FindWindow")]
		private static extern IntPtr FindWindow(string className, string wndName);

		/// <summary>
		/// FindWindow with a null class name matches by title alone; these two calls let Main hand
		/// focus to a running copy.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="SetForegroundWindow")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the menu, a 200 ms timer that drives moveit, and the initial 240x268 client size.
		/// The timer starts disabled and is first enabled by initgame.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();

			this.timer = new System.Windows.Forms.Timer();
			this.timer.Interval = 200;
			this.timer.Tick += new EventHandler(moveit);

			this.ClientSize = new System.Drawing.Size(240,268);
			this.Menu = this.mainMenu1;
			this.Text = "Mu Torere";
			this.Resize += new EventHandler(onresize);
		}
		#endregion

		/// <summary>
		/// Every size change rebuilds the layout and the off-screen buffer.
		/// </summary>
		private void onresize(object sender, EventArgs e)
		{
			resize();
		}

		/// <summary>
		/// Lays every page out for the client size: the 240 px field centred, the nine points
		/// around its centre, and the setup page's boxes inside the field.
		/// </summary>
		private void resize()
		{
			ScreenWidth = this.ClientSize.Width;
			ScreenHeight = this.ClientSize.Height;
			formwidth = ScreenWidth;
			formheight = ScreenHeight;

			// Example: a 240x268 client gives fieldleft 0 and fieldtop 14, so the centre point
			// sits at (120,134) and point 1 at (120,54).
			fieldleft = ScreenWidth/2-120;
			fieldtop = ScreenHeight/2-120;

			if (screenoff != null) screenoff.Dispose();
			screenoff = new Bitmap(ScreenWidth, ScreenHeight);

			// Index 0 is the centre; 1..8 go clockwise from the top, 80 px out, inside the menu
			// ring.
			int[] dx = {0, 0,57,80,57,0,-57,-80,-57};
			int[] dy = {0, -80,-57,0,57,80,57,0,-57};
			pieces = new int[9,2];
			for (int i=0;i<9;i++)
			{
				pieces[i,0] = ScreenWidth/2+dx[i];
				pieces[i,1] = ScreenHeight/2+dy[i];
			}

			// Setup page: a row for each player, the sound button, Play and Cancel.
			box_ball1 = new Rectangle(fieldleft+10, fieldtop+20, 44, 44);
			box_cpu1 = new Rectangle(fieldleft+64, fieldtop+20, 80, 20);
			box_human1 = new Rectangle(fieldleft+150, fieldtop+20, 80, 20);
			box_easy1 = new Rectangle(fieldleft+64, fieldtop+44, 54, 20);
			box_medium1 = new Rectangle(fieldleft+120, fieldtop+44, 54, 20);
			box_hard1 = new Rectangle(fieldleft+176, fieldtop+44, 54, 20);

			box_ball2 = new Rectangle(fieldleft+10, fieldtop+90, 44, 44);
			box_cpu2 = new Rectangle(fieldleft+64, fieldtop+90, 80, 20);
			box_human2 = new Rectangle(fieldleft+150, fieldtop+90, 80, 20);
			box_easy2 = new Rectangle(fieldleft+64, fieldtop+114, 54, 20);
			box_medium2 = new Rectangle(fieldleft+120, fieldtop+114, 54, 20);
			box_hard2 = new Rectangle(fieldleft+176, fieldtop+114, 54, 20);

			box_sound = new Rectangle(fieldleft+10, fieldtop+170, 44, 44);
			box_play = new Rectangle(fieldleft+88, fieldtop+180, 64, 24);
			box_cancel = new Rectangle(fieldleft+160, fieldtop+180, 70, 24);
		}

		/// <summary>
		/// Left empty so the window is not erased before OnPaint; each page redraws the whole
		/// client area from screenoff.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs paintg)
		{
		}

		/// <summary>
		/// Loads the setup page bitmaps once. If any resource is missing, the bitmaps after it in
		/// this list stay unloaded and a message is shown.
		/// </summary>
		private void loadbmp()
		{
			try
			{
				bmp_cpu = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".cpu.jpg"));
				bmp_human = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".human.jpg"));
				bmp_easy = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".easy.jpg"));
				bmp_medium = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".medium.jpg"));
				bmp_hard = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".hard.jpg"));
				bmp_play = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".play.jpg"));
				bmp_cancel = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".cancel.jpg"));
				bmp_soundon = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".soundon.jpg"));
				bmp_soundoff = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".soundoff.jpg"));
			}
			catch
			{
				MessageBox.Show("Cannot load pictures", MessageBoxCaption);
			}
		}
			
		/// <summary>
		/// The first paint runs the start-up sequence once: full screen, splash, optional intro
		/// sound, a 1.5 s pause, loading bitmaps, then initgame. initgame's Refresh comes back here
		/// with loaded set and draws the game page.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (!loaded)
			{
				SetFormFull();

				Graphics g = this.CreateGraphics();
				Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".welcome.jpg"));
				// The 160 px splash is centred on the whole primary screen, not on the client
				// area.
				Rectangle r = new Rectangle((Screen.PrimaryScreen.Bounds.Width-160) / 2, (Screen.PrimaryScreen.Bounds.Height-160) / 2, 160, 160);
				g.DrawImage(bmp,r,0,0,160,160, GraphicsUnit.Pixel, imageAttributes);
				bmp.Dispose();
				g.Dispose();

				if (sound)
				{
					Stream get_sound = Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".intro.wav");
					byte[] intro_sound = new byte[get_sound.Length];
					get_sound.Read(intro_sound, 0, (int) get_sound.Length);
					
					// SND_MEMORY: the byte array holds the whole WAV; SND_ASYNC: playback does not
					// block. The driver reads the array after the call returns, so it is pinned for
					// good and neither moves nor is collected.
					GCHandle.Alloc(intro_sound, GCHandleType.Pinned);
					WCE_PlaySoundBytes(intro_sound, IntPtr.Zero, (int) (Flags.SND_ASYNC | Flags.SND_MEMORY));
				}
				// Blocks the form's thread so the splash stays up; no input is handled during the
				// pause.
				System.Threading.Thread.Sleep(1500);

				loadbmp();

				// Set before initgame, because initgame's Refresh re-enters OnPaint and must take
				// the drawscreen branch.
				loaded = true;

				initgame();
			}
			else
			{
				drawscreen();
			}
		}

		/// <summary>
		/// Resets the game and status, gives the first turn to side 1 and re-enables the timer. The
		/// settings are kept; only the board and the flags change.
		/// </summary>
		private void initgame()
		{
			status = "play";
			page = "game";
			Player = 1;

			// The centre is empty and each side fills four neighbouring ring points. When player 1
			// is a person, side 2 takes points 1..4 and side 1 takes 5..8; otherwise the halves
			// are swapped.
			if (player1 == "H")
			{
				Board    = new int[]
					{0, 2,2,2,2,1,1,1,1};
			}
			else
			{
				Board    = new int[]
					{0, 1,1,1,1,2,2,2,2};
			}

			// Refresh paints the new board before the timer is re-enabled, so a computer side 1
			// starts only after the start position has been drawn.
			this.Refresh();

			paused = false;
			timer.Enabled = true;
		}

		/// <summary>
		/// Draws the current page into screenoff and then copies the whole buffer to the window.
		/// Each branch rebuilds its page from the background image up.
		/// </summary>
		private void drawscreen()
		{
			Bitmap bmp;
			Rectangle r;

			if (page == "game")
			{
				Graphics g = Graphics.FromImage(screenoff);

				bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".bg.jpg"));
				// The source rectangle is centred on point (160,160) of the background image; for
				// example, a 240x268 client copies from (40,26) with size 240x268.
				g.DrawImage(bmp,formleft,formtop,new Rectangle(160-formwidth/2, 160-formheight/2, formwidth, formheight), GraphicsUnit.Pixel);
				bmp.Dispose();

				bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".field.jpg"));
				g.DrawImage(bmp,fieldleft,fieldtop);
				bmp.Dispose();

				for (int i=0;i<9;i++)
				{
					if (Board[i] != 0)
					{
						bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".pieces.gif"));
						r = new Rectangle(pieces[i,0]-21, pieces[i,1]-21, 44, 44);
						// pieces.gif holds both sprites side by side, 44 px each; a value of 1
						// takes x 0 and a value of 2 takes x 44.
						g.DrawImage(bmp,r,(Board[i]-1)*44,0,44,44, GraphicsUnit.Pixel, imageAttributes);
						bmp.Dispose();
					}
				}

				// The turn banner below the field shows black.jpg for side 1 and white.jpg for
				// side 2, and only while status is "play".
				if (status == "play")
				{
					if (Player == 1)
					{
						bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".black.jpg"));
					}
					else
					{
						bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".white.jpg"));
					}
					g.DrawImage(bmp,fieldleft,fieldtop+204);
					bmp.Dispose();
				}

				g.Dispose();

				Graphics flip = this.CreateGraphics();
				flip.DrawImage(screenoff,0,0);
				flip.Dispose();
			}

			if (page == "rules")
			{
				Graphics g = Graphics.FromImage(screenoff);

				bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".bg.jpg"));
				g.DrawImage(bmp,formleft,formtop,new Rectangle(160-formwidth/2, 160-formheight/2, formwidth, formheight), GraphicsUnit.Pixel);
				bmp.Dispose();

				bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".rules.jpg"));
				g.DrawImage(bmp,fieldleft,fieldtop);
				bmp.Dispose();

				g.Dispose();

				Graphics flip = this.CreateGraphics();
				flip.DrawImage(screenoff,0,0);
				flip.Dispose();
			}

			if (page == "setup")
			{
				Graphics g = Graphics.FromImage(screenoff);

				bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".bg.jpg"));
				g.DrawImage(bmp,formleft,formtop,new Rectangle(160-formwidth/2, 160-formheight/2, formwidth, formheight), GraphicsUnit.Pixel);
				bmp.Dispose();

				bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".pieces.gif"));
				// The two balls show which sprite belongs to each row: row 1 uses the side-1
				// sprite and row 2 the side-2 sprite.
				g.DrawImage(bmp,box_ball1,0,0,44,44,GraphicsUnit.Pixel, imageAttributes);
				bmp.Dispose();

				bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".pieces.gif"));
				g.DrawImage(bmp,box_ball2,44,0,44,44,GraphicsUnit.Pixel, imageAttributes);
				bmp.Dispose();

				if (setup_sound == true)
				{
					g.DrawImage(bmp_soundon,box_sound.Left,box_sound.Top,new Rectangle(0,0,box_sound.Width,box_sound.Height),GraphicsUnit.Pixel);
				}
				else
				{
					g.DrawImage(bmp_soundoff,box_sound.Left,box_sound.Top,new Rectangle(0,0,box_sound.Width,box_sound.Height),GraphicsUnit.Pixel);
				}

				if (setup_player1 == "C")
				{
					g.DrawImage(bmp_cpu,box_cpu1.Left,box_cpu1.Top,new Rectangle(0,0,box_cpu1.Width,box_cpu1.Height),GraphicsUnit.Pixel);
					g.DrawImage(bmp_human,box_human1.Left,box_human1.Top,new Rectangle(box_human1.Width,0,box_human1.Width,box_human1.Height),GraphicsUnit.Pixel);
				}
				else
				{
					g.DrawImage(bmp_cpu,box_cpu1.Left,box_cpu1.Top,new Rectangle(box_cpu1.Width,0,box_cpu1.Width,box_cpu1.Height),GraphicsUnit.Pixel);
					g.DrawImage(bmp_human,box_human1.Left,box_human1.Top,new Rectangle(0,0,box_human1.Width,box_human1.Height),GraphicsUnit.Pixel);
				}

				if (setup_player2 == "C")
				{
					g.DrawImage(bmp_cpu,box_cpu2.Left,box_cpu2.Top,new Rectangle(0,0,box_cpu2.Width,box_cpu2.Height),GraphicsUnit.Pixel);
					g.DrawImage(bmp_human,box_human2.Left,box_human2.Top,new Rectangle(box_human2.Width,0,box_human2.Width,box_human2.Height),GraphicsUnit.Pixel);
				}
				else
				{
					g.DrawImage(bmp_cpu,box_cpu2.Left,box_cpu2.Top,new Rectangle(box_cpu2.Width,0,box_cpu2.Width,box_cpu2.Height),GraphicsUnit.Pixel);
					g.DrawImage(bmp_human,box_human2.Left,box_human2.Top,new Rectangle(0,0,box_human2.Width,box_human2.Height),GraphicsUnit.Pixel);
				}

				// Level buttons are drawn only for computer sides; the chosen level uses the left
				// half of its bitmap and the other two use the right half.
				if (setup_player1 == "C")
				{
					if (setup_player1level == 0)
					{
						g.DrawImage(bmp_easy,box_easy1.Left,box_easy1.Top,new Rectangle(0,0,box_easy1.Width,box_easy1.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_medium,box_medium1.Left,box_medium1.Top,new Rectangle(box_medium1.Width,0,box_medium1.Width,box_medium1.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_hard,box_hard1.Left,box_hard1.Top,new Rectangle(box_hard1.Width,0,box_hard1.Width,box_hard1.Height),GraphicsUnit.Pixel);
					}
					else if (setup_player1level == 1)
					{
						g.DrawImage(bmp_easy,box_easy1.Left,box_easy1.Top,new Rectangle(box_easy1.Width,0,box_easy1.Width,box_easy1.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_medium,box_medium1.Left,box_medium1.Top,new Rectangle(0,0,box_medium1.Width,box_medium1.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_hard,box_hard1.Left,box_hard1.Top,new Rectangle(box_hard1.Width,0,box_hard1.Width,box_hard1.Height),GraphicsUnit.Pixel);
					}
					else
					{
						g.DrawImage(bmp_easy,box_easy1.Left,box_easy1.Top,new Rectangle(box_easy1.Width,0,box_easy1.Width,box_easy1.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_medium,box_medium1.Left,box_medium1.Top,new Rectangle(box_medium1.Width,0,box_medium1.Width,box_medium1.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_hard,box_hard1.Left,box_hard1.Top,new Rectangle(0,0,box_hard1.Width,box_hard1.Height),GraphicsUnit.Pixel);
					}
				}

				if (setup_player2 == "C")
				{
					if (setup_player2level == 0)
					{
						g.DrawImage(bmp_easy,box_easy2.Left,box_easy2.Top,new Rectangle(0,0,box_easy2.Width,box_easy2.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_medium,box_medium2.Left,box_medium2.Top,new Rectangle(box_medium2.Width,0,box_medium2.Width,box_medium2.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_hard,box_hard2.Left,box_hard2.Top,new Rectangle(box_hard2.Width,0,box_hard2.Width,box_hard2.Height),GraphicsUnit.Pixel);
					}
					else if (setup_player2level == 1)
					{
						g.DrawImage(bmp_easy,box_easy2.Left,box_easy2.Top,new Rectangle(box_easy2.Width,0,box_easy2.Width,box_easy2.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_medium,box_medium2.Left,box_medium2.Top,new Rectangle(0,0,box_medium2.Width,box_medium2.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_hard,box_hard2.Left,box_hard2.Top,new Rectangle(box_hard2.Width,0,box_hard2.Width,box_hard2.Height),GraphicsUnit.Pixel);
					}
					else
					{
						g.DrawImage(bmp_easy,box_easy2.Left,box_easy2.Top,new Rectangle(box_easy2.Width,0,box_easy2.Width,box_easy2.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_medium,box_medium2.Left,box_medium2.Top,new Rectangle(box_medium2.Width,0,box_medium2.Width,box_medium2.Height),GraphicsUnit.Pixel);
						g.DrawImage(bmp_hard,box_hard2.Left,box_hard2.Top,new Rectangle(0,0,box_hard2.Width,box_hard2.Height),GraphicsUnit.Pixel);
					}
				}

				g.DrawImage(bmp_play,box_play.Left,box_play.Top,new Rectangle(0,0,box_play.Width,box_play.Height),GraphicsUnit.Pixel);
				g.DrawImage(bmp_cancel,box_cancel.Left,box_cancel.Top,new Rectangle(0,0,box_cancel.Width,box_cancel.Height),GraphicsUnit.Pixel);

				g.Dispose();

				Graphics flip = this.CreateGraphics();
				flip.DrawImage(screenoff,0,0);
				flip.Dispose();
			}
		}

		/// <summary>
		/// Removes the menu and title-bar buttons and maximises, so the form covers the screen, then
		/// lays the pages out for the new size.
		/// </summary>
		private void SetFormFull()
		{
			this.Menu = null;
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;

			this.WindowState = FormWindowState.Maximized;
			resize();
		}

		/// <summary>
		/// Tap handler for all three pages. On the game page a tap is tested first against the menu
		/// ring, then, while play is on, against the pieces; on the setup page at most one setting
		/// changes per tap.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs mouseEvent)
		{
			int x = mouseEvent.X;
			int y = mouseEvent.Y;

			if (page == "game")
			{
				// Distance from the client centre, truncated to whole pixels; the menu ring is the
				// band between 108 and 124 px in the upper half.
				int dist = (int) Math.Sqrt((x-ScreenWidth/2)*(x-ScreenWidth/2)+(y-ScreenHeight/2)*(y-ScreenHeight/2));
				// In the upper half dy is negative, so a positive angle means left of centre and a
				// negative angle means right of centre. The ranges below split the arc, from left
				// to right, into options, rules (near vertical), new game and exit.
				double rot = Math.Atan(((double) y-(double) ScreenHeight/2) / ((double) x-(double) ScreenWidth/2));

				if (dist > 108 && dist < 124 && y<ScreenHeight/2)
				{
					if (rot > 0.34 && rot < 1.14)
					{
						// Each menu item stops the timer, sets paused, flashes its highlight image
						// for 200 ms and restores that area from screenoff.
						timer.Enabled = false;
						paused = true;
						Graphics g = this.CreateGraphics();
						Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".options2.gif"));
						g.DrawImage(bmp,new Rectangle(fieldleft+4, fieldtop+10, 72, 78),0,0,72,78, GraphicsUnit.Pixel, imageAttributes);
						bmp.Dispose();
						System.Threading.Thread.Sleep(200);
						g.DrawImage(screenoff,fieldleft+4,fieldtop+10,new Rectangle(fieldleft+4, fieldtop+10, 72, 78),GraphicsUnit.Pixel);
						g.Dispose();

						// Pumps messages until a running search has played its move through
						// Invoke; without this wait, the search could change the board after the
						// page or game has already changed.
						while (cpumoving)
						{
							Application.DoEvents();
						}

						// The setup page starts from the live settings, so Cancel leaves them
						// unchanged.
						page = "setup";
						setup_player1 = player1;
						setup_player2 = player2;
						setup_player1level = player1level;
						setup_player2level = player2level;
						setup_sound = sound;

						this.Refresh();
						return;
					}
					else if (rot > 1.2 || rot < -1.32)
					{
						timer.Enabled = false;
						paused = true;
						Graphics g = this.CreateGraphics();
						Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".rules2.gif"));
						g.DrawImage(bmp,new Rectangle(fieldleft+76, fieldtop+0, 75, 23),0,0,75,23, GraphicsUnit.Pixel, imageAttributes);
						bmp.Dispose();
						System.Threading.Thread.Sleep(200);
						g.DrawImage(screenoff,fieldleft+76,fieldtop,new Rectangle(fieldleft+76, fieldtop+0, 75, 23),GraphicsUnit.Pixel);
						g.Dispose();

						while (cpumoving)
						{
							Application.DoEvents();
						}

						page = "rules";

						this.Refresh();
						return;
					}
					else if (rot > -1.26 && rot < -0.82)
					{
						timer.Enabled = false;
						paused = true;
						Graphics g = this.CreateGraphics();
						Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".new2.gif"));
						g.DrawImage(bmp,new Rectangle(fieldleft+152, fieldtop+6, 52, 36),0,0,52,36, GraphicsUnit.Pixel, imageAttributes);
						bmp.Dispose();
						System.Threading.Thread.Sleep(200);
						g.DrawImage(screenoff,fieldleft+152,fieldtop+6,new Rectangle(fieldleft+152, fieldtop+6, 52, 36),GraphicsUnit.Pixel);
						g.Dispose();

						while (cpumoving)
						{
							Application.DoEvents();
						}

						initgame();
						return;
					}
					else if (rot > -0.76 && rot < -0.36)
					{
						timer.Enabled = false;
						paused = true;
						Graphics g = this.CreateGraphics();
						Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".exit2.gif"));
						g.DrawImage(bmp,new Rectangle(fieldleft+197, fieldtop+35, 38, 51),0,0,38,51, GraphicsUnit.Pixel, imageAttributes);
						bmp.Dispose();
						System.Threading.Thread.Sleep(200);
						g.DrawImage(screenoff,fieldleft+197,fieldtop+35,new Rectangle(fieldleft+197, fieldtop+35, 38, 51),GraphicsUnit.Pixel);
						g.Dispose();

						while (cpumoving)
						{
							Application.DoEvents();
						}
		
						Close();
						Application.Exit();
						return;
					}
				}

				// After the game ends, a tap shows the game-over picture near the tap, kept inside
				// the field. Example: with fieldleft 0 and x 230, xx is 225; 225+135 reaches 240,
				// so xx becomes 100.
				if (status == "done")
				{
					int xx, yy;
					xx = x - 5;
					yy = y - 5;

					if (xx < fieldleft) xx = fieldleft+5;
					if (yy < fieldtop) yy = fieldtop+5;

					if ((xx+135) >= (fieldleft+240)) xx = (fieldleft+240) - 140;
					if ((yy+51) >= (fieldtop+240)) yy = (fieldtop+240) - 56;

					Graphics g = this.CreateGraphics();
					Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".over.jpg"));
					g.DrawImage(bmp,xx,yy);
					bmp.Dispose();
					g.Dispose();
					System.Threading.Thread.Sleep(800);
					this.Refresh();
				}
				else if (status == "play")
				{
					// Finds the first point whose 21 px circle contains the tap; the loop stops
					// there even when that piece may not move.
					for (int m = 0; m < Board.Length; m++)
					{
						if (Math.Sqrt((pieces[m,0]-x)*(pieces[m,0]-x)+(pieces[m,1]-y)*(pieces[m,1]-y)) < 21)
						{
							// Only the side played by a person moves by tap; the computer's pieces
							// are left to its search.
							if (Board[m] == Player && ((Player == 1 && player1 == "H") || (Player == 2 && player2 == "H")))
							{
								// Each piece has at most one move, because only one point is
								// empty, so a tap needs no target; -1 means the piece cannot move.
								int to = pmove(Board, m);
								if (to != -1)
								{
									domove(m,to);
									this.Refresh();

									// domove has already passed the turn, so this tests whether
									// the side now to move is stuck, which ends the game.
									if (!maymove())
									{
										status = "done";
										timer.Enabled = false;
										Graphics g = this.CreateGraphics();
										Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".over.jpg"));
										g.DrawImage(bmp,ScreenWidth/2-62,ScreenHeight/2-20);
										bmp.Dispose();
										g.Dispose();
										System.Threading.Thread.Sleep(800);
									}
								}
							}
							break;
						}
					}
				}
			}
			else if (page == "rules")
			{
				// Any tap closes the rules page; the timer resumes only if the game is still in
				// progress.
				page = "game";

				if (status != "done")
				{
					paused = false;
					timer.Enabled = true;
				}
				this.Refresh();
			}
			else if (page == "setup")
			{
				// The conditions on the current values mean a tap on an already selected button
				// does nothing, and level taps count only for computer sides.
				if (box_sound.Contains(x,y))
				{
					if (setup_sound == true)
					{
						setup_sound = false;
					}
					else
					{
						setup_sound = true;
					}
					this.Refresh();
				}
				else if (setup_player1 == "H" && box_cpu1.Contains(x,y))
				{
					setup_player1 = "C";
					this.Refresh();
				}
				else if (setup_player1 == "C" && box_human1.Contains(x,y))
				{
					setup_player1 = "H";
					this.Refresh();
				}
				else if (setup_player1 == "C" && setup_player1level != 0 && box_easy1.Contains(x,y))
				{
					setup_player1level = 0;
					this.Refresh();
				}
				else if (setup_player1 == "C" && setup_player1level != 1 && box_medium1.Contains(x,y))
				{
					setup_player1level = 1;
					this.Refresh();
				}
				else if (setup_player1 == "C" && setup_player1level != 2 && box_hard1.Contains(x,y))
				{
					setup_player1level = 2;
					this.Refresh();
				}
				else if (setup_player2 == "H" && box_cpu2.Contains(x,y))
				{
					setup_player2 = "C";
					this.Refresh();
				}
				else if (setup_player2 == "C" && box_human2.Contains(x,y))
				{
					setup_player2 = "H";
					this.Refresh();
				}
				else if (setup_player2 == "C" && setup_player2level != 0 && box_easy2.Contains(x,y))
				{
					setup_player2level = 0;
					this.Refresh();
				}
				else if (setup_player2 == "C" && setup_player2level != 1 && box_medium2.Contains(x,y))
				{
					setup_player2level = 1;
					this.Refresh();
				}
				else if (setup_player2 == "C" && setup_player2level != 2 && box_hard2.Contains(x,y))
				{
					setup_player2level = 2;
					this.Refresh();
				}
				else if (box_play.Contains(x,y))
				{
					Graphics g = this.CreateGraphics();
					g.DrawImage(bmp_play, box_play.Left, box_play.Top, new Rectangle(box_play.Width,0,box_play.Width,box_play.Height),GraphicsUnit.Pixel);
					System.Threading.Thread.Sleep(200);
					g.DrawImage(bmp_play, box_play.Left, box_play.Top, new Rectangle(0,0,box_play.Width,box_play.Height),GraphicsUnit.Pixel);
					g.Dispose();

					// Play copies the working settings into the live ones, writes them to the
					// settings file and starts a new game with them.
					player1 = setup_player1;
					player2 = setup_player2;

					player1level = setup_player1level;
					player2level = setup_player2level;

					sound = setup_sound;

					SaveDefault("");

					initgame();
					this.Refresh();
				}
				else if (box_cancel.Contains(x,y))
				{
					// Cancel flashes its button, drops the working settings and goes back to the
					// game unchanged.
					Graphics g = this.CreateGraphics();
					g.DrawImage(bmp_cancel, box_cancel.Left, box_cancel.Top, new Rectangle(box_cancel.Width,0,box_cancel.Width,box_cancel.Height),GraphicsUnit.Pixel);
					System.Threading.Thread.Sleep(200);
					g.DrawImage(bmp_cancel, box_cancel.Left, box_cancel.Top, new Rectangle(0,0,box_cancel.Width,box_cancel.Height),GraphicsUnit.Pixel);
					g.Dispose();

					page = "game";

					if (status != "done")
					{
						paused = false;
						timer.Enabled = true;
					}
					this.Refresh();
				}
			}
		}

		/// <summary>
		/// Timer tick: starts a computer search only in play, when not paused, when the side to
		/// move is the computer and when no search is already running.
		/// </summary>
		private void moveit(object sender, EventArgs e)
		{
			if (paused == true) return;
			if (status != "play") return;

			if (Player == 1 && player1 == "H") return;
			if (Player == 2 && player2 == "H") return;

			if (!cpumoving)
			{
				cpumoving = true;
				new Thread(new ThreadStart(cpusearch)).Start();
			}
		}

		/// <summary>
		/// Negamax over Board values: returns -1 if player has no legal move (a loss), 0 when depth
		/// is spent, or otherwise the best negated score of the replies. Scores are therefore -1, 0
		/// or 1. Each move is made on board and undone after the recursive call, so the array is
		/// left as it was found.
		/// </summary>
		private int minmax(int[] board, int player, int depth)
		{
			// The loss test comes before the depth test, so even at depth 0 a stuck player scores
			// -1.
			if (lost(board, player)) return -1;
			if (depth <= 0) return 0;

			int val = -10;
			
			for (int m = 0; m < board.Length; m++)
			{
				if (board[m] == player)
				{
					int to = pmove(board, m);

					if (to != -1)
					{
						board[m] = 0;
						board[to] = player;
						int u = -minmax(board, opponent(player), depth - 1);
						if (u > val) val = u;
						board[m] = player;
						board[to] = 0;
					}
				}
			}

			return val;
		}

		/// <summary>
		/// True when no piece of player has a legal move by pmove; the search treats this as a loss
		/// for that player.
		/// </summary>
		private bool lost(int[] board, int player)
		{
			for (int m = 0; m < board.Length; m++)
			{
				if (board[m] == player && pmove(board, m) != -1) return false;
			}

			return true;
		}

		/// <summary>
		/// Runs on a worker thread. It chooses the computer's move on a copy of Board with depth
		/// level×4 (easy 0, medium 4, hard 8), plays any move that scores a forced win at once, and
		/// otherwise picks at random among the moves with the best score.
		/// </summary>
		private void cpusearch()
		{
			int d;

			if (Player == 1)
			{
				d = player1level;
			}
			else
			{
				d = player2level;
			}

			// At depth 0 minmax can only detect that the opponent is stuck right away, so easy
			// plays an immediate win when one exists and otherwise picks a random legal move.
			d *= 4;
	
			// Starts below any possible score, so the first legal move is always recorded.
			int playscore = -100;

			int play1 = -1;
			int play2 = -1;
		
			int[] board = new int[9];
			System.Array.Copy(Board, 0, board, 0, 9);

			ArrayList plays = new ArrayList();

			for (int m = 0; m < board.Length; m++)
			{
				if (board[m] == Player)
				{
					int to = pmove(board, m);

					if (to != -1)
					{
						board[m] = 0;
						board[to] = Player;

						// The move is scored from the opponent's side and negated; 1 means the
						// opponent is sure to lose within the depth.
						int u = -minmax(board, opponent(Player), d);

						if (u == 1)
						{
							play1 = m;
							play2 = to;

							cpumove(play1, play2);
							return;
						}
						else
						{
							// Undoes the trial move before the next piece is tried.
							board[m] = Player;
							board[to] = 0;

							if (u >= playscore)
							{
								// A strictly better score discards the earlier candidates; an
								// equal score adds to the list.
								if (u > playscore) plays.Clear();

								play1 = m;
								play2 = to;

								// From and to are each 0..8, so every entry is two digits: "37"
								// means from point 3 to point 7.
								plays.Add(play1.ToString() + play2.ToString());
								playscore = u;
							}
						}
					}
				}
			}

			// play1 stays -1 only if the side to move had no legal move at all.
			if (play1 == -1)
			{
				// Shown from the form's thread, like every other message and redraw.
				this.Invoke(new MethodInvoker(delegate
				{
					MessageBox.Show("No moves available!");
					this.Refresh();
				}));
				cpumoving = false;
			}
			else
			{
				// one play is selected randomly, for the entertainment factor
				String mo = (String) plays[(int) (randomnumber.NextDouble() * plays.Count)];
				// NextDouble is below 1, so the index runs from 0 to Count-1.
				cpumove(Convert.ToInt32(mo.Substring(0,1)), Convert.ToInt32(mo.Substring(1,1)));
			}
		}

		/// <summary>
		/// Plays a chosen computer move, redraws the board and ends the game when the next side is
		/// stuck.
		/// </summary>
		private void cpumove(int from, int to)
		{
			// Called from the search thread: the move is played on the form's thread, which owns
			// the board, the turn and the screen.
			if (this.InvokeRequired)
			{
				this.Invoke(new Action<int,int>(cpumove), from, to);
				return;
			}

			domove(from,to);
			this.Refresh();

			// Same end-of-game check and game-over picture as a person's move, plus a final
			// Refresh after the pause.
			if (!maymove())
			{
				status = "done";
				timer.Enabled = false;
				Graphics g = this.CreateGraphics();
				Bitmap bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".over.jpg"));
				g.DrawImage(bmp,ScreenWidth/2-62,ScreenHeight/2-20);
				bmp.Dispose();
				g.Dispose();
				System.Threading.Thread.Sleep(800);
				this.Refresh();
			}

			// Cleared only once the board and the status are final, which releases the wait loops
			// in OnMouseDown.
			cpumoving = false;
		}

		/// <summary>
		/// Moves the piece, passes the turn and updates only the two changed cells on the window:
		/// the source cell is repainted from field.jpg at the same offset inside the field, and the
		/// piece is drawn at the target. Callers follow with a full Refresh.
		/// </summary>
		private void domove(int from, int to)
		{
			Board[to] = Board[from];
			Board[from] = 0;

			Player = opponent(Player);

			Graphics g = this.CreateGraphics();
			Bitmap bmp;
			Rectangle r;

			bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".field.jpg"));
			r = new Rectangle(pieces[from,0]-21, pieces[from,1]-21, 44, 44);
			g.DrawImage(bmp,r.Left,r.Top,new Rectangle(r.Left-fieldleft,r.Top-fieldtop,r.Width,r.Height),GraphicsUnit.Pixel);
			bmp.Dispose();

			bmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".pieces.gif"));
			r = new Rectangle(pieces[to,0]-21, pieces[to,1]-21, 44, 44);
			g.DrawImage(bmp,r,(Board[to]-1)*44,0,44,44, GraphicsUnit.Pixel, imageAttributes);
			bmp.Dispose();

			g.Dispose();

			if (sound)
			{
				// Uses the pinned move_sound buffer, which stays valid while the asynchronous
				// playback reads it.
				WCE_PlaySoundBytes(move_sound, IntPtr.Zero, (int) (Flags.SND_ASYNC | Flags.SND_MEMORY));
			}
		}

		/// <summary>
		/// True when the side in Player has at least one piece that pmove can move; checked right
		/// after domove passes the turn.
		/// </summary>
		private bool maymove()
		{
			for (int m = 0; m < Board.Length; m++)
			{
				if (Board[m] == Player && pmove(Board, m) != -1) return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true when no piece of player has a legal move, by the same scan as lost.
		/// </summary>
		private bool w(int[] board, int player)
		{
			for (int m = 0; m < board.Length; m++)
			{
				if (board[m] == player && pmove(board, m) != -1) return false;
			}

			return true;
		}

		/// <summary>
		/// Maps 1 to 2 and any other value to 1.
		/// </summary>
		public static int opponent(int player)
		{
			if (player == 1) return 2; else return 1;
		}

		/// <summary>
		/// Returns the single target of the piece at point i, or -1. From the centre it goes to the
		/// empty ring point. A ring piece may go to the empty centre only when a ring neighbour
		/// holds an opponent piece; otherwise it may go to an empty ring neighbour. Ring points 1
		/// and 8 are neighbours. Example: with the centre empty and an opponent piece on point 2, a
		/// piece on 1 returns 0.
		/// </summary>
		private int pmove(int[] board, int i)
		{
			if (i == 0)
			{
				for (int g=1;g<9;g++)
				{
					if (board[g] == 0)
					{
						return g;
					}
				}
			}

			if (board[0] == 0)
			{
				if (i < 8)
				{
					if (board[i+1] == opponent(board[i])) return 0;
				}
				else
				{
					if (board[1] == opponent(board[i])) return 0;
				}
				
				if (i > 1)
				{
					if (board[i-1] == opponent(board[i])) return 0;
				}
				else
				{
					if (board[8] == opponent(board[i])) return 0;
				}
			}

			if (i < 8)
			{
				if (board[i+1] == 0)
				{
					return i+1;
				}
			}
			else
			{
				if (board[1] == 0)
				{
					return 1;
				}
			}

			if (i > 1)
			{
				if (board[i-1] == 0)
				{
					return i-1;
				}
			}
			else
			{
				if (board[8] == 0)
				{
					return 8;
				}
			}

			return -1;
		}

		/// <summary>
		/// Reads the five settings lines in order: player1, player2, player1level, player2level and
		/// sound. If there are too few lines or a value cannot be converted, the defaults are used
		/// without rewriting the file; if the file is missing, the defaults are written out.
		/// </summary>
		private void ReadSetup()
		{  
			ArrayList arrText = new ArrayList();
			string line = "";

			if (File.Exists(INIPath + inifile))
			{
				try
				{
					StreamReader sr = File.OpenText(INIPath + inifile);

					while((line = sr.ReadLine()) != null)
					{
						arrText.Add(line);
					}

					sr.Close(); 

					player1 = arrText[0].ToString();
					player2 = arrText[1].ToString();
					player1level = Convert.ToInt32(arrText[2].ToString());
					player2level = Convert.ToInt32(arrText[3].ToString());
					sound = Convert.ToBoolean(arrText[4].ToString());
				}
				catch
				{
					player1 = "H";
					player2 = "C";
					player1level = 1;
					player2level = 1;
					sound = true;
				}
			}
			else
			{
				SaveDefault("Yes");
			}
		}

		/// <summary>
		/// Writes the live settings to the file, one per line, in the order ReadSetup reads them.
		/// Passing "Yes" first resets them to person versus computer, medium level, sound on; any
		/// other value saves them as they are.
		/// </summary>
		private void SaveDefault(string doit)
		{
			if (doit == "Yes")
			{
				player1 = "H";
				player2 = "C";
				player1level = 1;
				player2level = 1;
				sound = true;
			}

			try
			{
				StreamWriter sw = File.CreateText(INIPath + inifile);

				sw.WriteLine(player1);
				sw.WriteLine(player2);
				sw.WriteLine(Convert.ToString(player1level));
				sw.WriteLine(Convert.ToString(player2level));
				sw.WriteLine(Convert.ToString(sound));
			
				sw.Close();
			}
			catch
			{
				MessageBox.Show("Cannot save settings!", MessageBoxCaption);
			}
		}

		/// <summary>
		/// PlaySound from coredll, declared with a byte array so that SND_MEMORY can play a WAV
		/// held in memory.
		/// </summary>
		[DllImport("CoreDll.DLL", EntryPoint="PlaySound", SetLastError=true)]
		private static extern int WCE_PlaySoundBytes(byte[] szSound, IntPtr hMod, int flags);
	}
}
