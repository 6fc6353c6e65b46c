/*
 * Lays out a grid of card prefabs under a panel and moves them in one of two modes. In free mode,
 * drag deltas set a velocity that Update adds to every card each frame and then decays toward
 * zero. That velocity also decides when a card leaving the panel wraps to the other end of its
 * lane, or a whole lane to the other side of the grid. In snap mode the grid holds three pages of
 * cards. A release swipe tweens every card one panel width with DOTween, and the page beyond the
 * current one is jumped to the opposite side, so paging keeps going around. Start must run before
 * resetPositions or snapPage, since both read the lanes and sizes it fills.
 */
using UnityEngine;
using System;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InfinityScroller : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	/// <summary>
	/// Offset added to every card position in Update. OnDrag replaces it with drag deltas in free
	/// mode and leaves it alone in snap mode.
	/// </summary>
	public Vector2 velocity = new Vector2();

	public Vector2 spacing = new Vector2();

	public int rows = 1;

	public int cols = 10;

	public GameObject cardPrefab;

	public List<GameObject> cardPrefabList;

	public RectTransform parentPanel;

	public RectTransform parentRectTransform;

	public int cardsOnScreenHorizontal = 4;

	public int cardsOnScreenVertical = 4;

	public bool horizontal = true;

	public bool vertical = true;

	public ScrollRect scroll;

	public bool snap;


	/// <summary>
	/// Scratch reference that toBottom and toTop reuse to hold the lane they move.
	/// </summary>
	protected List<RectTransform> cardList;

	protected float cardWidth;

	protected float cardHeight;

	/// <summary>
	/// One list of card RectTransforms per row, each in the column order Start created them in. All
	/// paging and wrapping works on these lists.
	/// </summary>
	public List<List<RectTransform>> lanes = new List<List<RectTransform>>();


	/// <summary>
	/// Current page from 0 to 2. snapPage uses page times cardsOnScreenHorizontal as the lane index
	/// of that page's first card.
	/// </summary>
	public int page;

	/// <summary>
	/// True while a snap tween runs. OnEndDrag ignores swipes until ableSnapping clears it.
	/// </summary>
	public bool snapping;

	public Action changePageCallback;

	/// <summary>
	/// Direction of the last snap: -1 after a swipe to the right, 1 after one to the left, 0 after
	/// resetPositions.
	/// </summary>
	public int currentSideScroll;

	public bool blockDrag = false;

	private int VIRTUAL_WIDTH;
	private int VIRTUAL_HEIGHT = 1536;
	private float aspect;
	private void Start() {
		// aspect converts reference units to screen units, and layout offsets are divided by it.
		// For a 768 pixel high screen aspect is 2, so a 300 unit step becomes 150.
		aspect = ((float)VIRTUAL_HEIGHT) / Screen.height;
		VIRTUAL_WIDTH = (int)(Screen.width * aspect);
		if (scroll == null)
		{
			print("HAVE NO SCROLL");
		}
		// Card width is one screen share minus spacing. For example, with a 1200 wide parent, 4
		// cards on screen and spacing 20, this gives 280.
		cardWidth = parentRectTransform.rect.width / cardsOnScreenHorizontal - spacing.x;
		if (snap)
		{
			// Snap mode needs exactly three pages of columns, so cols is overridden: 4 cards per
			// page gives 12 columns.
			cols = cardsOnScreenHorizontal * 3;
		}
		print(parentPanel.rect.width + " - " + cardWidth);
		cardHeight = parentRectTransform.rect.height / cardsOnScreenVertical - spacing.y;

		cardPrefabList = new List<GameObject>();

		//fill with cards
		for (int i = 0; i < rows; i++)
		{
			List<RectTransform> l = new List<RectTransform>();

			for (int j = 0; j < cols; j++)
			{
				GameObject go = Instantiate(cardPrefab, new Vector2(), Quaternion.identity) as GameObject;
				cardPrefabList.Add(go);
				go.transform.SetParent(parentPanel.transform, false);
				Vector2 pos = go.transform.position;
				RectTransform rect = go.GetComponentInChildren<RectTransform>();
				// Each column sits one card plus spacing to the right of the previous one, scaled
				// to the screen. Rows are not offset here; resetPositions stacks them.
				pos.x = (cardWidth + spacing.x) * (j) / aspect;
				go.transform.position = pos;
				l.Add(rect);
			}
			lanes.Add(l);
		}

		centerCards();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		// Swipes are ignored outside snap mode, while a snap tween runs, or when blockDrag is set.
		if (!snap || snapping || blockDrag)
			return;

		// Only the last drag frame's horizontal delta counts. More than 5 units pages, and a
		// positive delta (dragging right) calls snapPage with front true.
		if (Mathf.Abs(eventData.delta.x) > 5)
			snapPage (eventData.delta.x > 0);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SWIPE", false);
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Velocity is replaced, not accumulated, so a release keeps only the last frame's delta as
		// momentum.
		if (snap)
			return;
		
		if (horizontal)
			velocity.x = eventData.delta.x;

		if (vertical)
			velocity.y = eventData.delta.y;
	}

	private void centerCards()
	{
		print("centerCards");
		Vector2 pos = new Vector2();
		Vector2 posCard;
		// Integer division already floors, so 12 cards give index 6 and 11 give 5. The whole grid
		// moves by that card's distance from the panel, so lane 0's middle card ends at the
		// panel's x and the other lanes keep their relative offsets.
		int middleIndex = (int)Mathf.Floor (lanes [0].Count / 2);
		float offset = lanes [0] [middleIndex].position.x - parentPanel.transform.position.x;
		pos.x = offset;
		foreach (List<RectTransform> l in lanes) {
			for (int i = 0; i < l.Count; i++) {
				posCard = l [i].position;
				posCard.x -= pos.x;
				l [i].position = posCard;
			}
		}

		// In snap mode the middle index of 3n cards falls between n and 2n-1, the second of three
		// pages, hence page 1.
		page = 1;
	}

	void Update()
	{
		Vector2 position;
		List<RectTransform> lane;

		for (int i = 0; i < lanes.Count; i++) {
			lane = lanes [i];
			for (int j = 0; j < lane.Count; j++) {
				position = lane [j].position;

				// Applied in both modes. In snap mode velocity keeps whatever value it held, since
				// only the free-mode branch below decays it.
				position += velocity;
				lane[j].position = position;
			}
		}

		if (!snap)
		{
			updateCardPositions ();
			// Lerp toward zero with decelerationRate as the fraction. At 0.1 each frame keeps 90
			// percent, so 20 becomes 18, then 16.2.
			velocity.x = Mathf.Lerp (velocity.x, 0, scroll.decelerationRate);
			velocity.y = Mathf.Lerp (velocity.y, 0, scroll.decelerationRate);
		}
	}

	private void ableSnapping()
	{
		snapping = false;
	}

	/// <summary>
	/// Moves every card one panel width. front true gives side -1 and slides the cards right to
	/// show the previous page; false slides them left. The page beyond the current one on the side
	/// the cards move toward is then jumped two widths the other way, page wraps within 0 to 2, and
	/// changePageCallback is called.
	/// </summary>
	public void snapPage(bool front)
	{
		snapping = true;
		int side = front ? -1 : 1;

		Vector2 pos = new Vector2();

		List<RectTransform> lane;
		for (int i = 0; i < lanes.Count; i++) {
			lane = lanes [i];
			for (int j = 0; j < lane.Count; j++) {
				pos = lane[j].position;
				pos.x -= parentRectTransform.rect.width * side / aspect;
				// Only one tween clears snapping when done: the one on lane 0's card at the
				// current page's first index. All tweens share the 0.5 second duration.
				if (j == page * this.cardsOnScreenHorizontal && i == 0) {
					lane [j].DOMoveX (pos.x, 0.5f).OnComplete(ableSnapping);
				} else {
					lane[j].DOMoveX(pos.x, 0.5f);
				}
			}
		}

		if (side > 0) {
			for (int i = 0; i < lanes.Count; i++) {
				lane = lanes [i];
				for (int j = 0; j < lane.Count; j++) {
					// The tweens have not moved anything yet, so this compares starting positions
					// and picks the cards left of the current page's first card. Their tween is
					// killed and they jump two widths right of where they stood. Once the others
					// slide one width left, they end up to the right of the new current page.
					if (lane[j].position.x < lane[this.cardsOnScreenHorizontal *  this.page].position.x)
					{
						pos = lane [j].position;
						lane [j].DOKill ();

						pos.x += parentRectTransform.rect.width * side * 2 / aspect;
						lane [j].position = pos;
					}
				}
			}
		} else {
			// aux and firstPage work out (page + 1) mod 3: page 1 gives 2, page 0 gives 1, page 2
			// gives 0. That page's index range is jumped two widths left.
			int aux = page - 1;

			int firstPage = page - 1;

			if (aux >= 3) {
				aux = 0;
			} else if (aux < 0) {
				aux = 2;
			}

			firstPage = aux + 2;

			if (firstPage >= 3) {
				firstPage -= 3;
			} else if (firstPage < 0) {
				firstPage = 2;
			}
				
			for (int i = 0; i < lanes.Count; i++) {
				lane = lanes [i];
				for (int j = firstPage * cardsOnScreenHorizontal; j < (firstPage + 1) * cardsOnScreenHorizontal; j++) {
					{
						pos = lane [j].position;
						lane [j].DOKill ();
						pos.x += parentRectTransform.rect.width * side * 2 / aspect;
						lane [j].position = pos;
					}
				}
			}
		}

		currentSideScroll = side;
		page += side;

		// Keeps page within 0 to 2: 2 plus 1 wraps to 0, and 0 minus 1 wraps to 2.
		if (page >= 3) {
			page = 0;
		} else if (page < 0) {
			page = 2;
		}

		if (changePageCallback != null) {
			changePageCallback ();
		}
	}

	/// <summary>
	/// Rebuilds the layout from scratch. Each card gets pivot y 0, the computed card size, its
	/// column's x, and a local y one card height lower per row. The grid is then recentred and
	/// currentSideScroll cleared.
	/// </summary>
	internal void resetPositions()
	{
		int j = 0;
		for (int i = 0; i < rows; i++) {
			for (int k = 0; k < cols; k++) {
				Vector2 pos = lanes[i][k].transform.position;
				Vector2 localPos = lanes[i][k].transform.localPosition;
				RectTransform rect = lanes[i][k].GetComponentInChildren<RectTransform>();
				Vector2 pivot = rect.pivot;
				pivot.y = 0;
				rect.pivot = pivot;
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cardWidth);
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cardHeight);
				pos.x = (cardWidth + spacing.x) * (k) / aspect;
				print(" - " + spacing.x);
				localPos.y = -(rect.rect.height) * i;
				lanes [i] [k].transform.position = pos;
				// Local x is read again after the world x is set, so only local y is overwritten
				// and the column placement survives.
				localPos.x = lanes [i] [k].transform.localPosition.x;
				lanes [i] [k].transform.localPosition = localPos;
				j++;
			}
		}

		currentSideScroll = 0;
		centerCards ();
	}

	private void updateCardPositions()
	{
		if (velocity.x + velocity.y == 0)
			return;

		Vector2 pos;
		List<RectTransform> lane;
		if (horizontal) {
			for (int j = 0; j < lanes.Count; j++) {
				lane = lanes [j];
				// When moving right, cards are checked from the last index down; otherwise from
				// the first up. A card past twice the panel width goes to the back via toBack, and
				// one left of minus half the width goes to the front via toFront.
				if (velocity.x > 0) {
					for (int i = lane.Count - 1; i >= 0; i--) {
						pos = lane [i].position;
						if (velocity.x > 0) {
							if (pos.x > parentPanel.rect.width * 2) {
								toBack (lane [i], j);
							}
						} else if (velocity.x < 0) {
							if (pos.x < -parentPanel.rect.width / 2) {
								toFront (lane [i], j);
							}
						}
					}
				} else {
					for (int i = 0; i < lane.Count; i++) {
						pos = lane [i].position;
						if (velocity.x > 0) {
							if (pos.x > parentPanel.rect.width * 2) {
								toBack (lane [i], j);
							}
						} else if (velocity.x < 0) {
							if (pos.x < -parentPanel.rect.width / 2) {
								toFront (lane [i], j);
							}
						}
					}

				}
			}
		}

		// Vertical wrapping moves whole lanes. A lane with a card above twice the panel height
		// goes below all lanes, and one with a card below 0 goes above them.
		if (vertical) {
			for (int j = 0; j < lanes.Count; j++) {
				lane = lanes [j];
				if (velocity.y > 0) {
					for (int i = lane.Count - 1; i >= 0; i--) {
						pos = lane [i].position;
						if (velocity.y > 0) {
							if (pos.y > parentPanel.rect.height * 2) {
								toBottom (j);
							}
						} else if (velocity.y < 0) {
							if (pos.y < 0) {
								toTop (j);
							}
						}
					}
				} else {
					for (int i = 0; i < lane.Count; i++) {
						pos = lane [i].position;
						if (velocity.y > 0) {
							if (pos.y > parentPanel.rect.height * 2) {
								toBottom (j);
							}
						} else if (velocity.y < 0) {
							if (pos.y < 0) {
								toTop (j);
							}
						}
					}
				}
			}
		}
	}

	private float getMinCardPositionHorizontal(int laneID)
	{
		// Returns the sentinel 100000000 when the lane is empty.
		float min = 100000000;
		List<RectTransform> lane = lanes[laneID];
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
		float max = -100000000;
		List<RectTransform> lane = lanes[laneID];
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
		float minX = getMinCardPositionHorizontal(laneID);
		Vector2 pos = rect.position;
		// Moves the card to one card width plus spacing before the leftmost card, which wraps it
		// to the back of the lane.
		pos.x = minX - (cardWidth + spacing.x) / aspect;
		print("TOBACK " + pos);
		rect.position = pos;
	}

	/// <summary>
	/// Mirror of toBack: places the card one card width plus spacing after the rightmost card of
	/// its lane.
	/// </summary>
	public void toFront(RectTransform rect, int laneID)
	{
		float maxX= getMaxCardPositionHorizontal(laneID);
		Vector2 pos = rect.position;
		pos.x = maxX + (cardWidth + spacing.x) / aspect;
		rect.position = pos;
	}

	public void toBottom(int laneID)
	{
		// Finds the lowest lane by its middle card's y, less spacing.y, and places every card of
		// the given lane one card height under it. toTop mirrors this upward.
		float min = 100000000;
		for (int j = 0; j < lanes.Count; j++) {
			if (lanes[j][(int)Mathf.Floor(lanes[j].Count/2)].position.y < min) {
				min = lanes[j][(int)Mathf.Floor(lanes[j].Count/2)].position.y - spacing.y;
			}
		}
		cardList = lanes [laneID];
		for (int i = 0; i < cardList.Count; i++) {
			Vector2 pos = cardList[i].position;
			pos.y = min - cardHeight;
			cardList [i].position = pos;
		}
	}

	public void toTop(int laneID)
	{
		float max = -100000000;
		for (int j = 0; j < lanes.Count; j++) {
			if (lanes[j][(int)Mathf.Floor(lanes[j].Count/2)].position.y > max) {
				max = lanes[j][(int)Mathf.Floor(lanes[j].Count/2)].position.y + spacing.y;
			}
		}
		cardList = lanes [laneID];
		for (int i = 0; i < cardList.Count; i++) {
			Vector2 pos = cardList[i].position;
			pos.y = max + cardHeight;
			cardList [i].position = pos;
		}
	}
}
