using System;
using System.Collections.Generic;

namespace BradeTra.Payload
{
    public interface IParser
    {
    }

    public interface ISerializer
    {
    }

    /// <summary>
    /// Maps each packet type to its protocol id, and each id to the parser and serializer of its type.
    /// </summary>
    public class PacketIOMap
    {
        private Dictionary<Type, int> ids = new Dictionary<Type, int>();
        private Dictionary<int, IParser> parsers = new Dictionary<int, IParser>();
        private Dictionary<int, ISerializer> serializers = new Dictionary<int, ISerializer>();

        public void AddPacketHandlers(Type t, int id, IParser parser, ISerializer serializer)
        {
            ids[t] = id;
            parsers[id] = parser;
            serializers[id] = serializer;
        }

        public int GetId(Type t)
        {
            return ids[t];
        }

        public IParser GetParser(int id)
        {
            return parsers[id];
        }

        public ISerializer GetSerializer(int id)
        {
            return serializers[id];
        }
    }
}
