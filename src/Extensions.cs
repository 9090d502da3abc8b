/*
 * Small extension methods for transforms, dates, lists and JSON strings, each standing alone with
 * no shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public static class Extensions
{
	public static Transform Search(this Transform target, string name)
	{
		                
		// Checks the node itself before its children, so the first match in depth-first order
		// wins, using a case-insensitive substring test.
		if (target.name.IndexOf(name, StringComparison.CurrentCultureIgnoreCase) > -1) return target;

		for (int i = 0; i < target.childCount; ++i)
		{
			var result = target.GetChild(i).Search(name);

			if (result != null) return result;
		}

		return null;
	}

	public static DateTime Next(this DateTime from, DayOfWeek dayOfWeek)
	{
		
			// Always moves forward at least one day: from Friday (5) to Monday (1) gives 1+7-5 = 3
			// days, and from Monday to Monday gives 7.
			int start = (int)from.DayOfWeek;
			int target = (int)dayOfWeek;
			if (target <= start)
				target += 7;
			return from.AddDays(target - start);
	}

    public static void Shuffle<T>(this IList<T> list)
    {
        var rng = new System.Random();

        var n = list.Count;
        // Fisher–Yates: each pass swaps position n with a random index from 0 to n.
        while (n > 1)
        {
            n--;
            var k = rng.Next(n + 1);

            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

	public static Dictionary<string , object>  dictionaryFromJson(this String str){

		return JsonConvert.DeserializeObject<Dictionary<string,object>>(str);

	}

}
