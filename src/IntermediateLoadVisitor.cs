using System.Xml;
using RSLogix5000Interface;
using RSLogix5000Interface.DataTypes;
using Convert5000;

namespace LordaRex
{
  /// <summary>
  /// Reads the XML that IntermediateSaveVisitor writes. Only types, AOIs, ports and tags are read;
  /// the other item kinds throw NotSupportedException.
  /// </summary>
  class IntermediateLoadVisitor : ILoadVisitor
  {
    #region ILoadVisitor Members

    public PartialLoadType LoadType
    {
      get { return PartialLoadType.TransferDefinitions; }
    }

    public void Visit(Project project, XmlNode node)
    {
      if (project == null)
        project = new Project();

      // Load data types
      XmlNodeList nodeList = node.SelectNodes("ReferenceContent/Types/Type");
      foreach (XmlNode n in nodeList)
      {
        DataType d = new DataType(string.Empty);
        Visit(d, n);
        project.DataTypes.Add(d);
      }

      // Load AOIs
      nodeList = node.SelectNodes("ReferenceContent/Devices/Device");
      foreach (XmlNode n in nodeList)
      {
        AddOnInstruction aoi = new AddOnInstruction(string.Empty);
        Visit(aoi, n);
        project.AddOnInstructions.Add(aoi);
      }

      // Load controller tags
      nodeList = node.SelectNodes("InstanceContent/Instances/Instance");
      foreach (XmlNode n in nodeList)
      {
        Tag tag = new Tag(string.Empty);
        Visit(tag, n);
        project.Tags.Add(tag);
      }

      // Runs only once all three collections are filled, since tags and ports carry only a
      // DataType built from the type name.
      project.UpdateCrossReference();
    }

    public void Visit(DataType dataType, XmlNode node)
    {
      // Cleared first so visiting an already filled DataType does not append a second set of
      // members.
      dataType.Members.Clear();

      // Name
      dataType.Name = XML.ReadAttribute("Name", node);

      // Comment
      dataType.Description = LoadComment(node);

      // Make sure the name is a valid ST identifier. Among other things, dots (.) and some other special characters have special
      // meaning in Safety-side code. If there's one in here, it will get substituted with a '_'
      dataType.Name = DataTypeMapping.GetImportName(dataType.Name);

      // Members
      XmlNodeList subTypes = node.SelectNodes("SubType");
      if (subTypes != null)
      {
        foreach (XmlNode subType in subTypes)
        {
          Tag member = new Tag(string.Empty);
          Visit(member, subType);
          dataType.Members.Add(member);
        }
      }

      // EEs only use USER-defined structures. We need to set the class so that
      // RsLogix5000Interface.DataTypes.DataType.IsUserDefined comes out correct.
      dataType.Class = DataTypeClass.User;
    }

    public void Visit(Tag tag, XmlNode node)
    {
      // Name
      tag.Name = XML.ReadAttribute("Name", node);

      // Data Type
      tag.DataType = new DataType(DataTypeMapping.GetImportName(XML.ReadAttribute("Type", node)));

      tag.Description = LoadComment(node);
    }

    public void Visit(AddOnInstruction aoi, XmlNode node)
    {
      aoi.Name = XML.ReadAttribute("Name", node);

      aoi.Description = LoadComment(node);

      // Members are not stored in the file, so a loaded AOI always has none; parameters come only
      // from Port children.
      aoi.Members.Clear();

      aoi.Parameters.Clear();
      XmlNodeList ports = node.SelectNodes("Port");
      if (ports != null)
      {
        foreach (XmlNode n in ports)
        {
          Parameter param = new Parameter(string.Empty);
          Visit(param, n);
          aoi.Parameters.Add(param);
        }
      }
    }

    public void Visit(Parameter param, XmlNode node)
    {
      // When the root's LastEditedCompany has this value, In and Out are swapped on read. Files
      // written by IntermediateSaveVisitor carry a different company, so their ports round-trip
      // unswapped: Input is saved as "In" and loads back as Input.
      bool editedBySelveto = node.OwnerDocument.DocumentElement.Attributes["LastEditedCompany"]?.Value == "Selveto";
      param.Name = XML.ReadAttribute("Name", node);
      param.DataType = new DataType(DataTypeMapping.GetImportName(XML.ReadAttribute("Type", node)));
      string direction = XML.ReadAttribute("Direction", node);
      if (direction == "In")
        direction = editedBySelveto ? "Output" : "Input";
      else if (direction == "Out")
        direction = editedBySelveto ? "Input" : "Output";
      // Any other Direction text must be an exact ParamDirection name such as InOut, or Enum.Parse
      // throws ArgumentException.
      param.Direction = (ParamDirection)System.Enum.Parse(typeof(ParamDirection), direction);
      // since RSLogix5000's types for AddOnInstructions are limited to Native types, force types not supported in native types to force trucking
      if (param.DataType.Name != NativeTypes.BOOL.Name && param.DataType.Name != NativeTypes.SINT.Name &&
          param.DataType.Name != NativeTypes.INT.Name && param.DataType.Name != NativeTypes.DINT.Name && param.DataType.Name != NativeTypes.REAL.Name)
      {
        // Overrides the direction read above, so a non-native port is always InOut whatever the
        // file says.
        param.Direction = ParamDirection.InOut;
      }
      param.Description = LoadComment(node);
      // The following are hard-set because they don't exist for a Parameter
      param.Target = null;
      param.Hidden = false;
      param.Dimensions = new int[] { 0, 0, 0 };
    }

    public void Visit(Module device, XmlNode node)
    {
      throw new System.NotSupportedException();
    }

    public void Visit(Task task, XmlNode node)
    {
      throw new System.NotSupportedException();
    }

    public void Visit(Program program, XmlNode node)
    {
      throw new System.NotSupportedException();
    }

    public void Visit(Trend trend, XmlNode node)
    {
      throw new System.NotSupportedException();
    }

    #endregion

    /// <summary>
    /// A missing Comment child gives an empty string. The save side writes Comment only for
    /// non-empty descriptions, so both directions round-trip.
    /// </summary>
    string LoadComment(XmlNode node)
    {
      if (node.SelectSingleNode("Comment") == null)
        return string.Empty;
      else
        return XML.ReadCDataNode(node.SelectSingleNode("Comment"));
    }
  }
}
