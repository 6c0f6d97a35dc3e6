/*
 * Checks that a fully populated SharedGame survives a BinaryFormatter round trip with every field
 * except Password intact, and that Password comes back null.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TBNetwork;
using Xunit;

public class TBNetworkTests
{
	/// <summary>
	/// Flattens every game field and every team field into one string, so a single equality assert
	/// covers the whole graph: arrays are joined with commas, team fields with spaces, and
	/// top-level parts with bars.
	/// </summary>
	static string Values( SharedGame g ) => string.Join("|", g.ID, g.CreatorID, string.Join(",", g.PlayerIDs), string.Join(",", g.PlayerAliases),
		g.Name, g.MapPackName, g.MapName, g.Password,
		string.Join(",", g.Teams.Select(t => string.Join(" ", t.ID, t.Number, t.Name, t.Description, t.UserID, t.UserAlias, t.Alliance))));

	[Fact]
	public void SharedGameComesBackFromBinaryFormatterWithoutItsPassword()
	{
		var game = new SharedGame { ID = 7, CreatorID = 3, PlayerIDs = new[] { 3, 9 }, PlayerAliases = new[] { "Ann", "Bo" },
			Name = "Duel", MapPackName = "Classic", MapName = "Islands", Password = "secret", Teams = new[] {
				new SharedTeam { ID = 1, Number = 1, Name = "Red", Description = "first", UserID = 3, UserAlias = "Ann", Alliance = 5 },
				new SharedTeam { ID = 2, Number = 2, Name = "Blue", Description = "second", UserID = 9, UserAlias = "Bo", Alliance = 6 } } };

		var stream = new MemoryStream();
		new BinaryFormatter().Serialize(stream, game);
		stream.Position = 0;

		var copy = (SharedGame)new BinaryFormatter().Deserialize(stream);
		Assert.Null(copy.Password);
		// Clearing the original's password lets the rest be compared as one string against the
		// copy.
		game.Password = null;
		Assert.Equal(Values(game), Values(copy));
	}
}
