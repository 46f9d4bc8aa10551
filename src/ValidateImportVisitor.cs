/*
 * Checks a project being imported against the local project it will be merged into, and collects
 * errors and warnings in a shared ValidationExceptionList instead of throwing. The project-level
 * Visit walks the import project's tags, then its Add-On Instructions, then its data types, and
 * hands each item to its own overload. The AOI overload in turn visits each of its parameters. The
 * local project is fixed at construction, while the import and selected projects are passed on
 * every call. Within the data type and AOI overloads, member and parameter checks run before a
 * final check that reads those recorded errors back, so that order matters.
 */
using System;
using RSLogix5000Interface.DataTypes;
using RSLogix5000Interface.NamingRules;
using Convert5000;

namespace LordaRex
{
    class ValidateImportVisitor : IValidateVisitor
    {
        #region Declarations

        /// <summary>
        /// Target project for the import; every "not defined locally" and "already exists" check
        /// reads it.
        /// </summary>
        Project localProject;

        #endregion

        #region Constructors

        public ValidateImportVisitor(Project localProject)
        {
            // Stored without a null check, and every Visit overload dereferences it.
            this.localProject = localProject;
        }

        #endregion

        #region Public Methods
        public void Visit(Project importProject, Project selectedProject, ref ValidationExceptionList errors)
        {
            // Runs before any per-item check; the data type and AOI overloads later call
            // FindReferences to decide what to report.
            importProject.UpdateCrossReference();

            // Validate Tags
            foreach (Tag importTag in importProject.Tags)
            {
                // Validate that the dataTypes have been defined
                Visit(importTag, importProject, selectedProject, ref errors);
            }

            // Validate Add-On Instructions
            foreach (AddOnInstruction importAOI in importProject.AddOnInstructions)
            {
                // Also validates every parameter of the AOI through the parameter overload.
                Visit(importAOI, importProject, selectedProject, ref errors);
            }

            // Validate Data Types
            foreach (DataType importDT in importProject.DataTypes)
            {
                // Validate that the dataTypes have been defined
                Visit(importDT, importProject, selectedProject, ref errors);
            }
        }

