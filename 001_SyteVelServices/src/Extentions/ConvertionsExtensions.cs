/*
 * Extension helpers that convert, test and reshape values: null checks, numeric and enum
 * conversion, JSON and Base64 round trips, hex output, data-table and data-reader mapping, and
 * object population through AutoMapper. Most type conversion goes through To(object, Type). It
 * unwraps nullable targets, handles Guid and enum strings, turns blank or unparsable numeric input
 * into zero and otherwise defers to Convert.ChangeType. The null-defaulting helpers near the end
 * build on it. ToBase64Str and FromBase64Str layer Base64 over the JSON helpers and are meant to
 * be used as a pair.
 */
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AutoMapper;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;

namespace SyteVel.Services.Extentions
{
    public static class ConvertionsExtensions
    {
        public static bool IsZeroOrNull(this object pObject)
        {
            // Only boxed int, long, double and decimal zeros match by type; a short or float zero
            // formats as "0" and does not match, while the string "0.0" does.
            return pObject == null || pObject is 0 or 0L or 0d or 0m || pObject.ToString() == "0.0";
        }

        public static string RemoveCharacter(this string pValue, string pCharacters, string pNewCharacter)
        {
            // Each character of pCharacters is replaced in turn across the whole string, e.g.
            // "12.345-6" with ".-" and "" gives "123456".
            return pCharacters.ToCharArray().Aggregate(pValue, (current, item) => current.Replace(item.ToString(), pNewCharacter));
        }

        public static string ToParserSimbol(this string pValue, bool pKeepSpecialCharacters = false)
        {
            if (string.IsNullOrEmpty(pValue)) return pValue;
            if (pKeepSpecialCharacters) return pValue;
            // Replacing & first keeps the ampersands of entities added by the later entries from
            // being escaped again, so "<" ends as "&lt;" and not "&amp;lt;".
            var simbols = new Dictionary<char, string> { { '&', "&amp;" }, { '<', "&lt;" }, { '>', "&gt;" }, { '"', "&quot;" }, { '\'', "&#39;" } };
            foreach (KeyValuePair<char, string> valuePair in simbols)
            {
                pValue = pValue.Replace(valuePair.Key.ToString(), valuePair.Value);
            }

            return pValue;
        }

