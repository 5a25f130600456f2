/*
 * Holds one command-line segment as a type/value pair. ToArg builds it from text, ToString prints
 * it for the startup log, and GetValue converts the value text to a value type.
 */
namespace DordaTra.LCC.App
{
    public class Param
    {
        public string type;
        public string value;
        public static Param ToArg(string args)
        {
            if (string.IsNullOrEmpty(args))
            {
                return null;
            }

            // Null or empty input returns null, and so does any split on '=' that does not give
            // exactly two pieces, so callers must skip nulls.
            var parts = StringExtension.ToArray(args, '=');
            if (parts.Length == 2)
            {
                return new Param
                {
                    type = parts[0],
                    value = parts[1]
                };
            }
            return null;
        }

        public T GetValue<T>() where T : struct
        {
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }

            var t = typeof(T);
            object val;
            if (t == typeof(string))
            {
                val = value;
            }
            else if (t == typeof(bool))
            {
                // Only the text "0" gives false; any other non-empty text, "false" included, gives
                // true.
                val = value != "0";//代表bool类型的值
            }
            else
            {
                // 其他类型转换
                val = System.Convert.ChangeType(value, t);
            }
            return (T)val;
        }

        public override string ToString()
        {
            return $"[{type}:{value}]";
        }
    }
}
