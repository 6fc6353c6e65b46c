using UnityEngine;

public static class AndroidExternal
{
	private static string packageName = "fr.selrolor.UnityTools";
	/// <summary>
	/// Created in the static initializer, so this first use needs the Android Java side and the
	/// plugin class present.
	/// </summary>
	private static AndroidJavaClass _ExtraUtils = new AndroidJavaClass(packageName + ".ExtraUtils"); //keep a static reference to the java class for calling static functions
	//_____________________________________________________________
	//AndroidJavaObject   is an object Instance
	//AndroidJavaClass,   allows to call static functions
	
	public static void DisplayRateAppPopup()
	{
		// Calls the plugin's static RateApp method with the app's bundle id, which opens the store
		// rating prompt.
		_ExtraUtils.CallStatic("RateApp", Globals.BUNDLE_ID_OR_PACKAGE_NAME);
	}
}
