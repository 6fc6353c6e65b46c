using System;

namespace FenvaLin.Account
{
	/// <summary>
	/// What every way of signing in (device, Facebook) offers.
	/// </summary>
	public interface IAccountLogin
	{
		bool IsLoggedIn { get; }

		void Logout(Action onSuccess, Action<Exception> onFail);

		void DeleteLoginData();
	}
}
