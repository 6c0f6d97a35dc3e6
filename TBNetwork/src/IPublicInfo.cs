namespace TBNetwork
{

	/// <summary>
	/// Information and Data storage shared by all team, as SharedTeam holds it.
	/// </summary>
	public interface ISharedTeam
	{
		int ID{ get; set; }
		int Number{ get; set; }
		string Name{ get; set; }
		string Description{ get; set; }
		int UserID{ get; set; }
		string UserAlias{ get; set; }
		int Alliance{ get; set; }
	}

	/// <summary>
	/// Data for all clients, as SharedGame holds it.
	/// </summary>
	public interface ISharedGame
	{
		int ID{ get; set; }
		int CreatorID{ get; set; }
		int[] PlayerIDs{ get; set; }
		string Name{ get; set; }
		string MapPackName{ get; set; }
		string MapName{ get; set; }
		string Password{ get; set; }
	}
}
