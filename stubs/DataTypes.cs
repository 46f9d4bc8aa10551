// Stand-in for the RSLogix 5000 data model (namespace RSLogix5000Interface.DataTypes): only what the plug-in calls.
using System.Collections.Generic;
using System.Xml;

namespace RSLogix5000Interface.DataTypes
{
    public class Project
    {
        public Project()
        {
            DataTypes = new NameIndexedList<DataType>();
            AddOnInstructions = new NameIndexedList<AddOnInstruction>();
            Tags = new NameIndexedList<Tag>();
        }

        public NameIndexedList<DataType> DataTypes { get; private set; }
        public NameIndexedList<AddOnInstruction> AddOnInstructions { get; private set; }
        public NameIndexedList<Tag> Tags { get; private set; }

        public XmlNode Accept(ISaveVisitor visitor)
        {
            return visitor.Visit(this);
        }

        public void Accept(ILoadVisitor visitor, XmlNode node)
        {
            visitor.Visit(this, node);
        }

        /// <summary>
        /// Points every tag, member and parameter at the data type of its type's name: a UDT or AOI of this
        /// project, else a native type; a name that is none of these keeps the type it has.
        /// </summary>
        public void UpdateCrossReference()
        {
            foreach (Tag tag in AllTags())
            {
                DataType type = (DataType)DataTypes[tag.DataType.Name] ??
                    AddOnInstructions[tag.DataType.Name] ?? NativeTypes.Find(tag.DataType.Name);
                if (type != null)
                    tag.DataType = type;
            }
        }

        public Logix5000Item[] FindReferences(DataType type)
        {
            List<Logix5000Item> references = new List<Logix5000Item>();
            foreach (Tag tag in Tags)
                if (tag.DataType.Name == type.Name)
                    references.Add(tag);
            foreach (DataType udt in DataTypes)
                if (Uses(udt.Members, type))
                    references.Add(udt);
            foreach (AddOnInstruction aoi in AddOnInstructions)
                if (Uses(aoi.Parameters, type))
                    references.Add(aoi);
            return references.ToArray();
        }

        public bool IsDataTypeDefined(DataType type)
        {
            return NativeTypes.Contains(type.Name) || DataTypes.Contains(type.Name) ||
                AddOnInstructions.Contains(type.Name);
        }

        private IEnumerable<Tag> AllTags()
        {
            foreach (Tag tag in Tags)
                yield return tag;
            foreach (DataType udt in DataTypes)
                foreach (Tag member in udt.Members)
                    yield return member;
            foreach (AddOnInstruction aoi in AddOnInstructions)
                foreach (Parameter param in aoi.Parameters)
                    yield return param;
        }

        private static bool Uses<T>(NameIndexedList<T> tags, DataType type) where T : Tag
        {
            foreach (T tag in tags)
                if (tag.DataType.Name == type.Name)
                    return true;
            return false;
        }
    }

    public enum DataTypeClass
    {
        User
    }

    public class DataType : Logix5000Item
    {
        public DataType(string name) : base(name)
        {
            Members = new NameIndexedList<Tag>();
        }

        public NameIndexedList<Tag> Members { get; private set; }
        public DataTypeClass Class { get; set; }

        /// <summary>
        /// True when this (imported) type has an update for other (the local one). Members that other has and this
        /// lacks are no update.
        /// </summary>
        public bool CollidesWith(DataType other)
        {
            return Description != other.Description || Collides(Members, other.Members);
        }

        protected static bool Collides<T>(NameIndexedList<T> mine, NameIndexedList<T> theirs) where T : Tag
        {
            foreach (T tag in mine)
                if (theirs[tag.Name] == null || tag.CollidesWith(theirs[tag.Name]))
                    return true;
            return false;
        }
    }

    public class AddOnInstruction : DataType
    {
        public AddOnInstruction(string name) : base(name)
        {
            Parameters = new NameIndexedList<Parameter>();
        }

        public NameIndexedList<Parameter> Parameters { get; private set; }
        public bool Encrypted { get; set; }

        public bool CollidesWith(AddOnInstruction other)
        {
            return Description != other.Description || Collides(Parameters, other.Parameters);
        }
    }

    public class Tag : Logix5000Item
    {
        public Tag(string name) : base(name)
        {
            Dimensions = new int[3];
        }

        public DataType DataType { get; set; }
        public bool Hidden { get; set; }
        public string Target { get; set; }
        public int[] Dimensions { get; set; }

        public bool IsAlias
        {
            get { return !string.IsNullOrEmpty(Target); }
        }

        public bool IsArray
        {
            get { return System.Array.Exists(Dimensions, d => d > 0); }
        }

        public virtual bool CollidesWith(Tag other)
        {
            return DataType.Name != other.DataType.Name || Description != other.Description;
        }
    }

    public enum ParamDirection
    {
        Input,
        Output,
        InOut
    }

    public class Parameter : Tag
    {
        /// <summary>
        /// The parameters that RSLogix 5000 defines on every Add-On Instruction.
        /// </summary>
        public static readonly ICollection<string> ReservedNames = new string[] { "EnableIn", "EnableOut" };

        public Parameter(string name) : base(name)
        {
        }

        public ParamDirection Direction { get; set; }

        public bool IsSystemDefined
        {
            get { return ReservedNames.Contains(Name); }
        }

        public override bool CollidesWith(Tag other)
        {
            return base.CollidesWith(other) || Direction != ((Parameter)other).Direction;
        }
    }

    public static class NativeTypes
    {
        public static readonly DataType BOOL = new DataType("BOOL");
        public static readonly DataType SINT = new DataType("SINT");
        public static readonly DataType INT = new DataType("INT");
        public static readonly DataType DINT = new DataType("DINT");
        public static readonly DataType REAL = new DataType("REAL");

        private static readonly DataType[] all = { BOOL, SINT, INT, DINT, REAL };

        public static bool Contains(string name)
        {
            return Find(name) != null;
        }

        internal static DataType Find(string name)
        {
            return System.Array.Find(all, t => t.Name == name);
        }
    }

    public class Module
    {
    }

    public class Task
    {
    }

    public class Program
    {
    }

    public class Trend
    {
    }
}
