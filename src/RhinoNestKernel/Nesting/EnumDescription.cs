/*
 * Returns the text of the DescriptionAttribute on an enum member, or null when the value has no
 * named member or the member has no such attribute.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace RhinoNestKernel.Nesting {
    public class EnumDescription<T> {
        public EnumDescription() { }
        public static string Description(T value) {
            var type = value.GetType();
            // Enum.GetName gives null for a value that matches no defined member, such as a cast
            // number.
            var name = Enum.GetName(type, value);
            if (name != null) {
                FieldInfo field = type.GetField(name);
                if (field != null) {
                    var attr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null) {
                        return attr.Description;
                    }
                }
            }
            return null;
        }
    }
}
