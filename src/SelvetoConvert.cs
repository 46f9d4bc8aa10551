/*
 * Plugs vendor-specific behaviour into the Convert5000 base class for moving a Project to and from
 * an intermediate XML form. Loading and saving hand the XML root to visitor classes. Saving into a
 * non-empty stream first reads the XML already in it and copies over any attributes that the new
 * XML lacks. Validation methods build a fresh exception list through import or publish visitors on
 * each call. The display methods start from the base class's row state and then adjust visibility,
 * enablement, check state, icons and tooltips, and child rows re-run the parent's validation to
 * decide whether they can be imported.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;

using Convert5000;

using RSLogix5000Interface;
using RSLogix5000Interface.DataTypes;

using System.Xml;

namespace LordaRex
{
    /// <summary>
    /// Each override either returns a fixed value, delegates to a visitor, or post-processes the
    /// RowDisplayInfo that the base class returns, so base behaviour still applies unless a field
    /// is overwritten here.
    /// </summary>
    public class SelvetoConvert : Convert5000.Convert5000
    {
        #region IConvert5000 Members

        public override string VendorName
        {
            get
            {
                return "SELVETO Automation";
            }
        }

        /// <summary>
        /// Resources.LoadImage is called on every read of this property; nothing is cached here.
        /// </summary>
        public override Image VendorLogo
        {
            get { return Resources.LoadImage("SELVETOLogo.png"); }
        }

        /// <summary>
        /// Uses the file-dialog filter format, a description and a pattern list separated by '|',
        /// with ';' between patterns, so both extensions appear under one entry.
        /// </summary>
        public override string ProjectFilesFilter
        {
            get
            {
                return "SELVETO Files(*.CATProduct, *.CATProcess)|*.CATProduct;*.CATProcess";
            }
        }

        /// <summary>
        /// Parses the whole stream from its current position into one XmlDocument, then lets the
        /// load visitor fill a new, empty Project from the root element.
        /// </summary>
        public override Project LoadFromIntermediate(FileStream fileStream)
        {
            Project project = new Project();
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            xDoc.XmlResolver = null;
            xDoc.Load(fileStream);

            IntermediateLoadVisitor visitor = new IntermediateLoadVisitor();
            project.Accept(visitor, xDoc.DocumentElement);

            return project;
        }

        /// <summary>
        /// The same stream is both input and output: any XML already in it is read first for the
        /// attribute merge, and then the stream is overwritten with the new document.
        /// </summary>
        public override void SaveToIntermediate(Project project, FileStream fileStream)
        {
            XmlDocument xDoc = null;
            // A null or zero-length stream means there is no earlier XML; for example, a freshly
            // created file of length 0 skips both the load and the merge.
            bool isPublishedData = (fileStream != null && fileStream.Length > 0);
            if (isPublishedData)
            {
                xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(fileStream);
            }

            IntermediateSaveVisitor visitor = new IntermediateSaveVisitor();
            // The returned node belongs to the visitor's own document, not to newXDoc, which is
            // why it must be imported before it can be appended.
            XmlNode newXNode = project.Accept(visitor);

            // Only attributes that are missing from the new XML are taken from the old file, so
            // values produced from the current project always win.
            if (isPublishedData)
                SaveAttributes(xDoc.DocumentElement, ref newXNode);


            // Write to the output stream
            XmlDocument newXDoc = new XmlDocument();

            // Need to use the imported node to save the document
            newXDoc.AppendChild(newXDoc.CreateProcessingInstruction("xml",
                "version=\"1.0\" encoding=\"UTF-8\""));

            // A deep import copies the whole subtree into newXDoc; AppendChild rejects nodes owned
            // by another document.
            newXDoc.AppendChild(newXDoc.ImportNode(newXNode, true));

            // Truncating removes stale bytes when the new XML is shorter than the old, and it also
            // moves the position back to zero so Save writes from the start; the earlier Load must
            // run before this.
            fileStream.SetLength(0);
            newXDoc.Save(fileStream);
        }

        /// <summary>
        /// Loads the whole file by path and reads the root's LastEditedUser attribute; a missing
        /// file, invalid XML, no root or a missing attribute (null indexer result, then .Value
        /// throws) all land in the catch-all and fall back to the base implementation.
        /// </summary>
        public override string GetPublishedByUser(string fileName)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            try
            {
                xDoc.Load(fileName);
                return xDoc.DocumentElement.Attributes["LastEditedUser"].Value;
            }
            catch
            {
                return base.GetPublishedByUser(fileName);
            }
        }

        /// <summary>
        /// Works the same way as GetPublishedByUser, reading LastEditedCompany and falling back to
        /// the base on any exception.
        /// </summary>
        public override string GetPublishedByCompany(string fileName)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            try
            {
                xDoc.Load(fileName);
                return xDoc.DocumentElement.Attributes["LastEditedCompany"].Value;
            }
            catch
            {
                return base.GetPublishedByCompany(fileName);
            }
        }

        /// <summary>
        /// Works the same way as GetPublishedByUser, returning the LastEdited attribute text
        /// exactly as stored, without parsing it as a date.
        /// </summary>
        public override string GetPublishedDate(string fileName)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            try
            {
                xDoc.Load(fileName);
                return xDoc.DocumentElement.Attributes["LastEdited"].Value;
            }
            catch
            {
                return base.GetPublishedDate(fileName);
            }
        }

        #region Exception Validation
        /// <summary>
        /// Each call builds a new visitor bound to the local project and a new list that the
        /// visitor fills through ref; nothing is cached, so callers that ask repeatedly repeat the
        /// full validation.
        /// </summary>
        public override ValidationExceptionList GetImportExceptions(Project importProject,
            Project localProject,
            Project selectedProject)
        {
            ValidateImportVisitor visitor = new ValidateImportVisitor(localProject);

            ValidationExceptionList list = new ValidationExceptionList();

            visitor.Visit(importProject, selectedProject, ref list);

            return list;
        }

        /// <summary>
        /// Data-type overload of the same pattern; GetImportDisplay for member rows and
        /// GetAvailableMembers rely on this result.
        /// </summary>
        public override ValidationExceptionList GetImportExceptions(DataType dataType,
            Project importProject,
            Project localProject, 
            Project selectedProject)
        {
            ValidationExceptionList list = new ValidationExceptionList();
            ValidateImportVisitor visitor = new ValidateImportVisitor(localProject);
            visitor.Visit(dataType, importProject, selectedProject, ref list);

            return list;
        }

        /// <summary>
        /// AOI overload; called by GetAvailableParameters and by each parameter row's display, so
        /// one AOI can be validated many times while a grid is being built.
        /// </summary>
        public override ValidationExceptionList GetImportExceptions(AddOnInstruction aoi,
            Project importProject,
            Project localProject,
            Project selectedProject)
        {
            ValidationExceptionList list = new ValidationExceptionList();
            ValidateImportVisitor visitor = new ValidateImportVisitor(localProject);
            visitor.Visit(aoi, importProject, selectedProject, ref list);

            return list;
        }

        public override ValidationExceptionList GetImportExceptions(Tag tag,
            Project importProject,
            Project localProject,
            Project selectedProject)
        {
            ValidateImportVisitor visitor = new ValidateImportVisitor(localProject);

            ValidationExceptionList list = new ValidationExceptionList();

            visitor.Visit(tag, importProject, selectedProject, ref list);

            return list;
        }

        /// <summary>
        /// The publish visitor takes no project in its constructor; the local and selected projects
        /// are passed per call instead.
        /// </summary>
        public override ValidationExceptionList GetPublishExceptions(Project localProject,
            Project selectedProject)
        {
            ValidatePublishVisitor visitor = new ValidatePublishVisitor();
            ValidationExceptionList list = new ValidationExceptionList();
            visitor.Visit(localProject, selectedProject, ref list);

            return list;
        }

        public override ValidationExceptionList GetPublishExceptions(AddOnInstruction aoi,
            Project localProject,
            Project selectedProject)
        {
            ValidatePublishVisitor visitor = new ValidatePublishVisitor();
            ValidationExceptionList list = new ValidationExceptionList();
            visitor.Visit(aoi, localProject, selectedProject, ref list);

            return list;
        }

        public override ValidationExceptionList GetPublishExceptions(Tag tag,
            Project localProject,
            Project selectedProject)
        {
            ValidatePublishVisitor visitor = new ValidatePublishVisitor();
            ValidationExceptionList list = new ValidationExceptionList();
            visitor.Visit(tag, localProject, selectedProject, ref list);

            return list;
        }

        #endregion

        #region Item Display

        /// <summary>
        /// Tags whose data type is not an Add-On Instruction are hidden without consulting the
        /// base; only AOI-typed tags get the base's verdict.
        /// </summary>
        public override bool IsPublishVisible(Tag tag)
        {
            //AOI Tags are the only things that should be shown.
            if (!(tag.DataType is AddOnInstruction))
                return false;

            return base.IsPublishVisible(tag);
        }

        /// <summary>
        /// Visibility is set before calling the base, so the base receives this value and may still
        /// change it.
        /// </summary>
        public override RowDisplayInfo GetPublishDisplay(Tag tag,
            Project project,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState.IsVisible = IsPublishVisible(tag);
            return base.GetPublishDisplay(tag, project, selectedProject, currentState);
        }

        /// <summary>
        /// Here the base runs first and visibility is then overwritten using the AOI overload of
        /// IsPublishVisible, which this class does not override.
        /// </summary>
        public override RowDisplayInfo GetPublishDisplay(AddOnInstruction aoi,
            Project project,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState = base.GetPublishDisplay(aoi, project, selectedProject, currentState);

            currentState.IsVisible = IsPublishVisible(aoi);

            // Encrypted AOIs are forced unchecked and disabled, and the tooltip is replaced
            // outright rather than appended, so any base text is lost.
            if (aoi.Encrypted)
            {
                currentState.NameColumn.Image = Resources.EncryptedImage;
                currentState.IsEnabled = false;
                currentState.CheckState = false;
                currentState.ToolTipText = "Cannot publish encrypted Add-On Instructions";
            }
            return currentState;
        }

        /// <summary>
        /// System-defined parameters are always unchecked and disabled, and their name icon is
        /// cleared whatever the base set.
        /// </summary>
        public override RowDisplayInfo GetPublishDisplay(Parameter param,
            AddOnInstruction aoi,
            Project project,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState = base.GetPublishDisplay(param, aoi, project, selectedProject, currentState);
            if (param.IsSystemDefined)
            {
                currentState.CheckState = false;
                currentState.IsEnabled = false;
                currentState.NameColumn.Image = null;
                currentState.ToolTipText = "System-Defined parameters will not be published.";
            }
            return currentState;
        }

        /// <summary>
        /// Looks the tag up by name in both projects; a null lookup means absent. Three cases
        /// follow: no import version (row disabled), both present (collision test plus description
        /// diff), or import only (new tag).
        /// </summary>
        public override RowDisplayInfo GetImportDisplay(Tag tag,
            Project project,
            Project localProject,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState = base.GetImportDisplay(tag, project, localProject, selectedProject, currentState);

            Tag localTag = localProject.Tags[tag.Name];
            Tag importTag = project.Tags[tag.Name];

            // Uses the base IsImportVisible for tags, since this class overrides only the publish
            // check.
            currentState.IsVisible = IsImportVisible(tag);
            if (importTag == null)
            {
                SetRowImage(ref currentState, null);
                currentState.CheckState = false;
                currentState.IsEnabled = false;
                SetRowToolTip(ref currentState, "There are no updates for this Tag.");
            }
            else
            {
                if (localTag != null && importTag != null)
                {
                    // IsCollision acts as "there is something to import": rows left false are
                    // disabled further down.
                    currentState.IsCollision = project.Tags[tag.Name].CollidesWith(localProject.Tags[tag.Name]);

                    // Description changes are flagged in the description column alone and do not
                    // affect IsCollision; the tooltip shows old text, then new text.
                    if (localProject.Tags[tag.Name].Description != project.Tags[tag.Name].Description)
                    {
                        currentState.DescriptionColumn.Image = Resources.CommentImage;
                        currentState.DescriptionColumn.ToolTipText = string.Format(
                            "Current Description:\n\"{0}\"\nNew Description:\n\"{1}\"",
                            localProject.Tags[tag.Name].Description,
                            project.Tags[tag.Name].Description);
                    }
                }
                else if (project.Tags.Contains(tag.Name))
                {
                    // A tag that exists only in the import is always importable, so collision is
                    // forced true to keep the row enabled.
                    currentState.IsCollision = true;
                    SetRowImage(ref currentState, Resources.NewItemImage);
                    SetRowToolTip(ref currentState, "This tag does not exist and will be created.");
                }

                // A non-colliding row is disabled and unchecked; SetRowToolTip appends, so this
                // text may follow whatever tooltip the base set.
                if (importTag == null || !currentState.IsCollision)
                {
                    currentState.CheckState = false;
                    currentState.IsEnabled = false;
                    SetRowToolTip(ref currentState, "There are no updates available for this tag.");
                    return currentState;
                }
            }

            return currentState;
        }

        /// <summary>
        /// Same decision shape as for tags, with an early return when the import project has no AOI
        /// of this name, so later steps can assume importAOI is non-null.
        /// </summary>
        public override RowDisplayInfo GetImportDisplay(AddOnInstruction aoi,
            Project project,
            Project localProject,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState = base.GetImportDisplay(aoi, project, localProject, selectedProject, currentState);

            AddOnInstruction localAOI = localProject.AddOnInstructions[aoi.Name];
            AddOnInstruction importAOI = project.AddOnInstructions[aoi.Name];

            bool importAOIExists = (importAOI != null);
            bool localAOIExists = (localAOI != null);

            // Visibility comes from the base IsImportVisible; it is set before any early return so
            // hidden rows stay hidden.
            currentState.IsVisible = IsImportVisible(aoi);

            if (!importAOIExists)
            {
                currentState.CheckState = false;
                currentState.IsEnabled = false;
                SetRowToolTip(ref currentState, "There are no updates for this Add-On Instruction");
                return currentState;
            }

            // An AOI present only in the import gets the new-item icon and tooltip; SetRowImage
            // skips this if the base already marked an error or warning.
            if (!localAOIExists)
            {
                SetRowImage(ref currentState, Resources.NewItemImage);
                SetRowToolTip(ref currentState, "This item does not exist and will be created.");
            }

            if (importAOIExists && localAOIExists)
            {
                if (importAOI.Description != localAOI.Description)
                {
                    currentState.DescriptionColumn.Image = Resources.CommentImage;
                    currentState.DescriptionColumn.ToolTipText = string.Format(
                        "Current Description:\n\"{0}\"\nNew Description:\n\"{1}\"",
                        localAOI.Description,
                        importAOI.Description);
                }
            }

            // Import only gives true; both present defers to CollidesWith; an AOI with no import
            // counterpart was already returned above.
            if(importAOI == null)
                currentState.IsCollision = false;
            else if(localAOI == null)
                currentState.IsCollision = true;
            else
                currentState.IsCollision = importAOI.CollidesWith(localAOI);

            // Identical AOIs are disabled, but the row stays visible so the user can still see
            // that it matches.
            if (!currentState.IsCollision)
            {
                currentState.IsEnabled = false;
                currentState.CheckState = false;
                SetRowToolTip(ref currentState, "There are no updates for this Add-On Instruction");
            }

            // An AOI that differs, yet has no importable parameter and an unchanged description,
            // offers nothing to import; e.g. three parameters that all have errors or match the
            // local ones give a count of 0, so the row becomes an error. A changed description
            // keeps it enabled, because the description itself is an update.
            if (currentState.IsCollision &&
                GetAvailableParameters(aoi, project, localProject, selectedProject) == 0 &&
                localAOI != null &&
                aoi.Description == localAOI.Description)
            {
                currentState.CheckState = false;
                currentState.IsEnabled = false;
                currentState.IsError = true;
                // The error icon and tooltip are assigned directly, because SetRowImage and
                // SetRowToolTip do nothing once IsError is set; the tooltip replaces earlier text.
                currentState.NameColumn.Image = Resources.ErrorImage;
                currentState.ToolTipText = "None of the parameters for this AOI can be imported.";
            }

            // The encrypted icon is applied last and overwrites any earlier name icon, including
            // the error icon set just above.
            if (currentState.IsCollision && localAOI != null)
            {
                if (localAOI.Encrypted)
                    currentState.NameColumn.Image = Resources.EncryptedImage;
            }

            return currentState;
        }

        /// <summary>
        /// Resolves the parent AOI in both projects by name, then the parameter inside each; a
        /// missing parent yields a null parameter, so every lookup below is null-guarded.
        /// </summary>
        public override RowDisplayInfo GetImportDisplay(Parameter param,
            AddOnInstruction aoi,
            Project project,
            Project localProject,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState = base.GetImportDisplay(param, aoi, project, localProject, selectedProject, currentState);

            AddOnInstruction importAOI = project.AddOnInstructions[aoi.Name];
            AddOnInstruction localAOI = localProject.AddOnInstructions[aoi.Name];

            Parameter importParam = (importAOI != null) ? importAOI.Parameters[param.Name] : null;
            Parameter localParam = (localAOI != null) ? localAOI.Parameters[param.Name] : null;

            if (localAOI != null && importAOI != null)
            {
                if (localParam != null && importParam != null)
                {
                    // Both parameters exist, so CollidesWith decides whether there is an update;
                    // the description is compared separately for the description column.
                    currentState.IsCollision = localProject.AddOnInstructions[aoi.Name].Parameters[param.Name].CollidesWith(project.AddOnInstructions[aoi.Name].Parameters[param.Name]);

                    if (localParam.Description != importParam.Description)
                    {
                        currentState.DescriptionColumn.Image = Resources.CommentImage;
                        currentState.DescriptionColumn.ToolTipText = string.Format(
                            "Current Description:\n\"{0}\"\nNew Description:\n\"{1}\"",
                            localParam.Description,
                            importParam.Description);
                    }
                }
                else
                {
                    // Both AOIs exist but the parameter is in only one: present only in the import
                    // means it will be added, and present only locally means there is nothing to
                    // import.
                    if (importParam != null)
                        currentState.IsCollision = true;
                    else
                        currentState.IsCollision = false;
                }
            }
            else
            {
                // One AOI is missing. If the local one exists, the import one is absent and there
                // is nothing to bring in; otherwise the whole AOI is new and so is this parameter.
                if (localProject.AddOnInstructions.Contains(aoi.Name))
                {
                    currentState.IsCollision = false;
                    SetRowToolTip(ref currentState, "There are no updates available for this parameter.");
                }
                else
                {
                    SetRowImage(ref currentState, Resources.NewItemImage);
                    SetRowToolTip(ref currentState, "This item does not exist and will be created.");
                    currentState.IsCollision = true;
                }
            }

            // Non-colliding parameters are disabled; SetRowToolTip appends, so a parameter with no
            // import counterpart may show the same sentence twice.
            if (!currentState.IsCollision)
            {
                currentState.IsEnabled = false;
                currentState.CheckState = false;
                SetRowToolTip(ref currentState, "There are no updates available for this parameter.");
            }

            // Re-validates the whole parent AOI for every parameter row; any error filtered to the
            // AOI disables the parameter, and the tooltip and icon are replaced outright.
            ValidationExceptionList exceptions = GetImportExceptions(aoi, project, localProject, selectedProject);
            if (exceptions.GetErrors().Filter(aoi).Count > 0)
            {
                currentState.NameColumn.Image = null;
                currentState.IsEnabled = false;
                currentState.CheckState = false;
                currentState.ToolTipText = "This parameter cannot be imported until the errors with the Add-On Instruction are corrected.";
            }

            return currentState;
        }

        /// <summary>
        /// Mirrors the AOI row logic for data types: early return without an import version,
        /// new-item marking when the local one is missing, a description diff, then the collision
        /// decision.
        /// </summary>
        public override RowDisplayInfo GetImportDisplay(DataType type,
            Project project,
            Project localProject,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState = base.GetImportDisplay(type, project, localProject, selectedProject, currentState);

            currentState.IsVisible = IsImportVisible(type);

            DataType localDT = localProject.DataTypes[type.Name];
            DataType importDT = project.DataTypes[type.Name];

            if (importDT == null)
            {
                currentState.CheckState = false;
                currentState.IsEnabled = false;
                SetRowToolTip(ref currentState, "There are no updates for this Data Type");
                return currentState;
            }

            if (localDT == null)
            {
                SetRowImage(ref currentState, Resources.NewItemImage);
                SetRowToolTip(ref currentState, "This Data Type does not exist and will be created.");
            }

            if (importDT != null && localDT != null)
            {
                if (importDT.Description != localDT.Description)
                {
                    currentState.DescriptionColumn.Image = Resources.CommentImage;
                    currentState.DescriptionColumn.ToolTipText = string.Format(
                        "Current Description:\n\"{0}\"\nNew Description:\n\"{1}\"",
                        localDT.Description,
                        importDT.Description);
                }
            }

            if (importDT == null)
                currentState.IsCollision = false;
            else if (localDT == null)
                currentState.IsCollision = true;
            else
                currentState.IsCollision = importDT.CollidesWith(localDT);

            if (!currentState.IsCollision)
            {
                currentState.IsEnabled = false;
                currentState.CheckState = false;
                SetRowToolTip(ref currentState, "There are no updates for this Data Type");
            }

            // Same no-importable-children rule as for AOIs, counting members instead of
            // parameters; for example, a changed data type whose members all match locally and
            // whose description is unchanged becomes an error row.
            if (currentState.IsCollision &&
                GetAvailableMembers(type, project, localProject, selectedProject) == 0 &&
                localDT != null &&
                type.Description == localDT.Description)
            {
                currentState.CheckState = false;
                currentState.IsEnabled = false;
                currentState.IsError = true;
                currentState.NameColumn.Image = Resources.ErrorImage;
                currentState.ToolTipText = "None of the Members for this Data Type can be imported.";
            }

            return currentState;
        }

        /// <summary>
        /// Members are Tag objects looked up by name inside the named data type in each project; if
        /// neither project has the member, IsCollision keeps whatever the base set.
        /// </summary>
        public override RowDisplayInfo GetImportDisplay(Tag member,
            DataType type,
            Project project,
            Project localProject,
            Project selectedProject,
            RowDisplayInfo currentState)
        {
            currentState = base.GetImportDisplay(member, type, project, localProject, selectedProject, currentState);

            DataType localDT = localProject.DataTypes[type.Name];
            DataType importDT = project.DataTypes[type.Name];

            Tag localMember = (localDT != null) ? localDT.Members[member.Name] : null;
            Tag importMember = (importDT != null) ? importDT.Members[member.Name] : null;

            if (localMember != null && importMember != null)
            {
                // The import member is the receiver here, the opposite of the parameter case,
                // which calls CollidesWith on the local side.
                currentState.IsCollision = importMember.CollidesWith(localMember);
            }
            else if (importMember != null)
            {
                currentState.IsCollision = true;
                SetRowImage(ref currentState, Resources.NewItemImage);
                SetRowToolTip(ref currentState, "This member does not exist and will be created.");
            }

            if (!currentState.IsCollision)
            {
                currentState.IsEnabled = false;
                currentState.CheckState = false;
                // This tooltip is assigned directly, so unlike other rows it replaces earlier text
                // even when the row is a warning or error.
                currentState.ToolTipText = "There are no updates for this member.";
            }

            // As with parameters, any error on the parent data type disables every member row, and
            // the whole data type is re-validated per member.
            ValidationExceptionList exceptions = GetImportExceptions(type, project, localProject, selectedProject);
            if (exceptions.GetErrors().Filter(type).Count > 0)
            {
                currentState.NameColumn.Image = null;
                currentState.IsEnabled = false;
                currentState.CheckState = false;
                currentState.ToolTipText = "This Member cannot be imported until the errors with the Data Type are corrected.";
            }

            return currentState;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Counts the AOI's parameters that have no validation errors and are new or differ from
        /// the local copy; e.g. four parameters with one erroring, two identical and one changed
        /// give 1. A missing local AOI makes every error-free parameter count.
        /// </summary>
        private int GetAvailableParameters(AddOnInstruction aoi, Project project, Project localProject, Project selectedProject)
        {
            int count = 0;
            ValidationExceptionList exceptions = GetImportExceptions(aoi, project, localProject, selectedProject);
            foreach (Parameter param in aoi.Parameters)
            {
                // Errors are filtered to this parameter, so errors on other parameters or on the
                // AOI itself do not exclude it here.
                if (exceptions.Filter(param).GetErrors().Count <= 0)
                {
                    if (localProject.AddOnInstructions[aoi.Name] == null)
                        count++;
                    else if (localProject.AddOnInstructions[aoi.Name].Parameters[param.Name] == null)
                        count++;
                    else if (param.CollidesWith(localProject.AddOnInstructions[aoi.Name].Parameters[param.Name]))
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Same counting as GetAvailableParameters, applied to the members of a data type and
        /// matched by member name in the local data type.
        /// </summary>
        private int GetAvailableMembers(DataType type, Project project, Project localProject, Project selectedProject)
        {
            int count = 0;
            ValidationExceptionList exceptions = GetImportExceptions(type, project, localProject, selectedProject);
            foreach (Tag member in type.Members)
            {
                if (exceptions.Filter(member).GetErrors().Count <= 0)
                {
                    if (localProject.DataTypes[type.Name] == null)
                        count++;
                    else if (localProject.DataTypes[type.Name].Members[member.Name] == null)
                        count++;
                    else if (member.CollidesWith(localProject.DataTypes[type.Name].Members[member.Name]))
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Leaves the name icon alone once the row is a warning or error, so status icons set by
        /// the base or by earlier steps are not replaced by informational ones.
        /// </summary>
        private void SetRowImage(ref RowDisplayInfo info, Image image)
        {
            if (!info.IsWarning && !info.IsError)
                info.NameColumn.Image = image;
        }

        /// <summary>
        /// Appends on a new line instead of replacing, e.g. "A" followed by "B" becomes "A" and "B"
        /// on two lines; it is a no-op on error or warning rows.
        /// </summary>
        private void SetRowToolTip(ref RowDisplayInfo info, string text)
        {
            if (!info.IsError && !info.IsWarning)
            {
                if (!string.IsNullOrEmpty(info.ToolTipText))
                    info.ToolTipText += Environment.NewLine + text;
                else
                    info.ToolTipText = text;
            }
        }

        /// <summary>
        /// Recursively copies onto newData every attribute of publishedData whose name newData
        /// lacks, leaving existing values unchanged; for example, published &lt;Tag Name="A"
        /// Owner="x"/&gt; merged into new &lt;Tag Name="A"/&gt; adds Owner="x". The node is changed
        /// in place, and children are matched by element name and, when present, by their Name
        /// attribute.
        /// </summary>
        private void SaveAttributes(XmlNode publishedData, ref XmlNode newData)
        {
            foreach (XmlAttribute publishAttr in publishedData.Attributes)
            {
                if (newData.Attributes[publishAttr.Name] == null)
                {
                    // The attribute is created in the new node's own document, since attributes
                    // from the published document cannot be appended to it.
                    XmlAttribute newAttr = newData.OwnerDocument.CreateAttribute(publishAttr.Name);
                    newAttr.Value = publishAttr.Value;
                    newData.Attributes.Append(newAttr);
                }
            }

            if (newData.HasChildNodes)
            {
                foreach (XmlNode newChr in newData.ChildNodes)
                {
                    // Comment children are passed over, so no attributes are carried into them.
                    if (newChr.Name == "Comment")
                        continue;

                    // A relative XPath using just the element name selects the first child of
                    // publishedData with that name; if there is none, this child has no
                    // counterpart to copy from.
                    if (publishedData.SelectSingleNode(newChr.Name) == null)
                        continue;

                    if (newChr.Attributes["Name"] != null)
                    {
                        // Named children are paired only with a published sibling of the same
                        // element name and the same Name value, so renamed items pick up nothing.
                        if (publishedData.SelectSingleNode(string.Format("{0}[@Name='{1}']", newChr.Name, newChr.Attributes["Name"].Value)) != null)
                        {
                            // A foreach iteration variable cannot be passed by ref, so it is
                            // copied into a local first; both refer to the same node, so the
                            // recursion still changes the child in newData.
                            XmlNode newChrCopy = newChr;
                            XmlNode oldChr = publishedData.SelectSingleNode(string.Format("{0}[@Name='{1}']", newChr.Name, newChr.Attributes["Name"].Value));
                            SaveAttributes(oldChr, ref newChrCopy);
                        }
                    }
                    else
                    {
                        // Unnamed children pair with the first published child of the same element
                        // name, so several unnamed siblings all draw attributes from that one
                        // node.
                        XmlNode oldChr = publishedData.SelectSingleNode(newChr.Name);
                        XmlNode newChrCopy = newChr;
                        SaveAttributes(oldChr, ref newChrCopy);
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
