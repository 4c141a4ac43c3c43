using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DalteTix.Expends
{
    public static class Expend
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static void ToConsole(this object obj)
        {
            Console.WriteLine(obj.ToJson());
        }

        public static string Format(this string format, params object[] datas)
        {
            return string.Format(format, datas);
        }

        /// <summary>
        /// 字符串拼接
        /// </summary>
        public static string JoinString<T>(this IEnumerable<T> ts,string sp,Func<T,string> func)
        {
            // Builds the result by repeated concatenation, so cost grows with the square of the
            // item count on long sequences.
            var result = "";

            foreach (var item in ts) {
                result += func(item) + sp;
            }
            // Trims the trailing separator. With an empty sequence and an empty separator the
            // check still passes and removes nothing; e.g. ["a","b"] with "," gives "a,b," then
            // "a,b".
            if (result.Length >= sp.Length)
            {
                result = result.Substring(0, result.Length - sp.Length);
            }
            return result;
        }

        /// <summary>
        /// Enums are parsed by name or numeric text from ToString(); other structs go through
        /// Convert.ChangeType, so a null source throws before parsing.
        /// </summary>
        public static T To<T>(this object from) where T:struct
        {
            var tp = typeof(T);

            try
            {
                if (tp.IsEnum)
                {
                    return (T)Enum.Parse(tp, from.ToString());
                }

                return (T)Convert.ChangeType(from, tp);
            }
            catch (Exception)
            {
                ("转换错误 : {0} ，到 {1}".Format( from.ToString(), tp.FullName)).ToDeviceErrorLog();
                throw;
            }
        }

        /// <summary>
        /// Non-generic twin of To&lt;T&gt;, used when the target type is only known at runtime; it
        /// does no logging on failure.
        /// </summary>
        public static object To(this object from,Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, from.ToString());
            }

            return Convert.ChangeType(from, type);
        }



        public static int Ceil(this double value)
        {
            return (int)Math.Ceiling(value);
        }

        public static int Floor(this double value)
        {
            return (int)Math.Floor(value);
        }

        /// <summary>
        /// 获取中间的字符串
        /// </summary>
        public static string GetCenterStr(this string str, string start, string end)
        {
            // Assumes both markers exist and end comes after start; a missing start gives startPos
            // = start.Length, a missing end gives -1 and Substring throws. Example: "a[xy]b" with
            // "[" and "]" gives startPos 2, end 4, result "xy".
            var startPos = str.IndexOf(start) + start.Length;
            var endPos = str.IndexOf(end, startPos);
            return str.Substring(startPos, endPos - startPos);
        }

        public static string GetStartStr(this string str, string start,bool islast = false)
        {
            // When start is absent IndexOf returns -1, so the slice begins at start.Length - 1
            // rather than failing.
            var startPos = (islast ? str.LastIndexOf(start) : str.IndexOf(start)) + start.Length;
            return str.Substring(startPos);
        }

        public static string GetEndStr(this string str, string end)
        {
            // A missing end marker gives -1 and Substring throws ArgumentOutOfRangeException.
            var endPos = str.IndexOf(end);
            return str.Substring(0, endPos);
        }

        public static List<V> ConvertTo<T,V>(this IEnumerable<T> ts,Func<T,V> func)
        {
            List<V> result = new List<V>();

            foreach (var item in ts)
            {
                result.Add(func(item));
            }
            return result;
        }

        /// <summary>
        /// Shallow copy by matching public property names; properties missing on the target are
        /// skipped and reference values are shared, not cloned.
        /// </summary>
        public static V LowCopy<T,V>(this T t,Func<V> create) where T : class where V : class
        {
            var result = create();

            var sourceProperties = typeof(T).GetProperties();
            var targetProperties = typeof(V).GetProperties();

            foreach (var item in sourceProperties)
            {
                var p = targetProperties.Where(x => x.Name.Equals(item.Name)).FirstOrDefault();
                if (p == null) continue;
                object value = null;

                // Enum targets are converted through To(Type), letting a source string or number
                // map onto an enum property of the same name; a null value then throws.
                if (p.PropertyType.IsEnum)
                {
                    value = item.GetValue(t).To(p.PropertyType);
                }
                else
                {
                    value = item.GetValue(t);
                }

                // Throws if the target property has no setter or the value type does not fit it.
                p.SetValue(result, value);
            }

            return result;

        }

        /// <summary>
        /// 消除同样的空格
        /// </summary>
        public static string Subn(this string msg)
        {
            // Collapses every run of whitespace, including newlines and tabs, into one space.
            return new Regex("[\\s]+").Replace(msg, " ");
        }

        public static T Find<T>(this IEnumerable<T> ts,Func<T,bool> compaer)
        {
            foreach (var item in ts)
            {
                if (compaer(item)) return item;
            }

            // Returns default(T) when nothing matches, which for value types cannot be told apart
            // from a matching default element.
            return default(T);
        }

        public static void AppendRange<T>(this IList<T> ts, IEnumerable<T> end)
        {
            foreach (var item in end)
            {
                ts.Add(item);
            }
        }


    }
}
