// Stand-in for Unity's Transform (hierarchy, local/world position, rotation, scale): plain, no rendering
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 lpos, lscale = Vector3.one;
		internal Quaternion lrot = Quaternion.identity;
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform Root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }

		// world from local: this transform's own scale, rotation, position, then the parent's
		internal Vector3 TransformPoint(Vector3 p)
		{
			// TransformPoint, InverseTransformPoint and lossyScale are internal in this stub,
			// whereas Unity makes them public.
			var v = lrot.Rotate(Vector3.Scale(lscale, p)) + lpos;
			return _parent == null ? v : _parent.TransformPoint(v);
		}
		internal Vector3 InverseTransformPoint(Vector3 w)
		{
			var v = lrot.Fixed.Inverse.Rotate((_parent == null ? w : _parent.InverseTransformPoint(w)) - lpos);
			return new Vector3(Div(v.x, lscale.x), Div(v.y, lscale.y), Div(v.z, lscale.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;
		internal Vector3 lossyScale => _parent == null ? lscale : Vector3.Scale(_parent.lossyScale, lscale);

		public Vector3 localPosition { get => lpos; set => lpos = value; }
		public Quaternion localRotation { get => lrot; set => lrot = value.Fixed; }
		public Vector3 localScale { get => lscale; set => lscale = value; }
		public Vector3 position
		{
			get => _parent == null ? lpos : _parent.TransformPoint(lpos);
			set => lpos = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? lrot : Quaternion.Mul(_parent.rotation, lrot);
			set => lrot = _parent == null ? value.Fixed : Quaternion.Mul(_parent.rotation.Inverse, value.Fixed);
		}

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (_parent == null && parent != null) gameObject.own_scene = default;
			if (_parent != null && parent == null) gameObject.own_scene = _parent.gameObject.scene;
			_parent?.children.Remove(this);
			_parent = parent;
			parent?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = parent == null ? Vector3.one : parent.lossyScale;
				lscale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			gameObject.Refresh();
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }

		// by path "a/b", inactive children too
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.gameObject._name == part)) == null) return null;
			return t;
		}
		public Transform FindChild(string name) => Find(name);

		/// <summary>
		/// Moves along local axes only; Unity also has a Translate overload with a Space argument
		/// for world axes, which this stub lacks.
		/// </summary>
		public void Translate(Vector3 translation) => position += rotation.Rotate(translation);
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		/// <summary>
		/// Always rotates about local axes here; Unity also accepts a Space argument.
		/// </summary>
		public void Rotate(Vector3 eulers) => lrot = Quaternion.Mul(lrot, Quaternion.Euler(eulers));
		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q.Rotate(position - point);
			rotation = Quaternion.Mul(q, rotation);
		}
		public void LookAt(Transform target) => LookAt(target.position);
		public void LookAt(Vector3 worldPosition) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d); }
	}
}
