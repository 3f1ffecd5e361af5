// Stand-in for Mono.Android's Android.Animation.ObjectAnimator: animates a float property of a
// target (found by name, as Android's setter lookup) from its current value when given one value.
using System;
using System.Reflection;

namespace Android.Animation
{
	public sealed partial class ObjectAnimator : ValueAnimator
	{
		object _target;
		PropertyInfo _property;
		float[] _given;
		float[] _resolved;

		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
		{
			var property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (property != null && property.PropertyType != typeof(float))
				property = null;
			return new ObjectAnimator { _target = target, _property = property, _given = values };
		}

		public string PropertyName => _property?.Name;

		public override void Start()
		{
			_resolved = _given;
			if (_given.Length == 1 && _property != null && _property.CanRead)
				_resolved = new[] { (float)_property.GetValue(_target), _given[0] };
			base.Start();
		}

		protected override float[] Values => _resolved;

		protected override void OnValue(float value)
		{
			if (_property != null && _property.CanWrite)
				_property.SetValue(_target, value);
		}
	}
}
