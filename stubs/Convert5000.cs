// Stand-in for the Convert5000 host's converter SDK (namespace Convert5000): only what the plug-in and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using RSLogix5000Interface.DataTypes;

namespace Convert5000
{
    /// <summary>
    /// The base of a converter plug-in. The display methods apply a row's own exceptions to it.
    /// </summary>
    public abstract class Convert5000
    {
        private static readonly Image errorImage = SystemIcons.Error.ToBitmap();
        private static readonly Image warningImage = SystemIcons.Warning.ToBitmap();

        public abstract string VendorName { get; }
        public abstract Image VendorLogo { get; }
        public abstract string ProjectFilesFilter { get; }

        public abstract Project LoadFromIntermediate(FileStream fileStream);
        public abstract void SaveToIntermediate(Project project, FileStream fileStream);

        public abstract ValidationExceptionList GetImportExceptions(Project importProject, Project localProject, Project selectedProject);
        public abstract ValidationExceptionList GetImportExceptions(DataType dataType, Project importProject, Project localProject, Project selectedProject);
        public abstract ValidationExceptionList GetImportExceptions(AddOnInstruction aoi, Project importProject, Project localProject, Project selectedProject);
        public abstract ValidationExceptionList GetImportExceptions(Tag tag, Project importProject, Project localProject, Project selectedProject);
        public abstract ValidationExceptionList GetPublishExceptions(Project localProject, Project selectedProject);
        public abstract ValidationExceptionList GetPublishExceptions(AddOnInstruction aoi, Project localProject, Project selectedProject);
        public abstract ValidationExceptionList GetPublishExceptions(Tag tag, Project localProject, Project selectedProject);

        public virtual string GetPublishedByUser(string fileName)
        {
            return "Unknown";
        }

        public virtual string GetPublishedByCompany(string fileName)
        {
            return "Unknown";
        }

        public virtual string GetPublishedDate(string fileName)
        {
            return "Unknown";
        }

        public virtual bool IsPublishVisible(Tag tag)
        {
            return true;
        }

        public virtual bool IsPublishVisible(AddOnInstruction aoi)
        {
            return true;
        }

        public virtual bool IsImportVisible(Tag tag)
        {
            return true;
        }

        public virtual bool IsImportVisible(AddOnInstruction aoi)
        {
            return true;
        }

        public virtual bool IsImportVisible(DataType dataType)
        {
            return true;
        }

        public virtual RowDisplayInfo GetPublishDisplay(Tag tag, Project project, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetPublishExceptions(tag, project, selectedProject), tag, currentState);
        }

