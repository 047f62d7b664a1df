using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WelnoVia.Memoize
{
 public static class FunctionalExtensions
 {
  /// <summary>
  /// La función MEMOIZE transforma una función simple en una función MEMOIZED.
  /// </summary>
  /// <typeparam name="TR"></typeparam>
  /// <param name="f"></param>
  /// <returns></returns>
  public static Func<TR> Memoize<TR>(this Func<TR> f)
  {
   var hasValue = false;
   var value = default(TR);
   return () =>
   {
    if (!hasValue)
    {
     // hasValue is set after f returns, so if f throws, the next call runs f again.
     value = f();
     hasValue = true;
    }

    return value;
   };
  }

  /// <summary>
  /// La función MEMOIZE transforma una función simple en una función MEMOIZED. Se limita la duración, exitraerá un valor nuevo pasado memory_time_duration.
  /// </summary>
  /// <typeparam name="TR"></typeparam>
  /// <param name="f"></param>
  /// <returns></returns>
  public static Func<TR> Memoize<TR>(this Func<TR> f, TimeSpan memory_time_duration)
  {
   var hasValue = false;
   var value = default(TR);
   // The expiry time starts when the wrapper is created, but hasValue is false, so the first call
   // always runs f.
   var valid_until = DateTimeOffset.UtcNow + memory_time_duration;
   return () =>
   {
    if (hasValue && (DateTimeOffset.UtcNow < valid_until))
    {
     return value;
    }
    else
    {
     // The new expiry is measured from before f runs, so a slow f shortens how long its value
     // stays cached. If f throws, the next call runs it again.
     valid_until = DateTimeOffset.UtcNow + memory_time_duration;
     value = f();
     hasValue = true;
     return value;
    }
   };
  }


  /// <summary>
  /// La función MEMOIZE transforma una función simple en una función MEMOIZED. No es "thread safe"
  /// </summary>
  /// <typeparam name="T"></typeparam>
  /// <typeparam name="TR"></typeparam>
  /// <param name="f"></param>
  /// <returns></returns>
  public static Func<T, TR> Memoize<T, TR>(this Func<T, TR> f)
  {
   var map = new Dictionary<T, TR>();
   return a =>
   {
    TR value;
    if (map.TryGetValue(a, out value)) return value;
    value = f(a);
    // Add throws if two threads cache the same key at once; a null key throws in TryGetValue.
    map.Add(a, value);
    return value;
   };
  }

  /// <summary>
  /// La función MEMOIZE transforma una función simple en una función MEMOIZED. Se limita la duración.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  /// <typeparam name="TR"></typeparam>
  /// <param name="f"></param>
  /// <param name="memory_duration"></param>
  /// <returns></returns>
  public static Func<T, TR> Memoize<T, TR>(this Func<T, TR> f, TimeSpan memory_duration)
  {
   var map = new ConcurrentDictionary<T, Tuple<DateTimeOffset, TR>>();
   return a =>
   {
    Tuple<DateTimeOffset, TR> value;
    // Expired entries are not removed, only replaced on the next call for that key, so the map
    // never shrinks. Concurrent misses may each call f, and the last write wins.
    if (map.TryGetValue(a, out value) && (value.Item1 > DateTimeOffset.UtcNow))
     return value.Item2;
    var v = f(a);
    var t = new Tuple<DateTimeOffset, TR>(DateTimeOffset.UtcNow + memory_duration, v);
    map[a] = t;
    return v;
   };
  }

 }
}
