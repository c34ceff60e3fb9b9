using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace VALTABEX.Repository.ReflectionHelper
{
	/// <summary>
	/// Caches the public instance properties of the types added to it, and a compiled getter per
	/// property, so that reading the same property of many objects costs one reflection look-up.
	/// </summary>
	public class TypePropertyCache
	{
		private readonly Dictionary<Type, Dictionary<string, PropertyInfo>> _Properties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
		private readonly Dictionary<PropertyInfo, Func<object, object>> _Getters = new Dictionary<PropertyInfo, Func<object, object>>();

		public bool ContainsType(Type Type)
		{
			return _Properties.ContainsKey(Type);
		}

		public void Add(Type Type)
		{
			var properties = new Dictionary<string, PropertyInfo>();
			// A property hidden by "new" in a derived type appears twice; the derived one, listed
			// first, is kept.
			foreach (var property in Type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (property.GetIndexParameters().Length == 0 && !properties.ContainsKey(property.Name))
					properties.Add(property.Name, property);
			_Properties[Type] = properties;
		}

		public bool ContainsPropertyInfo(Type Type, string PropertyName)
		{
			Dictionary<string, PropertyInfo> properties;
			return PropertyName != null && _Properties.TryGetValue(Type, out properties) && properties.ContainsKey(PropertyName);
		}

		public PropertyInfo GetPropertyInfo(Type Type, string PropertyName)
		{
			return _Properties[Type][PropertyName];
		}

		/// <summary>
		/// Reads the named property of Instance; its type is added first when it is not cached yet.
		/// </summary>
		public object InvokeGetterDelegate(object Instance, string PropertyName)
		{
			var type = Instance.GetType();
			if (!ContainsType(type))
				Add(type);
			var property = GetPropertyInfo(type, PropertyName);
			Func<object, object> getter;
			if (!_Getters.TryGetValue(property, out getter))
			{
				var instance = Expression.Parameter(typeof(object), "instance");
				getter = Expression.Lambda<Func<object, object>>(
					Expression.Convert(Expression.Property(Expression.Convert(instance, type), property), typeof(object)), instance).Compile();
				_Getters.Add(property, getter);
			}
			return getter(Instance);
		}
	}
}
