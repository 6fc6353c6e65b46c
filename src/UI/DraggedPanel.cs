using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Horizontal carousel of pages, one screen wide each, in a container that slides to show one
/// page at a time. The pages are the fixed starterContents followed by the pages added with
/// addDynamicContent; Build lays them out side by side. Each page has a controller (a dot) that
/// is on while its page is shown: the placedControllers, or one copy of controllerPrefab per page
/// made under controllersContainer. The player can drag the pages while dragging is active.
/// </summary>
public class DraggedPanel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Height of the reference canvas; a page is one screen wide at that height, e.g. a
    /// 1920x1080 screen gives pages 2730.67 units wide.
    /// </summary>
    private const float VIRTUAL_HEIGHT = 1536f;

    /// <summary>
    /// Seconds a page change slides.
    /// </summary>
    private const float MOVE_TIME = 0.3f;

    /// <summary>
    /// A drag longer than this share of a page goes on to the next page when released.
    /// </summary>
    private const float DRAG_PAGE_SHARE = 0.15f;

    /// <summary>
    /// The container that slides; the pages are laid out in it.
    /// </summary>
    public RectTransform RectDraggedContainer;

    public List<RectTransform> starterContents = new List<RectTransform>();

    /// <summary>
    /// Every page after Build: the starter contents, then the dynamic ones.
    /// </summary>
    public List<RectTransform> contents = new List<RectTransform>();

    /// <summary>
    /// Page shown by Reset(-1).
    /// </summary>
    public int initContentID;

    /// <summary>
    /// Controllers placed in the scene, the last ones for the pages in page order; when there are
    /// none, Build makes them from controllerPrefab under controllersContainer.
    /// </summary>
    public RectTransform[] placedControllers;

    public RectTransform controllersContainer;

    public SliderButton controllerPrefab;

    /// <summary>
    /// Called when a page change ends.
    /// </summary>
    public Action completeGo;

    /// <summary>
    /// Called at the end of Build.
    /// </summary>
    public Action BuildCallback;

    private List<RectTransform> dynamicContents = new List<RectTransform>();
    private List<SliderButton> madeControllers = new List<SliderButton>();
    private int currentID;
    private bool dragEnabled = true;
    private bool dragging;

    private float PageWidth
    {
        get { return (float)Screen.width * VIRTUAL_HEIGHT / (float)Screen.height; }
    }

    /// <summary>
    /// Starts a new set of pages: the pages of the last Build are forgotten until the next Build.
    /// </summary>
    public void Init()
    {
        contents = new List<RectTransform>();
        currentID = 0;
        dragEnabled = true;
    }

    /// <summary>
    /// Adds a page made from the prefab after the starter contents and returns it.
    /// </summary>
    public GameObject addDynamicContent(GameObject prefab)
    {
        GameObject content = Instantiate(prefab, RectDraggedContainer, false);
        content.SetActive(true);
        dynamicContents.Add(content.transform as RectTransform);
        return content;
    }

    /// <summary>
    /// Destroys the pages added with addDynamicContent.
    /// </summary>
    public void DestroyContents()
    {
        for (int i = 0; i < dynamicContents.Count; i++)
        {
            contents.Remove(dynamicContents[i]);
            if (dynamicContents[i] != null)
            {
                Destroy(dynamicContents[i].gameObject);
            }
        }
        dynamicContents.Clear();
    }

    /// <summary>
    /// Lays the pages out side by side, gives each its controller and calls BuildCallback.
    /// </summary>
    public void Build()
    {
        contents = new List<RectTransform>();
        contents.AddRange(starterContents);
        contents.AddRange(dynamicContents);

        float width = PageWidth;
        for (int i = 0; i < contents.Count; i++)
        {
            Vector3 position = contents[i].localPosition;
            position.x = i * width;
            contents[i].localPosition = position;
        }

        BuildControllers();

        if (BuildCallback != null)
        {
            BuildCallback();
        }
    }

    /// <summary>
    /// Without placed controllers one dot per page is made from controllerPrefab; a tap on a dot
    /// goes to its page.
    /// </summary>
    private void BuildControllers()
    {
        for (int i = 0; i < madeControllers.Count; i++)
        {
            // Deactivated first, so the dots still waiting to be destroyed are not found as
            // children of the container.
            madeControllers[i].gameObject.SetActive(false);
            Destroy(madeControllers[i].gameObject);
        }
        madeControllers.Clear();

        if (placedControllers != null && placedControllers.Length > 0)
        {
            return;
        }

        for (int i = 0; i < contents.Count; i++)
        {
            SliderButton dot = Instantiate(controllerPrefab, controllersContainer, false);
            dot.gameObject.SetActive(true);
            int page = i;
            dot.button.onClick.AddListener(() => GoTo(page, 0f, false));
            madeControllers.Add(dot);
        }
    }

    /// <summary>
    /// Switches on the controller of the current page and off the others. Controllers are matched
    /// to pages from the last one back, so placed controllers may begin with others that are not
    /// pages' (e.g. a button of the hub's bottom bar).
    /// </summary>
    private void UpdateControllers()
    {
        List<SliderButton> controllers = new List<SliderButton>();
        if (placedControllers != null && placedControllers.Length > 0)
        {
            for (int i = 0; i < placedControllers.Length; i++)
            {
                controllers.Add(placedControllers[i] != null ? placedControllers[i].GetComponent<SliderButton>() : null);
            }
        }
        else
        {
            controllers.AddRange(madeControllers);
        }

        for (int i = 0; i < contents.Count; i++)
        {
            int index = controllers.Count - contents.Count + i;
            if (index < 0 || controllers[index] == null)
            {
                continue;
            }
            if (i == currentID)
            {
                controllers[index].Enable();
            }
            else
            {
                controllers[index].Disable();
            }
        }
    }

    public int GetCurrentID()
    {
        return currentID;
    }

    /// <summary>
    /// Shows a page at once, with no callback; -1 shows initContentID.
    /// </summary>
    public void Reset(int id)
    {
        if (id < 0)
        {
            id = initContentID;
        }
        currentID = Clamp(id);
        RectDraggedContainer.DOKill();
        SetContainerX(-currentID * PageWidth);
        UpdateControllers();
    }

    /// <summary>
    /// Slides to a page after the delay, or shows it at once when immediate, then calls
    /// completeGo.
    /// </summary>
    public void GoTo(int id, float delay = 0f, bool immediate = false)
    {
        currentID = Clamp(id);
        RectDraggedContainer.DOKill();
        UpdateControllers();

        float x = -currentID * PageWidth;
        if (immediate)
        {
            SetContainerX(x);
            OnGoComplete();
        }
        else
        {
            RectDraggedContainer.DOLocalMoveX(x, MOVE_TIME).SetDelay(delay).OnComplete(OnGoComplete);
        }
    }

    public void GoToElement(RectTransform element)
    {
        int index = contents.IndexOf(element);
        if (index >= 0)
        {
            GoTo(index, 0f, false);
        }
    }

    /// <summary>
    /// Sets the width of the sliding container.
    /// </summary>
    public void UpdateSizeContainer(float width)
    {
        RectDraggedContainer.sizeDelta = new Vector2(width, RectDraggedContainer.sizeDelta.y);
    }

    /// <summary>
    /// Fades the whole panel from one alpha to another, after a delay.
    /// </summary>
    public void Fade(float from, float to, float duration, float delay)
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        if (group == null)
        {
            group = gameObject.AddComponent<CanvasGroup>();
        }
        group.DOKill();
        group.alpha = from;
        group.DOFade(to, duration).SetDelay(delay);
    }

    public void DeativeDrag()
    {
        dragEnabled = false;
    }

    public void ActiveDrag()
    {
        dragEnabled = true;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragging = dragEnabled && contents.Count > 0;
        if (dragging)
        {
            RectDraggedContainer.DOKill();
        }
    }

    /// <summary>
    /// The container follows the finger; screen pixels are turned into canvas units.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
        Vector3 position = RectDraggedContainer.localPosition;
        SetContainerX(position.x + eventData.delta.x * VIRTUAL_HEIGHT / (float)Screen.height);
    }

    /// <summary>
    /// On release the panel goes to the page nearest to where it was dragged, or to the next page
    /// in the drag's direction when dragged far enough.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
        dragging = false;

        float offset = -RectDraggedContainer.localPosition.x / PageWidth - currentID;
        int target = currentID;
        if (offset > DRAG_PAGE_SHARE)
        {
            target = currentID + Mathf.Max(1, Mathf.RoundToInt(offset));
        }
        else if (offset < -DRAG_PAGE_SHARE)
        {
            target = currentID + Mathf.Min(-1, Mathf.RoundToInt(offset));
        }
        GoTo(target, 0f, false);
    }

    private void OnGoComplete()
    {
        if (completeGo != null)
        {
            completeGo();
        }
    }

    private int Clamp(int id)
    {
        return Mathf.Clamp(id, 0, Mathf.Max(0, contents.Count - 1));
    }

    private void SetContainerX(float x)
    {
        Vector3 position = RectDraggedContainer.localPosition;
        position.x = x;
        RectDraggedContainer.localPosition = position;
    }
}
