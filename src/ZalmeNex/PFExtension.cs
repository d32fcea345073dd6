using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ZalmeNex
{
	/// <summary>
	/// Clock, interpolation and collection helpers. Timestamps are Unix time, seconds (or
	/// milliseconds) since 1970-01-01 UTC. Random picks use UnityEngine.Random, so a seeded engine
	/// repeats them.
	/// </summary>
	public static class PFExtension
	{
		public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Local notifications are not shown from this hour ...
		/// </summary>
		private const int NIGHT_BEGIN_HOUR = 22;

		/// <summary>
		/// ... until this hour of the next morning.
		/// </summary>
		private const int NIGHT_END_HOUR = 9;

		public static int GetTimestamp()
		{
			return (int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds;
		}

		/// <summary>
		/// The same seconds as GetTimestamp.
		/// </summary>
		public static int GetTimestampSimple()
		{
			return GetTimestamp();
		}

		public static long GetTimestampInMilliseconds()
		{
			return (long)(DateTime.UtcNow - UNIX_EPOCH).TotalMilliseconds;
		}

		/// <summary>
		/// The value at x of the line through (x0, y0) and (x1, y1). x outside [x0, x1] extrapolates;
		/// with x0 equal to x1 the result is y0.
		/// </summary>
		public static float LinearInterp(float x0, float y0, float x1, float y1, float x)
		{
			if (x1 == x0)
			{
				return y0;
			}
			return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
		}

		/// <summary>
		/// A short clock for a countdown: "mm:ss" below an hour, else "h:mm:ss" (days count as
		/// hours). Negative values show as zero.
		/// </summary>
		public static string ShortSecondToTime(int seconds)
		{
			if (seconds < 0)
			{
				seconds = 0;
			}

			int hours = seconds / 3600;
			int minutes = seconds / 60 % 60;
			int secs = seconds % 60;

			if (hours > 0)
			{
				return string.Format("{0}:{1:D2}:{2:D2}", hours, minutes, secs);
			}
			return string.Format("{0:D2}:{1:D2}", minutes, secs);
		}

		/// <summary>
		/// Moves a notification delay (seconds from now) out of the night: a notification that
		/// would come between NIGHT_BEGIN_HOUR and NIGHT_END_HOUR local time comes at
		/// NIGHT_END_HOUR instead. The delay is changed in place.
		/// </summary>
		public static void MissNightTime(ref int intervalSeconds)
		{
			DateTime now = DateTime.Now;
			DateTime fireTime = now.AddSeconds(intervalSeconds);

			DateTime morning;
			if (fireTime.Hour >= NIGHT_BEGIN_HOUR)
			{
				morning = fireTime.Date.AddDays(1).AddHours(NIGHT_END_HOUR);
			}
			else if (fireTime.Hour < NIGHT_END_HOUR)
			{
				morning = fireTime.Date.AddHours(NIGHT_END_HOUR);
			}
			else
			{
				return;
			}

			intervalSeconds = (int)Math.Ceiling((morning - now).TotalSeconds);
		}

		/// <summary>
		/// The colour written as 0xRRGGBBAA, e.g. 0xBFFF40FF. The receiver is not read.
		/// </summary>
		public static Color FillFromUint(this Color color, uint rgba)
		{
			return new Color(((rgba >> 24) & 0xFF) / 255f,
			                 ((rgba >> 16) & 0xFF) / 255f,
			                 ((rgba >> 8) & 0xFF) / 255f,
			                 (rgba & 0xFF) / 255f);
		}

		/// <summary>
		/// Shuffles in place (Fisher-Yates), arrays included.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Random.Range(0, i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}

		/// <summary>
		/// A uniformly chosen element; default(T) for an empty list.
		/// </summary>
		public static T GetRandomElement<T>(this IList<T> list)
		{
			if (list == null || list.Count == 0)
			{
				return default(T);
			}
			return list[Random.Range(0, list.Count)];
		}

		/// <summary>
		/// An element chosen with probability proportional to its Weight; default(T) for an empty
		/// list. When no element has a positive weight, every element is equally likely.
		/// </summary>
		public static T GetRandomElementByWeight<T>(this IList<T> list) where T : IElementWithWeight
		{
			if (list == null || list.Count == 0)
			{
				return default(T);
			}

			float total = 0f;
			foreach (T element in list)
			{
				if (element != null && element.Weight > 0f)
				{
					total += element.Weight;
				}
			}

			if (total <= 0f)
			{
				return list.GetRandomElement();
			}

			float point = Random.Range(0f, total);
			T last = default(T);
			foreach (T element in list)
			{
				if (element == null || element.Weight <= 0f)
				{
					continue;
				}
				last = element;
				point -= element.Weight;
				if (point < 0f)
				{
					return element;
				}
			}
			// Rounding can leave the point at the very end: the last weighted element takes it.
			return last;
		}

		/// <summary>
		/// Removes and returns the first element, so repeated pops keep the list order. The list
		/// must not be empty.
		/// </summary>
		public static T Pop<T>(this List<T> list)
		{
			T item = list[0];
			list.RemoveAt(0);
			return item;
		}

		/// <summary>
		/// True when the Unix time falls on the same calendar day as date, both read in date's
		/// time zone (local for DateTime.Now).
		/// </summary>
		public static bool IsSameDay(this float unixSeconds, DateTime date)
		{
			DateTime time = UNIX_EPOCH.AddSeconds(unixSeconds);
			if (date.Kind != DateTimeKind.Utc)
			{
				time = time.ToLocalTime();
			}
			return time.Date == date.Date;
		}

		/// <summary>
		/// A copy that shares nothing mutable with the source: objects, arrays and lists are copied
		/// field by field, private fields included, and shared references stay shared in the copy.
		/// Strings, primitives, enums, engine objects and delegates are kept as they are.
		/// Hash-keyed collections are copied as stored, so their keys must hash by value.
		/// </summary>
		public static T DeepClone<T>(this T source)
		{
			return (T)CloneValue(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
		}

		private static readonly MethodInfo MemberwiseCloneMethod =
			typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		private static object CloneValue(object source, Dictionary<object, object> copies)
		{
			if (source == null)
			{
				return null;
			}

			Type type = source.GetType();
			if (IsKeptAsIs(type))
			{
				return source;
			}

			object copy;
			if (copies.TryGetValue(source, out copy))
			{
				return copy;
			}

			if (type.IsArray)
			{
				var array = (Array)source;
				var arrayCopy = (Array)array.Clone();
				copies[source] = arrayCopy;
				if (!IsKeptAsIs(type.GetElementType()))
				{
					CopyElements(array, arrayCopy, copies);
				}
				return arrayCopy;
			}

			copy = MemberwiseCloneMethod.Invoke(source, null);
			copies[source] = copy;

			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.FieldType.IsValueType && IsKeptAsIs(field.FieldType))
					{
						continue;
					}
					field.SetValue(copy, CloneValue(field.GetValue(source), copies));
				}
			}
			return copy;
		}

		private static void CopyElements(Array source, Array target, Dictionary<object, object> copies)
		{
			if (source.Length == 0)
			{
				return;
			}

			int rank = source.Rank;
			var indices = new int[rank];
			for (int d = 0; d < rank; d++)
			{
				indices[d] = source.GetLowerBound(d);
			}

			while (true)
			{
				target.SetValue(CloneValue(source.GetValue(indices), copies), indices);

				int dim = rank - 1;
				while (dim >= 0)
				{
					indices[dim]++;
					if (indices[dim] <= source.GetUpperBound(dim))
					{
						break;
					}
					indices[dim] = source.GetLowerBound(dim);
					dim--;
				}
				if (dim < 0)
				{
					return;
				}
			}
		}

		private static bool IsKeptAsIs(Type type)
		{
			return type.IsPrimitive
				|| type.IsEnum
				|| type.IsPointer
				|| type == typeof(string)
				|| type == typeof(decimal)
				|| type == typeof(DateTime)
				|| type == typeof(TimeSpan)
				|| type == typeof(Guid)
				|| typeof(UnityEngine.Object).IsAssignableFrom(type)
				|| typeof(Delegate).IsAssignableFrom(type)
				|| typeof(MemberInfo).IsAssignableFrom(type);
		}
	}
}
