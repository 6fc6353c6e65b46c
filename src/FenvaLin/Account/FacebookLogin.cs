/*
 * Signs the player in through Facebook and links a Facebook identity to the device account. Entry
 * points store the caller's callbacks in shared fields, log into FacebookManager if needed, then
 * call BelviniaManager. The handlers finish through those fields. A created session ends with
 * AccountManager creating the player profile. Attaching requires a device session and then either
 * switches to the existing Facebook account or enables Facebook on the current one.
 */
using System;
using UnityEngine;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Services;

namespace FenvaLin.Account
{
	public class FacebookLogin : Singleton<FacebookLogin>, IAccountLogin
	{
		#region Public

		public bool IsLoggedIn
		{
			get { return FacebookManager.Instance.IsLoggedIn; }
		}

		/// <summary>
		/// autoCreateAccount is only forwarded to LoginWithOAuth; when Facebook is not yet logged
		/// in, the session is created from the Facebook login callback.
		/// </summary>
		public void Login(bool autoCreateAccount, Action onSuccess, Action<Exception> onFail)
		{
			onLoginSuccess = onSuccess;
			onLoginFail = onFail;

			if (!IsLoggedIn)
				LogIntoFacebook(autoCreateAccount);
			else
				CreateSessionWithFacebook(autoCreateAccount);
		}

		public void Logout(Action onSuccess, Action<Exception> onFail)
		{
			if (IsLoggedIn)
			{
				SessionsService.Instance.CurrentSession = null;
				FacebookManager.Instance.Logout(null);
			}

			if (onSuccess != null)
				onSuccess();
		}

		public void DeleteLoginData()
		{

		}

		#region OAuth

		// Public

		public void AttachOAuthService(Action onSuccess, Action<Exception> onFail)
		{
			// Stored first because every later step, including the retry after Facebook login,
			// reports through these fields.
			onLoginSuccess = onSuccess;
			onLoginFail = onFail;

			// Attaching facebook account is possible only if we already have account created.
			if (DeviceLogin.Instance.IsLoggedIn)
			{
				// Check if we are already logged in to facebook
				if (this.IsLoggedIn)
				{
					IsFacebookAccountCreated(OnOAuthUserVerificationSuccess, OnOAuthUserVerificationFailed);
				}
				else
				{
					// Log in to facebook.
					FacebookManager.Instance.Login(() =>
					{
						// Re-enters with the same callbacks; now logged in, the call continues to
						// the account check.
						AttachOAuthService(onSuccess, onFail);		
					},
					FacebookLoginFailed);
				}
			}
			else
			{
				if (onLoginFail != null)
					onLoginFail(new Exception("Can't attach OAuth because lack of session"));
			}
		}

		/// <summary>
		/// Asks the server whether the current Facebook user id is already used. If Facebook is not
		/// logged in, it logs in first and points onLoginFail at errorCallback, so a failed
		/// Facebook login reaches this caller.
		/// </summary>
		public void IsFacebookAccountCreated(Action<bool> callback, Action<Exception> errorCallback)
		{
			if (this.IsLoggedIn == true)
			{
				BelviniaManager.Instance.OAuthIsUserIdUsed(FacebookManager.Instance.GetUserId(), "facebook", callback, errorCallback);
			}
			else
			{
				onLoginFail = errorCallback;

				FacebookManager.Instance.Login(() =>
				{
					BelviniaManager.Instance.OAuthIsUserIdUsed(FacebookManager.Instance.GetUserId(), "facebook", callback, errorCallback);
				},
				FacebookLoginFailed);
			}		
		}

		public void DetachOAuthService(Action onSuccess, Action<Exception> onFail)
		{
            // Just logout
			this.Logout(null, null);

			// Once the logout clears the session, a device login restores the device account
			// session.
			DeviceLogin.Instance.Login(onSuccess, onFail);
		}

		#endregion
		#endregion

		#region Session booting

		// Private

