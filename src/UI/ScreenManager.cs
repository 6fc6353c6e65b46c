using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the screens of the menu scene: one current screen at a time, the way back through the
/// screens visited, and the modals and panels opened over them. It also gives every screen the
/// modals that are shared across the menu.
/// </summary>
public abstract class ScreenManager : MonoBehaviour
{
    /// <summary>
    /// The manager of the loaded menu scene; null while none is loaded.
    /// </summary>
    public static ScreenManager Instance;

    /// <summary>
    /// The screen shown; set in the scene to the screen shown first, which Awake may change.
    /// </summary>
    public AbstractScreen currentScreen;

    /// <summary>
    /// Every screen of the scene.
    /// </summary>
    public AbstractScreen[] screenList;

    /// <summary>
    /// Overlay shown while a screen waits for the server.
    /// </summary>
    public GameObject LoadingScreen;

    /// <summary>
    /// Asks the main screen to scroll to the current career step when it next comes in.
    /// </summary>
    public bool FocusOnCurrentCareerStep;

    /// <summary>
    /// Asks the main screen to scroll to the hub card when it next comes in.
    /// </summary>
    public bool FocusOnMainHub;

    /// <summary>
    /// Screens visited before the current one, oldest first.
    /// </summary>
    private List<AbstractScreen> history = new List<AbstractScreen>();

    /// <summary>
    /// Modals and panels opened over the screens that may still be showing.
    /// </summary>
    private List<InteractiveElement> openElements = new List<InteractiveElement>();

    /// <summary>
    /// True while a modal or panel opened over the screen is still showing.
    /// </summary>
    public bool ElementEnabled
    {
        get
        {
            openElements.RemoveAll(e => e == null || !e.gameObject.activeSelf);
            return openElements.Count > 0;
        }
    }

