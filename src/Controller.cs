/*
 * Runs one-time startup on a singleton: it disables multitouch, decides HD quality and frame rate,
 * loads local languages, then initializes FacebookManager and game data. Awake calls InitCheck,
 * and the isInitialized flag makes later calls do nothing. SetupQuality has its own flag, so
 * quality is decided once.
 */
using Belvinia;
using Belvinia.Entities;
using Belvinia.Services;
using FenvaLin.Localization;

public class Controller : Singleton<Controller>
{
	private bool qualitySetup = false;
	public bool ShouldOptimizePerformance;
    
	protected Controller()
	{
		QualityHD = false;
		ShouldOptimizePerformance = true;
	}
	public bool QualityHD { get; private set; }

	private bool isInitialized = false;

	private void Awake()
	{
		InitCheck();
	}

	public void InitCheck()
	{
		if (!isInitialized)
		{
			isInitialized = true; // to prevent multiple initialization

			// HACK for Unity bug (http://forum.unity3d.com/threads/issue-with-multitouch.476605/)  when device does not have accelerometer, unity show 2 touches from one finger)
			UnityEngine.Input.multiTouchEnabled = false;

			SetupQuality();
			LocalizationManager.Instance.LoadLocalLanguages();

			FacebookManager.Instance.Init();
			GameDataManager.Instance.Load();
		}
	}
    

	public void SetupQuality()
	{
		if (qualitySetup == false)
		{
			qualitySetup = true;
			// HD needs a screen taller than 810 pixels and, when dpi is known (non-zero), a dpi
			// above 250. For example, 1080 px at 0 dpi is HD, while 1080 px at 200 dpi is not.
			QualityHD = UnityEngine.Screen.height > 810 && (UnityEngine.Screen.dpi > 0?(UnityEngine.Screen.dpi > 250):true);
            
			ShouldOptimizePerformance = CheckIfShouldOptimizePerformance();
		}
	}

	private bool CheckIfShouldOptimizePerformance()
	{
		bool result = false;
        
		switch (UnityEngine.Application.platform)
		{
			case UnityEngine.RuntimePlatform.Android:
				result = !QualityHD;
				break;
		}

		// Only non-HD Android devices are capped at 30 fps; all others get 60.
		UnityEngine.Application.targetFrameRate = result ? 30 : 60;
		return result;
	}
}