        public virtual RowDisplayInfo GetPublishDisplay(AddOnInstruction aoi, Project project, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetPublishExceptions(aoi, project, selectedProject), aoi, currentState);
        }

        public virtual RowDisplayInfo GetPublishDisplay(Parameter param, AddOnInstruction aoi, Project project, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetPublishExceptions(aoi, project, selectedProject), param, currentState);
        }

        public virtual RowDisplayInfo GetImportDisplay(Tag tag, Project project, Project localProject, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetImportExceptions(tag, project, localProject, selectedProject), tag, currentState);
        }

        public virtual RowDisplayInfo GetImportDisplay(AddOnInstruction aoi, Project project, Project localProject, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetImportExceptions(aoi, project, localProject, selectedProject), aoi, currentState);
        }

        public virtual RowDisplayInfo GetImportDisplay(DataType dataType, Project project, Project localProject, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetImportExceptions(dataType, project, localProject, selectedProject), dataType, currentState);
        }

        public virtual RowDisplayInfo GetImportDisplay(Parameter param, AddOnInstruction aoi, Project project, Project localProject, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetImportExceptions(aoi, project, localProject, selectedProject), param, currentState);
        }

        public virtual RowDisplayInfo GetImportDisplay(Tag member, DataType dataType, Project project, Project localProject, Project selectedProject, RowDisplayInfo currentState)
        {
            return Apply(GetImportExceptions(dataType, project, localProject, selectedProject), member, currentState);
        }

        private static RowDisplayInfo Apply(ValidationExceptionList exceptions, object item, RowDisplayInfo row)
        {
            ValidationExceptionList own = exceptions.Filter(item);
            ValidationExceptionList errors = own.GetErrors();
            if (errors.Count > 0)
            {
                row.IsError = true;
                row.NameColumn.Image = errorImage;
                row.CheckState = false;
                row.IsEnabled = false;
                row.ToolTipText = string.Join(Environment.NewLine, errors.Select(e => e.Message));
            }
            else if (own.Count > 0)
            {
                row.IsWarning = true;
                row.NameColumn.Image = warningImage;
                row.ToolTipText = string.Join(Environment.NewLine, own.Select(e => e.Message));
            }
            return row;
        }
    }

    public class ColumnDisplayInfo
    {
        public Image Image { get; set; }
        public string ToolTipText { get; set; }
    }

    /// <summary>
    /// How the host shows one item's row.
    /// </summary>
    public class RowDisplayInfo
    {
        public RowDisplayInfo()
        {
            IsVisible = true;
            IsEnabled = true;
            CheckState = true;
            NameColumn = new ColumnDisplayInfo();
            DescriptionColumn = new ColumnDisplayInfo();
        }

        public bool IsVisible { get; set; }
        public bool IsEnabled { get; set; }
        public bool CheckState { get; set; }
        public string ToolTipText { get; set; }
        public bool IsCollision { get; set; }
        public bool IsError { get; set; }
        public bool IsWarning { get; set; }
        public ColumnDisplayInfo NameColumn { get; private set; }
        public ColumnDisplayInfo DescriptionColumn { get; private set; }
    }

    public enum ValidationSeverity
    {
        Error,
        Warning
    }

    public class ValidationException
    {
        protected ValidationException(object item, string message, ValidationSeverity severity)
        {
            Item = item;
            Message = message;
            Severity = severity;
        }

        public object Item { get; private set; }
        public string Message { get; private set; }
        public ValidationSeverity Severity { get; private set; }
    }

    public class ValidationException<T> : ValidationException
    {
        public ValidationException(T item, string message) : this(item, message, ValidationSeverity.Error)
        {
        }

        public ValidationException(T item, string message, ValidationSeverity severity) : base(item, message, severity)
        {
        }
    }

    public class ValidationExceptionList : IEnumerable<ValidationException>
    {
        private readonly List<ValidationException> exceptions = new List<ValidationException>();

        public int Count
        {
            get { return exceptions.Count; }
        }

        public void Add(ValidationException exception)
        {
            exceptions.Add(exception);
        }

        /// <summary>
        /// The exceptions raised on that very item.
        /// </summary>
        public ValidationExceptionList Filter(object item)
        {
            return Where(e => ReferenceEquals(e.Item, item));
        }

        public ValidationExceptionList GetErrors()
        {
            return Where(e => e.Severity == ValidationSeverity.Error);
        }

        private ValidationExceptionList Where(Predicate<ValidationException> match)
        {
            ValidationExceptionList list = new ValidationExceptionList();
            list.exceptions.AddRange(exceptions.FindAll(match));
            return list;
        }

        public IEnumerator<ValidationException> GetEnumerator()
        {
            return exceptions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Names between RSLogix 5000 and SELVETO. The SELVETO side has the converted native types built in and knows
    /// them by the same names.
    /// </summary>
    public static class DataTypeMapping
    {
        public static readonly ICollection<string> ExportConversions = new string[] { "BOOL", "SINT", "INT", "DINT", "REAL" };

        public static string GetExportName(string logixName)
        {
            return logixName;
        }

        /// <summary>
        /// The RSLogix 5000 name: every character that is not a letter, digit or '_' becomes '_'.
        /// </summary>
        public static string GetImportName(string selvetoName)
        {
            char[] name = selvetoName.ToCharArray();
            for (int i = 0; i < name.Length; i++)
                if (!(name[i] < 128 && (char.IsLetterOrDigit(name[i]) || name[i] == '_')))
                    name[i] = '_';
            return new string(name);
        }

        public static string[] GetExportTypes(Project project)
        {
            List<string> names = new List<string>();
            foreach (Tag tag in project.Tags)
                names.Add(tag.DataType.Name);
            foreach (DataType udt in project.DataTypes)
                names.AddRange(udt.Members.Select(m => m.DataType.Name));
            foreach (AddOnInstruction aoi in project.AddOnInstructions)
                names.AddRange(aoi.Parameters.Select(p => p.DataType.Name));
            return names.Where(n => !ExportConversions.Contains(n)).Select(GetExportName).Distinct().ToArray();
        }
    }
}