    public virtual void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Hides every screen but the current one, then brings the current one in.
    /// </summary>
    public virtual void Start()
    {
        for (int i = 0; i < screenList.Length; i++)
        {
            if (screenList[i] != currentScreen)
            {
                screenList[i].Disable();
            }
        }
        Show(null, currentScreen);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Changes to a screen opened for a model. The model's choice is already saved by the caller
    /// (the selected career step or competition), which is what the screens read.
    /// </summary>
    public virtual void Change(AbstractScreen _screen, ScreenModel _params)
    {
        ChangeScreen(_screen);
    }

    public virtual void Change(AbstractScreen _screen)
    {
        ChangeScreen(_screen);
    }

    /// <summary>
    /// Called as the current screen comes in, for what surrounds the screens.
    /// </summary>
    public virtual void startTransitionIn()
    {
    }

    /// <summary>
    /// Opens a modal or a panel over the current screen. A modal that is not open yet is opened
    /// through its own Open, which comes back here.
    /// </summary>
    public void OpenInteractiveElement(InteractiveElement element)
    {
        AbstractModalController modal = element as AbstractModalController;
        if (modal != null && !modal.opened)
        {
            modal.Open();
            return;
        }

        if (!openElements.Contains(element))
        {
            openElements.Add(element);
        }
        element.TransitionIn();
    }

    /// <summary>
    /// Back key: the current screen says where back leads (itself when back only closed something
    /// inside it).
    /// </summary>
    public void CustomPrevScreen()
    {
        AbstractScreen prev = currentScreen.CustomPrevScreen();
        if (prev != null && prev != currentScreen)
        {
            Change(prev);
        }
    }

    /// <summary>
    /// Goes back to the screen visited before the current one.
    /// </summary>
    public void PrevScreen()
    {
        AbstractScreen prev = GetPrevScreen();
        if (prev != null)
        {
            Change(prev);
        }
    }

    internal AbstractScreen GetPrevScreen()
    {
        return history.Count > 0 ? history[history.Count - 1] : null;
    }

    /// <summary>
    /// Moves between the levels of the career menus: 1 is the main hub with the career steps, 2 the
    /// competitions of the selected step, 3 the stages of the selected competition. Staying on
    /// the same level only refreshes the screen through the callback.
    /// </summary>
    public void GoToUILevel(int currentLevel, int targetLevel, Action refreshCurrentScreenCallback = null)
    {
        if (currentLevel == targetLevel)
        {
            if (refreshCurrentScreenCallback != null)
            {
                refreshCurrentScreenCallback();
            }
            return;
        }

        AbstractScreen target = null;
        switch (targetLevel)
        {
            case 1:
                target = FindScreen<MainScreen>();
                break;
            case 2:
                target = FindScreen<EventsScreen>();
                break;
            case 3:
                target = FindScreen<StagesScreen>();
                break;
        }
        Change(target);
    }

    private AbstractScreen FindScreen<T>() where T : AbstractScreen
    {
        for (int i = 0; i < screenList.Length; i++)
        {
            if (screenList[i] is T)
            {
                return screenList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Going to a screen already visited goes back to it and forgets what came after it; any other
    /// screen is added after the current one.
    /// </summary>
    private void ChangeScreen(AbstractScreen screen)
    {
        AbstractScreen previous = currentScreen;

        int index = history.IndexOf(screen);
        if (index >= 0)
        {
            history.RemoveRange(index, history.Count - index);
        }
        else if (previous != null && previous != screen)
        {
            history.Add(previous);
        }

        Show(previous, screen);
    }

    /// <summary>
    /// Starts loading the screen, which builds it (once) when its load reports back, and brings it
    /// in when the previous screen has left. Coming in does not wait for the load: a screen that
    /// loads from the server (events) shows what it already holds, and the shop's load never
    /// reports back.
    /// </summary>
    private void Show(AbstractScreen previous, AbstractScreen screen)
    {
        currentScreen = screen;
        screen.startLoad(() =>
        {
            if (!screen.built)
            {
                screen.Build();
            }
        });

        if (previous != null)
        {
            previous.TransitionOut(screen);
        }
        else
        {
            screen.TransitionIn();
        }
    }

    #region Shared modals

    NotEnoughCashModalController _NotEnoughCashModal;
    public NotEnoughCashModalController NotEnoughCashModal
    {
        get
        {
            if (_NotEnoughCashModal == null && ModalManager.Instance != null)
                _NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            return _NotEnoughCashModal;
        }
    }

    InfoModal _InfoModal;
    public InfoModal InfoModal
    {
        get
        {
            if (_InfoModal == null && ModalManager.Instance != null)
                _InfoModal = ModalManager.Instance.GetModal<InfoModal>("InfoModal");
            return _InfoModal;
        }
    }

    ConfirmModal _ConfirmModal;
    public ConfirmModal ConfirmModal
    {
        get
        {
            if (_ConfirmModal == null && ModalManager.Instance != null)
                _ConfirmModal = ModalManager.Instance.GetModal<ConfirmModal>("ConfirmModal");
            return _ConfirmModal;
        }
    }

    SeasonOverModal _SeasonOverModal;
    public SeasonOverModal SeasonOverModal
    {
        get
        {
            if (_SeasonOverModal == null && ModalManager.Instance != null)
                _SeasonOverModal = ModalManager.Instance.GetModal<SeasonOverModal>("SeasonOverModal");
            return _SeasonOverModal;
        }
    }

    CyclistDetailModal _CyclistDetailModal;
    public CyclistDetailModal CyclistDetailModal
    {
        get
        {
            if (_CyclistDetailModal == null && ModalManager.Instance != null)
                _CyclistDetailModal = ModalManager.Instance.GetModal<CyclistDetailModal>("CyclistDetailModal");
            return _CyclistDetailModal;
        }
    }

    MoraleItemsReceivedModal _MoraleItemsReceivedModal;
    public MoraleItemsReceivedModal MoraleItemsReceivedModal
    {
        get
        {
            if (_MoraleItemsReceivedModal == null && ModalManager.Instance != null)
                _MoraleItemsReceivedModal = ModalManager.Instance.GetModal<MoraleItemsReceivedModal>("MoraleItemsReceivedModal");
            return _MoraleItemsReceivedModal;
        }
    }

    MoraleItemBuyConfirmationPopup _MoraleItemBuyConfirmationPopup;
    public MoraleItemBuyConfirmationPopup MoraleItemBuyConfirmationPopup
    {
        get
        {
            if (_MoraleItemBuyConfirmationPopup == null && ModalManager.Instance != null)
                _MoraleItemBuyConfirmationPopup = ModalManager.Instance.GetModal<MoraleItemBuyConfirmationPopup>("MoraleItemBuyConfirmationPopup");
            return _MoraleItemBuyConfirmationPopup;
        }
    }

    #endregion
}
