// The second player of MultiplayTests: the game in a process of its own, as a guest of the test's player.
namespace Guest
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			return SG2.Tests.MultiplayTests.Guest(args);
		}
	}
}
