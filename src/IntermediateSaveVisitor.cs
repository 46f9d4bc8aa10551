/*
 * Turns a project into an XML tree of intermediate content: data types become Type nodes with
 * SubType members, add-on instructions become Device nodes with Port children, and tags become
 * Instance nodes. Visit(Project) drives the walk through the private Create*Nodes helpers, which
 * build a new visitor for each item and call the matching Visit overload. Type, Device, Instance
 * and Port nodes all pass through CreateItemNode, which sets Name, copies the extra attributes and
 * adds a Comment child when a description exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSLogix5000Interface.DataTypes;
using RSLogix5000Interface;
using System.Xml;
using Convert5000;

namespace LordaRex
{
    internal class IntermediateSaveVisitor : ISaveVisitor
    {
        /// <summary>
        /// The root records the schema revision, the current time written by XmlConvert in UTC
        /// form, and the current OS user. ReferenceContent holds the type and device definitions,
        /// and InstanceContent holds the tags.
        /// </summary>
        public virtual XmlNode Visit(Project project)
        {
            return XML.CreateNode("IntermediateContent", new XAttribute[] { 
                new XAttribute("SchemaRevision", "2.0"), 
                new XAttribute("LastEdited", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Utc)), 
                new XAttribute("LastEditedUser", Environment.UserName), 
                new XAttribute("LastEditedCompany", "Fenlevio")}, new XmlNode[] {
                XML.CreateNode("ReferenceContent", XML.CreateNode("Types", CreateTypesNodes(project.DataTypes)), XML.CreateNode("Devices", CreateDevicesNodes(project.AddOnInstructions))),
                XML.CreateNode("InstanceContent", XML.CreateNode("Instances", CreateTagsNodes(project.Tags)))
            });
        }

        /// <summary>
        /// Members become SubType children built by CreateMemberNodes, so hidden members never
        /// appear under a Type.
        /// </summary>
        public virtual XmlNode Visit(DataType dataType)
        {
            return CreateItemNode("Type", dataType, new XAttribute[]{
                new XAttribute("Uuid1", string.Empty),
                new XAttribute("Uuid2", string.Empty)}, 
                CreateMemberNodes(dataType.Members));
        }

        public virtual XmlNode Visit(Tag tag)
        {
            // The Type attribute holds the export name from DataTypeMapping rather than the raw
            // data type name.
            return CreateItemNode("Instance", tag, new XAttribute[] { 
                new XAttribute("Type", DataTypeMapping.GetExportName(tag.DataType.Name)),
                new XAttribute("Uuid1", string.Empty),
                new XAttribute("Uuid2", string.Empty),
                new XAttribute("TypeID1", string.Empty),
                new XAttribute("TypeID2", string.Empty) });
        }

        public virtual XmlNode Visit(AddOnInstruction aoi)
        {
            return CreateItemNode("Device", aoi, new XAttribute[] { 
                new XAttribute("Uuid1", string.Empty),
                new XAttribute("Uuid2", string.Empty) }, 
                CreateParameterNodes(aoi.Parameters));
        }

        public virtual XmlNode Visit(Parameter param)
        {
            // The enum text is shortened for the output: Input becomes In and Output becomes Out.
            // Any other direction keeps its enum name unchanged.
            string direction = param.Direction.ToString();
            switch (direction)
            {
                case "Input":
                    direction = "In";
                    break;

                case "Output":
                    direction = "Out";
                    break;
            }

            return CreateItemNode("Port", param, new XAttribute[]{
                new XAttribute("Type", DataTypeMapping.GetExportName(param.DataType.Name)),
                new XAttribute("Direction", direction),
                new XAttribute("Uuid1", string.Empty),
                new XAttribute("Uuid2", string.Empty),
                new XAttribute("TypeID1", string.Empty),
                new XAttribute("TypeID2", string.Empty) });
        }

        public virtual XmlNode Visit(Module device)
        {
            throw new NotImplementedException();
        }

        public virtual XmlNode Visit(Task task)
        {
            throw new NotImplementedException();
        }

        public virtual XmlNode Visit(Program program)
        {
            throw new NotImplementedException();
        }

        public virtual XmlNode Visit(Trend trend)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gives one Instance per tag, in the list's enumeration order. An empty list yields an
        /// empty array, so Instances has no children.
        /// </summary>
        private XmlNode[] CreateTagsNodes(NameIndexedList<Tag> tags)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (Tag tag in tags)
            {
                IntermediateSaveVisitor visitor = new IntermediateSaveVisitor();
                nodes.Add(visitor.Visit(tag));
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Builds SubType nodes directly rather than through CreateItemNode, with the same Name,
        /// Type and Comment handling. A hidden member is skipped entirely, along with its
        /// description.
        /// </summary>
        private XmlNode[] CreateMemberNodes(NameIndexedList<Tag> tags)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (Tag tag in tags)
            {
                if (tag.Hidden)
                {
                    continue;
                }

                XmlNode memberNode = XML.CreateNode("SubType", new XAttribute[]{
                    new XAttribute("Name", tag.Name),
                    new XAttribute("Type", DataTypeMapping.GetExportName(tag.DataType.Name)),
                    new XAttribute("Uuid1", string.Empty),
                    new XAttribute("Uuid2", string.Empty),
                    new XAttribute("TypeID1", string.Empty),
                    new XAttribute("TypeID2", string.Empty) });
                // The Comment child, if any, is appended after the attributes are set on the
                // SubType node.
                AddDescription(ref memberNode, tag);

                nodes.Add(memberNode);
            }

            return nodes.ToArray();
        }

        /// <summary>
        /// Only parameters that are not system defined become Port nodes, kept in list order.
        /// </summary>
        private XmlNode[] CreateParameterNodes(NameIndexedList<Parameter> parameters)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (Parameter param in parameters)
            {
                IntermediateSaveVisitor visitor = new IntermediateSaveVisitor();

                // We don't want to include system defined parameters
                if (!param.IsSystemDefined)
                {
                    nodes.Add(visitor.Visit(param));
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Each add-on instruction yields one Device node, and its Port children come from
        /// CreateParameterNodes.
        /// </summary>
        private XmlNode[] CreateDevicesNodes(NameIndexedList<AddOnInstruction> nameIndexedList)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (AddOnInstruction aoi in nameIndexedList)
            {
                IntermediateSaveVisitor visitor = new IntermediateSaveVisitor();
                nodes.Add(visitor.Visit(aoi));
            }
            return nodes.ToArray();
        }

        private XmlNode[] CreateTypesNodes(NameIndexedList<DataType> nameIndexedList)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (DataType type in nameIndexedList)
            {
                // Types whose names appear in DataTypeMapping.ExportConversions are left out of
                // Types. Only the remaining types get a Type definition.
                if (DataTypeMapping.ExportConversions.Contains(type.Name))
                {
                    continue;
                }

                IntermediateSaveVisitor visitor = new IntermediateSaveVisitor();
                nodes.Add(visitor.Visit(type));
            }

            return nodes.ToArray();
        }

        /// <summary>
        /// Adds a Comment text child only when the description is neither null nor empty. Otherwise
        /// the node is left unchanged.
        /// </summary>
        private void AddDescription(ref XmlNode node, Logix5000Item item)
        {
            if (!string.IsNullOrEmpty(item.Description))
            {
                node.AppendChild(XML.CreateTextNode("Comment", item.Description));
            }
        }

        /// <summary>
        /// Child order is fixed: first Name, then the given attributes in array order, then
        /// Comment, then childNodes. The Comment therefore always comes before members or ports.
        /// Passing null for attributes adds only Name. Leaving out childNodes gives an empty params
        /// array, so the loop adds no children.
        /// </summary>
        public XmlNode CreateItemNode(string name, Logix5000Item item, XAttribute[] attributes, params XmlNode[] childNodes)
        {
            XmlNode itemNode = XML.CreateNode(name, new XAttribute[] { new XAttribute("Name", item.Name) });
            if (attributes != null)
            {
                foreach (XAttribute attrb in attributes)
                {
                    // Each attribute is re-created through XML.CreateAttribute from its name and
                    // value rather than appended as the passed object.
                    itemNode.Attributes.Append(XML.CreateAttribute(attrb.Name, attrb.Value));
                }
            }

            AddDescription(ref itemNode, item);

            foreach (XmlNode child in childNodes)
            {
                itemNode.AppendChild(child);
            }

            return itemNode;
        }
    }
}
