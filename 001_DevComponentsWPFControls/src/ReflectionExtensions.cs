namespace DevComponents.WPF.Controls
{
	using System;
	using System.ComponentModel;
	using System.Reflection;

	/// <summary>
	/// Provides objects for creating custom reflection functionality.
	/// </summary>
	public static class ReflectionExtensions
	{
		/// <summary>
		/// Returns the attribute applied to the specified property descriptor instance.
		/// </summary>
		/// <typeparam name="T">Type of extension parameter.</typeparam>
		/// <param name="property">Instance extension parameter.</param>
		public static T GetAttribute<T>(this PropertyDescriptor property) where T : Attribute
		{
			// This returns the first matching attribute, or null when none is present.
			foreach (var attribute in property.Attributes)
			{
				if (attribute is T)
				{
					return (T)attribute;
				}
			}

			return null;
		}

		/// <summary>
		/// Determines whether an object exists with the specified property.
		/// </summary>
		/// <param name="source">The instance of type T to be extended.</param>
		/// <param name="propertyPath">A dot (.) delimited path property.</param>
		/// <returns>true if the property exists; otherwise false.</returns>
		public static bool HasProperty(this object source, string propertyPath)
		{
			// A null path throws here, and an empty path gives one empty segment, which finds no
			// property and returns false.
			string[] propertyList = propertyPath.Split('.');
			object instance = source;
			for (int i = 0; i < propertyList.Length; i++)
			{
				if (instance == null)
				{
					break;
				}

				PropertyInfo propertyInfo = instance.GetType().GetProperty(propertyList[i]);
				if (propertyInfo != null)
				{
					// Intermediate values are read so the next segment is looked up on the runtime
					// type. Reading them can run getters and their side effects.
					if (i + 1 < propertyList.Length)
					{
						instance = propertyInfo.GetValue(instance, null);
					}
					else
					{
						return true;
					}

					continue;
				}

				break;
			}

			return false;
		}

		/// <summary>
		/// Obtains the property of an object using a dot (.) delimited property path.
		/// </summary>
		/// <param name="source">The object the property is being pulled out of.</param>
		/// <param name="propertyPath">A dot (.) delimited property path.</param>
		/// <returns>Name of the property for use with the GetPropertyValue method.</returns>
		public static PropertyInfo GetProperty(this object source, string propertyPath)
		{
			if (string.IsNullOrEmpty(propertyPath))
			{
				return null;
			}

			string[] propertyList = propertyPath.Split('.');
			object instance = source;
			PropertyInfo propertyInfo = null;

			for (int i = 0; i < propertyList.Length; i++)
			{
				// A null value partway along the path stops the walk.
				propertyInfo = instance != null ? instance.GetType().GetProperty(propertyList[i]) : null;
				if (propertyInfo == null)
				{
					// If a segment is missing, this returns null, because the break leaves
					// propertyInfo null.
					break;
				}

				// The value of the last property is also read, even though only the PropertyInfo
				// is returned.
				instance = propertyInfo.GetValue(instance, null);
			}

			return propertyInfo;
		}

		/// <summary>
		/// Obtains the value of a given property of an object using a dot (.) delimited property path.
		/// </summary>
		/// <param name="source">The object the property is being pulled out of.</param>
		/// <param name="propertyPath">A dot (.) delimited property path.</param>
		/// <returns>Value of the specified property; otherwise null.</returns>
		public static object GetPropertyValue(this object source, string propertyPath)
		{
			PropertyInfo propertyInfo = GetProperty(source, propertyPath);
			if (propertyInfo != null)
			{
				int separatorIndex = propertyPath.LastIndexOf('.');
				// The owner is found by evaluating the path up to the last dot again. For example,
				// "A.B.C" reads "A.B", which reads "A".
				object owner = separatorIndex < 0 ? source : GetPropertyValue(source, propertyPath.Substring(0, separatorIndex));
				return propertyInfo.GetValue(owner, null);
			}

			return null;
		}
	}
}
