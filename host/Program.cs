using System;
using System.IO;

namespace Host
{
	/// <summary>
	/// The start: builds the main scene (saves in the folder given on the command line, default ./save; an optional
	/// second argument seeds the random generator, else it is seeded from the clock as on a device), prints the
	/// screen, then runs the typed commands from standard input until quit or the end of input. The game's own log
	/// stays off the console; the errors it logs are printed after the command that caused them.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			TextWriter console = Console.Out;
			Console.SetOut(TextWriter.Null);
			Console.SetError(TextWriter.Null);
			Commands commands = new Commands();
			GameScene.Build(args.Length > 0 ? args[0] : "save", args.Length > 1 ? int.Parse(args[1]) : Environment.TickCount);
			console.Write(commands.run("screen"));
			string line;
			while (!commands.hasQuit && (line = Console.ReadLine()) != null)
			{
				console.Write(commands.run(line));
			}
			if (!commands.hasQuit)
			{
				console.Write(commands.run("quit"));
			}
			console.Flush();
		}
	}
}
