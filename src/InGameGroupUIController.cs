using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A group's marker on the bottom bar's map: placed at the tile of the group's front rider, with
/// its rider count, a peloton mark and a mark when player riders ride in it. Tapping it moves
/// the camera to the group.
/// </summary>
public class InGameGroupUIController : MonoBehaviour
{
    public TextMeshProUGUI CyclistsCountLabel;
    public GameObject PelotonIcon;
    public GameObject PlayerCyclistsIcon;
    public Button Button;

    private Group group;
    private RectTransform rectTransformCache;

    void Awake()
    {
        rectTransformCache = GetComponent<RectTransform>();
        Button.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// A null group hides the marker until a group is set again.
    /// </summary>
    public void SetGroup(Group _group)
    {
        group = _group;
        if (group == null || group.Cyclists.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        Refresh();
    }

    public void Show()
    {
        gameObject.SetActive(group != null && group.Cyclists.Count > 0);
    }

    void Update()
    {
        if (group != null && group.Cyclists.Count > 0)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        Map map = GameplayController.Instance.Map;
        float normalizedPosition = Mathf.Clamp01((float)map.GetRoadTile(group.Cyclists[0].Position.x) / map.LengthInTiles);
        if (rectTransformCache != null)
        {
            rectTransformCache.anchorMin = new Vector2(normalizedPosition, rectTransformCache.anchorMin.y);
            rectTransformCache.anchorMax = new Vector2(normalizedPosition, rectTransformCache.anchorMax.y);
            rectTransformCache.anchoredPosition = new Vector2(0f, rectTransformCache.anchoredPosition.y);
        }

        CyclistsCountLabel.text = group.Cyclists.Count.ToString();
        PelotonIcon.SetActive(group.Type == GroupType.PELOTON);
        PlayerCyclistsIcon.SetActive(group.Cyclists.Exists(c => c.IsPlayerCyclist));
    }

    public void OnClick()
    {
        if (group != null && group.Cyclists.Count > 0)
        {
            GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(group.Cyclists[0], group.Cyclists[0].IsPlayerCyclist, true);
        }
    }
}
