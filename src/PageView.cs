/*
 * Switches between tabbed pages. Each Content pairs a container, an optional CanvasGroup used for
 * fades and an optional TwoStatesButton used as its tab. Awake resets the view to startedContentID
 * and wires each tab's click to Change. After that, the view switches to the clicked page unless
 * it is already current.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class PageView : MonoBehaviour {
    [System.Serializable]
    public class Content
    {
        public CanvasGroup canvasGroup;
        public RectTransform container;
        public TwoStatesButton twoStatesButton;

        PageView pageView;
        public bool isActive;
        public string label;

        public void Build(PageView _pageView)
        {
            pageView = _pageView;
            if(twoStatesButton != null)
            {
                // Old listeners are removed first, so building the same content again does not
                // stack click handlers.
                twoStatesButton.button.onClick.RemoveAllListeners();
                twoStatesButton.button.onClick.AddListener(onClick);
            }
        }

        void onClick()
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            pageView.Change(this);
        }

        public void Show(bool force = false)
        {
            isActive = true;
            if (canvasGroup != null)
            {
                canvasGroup.DOKill();
                // The fade-in waits 0.2 s, the length of Hide's fade-out, so the outgoing page
                // fades first. force makes the fade instant, but the delay still applies.
                canvasGroup.DOFade(1, force ? 0f : 0.2f).SetDelay(0.2f);
            }
            container.gameObject.SetActive(true);
            if (twoStatesButton != null)
            {
                twoStatesButton.Enable();
            }
        }

        public void Hide(bool force = false)
        {
            isActive = false;
            if (canvasGroup != null)
            {
                // The container is deactivated only when the fade-out completes. Without a
                // CanvasGroup, it is deactivated immediately.
                canvasGroup.DOFade(0, force ? 0f : 0.2f).OnComplete(disable);
            }
            else
            {
                disable();
            }
            if (twoStatesButton != null)
            {
                twoStatesButton.Disable();
            }
        }

        void disable()
        {
            container.gameObject.SetActive(false);
        }
    }

    public List<Content> contentList;
    public Content currentContent;
    public int startedContentID;

    void Awake()
    {
        Reset();
        for (int i = 0; i < contentList.Count; i++)
        {
            contentList[i].Build(this);
        }
    }

    public void Change(Content targetContent)
    {
        if(currentContent != targetContent)
        {
            // currentContent must already be set, which Reset does in Awake.
            currentContent.Hide();
            currentContent = targetContent;
            currentContent.Show();
        }
    }

    public void GoTo(int id)
    {
        Change(contentList[id]);
    }

    public void Reset(bool toCurrentContent = false)
    {
        for (int i = 0; i < contentList.Count; i++)
        {
            // Every page is hidden instantly. Passing toCurrentContent true keeps the current page
            // instead of jumping to startedContentID.
            contentList[i].Hide(true);
        }
        if(!toCurrentContent)
        {
            currentContent = contentList[startedContentID];
        }        
        currentContent.Show();
        // startedContentID is set back to 0 after use, so a later Reset with the default argument
        // opens the first page.
        startedContentID = 0;
    }
}
