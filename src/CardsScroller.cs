/*
 * Lays out a grid of card prefab instances under a panel and moves them itself, rather than
 * through the ScrollRect's content. Start creates rows × cols instances, sizes each from the
 * parent rect and the cards-on-screen counts, and keeps their RectTransforms per row in lanes. It
 * then calls resetPositions, which re-lays the grid and calls centerCards to shift it
 * horizontally. Each frame Update adds velocity to every card; with snap off, updateCardPositions
 * wraps cards that leave the panel to the far end of their lane, or moves whole lanes to the top
 * or bottom, and velocity decays. With snap on, the next and previous buttons call snapPage, which
 * changes page and notifies changePageCallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardsScroller : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Added to every card's world position each frame in Update. It only decays when snap is off,
    /// so with snap on any nonzero value keeps moving the cards.
    /// </summary>
    public Vector2 velocity = new Vector2();

    public GameObject cardPrefab;

    /// <summary>
    /// Rebuilt in Start with the instances in creation order, row by row, so the instance at row r
    /// and column c sits at index r * cols + c.
    /// </summary>
    public List<GameObject> cardPrefabList;

    public RectTransform parentPanel;

    public RectTransform parentRectTransform;

    public Vector2 spacing = new Vector2();

    public ScrollRect scroll;

    public int rows = 1;

    public int cols = 10;

    public int cardsOnScreenHorizontal = 4;

    public int cardsOnScreenVertical = 4;

    public bool snap;

    public bool horizontal = true;

    public bool vertical = true;

    public Vector2 plusPosition = new Vector2();

    /// <summary>
    /// One list per row, where lanes[i][j] is row i, column j in creation order. Wrapping changes
    /// card positions but never this order.
    /// </summary>
    protected List<List<RectTransform>> lanes = new List<List<RectTransform>>();

    /// <summary>
    /// Scratch reference overwritten by toBottom and toTop with the lane being moved.
    /// </summary>
    protected List<RectTransform> cardList;

    protected float cardWidth;

    protected float cardHeight;

    /// <summary>
    /// Wraps within 0..2 in snapPage, whatever the number of cards.
    /// </summary>
    public int page;

    protected bool snapping;

    public Action changePageCallback;

    /// <summary>
    /// Set to +1 for next and -1 for previous by snapPage, and back to 0 by resetPositions. Page
    /// callbacks read it to tell a page step from a reset.
    /// </summary>
    public int currentSideScroll;

    public bool blockDrag;

    private int VIRTUAL_WIDTH;

    /// <summary>
    /// Reference height. aspect = 1536 / Screen.height turns layout widths into world x distances,
    /// for example aspect 2 on a 768-pixel-high screen.
    /// </summary>
    private int VIRTUAL_HEIGHT = 1536;

    private float aspect;

    public Button nextButton;

    public Button prevButton;

    public float test;

    private void Start()
    {
        this.test = UnityEngine.Random.Range(1f, 100f);
        this.aspect = (float)this.VIRTUAL_HEIGHT / Screen.height;
        this.VIRTUAL_WIDTH = (int)(Screen.width * this.aspect);
        // Horizontal size adds spacing.x while vertical size subtracts spacing.y. For example, a
        // 1200 × 800 parent, 4 cards each way and spacing (20, 10) gives cardWidth 320 and
        // cardHeight 190.
        this.cardWidth = this.parentRectTransform.rect.width / this.cardsOnScreenHorizontal + this.spacing.x;
        this.cardHeight = this.parentRectTransform.rect.height / this.cardsOnScreenVertical - this.spacing.y;
        this.cardPrefabList = new List<GameObject>();
        for (int i = 0; i < this.rows; i++)
        {
            List<RectTransform> lane = new List<RectTransform>();
            for (int j = 0; j < this.cols; j++)
            {
                // Created at the origin. With worldPositionStays false, the parenting below keeps
                // the prefab's local values.
                GameObject go = UnityEngine.Object.Instantiate(this.cardPrefab, Vector2.zero, Quaternion.identity) as GameObject;
                this.cardPrefabList.Add(go);
                go.transform.SetParent(this.parentPanel.transform, false);
                // GetComponentInChildren checks the instance itself before its children, so a UI
                // prefab with a RectTransform on its root yields that root.
                RectTransform rect = go.GetComponentInChildren<RectTransform>();
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.cardWidth);
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.cardHeight);
                Vector2 position = go.transform.position;
                // World x is one step of (cardWidth + spacing.x) / aspect per column. With step
                // 340 and aspect 2, columns sit at 0, 170, 340 and so on.
                position.x = (this.cardWidth + this.spacing.x) * j / this.aspect;
                go.transform.position = position;
                Vector2 localPosition = go.transform.localPosition;
                localPosition.y = this.parentRectTransform.rect.height - (this.cardHeight * 1.5f + this.spacing.y) - (this.cardHeight * i + this.plusPosition.y);
                go.transform.localPosition = localPosition;
                lane.Add(rect);
            }
            this.lanes.Add(lane);
        }
        if (this.nextButton != null)
        {
            // Next steps forward (snapPage(false), side +1) and previous steps back
            // (snapPage(true), side -1), each after the select sound.
            this.nextButton.onClick.AddListener(delegate()
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                this.snapPage(false);
            });
        }
        if (this.prevButton != null)
        {
            this.prevButton.onClick.AddListener(delegate()
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                this.snapPage(true);
            });
        }
        // Overwrites the positions set in the loop above and then centers the grid.
        this.resetPositions();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!this.snap || this.snapping || this.blockDrag)
        {
            return;
        }
        if (Mathf.Abs(eventData.delta.x) > 5f)
        {
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (this.snap)
        {
            return;
        }
    }

    public void centerCards()
    {
        Vector2 pos = new Vector2();
        // Anchors on the second card when more than two fit across, otherwise on the first.
        int cardIndex = (this.cardsOnScreenHorizontal > 2) ? 1 : 0;
        float offset = 0f;
        // With no lanes, or a first lane too short for cardIndex, offset stays 0 and nothing
        // moves.
        if (this.lanes != null && this.lanes.Count > 0 && this.lanes[0] != null && this.lanes[0].Count > cardIndex)
        {
            // Offset is the anchor card's distance from the panel plus half a step. With cards at
            // 0, 170, 340, a step of 170 and the panel at 0, offset is 255, so the cards move to
            // -255, -85, 85.
            offset = this.lanes[0][cardIndex].position.x - this.parentPanel.transform.position.x + (this.cardWidth + this.spacing.x) / this.aspect / 2f;
        }
        pos.x = offset;
        for (int i = 0; i < this.lanes.Count; i++)
        {
            List<RectTransform> lane = this.lanes[i];
            for (int j = 0; j < lane.Count; j++)
            {
                Vector2 position = lane[j].position;
                position.x -= pos.x;
                lane[j].position = position;
            }
        }
    }

    private void Update()
    {
        // Runs whether or not snap is on, so an external velocity moves the cards in both modes.
        for (int i = 0; i < this.lanes.Count; i++)
        {
            List<RectTransform> lane = this.lanes[i];
            for (int j = 0; j < lane.Count; j++)
            {
                Vector2 position = lane[j].position;
                position += this.velocity;
                lane[j].position = position;
            }
        }
        if (!this.snap)
        {
            this.updateCardPositions();
            // Mathf.Lerp toward 0 with t = decelerationRate keeps (1 - rate) of the speed each
            // frame, for example 86.5% at 0.135, without scaling by frame time.
            this.velocity.x = Mathf.Lerp(this.velocity.x, 0f, this.scroll.decelerationRate);
            this.velocity.y = Mathf.Lerp(this.velocity.y, 0f, this.scroll.decelerationRate);
        }
    }

    private void ableSnapping()
    {
        this.snapping = false;
    }

    public void snapPage(bool front)
    {
        if (!this.snap || this.snapping || this.blockDrag)
        {
            return;
        }
        this.snapping = true;
        // front true means a step back (-1), false a step forward (+1).
        int side = (!front) ? 1 : -1;
        this.currentSideScroll = side;
        this.page += side;
        // Wraps so that page 2 + 1 becomes 0 and page 0 - 1 becomes 2.
        if (this.page >= 3)
        {
            this.page = 0;
        }
        else if (this.page < 0)
        {
            this.page = 2;
        }
        // snapping is cleared before the callback runs, so the guard above only holds during the
        // lines in between.
        this.ableSnapping();
        if (this.changePageCallback != null)
        {
            this.changePageCallback();
        }
    }

    internal void resetPositions()
    {
        int num = 0;
        for (int i = 0; i < this.lanes.Count; i++)
        {
            for (int j = 0; j < this.lanes[i].Count; j++)
            {
                Vector2 position = this.lanes[i][j].transform.position;
                Vector2 localPosition = this.lanes[i][j].transform.localPosition;
                RectTransform componentInChildren = this.lanes[i][j].GetComponentInChildren<RectTransform>();
                Vector2 pivot = componentInChildren.pivot;
                // A pivot y of 0 makes each card's local y refer to its bottom edge.
                pivot.y = 0f;
                componentInChildren.pivot = pivot;
                componentInChildren.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.cardWidth);
                componentInChildren.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.cardHeight);
                position.x = (this.cardWidth + this.spacing.x) * j / this.aspect;
                // Rows stack downward by card height: row 0 at 0 and row 1 at -190 when cardHeight
                // is 190.
                localPosition.y = -componentInChildren.rect.height * i;
                this.lanes[i][j].transform.position = position;
                // Re-read after the world x is written so that writing the local y keeps the new
                // x.
                localPosition.x = this.lanes[i][j].transform.localPosition.x;
                this.lanes[i][j].transform.localPosition = localPosition;
                num++;
            }
        }
        // Zero marks the layout as reset for the next page callback.
        this.currentSideScroll = 0;
        this.centerCards();
    }

    private void updateCardPositions()
    {
        // A combined speed under 0.1 skips wrapping entirely.
        if (Math.Abs(this.velocity.x) + Math.Abs(this.velocity.y) < 0.1f)
        {
            return;
        }
        if (this.horizontal)
        {
            for (int i = 0; i < this.lanes.Count; i++)
            {
                List<RectTransform> lane = this.lanes[i];
                // The inner test repeats this sign check, so this loop can only call toBack and
                // the other loop can only call toFront. When velocity.x is exactly 0 neither
                // fires.
                if (this.velocity.x > 0f)
                {
                    for (int j = lane.Count - 1; j >= 0; j--)
                    {
                        Vector2 position = lane[j].position;
                        if (this.velocity.x > 0f)
                        {
                            // A card moving right that passes twice the panel width moves to the
                            // left of the leftmost card. One moving left that passes below minus
                            // half the width moves to the right of the rightmost.
                            if (position.x > this.parentPanel.rect.width * 2f)
                            {
                                this.toBack(lane[j], i);
                            }
                        }
                        else if (this.velocity.x < 0f)
                        {
                            if (position.x < -this.parentPanel.rect.width / 2f)
                            {
                                this.toFront(lane[j], i);
                            }
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < lane.Count; k++)
                    {
                        Vector2 position2 = lane[k].position;
                        if (this.velocity.x > 0f)
                        {
                            if (position2.x > this.parentPanel.rect.width * 2f)
                            {
                                this.toBack(lane[k], i);
                            }
                        }
                        else if (this.velocity.x < 0f)
                        {
                            if (position2.x < -this.parentPanel.rect.width / 2f)
                            {
                                this.toFront(lane[k], i);
                            }
                        }
                    }
                }
            }
        }
        if (this.vertical)
        {
            for (int l = 0; l < this.lanes.Count; l++)
            {
                List<RectTransform> lane = this.lanes[l];
                // Vertical wrapping moves the whole lane. Moving up past twice the panel height
                // sends it below the others; moving down below y 0 sends it above.
                if (this.velocity.y > 0f)
                {
                    for (int m = lane.Count - 1; m >= 0; m--)
                    {
                        Vector2 position3 = lane[m].position;
                        if (this.velocity.y > 0f)
                        {
                            if (position3.y > this.parentPanel.rect.height * 2f)
                            {
                                this.toBottom(l);
                            }
                        }
                        else if (this.velocity.y < 0f && position3.y < 0f)
                        {
                            this.toTop(l);
                        }
                    }
                }
                else
                {
                    for (int n = 0; n < lane.Count; n++)
                    {
                        Vector2 position4 = lane[n].position;
                        if (this.velocity.y > 0f)
                        {
                            if (position4.y > this.parentPanel.rect.height * 2f)
                            {
                                this.toBottom(l);
                            }
                        }
                        else if (this.velocity.y < 0f && position4.y < 0f)
                        {
                            this.toTop(l);
                        }
                    }
                }
            }
        }
    }

    internal void EnableControllers()
    {
        // Buttons left unassigned are skipped.
        if (this.nextButton != null)
        {
            this.nextButton.gameObject.SetActive(true);
        }
        if (this.prevButton != null)
        {
            this.prevButton.gameObject.SetActive(true);
        }
    }

    internal void DisableControllers()
    {
        if (this.nextButton != null)
        {
            this.nextButton.gameObject.SetActive(false);
        }
        if (this.prevButton != null)
        {
            this.prevButton.gameObject.SetActive(false);
        }
    }

    private float getMinCardPositionHorizontal(int laneID)
    {
        // Starts at 1e8, so an empty lane returns 1e8. The max search mirrors this with -1e8.
        float min = 1E+08f;
        List<RectTransform> lane = this.lanes[laneID];
        for (int i = 0; i < lane.Count; i++)
        {
            if (lane[i].position.x < min)
            {
                min = lane[i].position.x;
            }
        }
        return min;
    }

    private float getMaxCardPositionHorizontal(int laneID)
    {
        float max = -1E+08f;
        List<RectTransform> lane = this.lanes[laneID];
        for (int i = 0; i < lane.Count; i++)
        {
            if (lane[i].position.x > max)
            {
                max = lane[i].position.x;
            }
        }
        return max;
    }

    public void toBack(RectTransform rect, int laneID)
    {
        float minCardPositionHorizontal = this.getMinCardPositionHorizontal(laneID);
        Vector2 position = rect.position;
        // Placed one card width plus spacing, divided by aspect, left of the current leftmost
        // card.
        position.x = minCardPositionHorizontal - (this.cardWidth + this.spacing.x) / this.aspect;
        rect.position = position;
    }

    public void toFront(RectTransform rect, int laneID)
    {
        float maxCardPositionHorizontal = this.getMaxCardPositionHorizontal(laneID);
        Vector2 position = rect.position;
        // One step right of the rightmost card. With a maximum of 85 and a step of 170, the card
        // lands at 255.
        position.x = maxCardPositionHorizontal + (this.cardWidth + this.spacing.x) / this.aspect;
        rect.position = position;
    }

    public void toBottom(int laneID)
    {
        // Compares the middle card of each lane, index floor(count / 2), which is 5 for 10 cards.
        float min = 1E+08f;
        for (int i = 0; i < this.lanes.Count; i++)
        {
            if (this.lanes[i][(int)Mathf.Floor(this.lanes[i].Count / 2f)].position.y < min)
            {
                // min keeps spacing.y already subtracted. With middle y values 0 and -190 and
                // spacing 10, min goes to -10 and then -200, and the lane lands at -390.
                min = this.lanes[i][(int)Mathf.Floor(this.lanes[i].Count / 2f)].position.y - this.spacing.y;
            }
        }
        this.cardList = this.lanes[laneID];
        for (int j = 0; j < this.cardList.Count; j++)
        {
            Vector2 position = this.cardList[j].position;
            position.y = min - this.cardHeight;
            this.cardList[j].position = position;
        }
    }

    public void toTop(int laneID)
    {
        float max = -1E+08f;
        for (int i = 0; i < this.lanes.Count; i++)
        {
            if (this.lanes[i][(int)Mathf.Floor(this.lanes[i].Count / 2f)].position.y > max)
            {
                // Mirror of toBottom: the highest middle card plus spacing, with the lane placed
                // one card height above it.
                max = this.lanes[i][(int)Mathf.Floor(this.lanes[i].Count / 2f)].position.y + this.spacing.y;
            }
        }
        this.cardList = this.lanes[laneID];
        for (int j = 0; j < this.cardList.Count; j++)
        {
            Vector2 position = this.cardList[j].position;
            position.y = max + this.cardHeight;
            this.cardList[j].position = position;
        }
    }
}