        public static bool IsNumeric(this string pStr)
        {
            // char.IsNumber also accepts non-ASCII digits and other numeric characters; a sign or
            // decimal point makes the result false, an empty string gives true and a null string
            // throws when enumerated.
            foreach (var t in pStr)
            {
                var c = t;
                if (char.IsNumber(c))
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert to T Type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T To<T>(this object value)
        {
            var t = typeof(T);
            // For a non-nullable numeric T, a null, DBNull or unparsable string becomes 0 through
            // the numeric rule in To, so the unboxing here does not fail on them.
            return (T)(value.To(t));
        }

        /// <summary>
        /// Convert to Any Type
        /// </summary>
        /// <param name="value"> </param>
        /// <param name="conversionType"> </param>
        /// <returns> </returns>
        public static object? To(this object? value, Type? conversionType)
        {
            if (conversionType == null)
                throw new ArgumentNullException(nameof(conversionType));

            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // Null and DBNull become null only for nullable targets; for other targets they
                // fall through to the rules below.
                if (value == null || Convert.IsDBNull(value)) return null;

                var nullableConverter = new NullableConverter(conversionType);
                conversionType = nullableConverter.UnderlyingType;
            }

            // Guid and enum targets are handled the same whether or not they are nullable.
            if (conversionType == typeof(Guid))
            {
                return new Guid(value.ToString() ?? string.Empty);
            }
            // Enum targets are parsed only from strings, by member name or numeric text; any other
            // value goes on to Convert.ChangeType.
            if (conversionType.IsEnum && value is string stringValue)
            {
                return Enum.Parse(conversionType, stringValue);
            }

            if ((value is string or null or DBNull) &&
                (conversionType == typeof(short) || conversionType == typeof(int) || conversionType == typeof(long) ||
                 conversionType == typeof(double) || conversionType == typeof(decimal) || conversionType == typeof(float)))
            {
                // The parse, which uses the current culture, only decides whether to substitute
                // "0": "abc", null or DBNull become 0, while a string that parses is passed
                // unchanged to Convert.ChangeType.
                if (!decimal.TryParse(value as string, out var d)) value = "0";
            }

            return Convert.ChangeType(value, conversionType);
        }

        public static Dictionary<object, string> ToDictionary(this DataTable pDataTable, string pKey, params string[] pValue)
        {
            var dict = new Dictionary<object, string>();
            foreach (DataRow t in pDataTable.Rows)
            {
                var valueCoded = string.Empty;
                foreach (string t1 in pValue)
                    valueCoded = $"{valueCoded}{(string.IsNullOrEmpty(valueCoded) ? string.Empty : "-")}{t.Field<string>(t1)}";
                // Rows whose key value was already seen are skipped, so the first row for each key
                // wins.
                if (!dict.ContainsKey(t[pKey])) dict.Add(t[pKey], valueCoded);
            }
            return dict;
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // A null source counts as empty, so callers need no separate null check.
            return source == null || !source.Any();
        }

        public static string ToJsonStr<T>(this T? obj)
        {
            // Null serializes to an empty string rather than the JSON literal null.
            if(obj == null) return string.Empty;
            var r = JsonConvert.SerializeObject(obj) ?? string.Empty;
            return r;
        }

        public static T? FromJsonStr<T>(this string? json)
        {
            var model = JsonConvert.DeserializeObject<T>(json ?? string.Empty);
            return model;
        }

        public static T GetObject<T>(this Dictionary<string, object> dict)
        {
            var type = typeof(T);
            // T needs a public parameterless constructor, and each key must name a public property
            // of T whose type accepts the value, or the loop throws.
            var obj = Activator.CreateInstance(type);

            foreach (var kv in dict)
            {
                type.GetProperty(kv.Key).SetValue(obj, kv.Value);
            }
            return (T)obj;
        }

        public static List<int> DataReaderMapToIntArray(this IDataReader dr)
        {
            var intList = new List<int>();

            while (dr.Read())
            {
                // Reads every remaining row and keeps only the first column as Int32; the reader
                // is left at its end.
                intList.Add(dr.GetInt32(0));
            }
            return intList;
        }

        public static T PopulateWith<T, S>(this T target, S source)
        {
            if (source == null || target == null) return target;
            // A new mapper configuration from S to T is built on each call, and the mapping writes
            // into the existing target instance, which is then returned.
            var config = new MapperConfiguration(cfg => { cfg.CreateMap<S, T>(); });
            var mapper = config.CreateMapper();
            mapper.Map(source,target);
            return target;
        }

        public static string ByteArrayToString(this byte[] ba)
        {
            StringBuilder hex = new(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public static T FromBase64Str<T>(this string? base64Data)
        {
            // Reverses ToBase64Str, going from Base64 to UTF-8 bytes to JSON to T; a null or
            // malformed string throws here.
            byte[] data = Convert.FromBase64String(base64Data);
            string json = System.Text.Encoding.UTF8.GetString(data);
            T model = json.FromJsonStr<T>();
            return model;
        }

        public static string ToBase64Str<T>(this T param)
        {
            // A null param becomes an empty JSON string and so an empty Base64 string.
            var json = param.ToJsonStr();
            var base64Data = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            return base64Data;
        }
        
        public static string GetEnumDescription<T>(this T enumerationValue) where T : struct
        {
            var type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException("O Argumento precisa ser um Enumerador", nameof(enumerationValue));
            }
            // ToString gives the member name; for an undefined value or a flags combination it
            // gives a number or text such as "A, B", GetMember finds no match and that text is
            // returned.
            var memberInfo = type.GetMember(enumerationValue.ToString());
            if (memberInfo is { Length: > 0 })
            {
                var attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs is { Length: > 0 })
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }

            return enumerationValue.ToString();
        }

        public static bool IsPropertyExist(dynamic v, string name)
        {
            try
            {
                // A missing property or a null v ends in an exception, which the catch blocks turn
                // into false; an existing property that holds null also gives false.
                return v.GetType().GetProperty(name).GetValue(v, null) != null;
            }
            catch (RuntimeBinderException)
            {
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static string ToSQLAnsi(this string value)
        {
            // Turns bracket-quoted identifiers into double-quoted ones, e.g. "[dbo].[Item]" gives
            // "\"dbo\".\"Item\""; every bracket is replaced, including any inside literals.
            return value.Replace("[","\"").Replace("]","\"");
        }
        
        public static string DecimalToCurrency(this decimal value)
        {
            // Uses the current culture's currency symbol and two decimals, so the output depends
            // on the thread's culture.
            return value.ToString("C2", CultureInfo.CurrentCulture);
        }

        public static string SomenteNumeros(this string texto)
        {
            // Splitting on each non-digit and joining keeps only \d matches, e.g. "(11) 9876-5432"
            // gives "1198765432".
            return string.Join("", Regex.Split(texto, @"[^\d]"));
        }
        public static bool IsNullorEmpty(this string texto)
        {
            // Whitespace-only text is not counted as empty.
            if (texto == null)
                return true;
            else if (texto == "")
                return true;
            else
                return false;
        }

        public static int IsNullIntToZero(this object valor)
        {
            if (valor == null) 
                return 0;
            // DBNull also yields 0, since To treats it like null for numeric targets.
            return valor.To<int>();
        }

        public static decimal IsNullDecimalToZero(this object valor)
        {
            if (valor == null) 
                return 0;
            return valor.To<decimal>();
        }

        public static bool IsNullToBool(this object value)
        {
            if (value == null)//é preciso verificar nulo primeiro, pois um valor null fará exception na conversão para bool em qualquer caso
                return false;
            else
                return Convert.ToBoolean(value);//converte para bool somente depois da verificação que não possa ser null neste lugar 
        }

        /// <summary>
        /// verifica sse o value é null, caso true retorna datetime.MinValue, caso contraio há um gotodatetime
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime IsNullToDateTimeMin(this object value)
        {
            if (value == null)//é preciso verificar nulo primeiro, pois um valor null fará exception na conversão p DateTime
                return DateTime.MinValue;
            else
                return Convert.ToDateTime(value);//converte p DateTime somente depois da verificação que não possa ser null neste lugar 
        }
    }
}
