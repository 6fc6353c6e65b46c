using UnityEngine;

/// <summary>
/// InfiniteScroll going down: item 1 at the top, the content scrolled up as the list goes down.
/// </summary>
public class InfiniteVerticalScroll : InfiniteScroll
{
    protected override float GetItemSize(RectTransform item)
    {
        return item.rect.height;
    }

    protected override float GetViewSize(RectTransform view)
    {
        return view.rect.height;
    }

    protected override float GetScrollOffset()
    {
        return content.anchoredPosition.y;
    }

    protected override void SetScrollOffset(float offset)
    {
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, offset);
    }

    protected override void SetContentSize(float size)
    {
        content.sizeDelta = new Vector2(content.sizeDelta.x, size);
    }

    protected override void PlaceRow(RectTransform row, int item)
    {
        row.anchoredPosition = new Vector2(0f, -(item - 1) * itemSize);
    }
}