        /// <summary>
        /// Validate that the dataType defined in the selected file for import and makes appropriate warnings and
        /// error messages.
        /// </summary>
        public void Visit(DataType dataType, Project importProject, Project selectedProject, ref ValidationExceptionList errors)
        {
            // Checks if the import datatype is not defined within the project it is comming from and not already
            // defined in the RsLogix5000 project that it is being imported to.
            if (importProject.DataTypes.Contains(dataType.Name) == false &&
                localProject.DataTypes.Contains(dataType) == false)
            {
                // A data type that is missing from both projects gets one error. The message names
                // a referencing item when there is one, and only the first item FindReferences
                // returns is named.
                if (importProject.FindReferences(dataType).Length > 0)
                {
                    errors.Add(new ValidationException<DataType>(dataType, String.Format("The data type '{0}' is referenced by '{1}' and is not defined.", dataType.Name, importProject.FindReferences(dataType)[0].Name)));
                }
                else
                {
                    errors.Add(new ValidationException<DataType>(dataType, String.Format("The data type {0} is not defined.", dataType.Name)));
                }
            }

            // The reserved-word and native-type checks are independent, so a name found in both
            // lists gets two errors.
            if (ReservedNames.Contains(dataType.Name) == true)
            {
                errors.Add(new ValidationException<DataType>(dataType, String.Format("'{0}' is a reserved word in RSLogix 5000.  Therefore this Data Type cannot be imported.", dataType.Name)));
            }

            if (NativeTypes.Contains(dataType.Name) == true)
            {
                errors.Add(new ValidationException<DataType>(dataType, String.Format("'{0}' is a native type in RSLogix 5000 and cannot be imported.", dataType.Name)));
            }

            // GetItems returns every import data type with this name, and items[0] is kept as the
            // one that counts. For example, three types named X give errors on items[1] and
            // items[2] each time this overload runs.
            DataType[] items = importProject.DataTypes.GetItems(dataType.Name);

            // Checks if more than one datatype with the same name already exists.
            if (items.Length > 1)
            {
                for (int i = 1; i < items.Length; i++)
                {
                    errors.Add(new ValidationException<DataType>(items[i], String.Format("Duplicate Data Type: A Data Type with the name '{0}' already exists.", dataType.Name)));
                }
            }

            foreach (Tag member in dataType.Members)
            {
                // Same duplicate rule for members: the first member with a name is left unflagged
                // and each later one is reported.
                Tag[] members = dataType.Members.GetItems(member.Name);

                if (members.Length > 1)
                {
                    for (int i = 1; i < members.Length; i++)
                    {
                        errors.Add(new ValidationException<Tag>(members[i], String.Format("Duplicate Member: A member with the name '{0}' already exists.", member.Name)));
                    }
                }

                if (ReservedNames.Contains(member.Name) == true)
                {
                    errors.Add(new ValidationException<Tag>(member, String.Format("'{0}' is a reserved word in RSLogix 5000.  Therefore this member cannot be imported.", member.Name)));
                }

                // A member's data type only has to be defined in one of the two projects.
                if (importProject.IsDataTypeDefined(member.DataType) == false &&
                    localProject.IsDataTypeDefined(member.DataType) == false)
                {
                    errors.Add(new ValidationException<Tag>(member, String.Format("The data type '{0}', for member '{1}', on UDT '{2}' is not defined.", member.DataType.Name, member.Name, dataType.Name)));
                }

                // Is Project defined in the local Project to be imported into
                if (localProject.DataTypes.Contains(dataType.Name))
                {
                    // Get Members data type defined in the localProject
                    DataType localDT = localProject.DataTypes[dataType.Name];

                    // These two checks run only when a UDT with the same name already exists
                    // locally. They add Warnings rather than default-severity errors, because the
                    // existing alias or array member is what cannot be updated.
                    if (localDT.Members.Contains(member.Name) && localDT.Members[member.Name].IsAlias)
                    {
                        errors.Add(new ValidationException<Tag>(member, String.Format("'{0}' already exists and is an alias member.  Cannot update alias members.", member.Name), ValidationSeverity.Warning));
                    }
                    if (localDT.Members.Contains(member.Name) && localDT.Members[member.Name].IsArray)
                    {
                        errors.Add(new ValidationException<Tag>(member, String.Format("'{0}' already exists and is an array member.  Cannot update array members.", member.Name), ValidationSeverity.Warning));
                    }
                }
            }

            // This final check applies only to a data type that something in the import project
            // references and that the local project lacks. In that case at least one member must
            // be free of recorded errors.
            if (importProject.FindReferences(dataType).Length > 0)
            {
                if (localProject.DataTypes.Contains(dataType) == false)
                {
                    bool someValidMembers = false;
                    // If a type has no members, someValidMembers stays false and the error is
                    // added. With members A and B, where only A has an error, B makes it true.
                    foreach (Tag member in dataType.Members)
                    {
                        // Filter sees everything recorded so far for the member, warnings
                        // included, such as the duplicate, reserved and undefined-type entries
                        // added in the loop above.
                        if (errors.Filter(member).Count == 0)
                        {
                            someValidMembers = true;
                        }
                    }
                    if (someValidMembers == false)
                    {
                        errors.Add(new ValidationException<DataType>(dataType, String.Format("The Data Type '{0}' needs to be imported.  However, it does not contain any valid members that can be imported.", dataType.Name)));
                    }
                }
            }
        }

