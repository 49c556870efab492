// Stand-in for UnityEngine's Transform and RectTransform (Unity engine, not available here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        internal virtual Vector3 GetLocal() => lp;
        internal virtual void SetLocal(Vector3 v) => lp = v;

        public Vector3 localPosition { get => GetLocal(); set => SetLocal(value); }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localEulerAngles { get => lr.ToEuler(); set => lr = Quaternion.Euler(value); }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? lr : Quaternion.Mul(_parent.rotation, lr);
            set => lr = _parent == null ? value : Quaternion.Mul(Quaternion.Inverse(_parent.rotation), value);
        }

        public Vector3 eulerAngles { get => rotation.ToEuler(); set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? ls : Vector3.Scale(_parent.lossyScale, ls);
        public Vector3 right => Quaternion.Rotate(rotation, Vector3.right);
        public Vector3 up => Quaternion.Rotate(rotation, Vector3.up);
        public Vector3 forward => Quaternion.Rotate(rotation, Vector3.forward);

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Walks a copy of the child list, so children reparented during the loop are still
        /// visited; Unity's enumerator reads the live list by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent)) return;
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Engine.ActivityChanged(go, was);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        /// <summary>
        /// A root object reads as index 0 here, and SetSiblingIndex below ignores roots; Unity
        /// orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            List<Transform> list = _parent.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = GetLocal() + Quaternion.Rotate(lr, Vector3.Scale(ls, position));
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = _parent == null ? position : _parent.InverseTransformPoint(position);
            p = Quaternion.Rotate(Quaternion.Inverse(lr), p - GetLocal());
            return new Vector3(Div(p.x, ls.x), Div(p.y, ls.y), Div(p.z, ls.z));
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = Quaternion.Rotate(lr, Vector3.Scale(ls, vector));
            return _parent == null ? v : _parent.TransformVector(v);
        }

        public Vector3 TransformDirection(Vector3 direction) => Quaternion.Rotate(rotation, direction);

        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);

        public void Rotate(Vector3 eulers) => lr = Quaternion.Mul(lr, Quaternion.Euler(eulers));

        public void LookAt(Vector3 worldPosition)
        {
            var q = new Quaternion();
            q.SetLookRotation(worldPosition - position, Vector3.up);
            rotation = q;
        }

        // AddComponent<RectTransform>() on a plain object: the new transform takes this one's place in the tree.
        internal void ReplaceWith(Transform t)
        {
            t.go = go;
            t.lr = lr;
            t.ls = ls;
            t.children = children;
            foreach (Transform c in children) c._parent = t;
            t._parent = _parent;
            if (_parent != null) _parent.children[_parent.children.IndexOf(this)] = t;
            t.SetLocal(GetLocal());
            go.components[go.components.IndexOf(this)] = t;
            go.tr = t;
            destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100, 100), _anchoredPosition;

        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }

        Vector2 ParentSize => _parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = ps.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, h = ps.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(_anchoredPosition.x - _sizeDelta.x * _pivot.x, _anchoredPosition.y - _sizeDelta.y * _pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                _sizeDelta -= d;
                _anchoredPosition += new Vector2(d.x * (1 - _pivot.x), d.y * (1 - _pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(_anchoredPosition.x + _sizeDelta.x * (1 - _pivot.x), _anchoredPosition.y + _sizeDelta.y * (1 - _pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                _sizeDelta += d;
                _anchoredPosition += new Vector2(d.x * _pivot.x, d.y * _pivot.y);
            }
        }

        // The point of the parent's rect the anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            if (!(_parent is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            return new Vector2(r.x + r.width * Mathf.LerpUnclamped(_anchorMin.x, _anchorMax.x, _pivot.x),
                r.y + r.height * Mathf.LerpUnclamped(_anchorMin.y, _anchorMax.y, _pivot.y));
        }

        internal override Vector3 GetLocal()
        {
            Vector2 a = AnchorReference();
            return new Vector3(a.x + _anchoredPosition.x, a.y + _anchoredPosition.y, lp.z);
        }

        internal override void SetLocal(Vector3 v)
        {
            Vector2 a = AnchorReference();
            _anchoredPosition = new Vector2(v.x - a.x, v.y - a.y);
            lp.z = v.z;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
