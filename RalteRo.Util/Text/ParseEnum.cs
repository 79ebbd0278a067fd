/*
 * Parses text into an enum type. ParseEnum binds TClass to Enum, so its Parse accepts only enum
 * type arguments; Enum.Parse throws when the text names no member.
 */
using System;

namespace RalteRo.Util.Text
{
	public abstract class EnumClassUtils<TClass> 
		where TClass : class
	{
		public static TEnum Parse<TEnum>(string value) 
			where TEnum : struct, TClass 
			=> (TEnum) Enum.Parse(typeof(TEnum), value);
	}
	
	public class ParseEnum : EnumClassUtils<Enum>
	{
	}
}
