// Stand-in for the PlayFab client SDK: the request and result records of the calls the game makes
// (login with a custom id, reading and updating user data).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest
	{
		public string CustomId;
		public bool CreateAccount;
	}

	public class LoginResult
	{
		public string PlayFabId;
	}

	public class GetUserDataRequest
	{
		public string PlayFabId;
	}

	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data;
		public uint DataVersion;
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
	}

	public class UpdateUserDataResult
	{
		public uint DataVersion;
	}

	public class UserDataRecord
	{
		public string Value;
	}
}
