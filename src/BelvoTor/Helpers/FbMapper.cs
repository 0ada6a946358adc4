using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace BelvoTor.Helpers;

/// <summary>
/// Binds a property to argument n of a row.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class FbProtoAttribute : Attribute
{
	public FbProtoAttribute(int index)
	{
		Index = index;
	}

	public int Index { get; }
}

public static class FbMapper
{
	/// <summary>
	/// Fills every tagged property from the argument at its tag. [19, "123"] carries a 64-bit number
	/// as a string and [9] is undefined; undefined, null and a value that does not convert to the
	/// property's type leave the default.
	/// </summary>
	public static T MapFromList<T>(List<JToken> args) where T : new()
	{
		var result = new T();
		foreach (var property in typeof(T).GetProperties())
		{
			var proto = property.GetCustomAttribute<FbProtoAttribute>();
			if (proto == null || proto.Index >= args.Count)
				continue;
			var token = args[proto.Index];
			if (token is JArray array)
				token = array.Count == 2 && array[0].ToString() == "19" ? array[1] : null;
			if (token == null || token.Type == JTokenType.Null)
				continue;
			try
			{
				property.SetValue(result, token.ToObject(property.PropertyType));
			}
			catch (Exception)
			{
			}
		}
		return result;
	}
}
