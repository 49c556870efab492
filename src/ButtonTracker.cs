/*
 * Logs each drag and pointer event that Unity's event system sends to this object, together with
 * the object's name, to trace input. Because it implements the begin-drag and drag interfaces, the
 * event system picks this object as the drag target when a drag starts on it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonTracker : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {
    public void OnBeginDrag (PointerEventData eventData) {
        Debug.LogFormat ("OnBeginDrag .... {0}", this.gameObject.name);
    }

    public void OnDrag (PointerEventData eventData) {
        Debug.LogFormat ("OnDrag .... {0}", this.gameObject.name);
    }

    public void OnEndDrag (PointerEventData eventData) {
        Debug.LogFormat ("OnEndDrag .... {0}", this.gameObject.name);
    }

    public void OnPointerDown (PointerEventData eventData) {
        Debug.LogFormat ("OnPointerDown .... {0}", this.gameObject.name);
    }

    public void OnPointerUp (PointerEventData eventData) {
        Debug.LogFormat ("OnPointerUp .... {0}", this.gameObject.name);
    }

    public void OnPointerClick (PointerEventData eventData) {
        Debug.LogFormat ("OnPointerClick .... {0}", this.gameObject.name);
    }
}
