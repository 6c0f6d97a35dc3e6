using System;

namespace TBNetwork
{

	/// <summary>
	/// Information and Data storage shared by all team.
	/// </summary>
	[Serializable]
	public class SharedTeam : ISharedTeam
	{
		/// <summary>
		/// Runtime serialization of this type stores these private fields by name, so renaming one
		/// breaks exchange with clients that run a different build.
		/// </summary>
		private int _ID;
		private int _Number;
		private string _Name;
		private string _Description;
		private int _UserID;
		private string _UserAlias;
		private int _Alliance;

		public int ID{ get{ return _ID; } set { _ID = value; } }
		public int Number{ get{ return _Number; } set { _Number = value; } }
		public string Name
		{
			get { return _Name; }
			set
			{
				_Name = value;
			}
		}

		public string Description { get { return _Description; } set { _Description = value; } }

		public int UserID { get { return _UserID; } set { _UserID = value; } }
		public string UserAlias { get { return _UserAlias; } set { _UserAlias = value; } }
	
		public int Alliance { get { return _Alliance; } set { _Alliance = value; } }




	}

	/// <summary>
	/// Data for all clients.  Obviously, this is the same for all.
	/// </summary>
	[Serializable]
	public class SharedGame : ISharedGame
	{
		private int _ID;
		private int _CreatorID;
		private int[] _PlayerIDs;
		/// <summary>
		/// Public fields, unlike the others; serialization still includes them.
		/// </summary>
		public string[] PlayerAliases;

		private string _Name;
		private string _MapPackName;
		private string _MapName;
		/// <summary>
		/// Left out of serialization, so that the clients that receive this game don't learn its password.
		/// </summary>
		[NonSerialized]
		private string _Password;
		public SharedTeam[] Teams;

		public int ID { get { return _ID; } set { _ID = value; } }
		public int CreatorID { get { return _CreatorID; } set { _CreatorID = value; } }
		/// <summary>
		/// The getter hands out the stored array itself, so a caller writing to its elements
		/// changes this game's data.
		/// </summary>
		public int[] PlayerIDs { get { return _PlayerIDs; } set { _PlayerIDs = value; } }

		public string Name { get { return _Name; } set { _Name = value; } }
		public string MapPackName { get { return _MapPackName; } set { _MapPackName = value; } }
		public string MapName { get { return _MapName; } set { _MapName = value; } }
		public string Password { get { return _Password; } set { _Password = value; } }

	}
}
