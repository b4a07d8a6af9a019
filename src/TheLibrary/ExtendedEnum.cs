/*
 * Looks up enum names and values through reflection over an enum type's public static fields, one
 * field per named member. Each method first rejects a non-enum type with ArgumentException.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace Quanonor.PocketPC.TheLibrary
{
	public sealed class ExtendedEnum
	{
		private ExtendedEnum()
		{
		}
		
		public static String GetName(Type enumType, object value)
		{
			if (!enumType.IsEnum)
				throw new ArgumentException("enumType must be of type Enum", "enumType");
			
			foreach (FieldInfo fieldInfo in enumType.GetFields(EnumFieldBindingFlags))
			{
				// Equals compares boxed values, so value must be of the enum type itself; an
				// underlying integer such as 1 does not match, and with no match the method
				// returns null.
				if (value.Equals(fieldInfo.GetValue(null)))
					return fieldInfo.Name;
			}
			return null;
		}
		
		public static String[] GetNames(Type enumType)
		{
			if (!enumType.IsEnum)
				throw new ArgumentException("enumType must be of type Enum", "enumType");
			
			FieldInfo[] fieldInfos = enumType.GetFields(EnumFieldBindingFlags);
			String[] names = new String[fieldInfos.Length];
			for (int index = 0; index < fieldInfos.Length; ++index)
				names[index] = fieldInfos[index].Name;
			return names;
		}

		public static object Parse(Type enumType, String value, bool ignoreCase)
		{
			if (!enumType.IsEnum)
				throw new ArgumentException("enumType must be of type Enum", "enumType");
			
			BindingFlags bindingFlags = EnumFieldBindingFlags;
			Int64 enumValue = 0;
			
			if (ignoreCase) bindingFlags |= BindingFlags.IgnoreCase;
			// Each comma-separated name is trimmed and ORed in, so "A, B" with A = 1 and B = 4
			// gives 5; an empty or unknown part throws ArgumentException.
			foreach (String part in value.Split(','))
			{
				FieldInfo fieldInfo = enumType.GetField(part.Trim(), bindingFlags);
				if (fieldInfo != null)
				{
					enumValue |= (Int64) Convert.ChangeType(fieldInfo.GetValue(null), typeof(Int64), null);
				}
				else
				{
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown enum name ({0})", part));
				}
			}
			return Enum.ToObject(enumType, enumValue);
		}

		private static readonly BindingFlags EnumFieldBindingFlags = BindingFlags.Static | BindingFlags.Public;
	}
}
