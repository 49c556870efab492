/*
 * Drag-to-page scroller. The content RectTransform follows the finger or mouse, and on release it
 * moves to a page chosen from its position plus the flick velocity, settling with a spring. The
 * drag handlers move the content directly and record its velocity. dropContent picks a page, and
 * setPage starts a transition that Update advances each frame. Update also runs optional
 * auto-paging back and forth every autoTime seconds while idle, refreshes pageWidth from its own
 * rect, and reports the current page, taken from the content position, to the delegate and the
 * page control.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public interface IPagedScrollDelegate {
	void pageUpdated(int page);
}

public class PagedScrollView : MonoBehaviour,  IBeginDragHandler, IDragHandler, IEndDragHandler {
	public RectTransform content;
	public PageControl pageControl;
	public IPagedScrollDelegate pageDelegate;

	/// <summary>
	/// -1 means no finger is tracked, as in mouse input.
	/// </summary>
	int dragFinger = -1;
	Vector2 dragOffset;
	Vector3 dragVel;
	Vector3 lastDragPos;
	Vector2 targetPos;
	public float slideFriction = 500f;
	public float springStiffness = 333f;
	public float springDamping = -25f;
	public float springRestVel = 1f;

	public bool dragging;
	public bool transActive;	
	float transTime;
	float transTimeMax;
	Vector3 transPosStart;
	Vector3 transPosTgt;
	public Vector3 transVel;

	public bool scrollVertical;
	public bool clampHorizontal;
	public bool clampVertical;

	public float rectWidth;
	public float parentWidth;
	public float worldWidth;	
	public Vector3 vectorSz;

	public bool scrollHorizontal = true;
	public int maxPages = 5;

	public float pageWidth;
	int curPage;

	public bool autoDir = true;
	public float timeNow;
	public float autoTime;

	/// <summary>
	/// Scales by parent world size per screen pixel; for example, a parent 10 units wide on a 1000
	/// px screen gives 0.01 units per pixel.
	/// </summary>
	Vector2 getLocalInputPos(Vector2 inputPos) {
		var parentWorldRect = ((RectTransform)transform.parent).worldRect();
		var screenToWorld = new Vector2(parentWorldRect.width / Screen.width, parentWorldRect.height / Screen.height);
		var posZeroCenter = new Vector2(inputPos.x - 0.5f*parentWorldRect.width, inputPos.y - 0.5f*parentWorldRect.height);
		posZeroCenter.x = posZeroCenter.x*screenToWorld.x;
		posZeroCenter.y = posZeroCenter.y*screenToWorld.y;
		return posZeroCenter;
	}

	Vector2 getDragInputPos() {
		// Prefers the finger that started the drag, falls back to the newest touch, and uses the
		// mouse when there are no touches.
		if (Input.touchCount > 0) {
			for (var i=0; i<Input.touchCount; i++) {
				var touch = Input.touches[i];
				if (touch.fingerId == dragFinger) {
					return touch.position;
				}
			}
			var lastTouch = Input.touches[Input.touchCount-1];
			return lastTouch.position;
		} else {
			return Input.mousePosition;
		}		
	}

	void computeDragVel() {
		var deltaPos = content.position - lastDragPos;
		lastDragPos = content.position;
		// Clamping to between 1/60 s and 0.5 s stops short frames from inflating the speed: a
		// 5-unit move in a 0.008 s frame gives 5 / 0.01667 ≈ 300, not 625.
		var deltaT = Mathf.Clamp(Time.deltaTime, 0.01667f, 1f/2f);
		dragVel = new Vector3(scrollHorizontal ? deltaPos.x / deltaT : 0, scrollVertical ? deltaPos.y / deltaT : 0, 0);
	}

	public void OnBeginDrag(PointerEventData eventData) {
		if (content == null) {
			return;
		}
		DeviceMonitor.highFPS();
				
		dragging = true;
		if (Input.touchCount > 0) {
			dragFinger = Input.touches[Input.touchCount-1].fingerId;
		}
		var inputPos = getDragInputPos();
		var localPos = getLocalInputPos(inputPos);
		// Keeps the point that was grabbed under the finger, so the content does not jump to it.
		dragOffset = new Vector2(content.position.x - localPos.x, content.position.y - localPos.y);
		lastDragPos = content.position;
	}

	public void OnDrag(PointerEventData eventData)
    {
		if (content == null) {
			return;
		}
		DeviceMonitor.highFPS();

		var inputPos = getDragInputPos();
		var localPos = getLocalInputPos(inputPos);
		var newPos = localPos+dragOffset;
		moveContent(newPos);
		computeDragVel();
		// Any drag cancels a transition in progress.
		stopTransition();
	}

	public void OnEndDrag(PointerEventData eventData) {
		dragging = false;
		dropContent();
	}

	void moveContent(Vector2 targetPos) {
		var worldRect = content.worldRect();
		var origin = content.parent.position;
		// When clamping is on, the content stays between its parent's origin and one content width
		// or height below it.
		var targetX = clampHorizontal ? Mathf.Clamp(targetPos.x,origin.x-worldRect.width,origin.x) : targetPos.x;
		var targetY = clampVertical ? Mathf.Clamp(targetPos.y,origin.y-worldRect.height,origin.y) : targetPos.y;
		content.position = new Vector3(scrollHorizontal ? targetX : content.position.x, scrollVertical ? targetY : content.position.y, content.position.z);
	}

	void dropContent() {
		var pos = content.position;

		var vel = dragVel.magnitude;
		var slideDist = vel/slideFriction;
		// The offset equals vel² / (2 × slideFriction), capped at half the screen width. For
		// example, vel 1000 with friction 500 gives 1000 units, or Screen.width / 2 if that is
		// smaller. Only x is pushed, in the direction of dragVel.x.
		var slideOff = Mathf.Min(vel*0.5f*slideDist,Screen.width*0.5f);
		if (dragVel.x > 0) {
			pos.x = pos.x + slideOff;
		} else {
			pos.x = pos.x - slideOff;
		}
		var dropPage = getPageForPosition(pos);
		setPage(dropPage);
	}
	
	int getPageForPosition(Vector3 pos) {
		// Rounds to the nearest page and clamps to the range 0 to maxPages-1. The page size must be
		// non-zero, or the division yields NaN or infinity.
		var local = transform.InverseTransformPoint(pos);
		var offset = (!scrollHorizontal && scrollVertical) ? -local.y / transform.worldRect().height : -local.x / pageWidth;
		return Mathf.Clamp(Mathf.RoundToInt(offset), 0, maxPages-1);
	}

	/// <summary>
	/// The result is a local offset under content's parent. With maxPages 0 the clamp range is 0 to
	/// 0. If both axes are off, pages step diagonally.
	/// </summary>
	Vector3 getPagePosition(int page) {
		var worldRect = transform.worldRect();
		var maxpages = maxPages;
		if (maxpages > 0) {
			maxpages = maxpages - 1;
		}
		var clampPage = Mathf.Clamp(page,0, maxpages);
		if (scrollHorizontal) {
			return new Vector3(clampPage * -pageWidth, 0, 0);
		} else if (scrollVertical) {
			return new Vector3(0, clampPage * -worldRect.height, 0);
		} else {
			return new Vector3(clampPage * -pageWidth, clampPage * -worldRect.height, 0);
		}
	}
	
	void updateScrollPage() {
		// The page is derived from the actual position every frame, so the delegate is also
		// notified when a transition or drag crosses a page.
		var newPage = getPageForPosition(content.position);
		if (curPage != newPage) {
			curPage = newPage;
			if (pageDelegate != null) {
				pageDelegate.pageUpdated(curPage);
			}	
				
		}
		if (pageControl != null) {
			if (pageControl.page != curPage) {
				pageControl.setPage(curPage);
			}
		}
	}
	
    public void setPage(int page, bool animated = true) {
		var targetPos = getPagePosition(page);
		beginTransition(targetPos, animated);
	}

	public void nextPage(bool animated = true)
    {
		if (curPage < maxPages-1) {
			setPage(curPage+1, animated);
		}
	}

	public void prevPage(bool animated = true)
    {
		if (curPage > 0) {
			setPage(curPage-1, animated);
		}
	}

	/// <summary>
	/// The target is converted from parent-local to world space. transVel starts at the drag
	/// velocity, so the spring carries on the flick's momentum.
	/// </summary>
	void beginTransition(Vector3 tgtPos, bool animated=true) {
		if (animated) {
			transActive = true;
			transTime = 0;
			transTimeMax = 0.25f;
			transPosStart = content.position;
			transPosTgt = content.parent.TransformPoint(tgtPos);
			transVel = dragVel;
		} else {
			stopTransition();
			content.position = content.parent.TransformPoint(tgtPos);			
		}
	}
	
	void stopTransition() {
		transActive = false;
	}
	
	void updateTimedTransition() {
		transTime += Time.deltaTime;
			// Eases over transTimeMax, which is 0.25 s, and snaps exactly to the target at the
			// end.
			var pct = Anims.getPct(transTime, transTimeMax, Anims.Modes.EaseOut);
			if (pct >= 1) {
				transActive = false;
				content.position = transPosTgt;
			} else {
				content.position = transPosStart + pct * (transPosTgt - transPosStart);
			}
	}
	
	void updateSpringTransition() {
		// Explicit Euler spring: acceleration = stiffness × displacement + damping × velocity,
		// where damping is negative. From rest 100 units away, the first frame at 1/60 s gives a
		// velocity of about 100 × 333 / 60 ≈ 555. Once the speed drops below springRestVel, the
		// content snaps to the target and the transition stops.
		var forceSp = (transPosTgt - content.position) * springStiffness;
        var forceDp = transVel * springDamping;
		var forceTot = forceSp + forceDp;
		transVel += forceTot * Time.deltaTime;
		content.position = content.position + transVel * Time.deltaTime;
		
		if (transVel.magnitude < springRestVel) {
			content.position = transPosTgt;
			transActive = false;
		}
	}

	void updateTransition() {
		updateSpringTransition();
	}

	void updatePageSize() {
		var rect = ((RectTransform)transform).rect;
		pageWidth = rect.width;
	}

	void Start()
    {
		// pageWidth must be set before any page is computed, because page positions divide or
		// multiply by it.
		updatePageSize();
		if (pageControl != null) {
			pageControl.setPageCount(maxPages);
			pageControl.setPage(0);
		}
	}
	
	void Update()
    {	
		// The auto timer advances only while there is no transition and no drag, and it resets
		// otherwise.
		var doTimer = false;
		if (transActive) {
			updateTransition();
		} else if (!dragging && autoTime > 0)
        {
			doTimer = true;
		}
		
		if (doTimer) {
			timeNow += Time.deltaTime;
			
			if (timeNow > autoTime) {
				timeNow = 0;
				// Ping-pong: at an end page one tick only flips the direction. With maxPages 3 the
				// order is 0→1→2, then a flip tick, then 1→0.
				if (autoDir) {
					if (curPage >= maxPages-1) {
						autoDir = false;
					} else {
						nextPage();
					}
				} else {
					if (curPage <= 0) {
						autoDir = true;
					} else {
						prevPage();
					}
				}
			}
		} else {
			timeNow = 0;
		}

		updatePageSize();		
		updateScrollPage();

	}
}
