// Stand-in for DevExpress.Data (DevExpress.Utils helpers), written from the callers in 004.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DevExpress.Utils {
	public static class DXColor {
		public static readonly Color Empty = Color.Empty;
		public static readonly Color Black = Color.Black;
		public static readonly Color Transparent = Color.Transparent;
		public static bool IsTransparentOrEmpty(Color color) {
			return color.IsEmpty || color.A == 0;
		}
	}

	public static class DXMarshal {
		/// <summary>Bytes held by an instance's fields: a pointer for each reference, the value's size otherwise.</summary>
		public static int SizeOf(Type type) {
			int result = 0;
			for (Type t = type; t != null; t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					result += field.FieldType.IsValueType ? (int)SizeOfValue.MakeGenericMethod(field.FieldType).Invoke(null, null) : IntPtr.Size;
			return result;
		}
		static readonly MethodInfo SizeOfValue = typeof(Unsafe).GetMethod("SizeOf");
	}

	public static class Guard {
		public static void ArgumentNotNull(object value, string name) {
			if (value == null)
				throw new ArgumentNullException(name);
		}
	}
}
