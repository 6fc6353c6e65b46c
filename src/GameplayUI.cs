/*
 * Builds the in-match interface when the scene loads: Awake instantiates the main, bottom, result
 * and podium prefabs under this object and caches their controllers, leaving results and podium
 * hidden. Start then sets up the top bar from GameplayController's leading player's team, so that
 * controller must already exist. ShowGameplayUI shows or hides the play panels and the map's roads
 * together, and ShowResults uses it to hide them.
 */
using UnityEngine;

public class GameplayUI : MonoBehaviour {

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null outside this object's lifetime; a
    /// second instance overwrites it.
    /// </summary>
    public static GameplayUI Instance;

    public PreGameController PreGameController;
    public InGameTopUIController TopUI;
    public InGameMiddleUIController InfoBubbles;
    public InGameBottomUIController BottomUI;
    public ResultScreen ResultScreen;
    public PodiumScreen PodiumScreen;


    void Awake() {
        Instance = this;
        
        var mainUi = (GameObject) Instantiate(MainGameplayUIPrefab);
        mainUi.transform.SetParent(transform);
        mainUi.transform.localScale = Vector3.one;
        // FindChild searches only direct children by name, so a renamed prefab child gives null
        // and GetComponent then throws.
        TopUI = mainUi.transform.FindChild("UIController").GetComponent<InGameTopUIController>();
        InfoBubbles = mainUi.transform.FindChild("MiddleUIController").GetComponent<InGameMiddleUIController>();

        var bottomUi = (GameObject)Instantiate(BottomGameplayUIPrefab);
        bottomUi.transform.SetParent(transform);
        bottomUi.transform.localScale = Vector3.one;
        BottomUI = bottomUi.transform.FindChild("BottomUIController").GetComponent<InGameBottomUIController>();

        ResultScreen = ((GameObject) Instantiate(GameplayResultsPrefab)).GetComponent<ResultScreen>();
        ResultScreen.transform.SetParent(transform);
        ResultScreen.transform.localScale = Vector3.one;
        ResultScreen.gameObject.SetActive(false);

        PodiumScreen = ((GameObject) Instantiate(GameplayPodiumPrefab)).GetComponent<PodiumScreen>();
        PodiumScreen.transform.SetParent(transform);
        PodiumScreen.transform.localScale = Vector3.one;
        PodiumScreen.gameObject.SetActive(false);
    }
    
    void Start() {
        TopUI.Init(GameplayController.Instance.PlayerLeader.Team);
    }

    void OnDestroy() {
        Instance = null;
    }

    public GameObject PreGameplayUIPrefab;
    public GameObject MainGameplayUIPrefab;
    public GameObject BottomGameplayUIPrefab;
    public GameObject GameplayResultsPrefab;
    public GameObject GameplayPodiumPrefab;
    public GameObject DebugAIWindowPrefab;

    public void ShowResults() {
        ResultScreen.TransitionIn();
        ShowGameplayUI(false, false);
    }
    
    public void ShowGameplayUI(bool show, bool leavePreGameplay = false) {
        // The top controller's parent is the instantiated main UI root, so the whole main prefab
        // is toggled here.
        TopUI.transform.parent.gameObject.SetActive(show);
        InfoBubbles.gameObject.SetActive(show);
        // Passing show false with leavePreGameplay true hides everything except the bottom panel.
        BottomUI.transform.parent.gameObject.SetActive(show || leavePreGameplay);

        GameplayController.Instance.Map.RoadParent.SetActive(show);
    }

    public void OnQuitClick() {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

        GameplayController.Instance.Quit();
    }

}
