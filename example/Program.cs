// The start: plays the host's part. A placeholder until the start issue.
using System;

public static class Program {
	public static int Main(string[] args) {
		Console.WriteLine("Game scripts host: the scenes come with the area issues.");
		return 0;
	}
}
