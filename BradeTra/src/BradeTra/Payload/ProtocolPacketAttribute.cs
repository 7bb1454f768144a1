/*
 * Builds a PacketIOMap by reflection. Each type whose namespace exactly matches the given one and
 * that carries ProtocolPacketAttribute is instantiated once. It is then registered under the
 * attribute's ID, with that single instance acting as both parser and serializer.
 */
using System;

namespace BradeTra.Payload
{
    public class ProtocolPacketAttribute : Attribute
    {
        public int ID { get; private set; }

        public ProtocolPacketAttribute(int id)
        {
            this.ID = id;
        }
    }

    public static class AssemblyProtocolBuilder
    {
        public static PacketIOMap GetPacketIOMapForNamespace(System.Reflection.Assembly assembly, string nameSpace)
        {
            var map = new PacketIOMap();
            var types = GetTypesInNamespace(assembly, nameSpace);
            foreach (var t in types)
            {
                // Passing false ignores attributes declared on base types, and if several were
                // found only the first is read.
                var attribs = t.GetCustomAttributes(typeof(ProtocolPacketAttribute), false);
                if (attribs != null && attribs.Length > 0)
                {
                    var att = (ProtocolPacketAttribute)attribs[0];
                    // The type needs a public parameterless constructor and must implement both
                    // IParser and ISerializer; otherwise creation or a cast throws and no map is
                    // returned.
                    var obj = Activator.CreateInstance(t);
                    map.AddPacketHandlers(t, att.ID, (IParser)obj, (ISerializer)obj);
                }
            }

            return map;
        }

        public static System.Collections.Generic.List<Type> GetTypesInNamespace(System.Reflection.Assembly assembly, string nameSpace)
        {
            Type[] types = assembly.GetTypes();
            var output = new System.Collections.Generic.List<Type>();
            foreach (Type type in types)
                if (string.Equals(type.Namespace, nameSpace, StringComparison.Ordinal))
                {
                    output.Add(type);
                }

            return output;
        }
    }
}
