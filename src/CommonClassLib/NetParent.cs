using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CommonClassLib
{
    /// <summary>
    /// Base of the message bodies: the public fields, in declaration order, travel as one line of
    /// text joined by FIELD_SEPARATOR.
    /// </summary>
    public class NetParent
    {
        public const char FIELD_SEPARATOR = '|';

        private FieldInfo[] Fields()
        {
            return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(f => f.MetadataToken).ToArray();
        }

        public string MyToString()
        {
            return string.Join(FIELD_SEPARATOR.ToString(),
                Fields().Select(f => Convert.ToString(f.GetValue(this), CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The last field takes the rest of the text, separators included; missing trailing parts
        /// leave the fields' defaults.
        /// </summary>
        public void MyReadString(string text)
        {
            FieldInfo[] fields = Fields();
            string[] parts = (text ?? "").Split(FIELD_SEPARATOR, fields.Length);
            for (int i = 0; i < parts.Length; i++)
            {
                if (fields[i].FieldType == typeof(string))
                    fields[i].SetValue(this, parts[i]);
                else if (parts[i].Length > 0)
                    fields[i].SetValue(this, Convert.ChangeType(parts[i], fields[i].FieldType, CultureInfo.InvariantCulture));
            }
        }
    }

    public static class CommonFunction
    {
        public const char RECORD_SEPARATOR = '^';

        public static string ObjectListToString(List<NetParent> list)
        {
            return string.Join(RECORD_SEPARATOR.ToString(), list.Select(item => item.MyToString()));
        }
    }
}
