namespace Puzzle
{
	/// <summary>
	/// How the grid is refilled: Normal picks values by score, Cellmap follows a tutorial map.
	/// </summary>
	public enum ProducerType
	{
		Normal,
		Cellmap,
	}
}
