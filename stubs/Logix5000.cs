// Stand-in for the RSLogix 5000 data model (namespace RSLogix5000Interface): only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RSLogix5000Interface.DataTypes;

namespace RSLogix5000Interface
{
    public abstract class Logix5000Item
    {
        protected Logix5000Item(string name)
        {
            Name = name;
            Description = string.Empty;
        }

        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Items kept in order; duplicates are kept, and the name indexer gives the first of a name.
    /// </summary>
    public class NameIndexedList<T> : IEnumerable<T> where T : Logix5000Item
    {
        private readonly List<T> items = new List<T>();

        public T this[string name]
        {
            get { return items.Find(i => i.Name == name); }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public bool Contains(T item)
        {
            return Contains(item.Name);
        }

        public T[] GetItems(string name)
        {
            return items.FindAll(i => i.Name == name).ToArray();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public enum PartialLoadType
    {
        TransferDefinitions
    }

    public interface ISaveVisitor
    {
        XmlNode Visit(Project project);
        XmlNode Visit(DataType dataType);
        XmlNode Visit(Tag tag);
        XmlNode Visit(AddOnInstruction aoi);
        XmlNode Visit(Parameter param);
        XmlNode Visit(Module device);
        XmlNode Visit(Task task);
        XmlNode Visit(Program program);
        XmlNode Visit(Trend trend);
    }

    public interface ILoadVisitor
    {
        PartialLoadType LoadType { get; }
        void Visit(Project project, XmlNode node);
        void Visit(DataType dataType, XmlNode node);
        void Visit(Tag tag, XmlNode node);
        void Visit(AddOnInstruction aoi, XmlNode node);
        void Visit(Parameter param, XmlNode node);
        void Visit(Module device, XmlNode node);
        void Visit(Task task, XmlNode node);
        void Visit(Program program, XmlNode node);
        void Visit(Trend trend, XmlNode node);
    }

    public class XAttribute
    {
        public XAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>
    /// Builds and reads nodes; every node it makes belongs to one document.
    /// </summary>
    public static class XML
    {
        private static readonly XmlDocument document = new XmlDocument();

        public static XmlNode CreateNode(string name, XAttribute[] attributes, params XmlNode[] children)
        {
            XmlNode node = CreateNode(name, children);
            foreach (XAttribute attribute in attributes)
                node.Attributes.Append(CreateAttribute(attribute.Name, attribute.Value));
            return node;
        }

        public static XmlNode CreateNode(string name, params XmlNode[] children)
        {
            XmlNode node = document.CreateElement(name);
            foreach (XmlNode child in children)
                node.AppendChild(child);
            return node;
        }

        public static XmlAttribute CreateAttribute(string name, string value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value;
            return attribute;
        }

        public static XmlNode CreateTextNode(string name, string text)
        {
            return CreateNode(name, document.CreateCDataSection(text));
        }

        public static string ReadAttribute(string name, XmlNode node)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? string.Empty : attribute.Value;
        }

        public static string ReadCDataNode(XmlNode node)
        {
            return node.InnerText;
        }
    }
}
