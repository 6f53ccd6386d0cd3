using System;
using System.Linq;

namespace Beldavia.Lib
{
	/// <summary>
	/// Utility methods for enums.
	/// </summary>
	public static class EnumUtil
	{
		/// <summary>
		/// Parses the name, or the comma-joined names, of members of an enum
		/// </summary>
		/// <param name="enumType">The enum type</param>
		/// <param name="value">The name or names to parse</param>
		/// <param name="defaultValue">Returned when value is null, empty or names no member</param>
		/// <returns>The parsed value or the default value</returns>
		public static object ParseValidEnum(Type enumType, string value, object defaultValue)
		{
			if (string.IsNullOrEmpty(value) || !value.Split(',').All(name => Enum.IsDefined(enumType, name.Trim())))
			{
				return defaultValue;
			}
			return Enum.Parse(enumType, value);
		}
	}
}
