/*
 * Turns command-line arguments into a SharedGame, round-trips it through BinaryFormatter in a
 * memory stream, and prints the deserialized copy's game, player and team data.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TBNetwork;

namespace Example
{

	/// <summary>
	/// Builds a SharedGame from its arguments, sends it through BinaryFormatter as a network peer
	/// would, and prints the copy that it reads back.
	/// </summary>
	internal class Program
	{
		static void Main( string[] args )
		{
			// Three fixed arguments and at least one player name are needed, so "Duel Classic
			// Islands Ann" gives a one-player game.
			if( args.Length < 4 )
			{
				Console.WriteLine("Usage: Example.exe GAME_NAME MAP_PACK MAP PLAYER...");
				return;
			}

			// For example, five arguments give two players, with IDs and team numbers 1 and 2 and
			// aliases taken from args[3] and args[4].
			int players = args.Length - 3;
			var game = new SharedGame { Name = args[0], MapPackName = args[1], MapName = args[2],
				PlayerIDs = new int[players], PlayerAliases = new string[players], Teams = new SharedTeam[players] };
			for( int i = 0; i < players; i++ )
			{
				game.PlayerIDs[i] = i + 1;
				game.PlayerAliases[i] = args[i + 3];
				game.Teams[i] = new SharedTeam { Number = i + 1, UserID = i + 1, UserAlias = args[i + 3] };
			}

			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, game);
			// Rewinding lets Deserialize read from the start of the bytes Serialize wrote.
			stream.Position = 0;
			var copy = (SharedGame)new BinaryFormatter().Deserialize(stream);

			// ISharedGame declares no aliases or teams, so those are read from copy.
			ISharedGame shared = copy;
			Console.WriteLine("Game " + shared.Name + ", map pack " + shared.MapPackName + ", map " + shared.MapName);
			for( int i = 0; i < shared.PlayerIDs.Length; i++ )
				Console.WriteLine("Player " + shared.PlayerIDs[i] + ": " + copy.PlayerAliases[i]);
			foreach( ISharedTeam team in copy.Teams )
				Console.WriteLine("Team " + team.Number + ": user " + team.UserID + " (" + team.UserAlias + ")");
		}
	}
}
