/*
 * Computes the unmanaged marshalled size of a type. Primitives are measured directly and enums
 * through their underlying type. For a struct, the public instance fields are first checked
 * recursively, so a field whose type is not primitive, enum or value type raises
 * NotSupportedException. UnderlyingType supplies each member's type for that walk.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using RalteRo.Util.Linq;

namespace RalteRo.Util
{
    public static class Types
    {
        public static int MarshalSizeOf(this Type t)
        {
            if(t.IsPrimitive)
                return Marshal.SizeOf(t);
            if(t.IsEnum)
                return t.GetEnumUnderlyingType().MarshalSizeOf();
            // Only public fields are walked, so a non-public field of an unsupported type is not
            // checked here.
            if(t.IsValueType)
            {
                // Walks the instance fields only so that a field of an unsupported type throws
                // before Marshal.SizeOf is asked; static fields are not part of the layout.
                t
                    .GetMembers(BindingFlags.Instance | BindingFlags.Public)
                    .Where(x => x.MemberType == MemberTypes.Field)
                    .ForEach(x => x.UnderlyingType().MarshalSizeOf());
                // Marshal.SizeOf applies the struct's layout, so the result includes padding and
                // can exceed the sum of the field sizes.
                return Marshal.SizeOf(t);
            }
            throw new NotSupportedException();
        }

        public static Type UnderlyingType(this MemberInfo mi)
        {
            switch(mi.MemberType)
            {
                case MemberTypes.Event:
                    return ((EventInfo) mi).EventHandlerType;
                case MemberTypes.Field:
                    return ((FieldInfo) mi).FieldType;
                case MemberTypes.Method:
                    return ((MethodInfo) mi).ReturnType;
                case MemberTypes.Property:
                    return ((PropertyInfo) mi).PropertyType;
                // Constructors, nested types and other member kinds have no single type to report,
                // so they throw.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
