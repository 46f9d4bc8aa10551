/*
 * Checks a loaded project before publishing and adds every problem it finds to one error list,
 * without stopping at the first. The project-level Visit first walks data types, then checks each
 * exported type name, then walks AOIs (and their parameters), and finally walks controller tags.
 * Alias or array members, tags and parameters, and tags not typed by an AOI, are added as
 * warnings. Source-protected AOIs and undefined types are added without a severity argument.
 */
using System;
using RSLogix5000Interface.DataTypes;
using RSLogix5000Interface;
using Convert5000;

namespace LordaRex
{
  class ValidatePublishVisitor : IValidateVisitor
  {
    public void Visit(Project proj, Project selectedProject, ref ValidationExceptionList errors)
    {
      // Visit all UDTs
      foreach (DataType d in proj.DataTypes)
        Visit(d, proj, selectedProject, ref errors);

      // Check defined data types
      string[] exportTypes = DataTypeMapping.GetExportTypes(proj);
      // Each name returned by the mapping must match a data type or an AOI in the project. A name
      // found in neither list adds one "Undefined data type" entry for each time it appears in the
      // returned array.
      foreach (string s in exportTypes)
        if (!proj.DataTypes.Contains(s) && !proj.AddOnInstructions.Contains(s))
          errors.Add(new ValidationException<Project>(proj, string.Format("Undefined data type: '{0}'", s)));

      // Visit all AOIs
      foreach (AddOnInstruction aoi in proj.AddOnInstructions)
        Visit(aoi, proj, selectedProject, ref errors);

      // Visit all controller tags
      foreach (Tag t in proj.Tags)
        Visit(t, proj, selectedProject, ref errors);
    }

    #region IValidateVisitor Members

    /// <summary>
    /// Only direct members are checked here, and a member's own data type is not descended into.
    /// </summary>
    public void Visit(DataType dataType, Project proj, Project selectedProject, ref ValidationExceptionList errors)
    {
      foreach (Tag t in dataType.Members)
      {
        if (t.IsAlias)
          errors.Add(new ValidationException<Tag>(t, string.Format("'{0}' is an Alias tag, but Alias tags or members are not supported by SELVETO Automation", t.Name), ValidationSeverity.Warning));
        if (t.IsArray)
          errors.Add(new ValidationException<Tag>(t, string.Format("'{0}' is an Array tag, but Array tags or members are not supported by SELVETO Automation", t.Name), ValidationSeverity.Warning));
      }
    }

    public void Visit(Tag tag, Project proj,Project selectedProject, ref ValidationExceptionList errors)
    {
      if (tag.IsAlias)
        errors.Add(new ValidationException<Tag>(tag, string.Format("Alias tags or members are not supported by SELVETO Automation", tag.Name), ValidationSeverity.Warning));
      if (tag.IsArray)
        errors.Add(new ValidationException<Tag>(tag, string.Format("Array tags or members are not supported by SELVETO Automation", tag.Name), ValidationSeverity.Warning));

      // Tests the runtime type of the tag's DataType object, so a tag passes only when its
      // DataType is an AddOnInstruction instance.
      if (!(tag.DataType is AddOnInstruction))
        errors.Add(new ValidationException<Tag>(tag, string.Format("The tag '{0}' has a data type of '{1}', but only Add-On Instruction-backed tags are supported by SELVETO Automation.", tag.Name, tag.DataType.Name), ValidationSeverity.Warning));
    }

    public void Visit(AddOnInstruction aoi, Project proj, Project selectedProject, ref ValidationExceptionList errors)
    {
      // An encrypted AOI is reported, but its parameters are still checked afterwards.
      if (aoi.Encrypted)
        errors.Add(new ValidationException<AddOnInstruction>(aoi, string.Format("{0} is source protected and cannot be published.", aoi.Name)));

      foreach (Parameter p in aoi.Parameters)
        Visit(p, aoi, proj, selectedProject, ref errors);
    }

    /// <summary>
    /// Receives the owning AOI and both projects, but only looks at the parameter itself.
    /// </summary>
    public void Visit(Parameter param, AddOnInstruction aoi, Project proj, Project selectedProject, ref ValidationExceptionList errors)
    {
      if (param.IsAlias)
        errors.Add(new ValidationException<Tag>(param, string.Format("Alias parameters are not supported by SELVETO Automation.", param.Name), ValidationSeverity.Warning));
      if (param.IsArray)
        errors.Add(new ValidationException<Tag>(param, string.Format("Array parameters are not supported by SELVETO Automation.", param.Name), ValidationSeverity.Warning));
    }
    #endregion
  }
}
