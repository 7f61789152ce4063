// Stand-in for the PlayFab client SDK (PlayFabClientAPI, PlayFabError): a back-end kept in this
// process's memory. Login with a custom id makes (or, with CreateAccount, creates) an account whose
// PlayFabId is derived from the custom id; each account keeps its user data and a DataVersion that
// grows with every update. Answers reach the game on its main thread, queued with
// UnityEngine.Player.Enqueue, as the real calls answer later rather than inside the call.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using PlayFab.ClientModels;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		private class Account
		{
			public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
			public uint DataVersion;
		}

		private static readonly object s_gate = new object();
		// PlayFabId -> account.
		private static readonly Dictionary<string, Account> s_accounts = new Dictionary<string, Account>();
		private static string s_loggedInId;

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (string.IsNullOrEmpty(request.CustomId))
			{
				Fail(errorCallback, "InvalidParams", "CustomId is required");
				return;
			}

			string playFabId = IdFor(request.CustomId);
			lock (s_gate)
			{
				if (!s_accounts.ContainsKey(playFabId))
				{
					if (!request.CreateAccount)
					{
						Fail(errorCallback, "AccountNotFound", "No account for custom id " + request.CustomId);
						return;
					}
					s_accounts[playFabId] = new Account();
				}
				s_loggedInId = playFabId;
			}

			LoginResult result = new LoginResult { PlayFabId = playFabId };
			Answer(resultCallback, result);
		}

		// The data of the given player (the logged-in one when PlayFabId is null), as fresh records.
		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			GetUserDataResult result = new GetUserDataResult { Data = new Dictionary<string, UserDataRecord>() };
			lock (s_gate)
			{
				if (s_loggedInId == null)
				{
					Fail(errorCallback, "NotLoggedIn", "Log in before reading user data");
					return;
				}

				string playFabId = request.PlayFabId ?? s_loggedInId;
				Account account;
				if (!s_accounts.TryGetValue(playFabId, out account))
				{
					Fail(errorCallback, "AccountNotFound", "No account " + playFabId);
					return;
				}

				foreach (KeyValuePair<string, string> pair in account.Data)
				{
					result.Data[pair.Key] = new UserDataRecord { Value = pair.Value };
				}
				result.DataVersion = account.DataVersion;
			}
			Answer(resultCallback, result);
		}

		// Sets the given keys and removes KeysToRemove on the logged-in player's data.
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			UpdateUserDataResult result = new UpdateUserDataResult();
			lock (s_gate)
			{
				if (s_loggedInId == null)
				{
					Fail(errorCallback, "NotLoggedIn", "Log in before writing user data");
					return;
				}

				Account account = s_accounts[s_loggedInId];
				if (request.Data != null)
				{
					foreach (KeyValuePair<string, string> pair in request.Data)
					{
						account.Data[pair.Key] = pair.Value;
					}
				}
				if (request.KeysToRemove != null)
				{
					foreach (string key in request.KeysToRemove)
					{
						account.Data.Remove(key);
					}
				}
				account.DataVersion++;
				result.DataVersion = account.DataVersion;
			}
			Answer(resultCallback, result);
		}

		// The same custom id always gives the same 16-hex-digit id.
		private static string IdFor(string customId)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(customId));
			return Convert.ToHexString(hash, 0, 8);
		}

		private static void Answer<T>(Action<T> callback, T result)
		{
			if (callback != null) { UnityEngine.Player.Enqueue(() => callback(result)); }
		}

		private static void Fail(Action<PlayFabError> callback, string error, string message)
		{
			PlayFabError playFabError = new PlayFabError(error, message);
			if (callback != null) { UnityEngine.Player.Enqueue(() => callback(playFabError)); }
		}
	}

	public class PlayFabError
	{
		private readonly string m_error;
		private readonly string m_message;

		internal PlayFabError(string error, string message)
		{
			m_error = error;
			m_message = message;
		}

		public string GenerateErrorReport()
		{
			return m_error + ": " + m_message;
		}
	}
}
