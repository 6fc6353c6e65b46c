using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A modal window held by ModalManager. Open shows it over the current screen, Close hides it,
/// and onConfirm closes it and runs confirmCallback. Modals without their own behaviour (server
/// error, no internet, waiting...) are this class itself, so it is not abstract. The confirm
/// and close buttons are wired to onConfirm and Close in the scene.
/// </summary>
public class AbstractModalController : InteractiveElement
{
    public Button buttonClose;
    public Button confirmButton;

    /// <summary>
    /// Run by onConfirm after the modal has closed.
    /// </summary>
    public Action confirmCallback;

    /// <summary>
    /// True from Open until Close.
    /// </summary>
    public bool opened { get; private set; }

    /// <summary>
    /// The manager of the menu scene; null in scenes without one (start, login).
    /// </summary>
    public ScreenManager ScreenManager
    {
        get { return ScreenManager.Instance; }
    }

    /// <summary>
    /// A modal that has not been shown yet is hidden once it has started.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (!shown)
        {
            Disable();
        }
    }

    public virtual void Open(UnityEngine.Object param = null)
    {
        opened = true;
        if (ScreenManager != null)
        {
            ScreenManager.OpenInteractiveElement(this);
        }
        else
        {
            TransitionIn();
        }
    }

    public virtual void Close(UnityEngine.Object param = null)
    {
        opened = false;
        TransitionOut();
    }

    public virtual void onConfirm()
    {
        Close();
        if (confirmCallback != null)
        {
            confirmCallback();
        }
    }
}
