// Stand-in for PropertyBinding and PropertyReference (NGUI, Tasharen): a binding copies a field or property of one component to another (or back), by reflection, when UpdateTarget runs and on its update condition.
using System;
using System.Reflection;
using UnityEngine;

[Serializable]
public class PropertyReference
{
	[SerializeField] Component mTarget;
	[SerializeField] string mName;

	public PropertyReference() { }
	public PropertyReference(Component target, string fieldName) { mTarget = target; mName = fieldName; }

	public Component target { get { return mTarget; } set { mTarget = value; } }
	public string name { get { return mName; } set { mName = value; } }

	public bool isValid { get { return mTarget != null && !string.IsNullOrEmpty(mName); } }

	public bool isEnabled
	{
		get
		{
			if (mTarget == null) return false;
			Behaviour mb = mTarget as Behaviour;
			return mb == null || mb.enabled;
		}
	}

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public Type GetPropertyType()
	{
		if (!isValid) return typeof(void);
		FieldInfo field = mTarget.GetType().GetField(mName, Flags);
		if (field != null) return field.FieldType;
		PropertyInfo property = mTarget.GetType().GetProperty(mName, Flags);
		return property != null ? property.PropertyType : typeof(void);
	}

	public object Get()
	{
		if (!isValid) return null;
		FieldInfo field = mTarget.GetType().GetField(mName, Flags);
		if (field != null) return field.GetValue(mTarget);
		PropertyInfo property = mTarget.GetType().GetProperty(mName, Flags);
		return property != null && property.CanRead ? property.GetValue(mTarget, null) : null;
	}

	/// <summary>Sets the value, converted to the member's type (to a string with ToString); false when it cannot be.</summary>
	public bool Set(object value)
	{
		if (!isValid) return false;
		Type type = GetPropertyType();
		if (type == typeof(void)) return false;
		if (!Convert(ref value, type)) return false;

		FieldInfo field = mTarget.GetType().GetField(mName, Flags);
		if (field != null)
		{
			field.SetValue(mTarget, value);
			return true;
		}
		PropertyInfo property = mTarget.GetType().GetProperty(mName, Flags);
		if (property != null && property.CanWrite)
		{
			property.SetValue(mTarget, value, null);
			return true;
		}
		return false;
	}

	static bool Convert(ref object value, Type to)
	{
		if (value == null) return !to.IsValueType;
		if (to.IsInstanceOfType(value)) return true;
		if (to == typeof(string))
		{
			value = value.ToString();
			return true;
		}
		try
		{
			value = System.Convert.ChangeType(value, to, System.Globalization.CultureInfo.InvariantCulture);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public override string ToString() { return isValid ? mTarget.GetType().Name + "." + mName : "[Invalid]"; }
}

public class PropertyBinding : MonoBehaviour
{
	public enum UpdateCondition
	{
		OnStart,
		OnUpdate,
		OnLateUpdate,
		OnFixedUpdate,
	}

	public enum Direction
	{
		SourceUpdatesTarget,
		TargetUpdatesSource,
		BiDirectional,
	}

	public PropertyReference source;
	public PropertyReference target;
	public Direction direction = Direction.SourceUpdatesTarget;
	public UpdateCondition update = UpdateCondition.OnUpdate;

	object mLastValue = null;

	void Start()
	{
		UpdateTarget();
		if (update == UpdateCondition.OnStart) enabled = false;
	}

	void Update() { if (update == UpdateCondition.OnUpdate) UpdateTarget(); }
	void LateUpdate() { if (update == UpdateCondition.OnLateUpdate) UpdateTarget(); }
	void FixedUpdate() { if (update == UpdateCondition.OnFixedUpdate) UpdateTarget(); }

	/// <summary>Copies the value the direction says; both ways, the side that changed since the last copy wins.</summary>
	public void UpdateTarget()
	{
		if (source == null || target == null || !source.isValid || !target.isValid) return;

		if (direction == Direction.SourceUpdatesTarget)
		{
			target.Set(source.Get());
		}
		else if (direction == Direction.TargetUpdatesSource)
		{
			source.Set(target.Get());
		}
		else if (source.GetPropertyType() == target.GetPropertyType())
		{
			object current = source.Get();
			if (mLastValue == null || !mLastValue.Equals(current))
			{
				mLastValue = current;
				target.Set(current);
			}
			else
			{
				current = target.Get();
				if (!mLastValue.Equals(current))
				{
					mLastValue = current;
					source.Set(current);
				}
			}
		}
	}
}
