using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Mutorere.Tests
{
	/// <summary>
	/// Drives the real form as Main starts it, in a fresh working directory for mutorere.ini, through
	/// its own handlers, and reads its private state by reflection.
	/// </summary>
	public class MutorereTests : IDisposable
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		private string olddir = Directory.GetCurrentDirectory();
		private string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private global::Mutorere.Mutorere form;

		public MutorereTests()
		{
			Directory.CreateDirectory(dir);
			Directory.SetCurrentDirectory(dir);
			// The computer's search thread must hand its move to the form's thread.
			Control.CheckForIllegalCrossThreadCalls = true;
		}

		public void Dispose()
		{
			if (form != null && !form.IsDisposed)
			{
				Get<System.Windows.Forms.Timer>("timer").Enabled = false;
				Wait(() => !Get<bool>("cpumoving"));
				form.Dispose();
			}
			Directory.SetCurrentDirectory(olddir);
			Directory.Delete(dir, true);
		}

		private void Create(string ini)
		{
			if (ini != null) File.WriteAllText("mutorere.ini", ini);
			form = new global::Mutorere.Mutorere();
		}

		// Shows the form and pumps until the first paint has started a game.
		private void Start(string ini)
		{
			Create(ini);
			form.Show();
			Wait(() => Get<string>("status") == "play");
		}

		private T Get<T>(string name)
		{
			return (T) typeof(global::Mutorere.Mutorere).GetField(name, Private).GetValue(form);
		}

		private void Set(string name, object value)
		{
			typeof(global::Mutorere.Mutorere).GetField(name, Private).SetValue(form, value);
		}

		private void Call(string name, params object[] args)
		{
			typeof(global::Mutorere.Mutorere).GetMethod(name, Private).Invoke(form, args);
		}

		private void Pump(int ms)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < ms) Application.DoEvents();
		}

		private void Wait(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
				Application.DoEvents();
			}
		}

		private void Tap(int x, int y)
		{
			Call("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		private void TapPoint(int i)
		{
			int[,] pieces = Get<int[,]>("pieces");
			Tap(pieces[i,0], pieces[i,1]);
		}

		private void TapBox(string box)
		{
			Rectangle r = Get<Rectangle>(box);
			Tap(r.Left + r.Width/2, r.Top + r.Height/2);
		}

		// A tap in the menu ring, 116 px from the client's centre, at the given angle above it.
		private void TapMenu(double angle)
		{
			Size c = form.ClientSize;
			Tap(c.Width/2 - (int) Math.Round(116*Math.Cos(angle)), c.Height/2 - (int) Math.Round(116*Math.Sin(angle)));
		}

		private const double Options = 0.74, Rules = Math.PI/2, New = Math.PI - 1.04, Exit = Math.PI - 0.56;

		private static readonly int[] HumanFirst = {0, 2,2,2,2,1,1,1,1};

		[Fact]
		public void StartWritesDefaultsAndSetsUpTheBoard()
		{
			Start(null);

			Assert.Equal(new[] {"H", "C", "1", "1", "True"}, File.ReadAllLines("mutorere.ini"));
			Assert.Equal(HumanFirst, Get<int[]>("Board"));
			Assert.Equal(1, Get<int>("Player"));
		}

		[Fact]
		public void StartReadsTheSettingsFile()
		{
			Start("C\nH\n2\n0\nFalse\n");

			Assert.Equal("C", Get<string>("player1"));
			Assert.Equal("H", Get<string>("player2"));
			Assert.Equal(2, Get<int>("player1level"));
			Assert.Equal(0, Get<int>("player2level"));
			Assert.False(Get<bool>("sound"));
			Assert.Equal(new[] {0, 1,1,1,1,2,2,2,2}, Get<int[]>("Board"));
		}

		[Fact]
		public void BadSettingsFallBackToDefaults()
		{
			Create("C\nH\nhard\n0\nFalse\n");

			Assert.Equal("H", Get<string>("player1"));
			Assert.Equal("C", Get<string>("player2"));
			Assert.Equal(1, Get<int>("player1level"));
			Assert.True(Get<bool>("sound"));
		}

		[Fact]
		public void HumanMovesByTap()
		{
			Start("H\nH\n1\n1\nFalse\n");

			// Point 5 is beside the empty centre and next to the opponent on 4.
			TapPoint(5);
			Assert.Equal(new[] {1, 2,2,2,2,0,1,1,1}, Get<int[]>("Board"));
			Assert.Equal(2, Get<int>("Player"));

			// The opponent's piece, then a piece of the side to move that is boxed in.
			TapPoint(6);
			TapPoint(2);
			Assert.Equal(new[] {1, 2,2,2,2,0,1,1,1}, Get<int[]>("Board"));

			// A ring piece steps to its empty neighbour, then the centre piece to the empty point.
			TapPoint(4);
			Assert.Equal(new[] {1, 2,2,2,0,2,1,1,1}, Get<int[]>("Board"));
			TapPoint(0);
			Assert.Equal(new[] {0, 2,2,2,1,2,1,1,1}, Get<int[]>("Board"));
			Assert.Equal(2, Get<int>("Player"));

			// Across the seam: 8 steps to the empty point 1.
			Set("Board", new[] {2, 0,2,2,2,1,1,1,1});
			Set("Player", 1);
			TapPoint(8);
			Assert.Equal(new[] {2, 1,2,2,2,1,1,1,0}, Get<int[]>("Board"));
		}

		[Fact]
		public void ComputerMovesOnItsTick()
		{
			Start("C\nH\n1\n1\nFalse\n");

			// A tap on the computer's piece does not move it for the computer.
			TapPoint(1);
			Assert.Equal(new[] {0, 1,1,1,1,2,2,2,2}, Get<int[]>("Board"));

			Call("moveit", null, EventArgs.Empty);
			Wait(() => Get<int>("Player") == 2 && !Get<bool>("cpumoving"));

			Assert.Contains(string.Join(",", Get<int[]>("Board")), new[] {"1,0,1,1,1,2,2,2,2", "1,1,1,1,0,2,2,2,2"});
		}

		[Fact]
		public void ComputerTakesAnImmediateWinAtEveryLevel()
		{
			Start("H\nC\n1\n1\nFalse\n");

			for (int level = 0; level <= 2; level++)
			{
				// Moving the centre piece to 4 plays on; 3 to 4 leaves player 1 without a move.
				Set("Board", new[] {2, 2,2,2,0,1,1,1,1});
				Set("Player", 2);
				Set("status", "play");
				Set("player2level", level);

				Call("moveit", null, EventArgs.Empty);
				Wait(() => Get<string>("status") == "done");
				Pump(1000);

				Assert.Equal(new[] {2, 2,2,0,2,1,1,1,1}, Get<int[]>("Board"));
				Assert.False(Get<System.Windows.Forms.Timer>("timer").Enabled);
			}
		}

		[Fact]
		public void GameEndsWhenTheSideToMoveIsBlocked()
		{
			Start("H\nH\n1\n1\nFalse\n");
			Set("Board", new[] {1, 1,1,1,0,2,2,2,2});

			TapPoint(3);
			Assert.Equal("done", Get<string>("status"));
			Assert.False(Get<System.Windows.Forms.Timer>("timer").Enabled);

			TapPoint(5);
			TapPoint(0);
			Assert.Equal(new[] {1, 1,1,0,1,2,2,2,2}, Get<int[]>("Board"));
		}

		[Fact]
		public void NewGameFromTheMenu()
		{
			Start("H\nH\n1\n1\nFalse\n");
			TapPoint(5);

			TapMenu(New);

			Assert.Equal(HumanFirst, Get<int[]>("Board"));
			Assert.Equal(1, Get<int>("Player"));
			Assert.Equal("play", Get<string>("status"));
		}

		[Fact]
		public void RulesPausesTheComputerUntilATap()
		{
			Start("H\nC\n0\n0\nFalse\n");
			TapPoint(5);

			TapMenu(Rules);
			Assert.Equal("rules", Get<string>("page"));
			Pump(600);
			Assert.Equal(2, Get<int>("Player"));

			Tap(10, 10);
			Assert.Equal("game", Get<string>("page"));
			Wait(() => Get<int>("Player") == 1);
		}

		[Fact]
		public void OptionsPlaySavesAndCancelDrops()
		{
			Start(null);

			TapMenu(Options);
			Assert.Equal("setup", Get<string>("page"));
			TapBox("box_cpu1");
			TapBox("box_hard1");
			TapBox("box_human2");
			TapBox("box_sound");
			TapBox("box_play");

			Assert.Equal(new[] {"C", "H", "2", "1", "False"}, File.ReadAllLines("mutorere.ini"));
			Assert.Equal("game", Get<string>("page"));
			Assert.Equal(new[] {0, 1,1,1,1,2,2,2,2}, Get<int[]>("Board"));

			TapMenu(Options);
			TapBox("box_human1");
			TapBox("box_cancel");

			Assert.Equal("game", Get<string>("page"));
			Assert.Equal("C", Get<string>("player1"));
			Assert.Equal("H", Get<string>("player2"));
			Assert.Equal(new[] {"C", "H", "2", "1", "False"}, File.ReadAllLines("mutorere.ini"));
		}

		[Fact]
		public void ExitFromTheMenuClosesTheForm()
		{
			Start("H\nH\n1\n1\nFalse\n");

			TapMenu(Exit);

			Assert.True(form.IsDisposed);
		}
	}
}