        /// <summary>
        /// Validate a tag and make set of error or warning messages.
        /// </summary>
        public void Visit(Tag tag, Project importProject, Project selectedProject, ref ValidationExceptionList errors)
        {
            // Tags are checked against ReservedNames only; the NativeTypes list is used for data
            // types alone.
            if (ReservedNames.Contains(tag.Name))
            {
                errors.Add(new ValidationException<Tag>(tag, String.Format("'{0}' is a reserved word in RSLogix 5000.  Therefore this tag cannot be imported.", tag.Name)));
            }

            // Duplicate tags are reported on every same-named tag after the first, as with data
            // types.
            Tag[] items = importProject.Tags.GetItems(tag.Name);

            if (items.Length > 1)
            {
                for (int i = 1; i < items.Length; i++)
                {
                    errors.Add(new ValidationException<Tag>(items[i], String.Format("Duplicate Tag: A tag with the name '{0}' already exists.", tag.Name)));
                }
            }

            // As with members, the tag's data type only has to exist in the import or the local
            // project.
            if (importProject.IsDataTypeDefined(tag.DataType) == false &&
                localProject.IsDataTypeDefined(tag.DataType) == false)
            {
                errors.Add(new ValidationException<Tag>(tag, String.Format("The data type '{0}' for tag '{1}' is not defined.", tag.DataType.Name, tag.Name)));
            }

            // These only warn, and only when a same-named local tag is an alias or an array; an
            // existing plain tag adds nothing here.
            if (localProject.Tags.Contains(tag.Name) && localProject.Tags[tag.Name].IsAlias)
            {
                errors.Add(new ValidationException<Tag>(tag, String.Format("'{0}' already exists and is an alias tag.  Cannot update alias tags.", tag.Name), ValidationSeverity.Warning));
            }
            if (localProject.Tags.Contains(tag.Name) && localProject.Tags[tag.Name].IsArray)
            {
                errors.Add(new ValidationException<Tag>(tag, String.Format("'{0}' already exists and is an array tag.  Cannot update array tags.", tag.Name), ValidationSeverity.Warning));
            }
        }

        /// <summary>
        /// Validate an Add-On Instruction and make set of error or warning messages
        /// </summary>
        public void Visit(AddOnInstruction aoi, Project importProject, Project selectedProject, ref ValidationExceptionList errors)
        {
            if (ReservedNames.Contains(aoi.Name))
            {
                errors.Add(new ValidationException<AddOnInstruction>(aoi, String.Format("'{0}' is a reserved word in RSLogix 5000.  Therefore this Add-On Instruction cannot be imported.", aoi.Name)));
            }

            // Duplicate AOIs follow the same first-one-wins rule as tags and data types.
            AddOnInstruction[] items = importProject.AddOnInstructions.GetItems(aoi.Name);

            if (items.Length > 1)
            {
                for (int i = 1; i < items.Length; i++)
                {
                    errors.Add(new ValidationException<AddOnInstruction>(items[i], String.Format("Duplicate Add-On Instruction: An Add-On Instruction with the name '{0}' already exists.", aoi.Name)));
                }
            }

            // This error is attached to the local AOI rather than the imported one, and it keeps
            // the default severity instead of Warning.
            if (localProject.AddOnInstructions.Contains(aoi.Name) && localProject.AddOnInstructions[aoi.Name].Encrypted)
            {
                errors.Add(new ValidationException<AddOnInstruction>(localProject.AddOnInstructions[aoi.Name], String.Format("The Add-On Instruction ({0}) already exists and is source-protected.\nCannot update a source-protected Add-On Instruction", aoi.Name)));
            }

            foreach (Parameter parameter in aoi.Parameters)
            {
                // The parameter is validated before the duplicate check, so each parameter's own
                // errors are recorded before the "no valid parameters" check below reads them.
                Visit(parameter, aoi, importProject, selectedProject, ref errors);
                Parameter[] parameterItems = aoi.Parameters.GetItems(parameter.Name);

                if (parameterItems.Length > 1)
                {
                    for (int i = 1; i < parameterItems.Length; i++)
                    {
                        // Duplicates are reported on each later parameter, typed as Tag rather
                        // than Parameter in the exception.
                        errors.Add(new ValidationException<Tag>(parameterItems[i], String.Format("Duplicate Parameter: A parameter with the name '{0}' already exists.", parameter.Name)));
                    }
                }
            }

            // References are looked up in the selected project here, whereas the data type
            // overload uses the import project. An AOI whose parameters all have errors, or that
            // has none, only gets a Warning.
            if (selectedProject.FindReferences(aoi).Length > 0)
            {
                if (localProject.AddOnInstructions.Contains(aoi) == false)
                {
                    bool someValidParameters = false;
                    foreach (Parameter parameter in aoi.Parameters)
                    {
                        if (errors.Filter(parameter).Count == 0)
                        {
                            someValidParameters = true;
                        }
                    }
                    if (someValidParameters == false)
                    {
                        errors.Add(new ValidationException<AddOnInstruction>(aoi, String.Format("The Add-On Instruction '{0}' needs to be imported.  However, it does not contain any valid parameters that can be imported.", aoi.Name), ValidationSeverity.Warning));
                    }
                }
            }
        }

