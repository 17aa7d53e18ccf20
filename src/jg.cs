using System.Collections.Generic;
using System.Reflection;

// Keeps an object's state over a replay: SaveOrRestore(o, null) records the values of o's own fields (a
// shallow copy: referenced objects are not copied) and gives them; SaveOrRestore(o, values) puts them back.
internal static class jg
{
	internal static List<object> SaveOrRestore(object target, List<object> saved)
	{
		FieldInfo[] fields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (saved == null)
		{
			saved = new List<object>(fields.Length);
			for (int i = 0; i < fields.Length; i++)
			{
				saved.Add(fields[i].GetValue(target));
			}
			return saved;
		}
		for (int i = 0; i < fields.Length; i++)
		{
			if (!fields[i].IsInitOnly)
			{
				fields[i].SetValue(target, saved[i]);
			}
		}
		return saved;
	}
}
