/*
 * Shows a web survey in an embedded UniWebView, sized by percentage insets, and rewards the player
 * once the form's response page loads. Start wires the view's callbacks, configures it, loads a
 * localized URL, and then opens the survey if OpenSurvey was called before Start ran. After Start,
 * OpenSurvey loads, shows and reloads the view. A page message or a close request hides the view.
 * When a load finishes on a URL ending in "/formResponse", the view is hidden and the reward modal
 * is set up with a callback that grants 5000 and 50 currency and logs analytics. The profile is
 * then marked as having filled the survey.
 */
using UnityEngine;
using FenvaLin.Player;
using FenvaLin.Localization;

public class PlayerSurveyHandler : MonoBehaviour
{
    [SerializeField]
    [Header( "References" )]
    private UniWebView webView;
    [SerializeField]
    private GameObject underWebViewParent;
    [SerializeField]
    [Header( "Settings" )]
    [Range(0f, 100f)]
    private int percentWidth;
    [SerializeField]
    [Range(0f, 100f)]
    private int percentHeight;

    /// <summary>
    /// Suffix compared with the end of currentUrl in OnLoadComplete to detect the form's response
    /// page.
    /// </summary>
    private const string FINAL_PAGE_URL_TAIL = "/formResponse";

    /// <summary>
    /// Set when OpenSurvey runs before Start; Start reads it and opens the survey at the end of its
    /// setup.
    /// </summary>
    private bool toOpenAfterStart;
    /// <summary>
    /// True once Start has attached callbacks and loaded the URL; until then OpenSurvey only
    /// records the request.
    /// </summary>
    private bool initialized;

    // Use this for initialization
    void Start()
    {

        webView.OnWebViewShouldClose += OnWebViewShouldClose;
        webView.OnReceivedMessage += OnReceivedMessage;
        webView.OnLoadComplete += OnLoadComplete;
        webView.InsetsForScreenOreitation += InsetsForScreenOreitation;
        webView.SetBackgroundColor( Color.white );
        webView.SetHorizontalScrollBarShow( true );
        webView.SetVerticalScrollBarShow( true );
        webView.SetShowSpinnerWhenLoading( false );

        webView.backButtonEnable = false;
        // With auto-show off, the view loads out of sight and appears only when Show is called.
        webView.autoShowWhenLoadComplete = false;
        webView.toolBarShow = false;
        webView.zoomEnable = true;

        webView.url = LocalizationManager.Instance.GetLocalizedString( "ID_PLAYER_SURVEY_GOOGLE_FORM_LINK" );
        webView.Load();
        initialized = true;

        // Opens a request made before initialization, now that the view has its URL and callbacks.
        if( toOpenAfterStart )
        {
            OpenSurvey();
        }

    }

    public void OpenSurvey()
    {
        gameObject.SetActive( true );
        // Before Start runs, the view has no URL or handlers yet, so the request is deferred
        // through toOpenAfterStart.
        if( initialized )
        {
            webView.Load();
            Show();
            webView.Reload();
        }
        else
        {
            toOpenAfterStart = true;
        }
    }

    public void CancelSurvey()
    {
        Hide();
    }

    void Show()
    {
        gameObject.SetActive( true );
        webView.enabled = true;
        webView.Show();
        underWebViewParent.SetActive( true );
    }

    void Hide()
    {
        gameObject.SetActive( false );
        webView.enabled = false;
        webView.Hide();
        underWebViewParent.SetActive( false );
    }

    void OnReceivedMessage( UniWebView webView, UniWebViewMessage message )
    {
        Hide();
    }

    UniWebViewEdgeInsets InsetsForScreenOreitation( UniWebView webView, UniWebViewOrientation orientation )
    {

        // Half of the unused width goes on each side, for example percentWidth 80 on a 1000 px
        // screen gives 1000 * 0.2 / 2 = 100 px left and right.
        float horizontal = UniWebViewHelper.screenWidth * ( 1f - percentWidth * 0.01f ) / 2;
        float vertical = UniWebViewHelper.screenHeight * ( 1f - percentHeight * 0.01f ) / 2;
        // The vertical inset fills the first and third arguments and the horizontal inset the
        // second and fourth; the float values are truncated to int.
        return new UniWebViewEdgeInsets( ( int )vertical, ( int )horizontal, ( int )vertical, ( int )horizontal );
    }

    bool OnWebViewShouldClose( UniWebView webView )
    {
        Hide();
        // Returning false stops the view from closing itself; Hide keeps it around for a later
        // OpenSurvey.
        return false;
    }

    void OnLoadComplete( UniWebView webView, bool success, string errorMessage )
    {

        string url = webView.currentUrl;
        // The success flag is not checked, so only the URL decides. A URL must be strictly longer
        // than the suffix to be examined.
        if( url.Length > FINAL_PAGE_URL_TAIL.Length )
        {
            // The last 13 characters are compared ordinally with the suffix, which amounts to an
            // ends-with test.
            string urlTail = url.Substring( url.Length - FINAL_PAGE_URL_TAIL.Length, FINAL_PAGE_URL_TAIL.Length );
            if( urlTail == FINAL_PAGE_URL_TAIL )
            {
                //This is the final page of the google form
                Hide();
                ( ScreenManager.Instance as FENVALINScreenManager ).SurveyRewardModal.Setup(
                    () =>
                    {
                        // The waiting popup covers the asynchronous currency grant and is cleared
                        // in its completion callback.
                        Helpers.ShowWaitingPopup( true );
                        //Returning the player his reward
                        PlayerInventory.Instance.AddCurrencies( 5000, 50, ( bool allOk ) =>
                        {
                            Helpers.ShowWaitingPopup( false );
                            ( ScreenManager.Instance as FENVALINScreenManager ).refreshUI();

                            // The analytics resource events are sent inside the grant callback
                            // after the UI refresh, whatever allOk reports.
                            GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace( "_", string.Empty ), 5000, "Reward", "SurveyFilledReward" );
                            GameAnalyticsSDK.GameAnalytics.NewResourceEvent( GameAnalyticsSDK.GAResourceFlowType.Source, "C_HARD".Replace( "_", string.Empty ), 50, "Reward", "SurveyFilledReward" );
                        } );
                    },
                    5000,
                    50 );

                //The user completed the survey
                PlayerProfile.Instance.SetSurveyFilled();
            }
        }
    }
}
