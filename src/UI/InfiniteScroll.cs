using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scrolling list of maxItem items drawn with only as many row objects as fit in the view. The
/// component sits on the scrolled content; its parent is the view. As the content scrolls, the
/// rows are moved to the items that come into view and onCreateCallback fills each row with its
/// item (items are numbered from 1).
/// </summary>
public abstract class InfiniteScroll : MonoBehaviour
{
    public delegate void OnCreateItem(RectTransform rect, int elementNumber);

    /// <summary>
    /// The row object copied for each row.
    /// </summary>
    public GameObject prefab;

    public OnCreateItem onCreateCallback;

    public int maxItem;

    protected RectTransform content;
    protected float itemSize;

    private List<RectTransform> rows = new List<RectTransform>();
    private int rowCount;
    private int firstItem;
    private bool paused = true;

    /// <summary>
    /// Measures the rows and the view, then shows the list from its first item. It needs the
    /// list to be active, so that the sizes are laid out.
    /// </summary>
    public void Init()
    {
        content = transform as RectTransform;
        itemSize = GetItemSize(prefab.transform as RectTransform);
        rowCount = Mathf.CeilToInt(GetViewSize(transform.parent as RectTransform) / itemSize) + 1;
        Restart();
    }

    /// <summary>
    /// Shows the list again from its first item with new rows, and follows the scrolling again.
    /// </summary>
    public void Restart()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            if (rows[i] != null)
            {
                Destroy(rows[i].gameObject);
            }
        }
        rows.Clear();

        for (int i = 0; i < rowCount; i++)
        {
            GameObject row = Instantiate(prefab, transform, false);
            row.SetActive(true);
            rows.Add(row.transform as RectTransform);
        }

        SetScrollOffset(0f);
        paused = false;
        Place(1);
    }

    /// <summary>
    /// Stops following the scrolling (while the items are reloaded) until Restart.
    /// </summary>
    public void Pause()
    {
        paused = true;
    }

    void Update()
    {
        if (paused)
        {
            return;
        }

        SetContentSize(maxItem * itemSize);

        int first = Mathf.FloorToInt(GetScrollOffset() / itemSize) + 1;
        first = Mathf.Clamp(first, 1, Mathf.Max(1, maxItem - rowCount + 1));
        if (first != firstItem)
        {
            Place(first);
        }
    }

    /// <summary>
    /// Puts the rows on the items from first on; rows past the last item are hidden.
    /// </summary>
    private void Place(int first)
    {
        firstItem = first;
        for (int i = 0; i < rows.Count; i++)
        {
            int item = first + i;
            bool used = item <= maxItem;
            rows[i].gameObject.SetActive(used);
            if (used)
            {
                PlaceRow(rows[i], item);
                if (onCreateCallback != null)
                {
                    onCreateCallback(rows[i], item);
                }
            }
        }
    }

    protected abstract float GetItemSize(RectTransform item);

    protected abstract float GetViewSize(RectTransform view);

    protected abstract float GetScrollOffset();

    protected abstract void SetScrollOffset(float offset);

    protected abstract void SetContentSize(float size);

    protected abstract void PlaceRow(RectTransform row, int item);
}
