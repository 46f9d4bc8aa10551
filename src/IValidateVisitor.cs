/*
 * Declares a visitor that checks a project and each of its data types, tags, add-on instructions
 * and parameters against a selected project, adding any problems to one shared error list.
 */
using RSLogix5000Interface.DataTypes;
using Convert5000;

namespace LordaRex
{
    internal interface IValidateVisitor
    {
        void Visit(Project proj, Project selectedProject, ref ValidationExceptionList errors);
        void Visit(DataType dataType, Project proj, Project selectedProject, ref ValidationExceptionList errors);
        void Visit(Tag tag, Project proj, Project selectedProject, ref ValidationExceptionList errors);
        void Visit(AddOnInstruction aoi, Project proj, Project selectedProject, ref ValidationExceptionList errors);
        void Visit(Parameter param, AddOnInstruction aoi, Project proj, Project selectedProject, ref ValidationExceptionList errors);
    }
}