        /// <summary>
        /// Validate a Parameter Tag within an AOI
        /// </summary>
        public void Visit(Parameter importParam, AddOnInstruction importAOI, Project importProject, Project selectedProject, ref ValidationExceptionList errors)
        {
            // Nothing is checked unless the AOI is in the import project and has a parameter with
            // this name there. The AOI is matched as an object, then indexed by name.
            if (importProject.AddOnInstructions.Contains(importAOI) && 
                importProject.AddOnInstructions[importAOI.Name].Parameters.Contains(importParam.Name))
            {
                // Parameters are checked against both the general reserved list and the
                // Parameter-specific one; a match in either adds one error.
                if (ReservedNames.Contains(importParam.Name ) || Parameter.ReservedNames.Contains(importParam.Name ))
                {
                    errors.Add(new ValidationException<Parameter>(importParam, String.Format("'{0}' is a reserved word in RSLogix 5000.  Therefore this member cannot be imported.", importParam.Name)));
                }

                // The data type is read by looking up the AOI and parameter by name in the import
                // project, rather than from importParam itself.
                DataType importDT = importProject.AddOnInstructions[importAOI.Name].Parameters[importParam.Name].DataType;
                if (importProject.IsDataTypeDefined(importDT) == false &&
                    localProject.IsDataTypeDefined(importDT) == false)
                {
                    errors.Add(new ValidationException<Parameter>(importParam, String.Format("The Data Type '{0}' for Parameter '{1}' on AOI '{2}' is not defined.", importDT.Name, importParam.Name, importAOI.Name)));
                }
                                
                // Is Project defined in the local Project to be imported into
                if (localProject.AddOnInstructions.Contains(importAOI.Name))
                {
                    // Get Parameters data type defined in the localProject
                    AddOnInstruction localAOI = localProject.AddOnInstructions[importAOI.Name];

                    // These warn only when the local AOI of the same name already has this
                    // parameter as an alias or an array, mirroring the member and tag checks.
                    if (localAOI.Parameters.Contains(importParam.Name) &&
                        localAOI.Parameters[importParam.Name].IsAlias)
                    {
                        errors.Add(new ValidationException<Parameter>(importParam, String.Format("'{0}' already exists and is an alias parameter.  Cannot update alias parameters.", importParam.Name), ValidationSeverity.Warning));
                    }
                    if (localAOI.Parameters.Contains(importParam.Name) &&
                        localAOI.Parameters[importParam.Name].IsArray)
                    {
                        errors.Add(new ValidationException<Parameter>(importParam, String.Format("'{0}' already exists and is an array parameter.  Cannot update array parameters.", importParam.Name), ValidationSeverity.Warning));
                    }
                }
            }
        }

        #endregion
    }

}
