using System;
using FenvaLin.Player;

namespace FenvaLin.Account
{
	/// <summary>
	/// The player's account once signed in: makes sure it has a game profile and tells which way
	/// it was signed in to.
	/// </summary>
	public class AccountManager
	{
		private static AccountManager instance;

		public static AccountManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AccountManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// True when the current session was opened with Facebook.
		/// </summary>
		public bool IsCurrentAccountFacebook
		{
			get { return AccountFlowManager.LastLoginMethod == LoginMethodType.Facebook && FacebookLogin.Instance.IsLoggedIn; }
		}

		/// <summary>
		/// Gives the signed-in account its game profile: an account without one gets a new profile
		/// made from the server's profile template. Then the profile is loaded.
		/// </summary>
		public void CreatePlayerProfile(Action onSuccess, Action<Exception> onFail)
		{
			BelviniaManager.Instance.GetProfile(
				(Belvinia.Entities.Profile[] profiles) =>
				{
					if (profiles == null || profiles.Length == 0)
					{
						BelviniaManager.Instance.CreateProfileFromTemplate(
							(Belvinia.Entities.TemplatedProfile profile) => PlayerProfile.Instance.LoadPlayerProfile(onSuccess, onFail),
							onFail);
					}
					else
					{
						PlayerProfile.Instance.LoadPlayerProfile(onSuccess, onFail);
					}
				},
				onFail);
		}
	}
}
