using System;
using System.Reflection;

namespace Utilities
{
    /// <summary>
    /// Text shown to the user in place of an enum value's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AltString : Attribute
    {
        private string _Text;

        public AltString(string text)
        {
            _Text = text;
        }

        public string Text
        {
            get { return _Text; }
        }

        /// <summary>
        /// The value's AltString text, or its name where it has none.
        /// </summary>
        public static string GetAltString(Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                AltString alt = (AltString)Attribute.GetCustomAttribute(field, typeof(AltString));
                if (alt != null)
                {
                    name = alt.Text;
                }
            }
            return name;
        }
    }
}
