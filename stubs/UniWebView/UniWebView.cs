// Stand-in for UniWebView 2 (an in-game web view; outside library, not rebuilt): no page is fetched or drawn. The component
// records what it is asked to show (url, currentUrl, shown, its settings) and raises its load event as the view would: Load
// completes at once on the url, and the page's user is played by NavigateTo (a page the user reached, e.g. a form's
// answer page). No page sends a message and no back button is pressed here.
using UnityEngine;

public enum UniWebViewOrientation
{
    Portrait,
    LandScape
}

public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

/// <summary>A message a page sends with a "scheme://path?key=value" link (none is sent here).</summary>
public struct UniWebViewMessage
{
}

public static class UniWebViewHelper
{
    public static int screenWidth
    {
        get { return Screen.width; }
    }

    public static int screenHeight
    {
        get { return Screen.height; }
    }
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate UniWebViewEdgeInsets InsetsForScreenOreitationDelegate(UniWebView webView, UniWebViewOrientation orientation);

    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event InsetsForScreenOreitationDelegate InsetsForScreenOreitation;

    public string url;
    public bool backButtonEnable = true;
    public bool autoShowWhenLoadComplete;
    public bool toolBarShow;
    public bool zoomEnable;

    /// <summary>The page shown now (null before the first load).</summary>
    public string currentUrl { get; private set; }

    /// <summary>True while the view is on screen.</summary>
    public bool Shown { get; private set; }

    /// <summary>Insets of the view on the screen, as the game gave them when it was shown.</summary>
    public UniWebViewEdgeInsets insets { get; private set; }

    public void SetBackgroundColor(Color color) { }
    public void SetHorizontalScrollBarShow(bool show) { }
    public void SetVerticalScrollBarShow(bool show) { }
    public void SetShowSpinnerWhenLoading(bool show) { }

    /// <summary>Loads url: the page is the one asked for.</summary>
    public void Load()
    {
        NavigateTo(url);
    }

    public void Reload()
    {
        NavigateTo(currentUrl ?? url);
    }

    public void Show()
    {
        Shown = true;
        if (InsetsForScreenOreitation != null)
        {
            insets = InsetsForScreenOreitation(this, Screen.width > Screen.height ? UniWebViewOrientation.LandScape : UniWebViewOrientation.Portrait);
        }
    }

    public void Hide()
    {
        Shown = false;
    }

    /// <summary>The view has reached this page (the user followed a link or sent a form).</summary>
    public void NavigateTo(string pageUrl)
    {
        currentUrl = pageUrl;
        bool success = !string.IsNullOrEmpty(pageUrl);
        if (success && autoShowWhenLoadComplete)
        {
            Show();
        }
        if (OnLoadComplete != null)
        {
            OnLoadComplete(this, success, success ? null : "No url to load");
        }
    }
}
