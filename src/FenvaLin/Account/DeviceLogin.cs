/*
 * Logs in with a server account tied to this device, using an email and password both derived from
 * the device's unique id. A PlayerPrefs flag records whether that account exists. Login either
 * creates the account, which then leads to a session, or opens a session directly. A successful
 * session sets the flag and creates the player profile.
 */
using System;
using UnityEngine;

using Belvinia;
using Belvinia.Entities;
using Belvinia.Services;


namespace FenvaLin.Account
{
	public class DeviceLogin : Singleton<DeviceLogin>, IAccountLogin
	{
		#region Login management

		private const string USER_CREATED_KEY = "USER_CREATED_KEY";
		private const string PAST_LOGIN_SCREEN = "PAST_LOGIN_SCREEN";

		// Public

		public bool IsLoggedIn
		{
			get { return SessionsService.Instance.CurrentSession != null; }
		}

		public bool HasAccountCreated
		{
			// Convert.ToBoolean ignores case, so both the True written by this setter and the true
			// written by the handlers read back as true.
			get { return System.Convert.ToBoolean(PlayerPrefs.GetString(USER_CREATED_KEY, "false")); }
			set
			{
				PlayerPrefs.SetString(USER_CREATED_KEY, value.ToString());
				PlayerPrefs.Save();
			}
		}

		public string Email
		{
			get { return GetUniqueId.GetDeviceUniqueId() + "@selrolor.fr"; }
		}

		private string Password
		{
			get { return GetUniqueId.GetDeviceUniqueId(); }
		}

		public void Login(Action onSuccess, Action<Exception> onFail)
		{
			// Stored in fields so the asynchronous handlers can reach them; a second call made
			// before the first finishes replaces them.
			onLoginSuccess = onSuccess;
			onLoginFail = onFail;

			if (!IsLoggedIn)
			{
				if (!HasAccountCreated)
				{
					CreateAccount();
				}
				else
				{
					CreateSession();
				}
			}
			else
			{
				if (onLoginSuccess != null)
					onLoginSuccess();
			}
		}

		/// <summary>
		/// Only drops the current session; the flag stays set, so the next Login opens a session
		/// instead of creating an account.
		/// </summary>
		public void Logout(Action onSuccess, Action<Exception> onFail)
		{
			if (IsLoggedIn)
				SessionsService.Instance.CurrentSession = null;

			if (onSuccess != null)
				onSuccess();
		}

		/// <summary>
		/// Removing the flag makes the next Login create a server account again.
		/// </summary>
		public void DeleteLoginData()
		{
			PlayerPrefs.DeleteKey(USER_CREATED_KEY);
			PlayerPrefs.Save();
		}
		#endregion

		#region Account management

		// Private

		private Action onLoginSuccess;
		private Action<Exception> onLoginFail;

		private void CreateAccount()
		{
			Belvinia.Entities.Account accountInfo = new Belvinia.Entities.Account
			{
				email_address = this.Email,
				password = this.Password,
				fullname = "Player" + GetUniqueId.GetDeviceUniqueId() + Application.systemLanguage,
			};

			BelviniaManager.Instance.CreateAccount(accountInfo, OnAccountCreated, OnAccountCreatingFail);
		}

		private void CreateSession()
		{
			LoginData sessionInfo = new LoginData
			{
				email_address = this.Email,
				password = this.Password,
			};

			BelviniaManager.Instance.CreateSession(sessionInfo, OnSessionCreated, OnSessionFail);
		}

		// Event handlers

		private void OnAccountCreated(Belvinia.Entities.Account account)
		{
			PlayerPrefs.SetString(USER_CREATED_KEY, "true");
			PlayerPrefs.Save();

			CreateSession();
		}

		/// <summary>
		/// A failed creation still tries a session with the same device credentials.
		/// </summary>
		private void OnAccountCreatingFail(Exception ex)
		{
            CreateSession();
		}

		private void OnSessionCreated(Session session)
		{
			PlayerPrefs.SetString(USER_CREATED_KEY, "true");
			PlayerPrefs.Save();

			// Creating profile needs to be called for every device account, cause old device IDs have no ties to servers.
			AccountManager.Instance.CreatePlayerProfile(onLoginSuccess, onLoginFail);
		}

		/// <summary>
		/// Resets the flag and restarts from account creation.
		/// </summary>
		private void OnSessionFail(Exception ex)
		{
			Debug.LogError("[DeviceLogin] Creating session failed. ex:" + ex.Message);
			PlayerPrefs.SetString(USER_CREATED_KEY, "false");
			PlayerPrefs.Save();

			CreateAccount();
		}
		#endregion
	}
}