		private Action onLoginSuccess;
		private Action<Exception> onLoginFail;

		private void LogIntoFacebook(bool autoCreateAccount)
		{
			FacebookManager.Instance.Login(
				() => { CreateSessionWithFacebook(autoCreateAccount); }, 
				FacebookLoginFailed
			);
		}

		private void CreateSessionWithFacebook(bool autoCreateAccount)
		{
			const string providerName = "facebook";

			BelviniaManager.Instance.LoginWithOAuth(providerName, FacebookManager.Instance.GetUserId(), FacebookManager.Instance.GetAccessToken(), autoCreateAccount, OnSessionCreated, OnSessionFail);
		}

		// Event handlers

		private void FacebookLoginFailed(string error)
		{
			Debug.LogError("[FacebookLogin] Creating session failed. ex:" + error);

			if (onLoginFail != null)
				onLoginFail(new Exception(error));
		}

		/// <summary>
		/// Completes a successful attach once the account update returns.
		/// </summary>
		private void OnUpdateSuccess()
		{
			if (onLoginSuccess != null)
				onLoginSuccess();
		}

		private void OnUpdateFail(Exception ex)
		{
			Debug.LogError("[FacebookLogin] Creating session failed. ex:" + ex.Message);

			if (onLoginFail != null)
				onLoginFail(ex);
		}

		/// <summary>
		/// Every Facebook session ends with creating the player profile using the stored callbacks.
		/// </summary>
		private void OnSessionCreated(Session session)
		{
			AccountManager.Instance.CreatePlayerProfile(onLoginSuccess, onLoginFail);
		}

		private void OnSessionFail(Exception ex)
		{
			Debug.LogError("[FacebookLogin] Creating session failed. ex:" + ex.Message);

			if (onLoginFail != null)
				onLoginFail(ex);
		}

		#endregion

		#region OAuth

		// Event handlers

		private void OnOAuthUserVerificationSuccess(bool oauthUserExists)
		{
			// An id already in use means the Facebook account exists, so the device session is
			// dropped and the player logs in through Facebook without auto-creating an account.
			// Otherwise, Facebook is enabled on the current account.
			if (oauthUserExists)
			{
				DeviceLogin.Instance.Logout(null, null);

				this.Login(false, onLoginSuccess, onLoginFail);
			}
			else
			{
				BelviniaManager.Instance.EnableAuthorization("facebook", FacebookManager.Instance.GetUserId(), FacebookManager.Instance.GetAccessToken(), OnAttachSuccess, OnAttachFail);
			}
		}

		/// <summary>
		/// The new email joins the Facebook user id and the device email with an underscore; for
		/// example, user id 12345 gives 12345_ followed by the device email.
		/// </summary>
		private void OnAttachSuccess(OAuthAccount oauthAccount)
		{
			// When passed email is not empty, does not matter what will be passed to oauth account's
			// email address. Currently will be ignored. Using dummy email address
			Belvinia.Entities.Account accountChangePassword = new Belvinia.Entities.Account
			{
				email_address = String.Format("{0}_{1}", FacebookManager.Instance.GetUserId(), DeviceLogin.Instance.Email),
			};

			// Clearing the device flag makes a later device Login create an account rather than
			// open a session with the device credentials.
			DeviceLogin.Instance.HasAccountCreated = false;
			BelviniaManager.Instance.UpdateAccount(accountChangePassword, OnUpdateSuccess, OnUpdateFail);
		}

		private void OnAttachFail(Exception ex)
		{
			Debug.LogError("[FacebookLogin] OnAttachFail. ex:" + ex.Message);

			if (onLoginFail != null)
				onLoginFail(ex);
		}

		private void OnOAuthUserVerificationFailed(Exception ex)
		{
			Debug.LogError("[FacebookLogin] OnOAuthUserVerificationFailed. ex:" + ex.Message);

			if (onLoginFail != null)
				onLoginFail(ex);
		}
		#endregion
	}
}
