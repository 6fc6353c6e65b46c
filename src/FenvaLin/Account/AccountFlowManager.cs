using System;
using UnityEngine;

namespace FenvaLin.Account
{
	/// <summary>
	/// The sign-in flows of the game over DeviceLogin and FacebookLogin. The way the player last
	/// signed in is kept on the device, so the next start signs in the same way.
	/// </summary>
	public class AccountFlowManager : Singleton<AccountFlowManager>
	{
		private const string LOGIN_METHOD_KEY = "LOGIN_METHOD";

		/// <summary>
		/// The way the player last signed in, or null when he has not or signed out.
		/// </summary>
		internal static LoginMethodType? LastLoginMethod
		{
			get
			{
				string saved = PlayerPrefs.GetString(LOGIN_METHOD_KEY, string.Empty);
				if (saved == LoginMethodType.Facebook.ToString())
					return LoginMethodType.Facebook;
				if (saved == LoginMethodType.Device.ToString())
					return LoginMethodType.Device;
				return null;
			}
			set
			{
				PlayerPrefs.SetString(LOGIN_METHOD_KEY, value.HasValue ? value.Value.ToString() : string.Empty);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Signs in again the way the player last did. Fails (with no inner exception) when he never
		/// signed in on this device or signed out.
		/// </summary>
		public void TryToLogin(Action<LoginMethodType> onSuccess, Action<Exception> onFail)
		{
			LoginMethodType? method = LastLoginMethod;
			if (method == LoginMethodType.Facebook)
			{
				LoginFacebook(false, () => { if (onSuccess != null) onSuccess(LoginMethodType.Facebook); }, onFail);
			}
			else if (method == LoginMethodType.Device && DeviceLogin.Instance.HasAccountCreated)
			{
				LoginDevice(() => { if (onSuccess != null) onSuccess(LoginMethodType.Device); }, onFail);
			}
			else if (onFail != null)
			{
				onFail(new Exception("No previous login on this device"));
			}
		}

		public void LoginDevice(Action onSuccess, Action<Exception> onFail)
		{
			DeviceLogin.Instance.Login(() =>
			{
				LastLoginMethod = LoginMethodType.Device;
				if (onSuccess != null) onSuccess();
			}, onFail);
		}

		public void LoginFacebook(bool autoCreateAccount, Action onSuccess, Action<Exception> onFail)
		{
			FacebookLogin.Instance.Login(autoCreateAccount, () =>
			{
				LastLoginMethod = LoginMethodType.Facebook;
				if (onSuccess != null) onSuccess();
			}, onFail);
		}

		/// <summary>
		/// Ties the Facebook user to the device account signed in now (or signs in to the account
		/// that user already has); from then on the player signs in with Facebook.
		/// </summary>
		public void AttachFacebook(Action onSuccess, Action<Exception> onFail)
		{
			FacebookLogin.Instance.AttachOAuthService(() =>
			{
				LastLoginMethod = LoginMethodType.Facebook;
				if (onSuccess != null) onSuccess();
			}, onFail);
		}

		/// <summary>
		/// Leaves the Facebook account and goes back to a device account.
		/// </summary>
		public void DetachFacebook(Action onSuccess, Action<Exception> onFail)
		{
			FacebookLogin.Instance.DetachOAuthService(() =>
			{
				LastLoginMethod = LoginMethodType.Device;
				if (onSuccess != null) onSuccess();
			}, onFail);
		}

		public void LogoutDevice(Action onSuccess, Action<Exception> onFail)
		{
			DeviceLogin.Instance.Logout(() =>
			{
				LastLoginMethod = null;
				if (onSuccess != null) onSuccess();
			}, onFail);
		}

		public void LogoutFacebook(Action onSuccess, Action<Exception> onFail)
		{
			FacebookLogin.Instance.Logout(() =>
			{
				LastLoginMethod = null;
				if (onSuccess != null) onSuccess();
			}, onFail);
		}
	}
}
