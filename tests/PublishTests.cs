/*
 * Tests for publishing a project to an XML file and for the checks around it. Each test builds a
 * fixture project through the static Plant helpers and writes test files with File, with or
 * without starting content. Converter then does the work: Publish writes or merges the file, the
 * GetPublishedBy readers read its header back, GetPublishExceptions lists what cannot be
 * published, and GetPublishDisplay decides how each row looks.
 */
using System;
using System.Xml;
using Convert5000;
using RSLogix5000Interface.DataTypes;
using Xunit;
using static LordaRex.Tests.Plant;

namespace LordaRex.Tests
{
    public class PublishTests
    {
        #region Publish

        [Fact]
        public void WritesTypesDevicesAndInstancesButNotHiddenMembersSystemParametersOrNativeTypes()
        {
            // Publishing into a fresh file; the root element records who published it, for which
            // company and when.
            XmlElement root = Publish(Project(), File()).DocumentElement;

            Assert.Equal("IntermediateContent", root.Name);
            Assert.Equal(Environment.UserName, root.GetAttribute("LastEditedUser"));
            Assert.Equal("Fenlevio", root.GetAttribute("LastEditedCompany"));
            // LastEdited must parse as an XML date-time read as UTC, and must not be the minimum
            // date.
            Assert.NotEqual(DateTime.MinValue, XmlConvert.ToDateTime(root.GetAttribute("LastEdited"), XmlDateTimeSerializationMode.Utc));

            // Only the user-defined type is listed as a Type; native types such as BOOL and REAL
            // appear only as member types.
            Assert.Equal(new[] { "Gripper:" }, Children(root, "ReferenceContent/Types/Type", "Type"));
            XmlNode type = root.SelectSingleNode("ReferenceContent/Types/Type");
            Assert.Equal("Gripper state", type.SelectSingleNode("Comment").InnerText);
            // Members keep their declared order, and each member's comment is written as its own
            // Comment child.
            Assert.Equal(new[] { "Closed:BOOL", "Force:REAL" }, Children(type, "SubType", "Type"));
            Assert.Equal("Newton", type.SelectSingleNode("SubType[@Name='Force']/Comment").InnerText);

            XmlNode device = root.SelectSingleNode("ReferenceContent/Devices/Device[@Name='Robot']");
            Assert.Equal("Six-axis robot", device.SelectSingleNode("Comment").InnerText);
            // Ports follow the parameter order and give each direction; system parameters such as
            // EnableIn are left out.
            Assert.Equal(new[] { "Start:In", "Busy:Out", "Grip:InOut" }, Children(device, "Port", "Direction"));
            Assert.Equal("Gripper", ((XmlElement)device.SelectSingleNode("Port[@Name='Grip']")).GetAttribute("Type"));

            // Count, a DINT tag, is still written as an instance, even though the row tests below
            // hide it.
            Assert.Equal(new[] { "Robot1:Robot", "Count:DINT" }, Children(root, "InstanceContent/Instances/Instance", "Type"));
            Assert.Equal("Cell 1", root.SelectSingleNode("InstanceContent/Instances/Instance/Comment").InnerText);
        }

        [Fact]
        public void MergesIntoAnEarlierFileKeepingOnlyTheAttributesThatFileAlone()
        {
            // The earlier file holds attributes the project lacks (Project, Vendor, Unit), a
            // member type that differs from the project's, and a type the project no longer has.
            string fileName = File(
                "<IntermediateContent LastEditedUser='someone' Project='Cell'><ReferenceContent><Types>" +
                "<Type Name='Gripper' Vendor='Acme'><SubType Name='Closed' Type='DINT' Unit='none'/></Type>" +
                "<Type Name='Old' Vendor='Other'/>" + new string(' ', 4000) +
                "</Types></ReferenceContent></IntermediateContent>");

            XmlElement root = Publish(Project(), fileName).DocumentElement;

            // The Project attribute exists only in the old file and survives, while LastEditedUser
            // is written by Publish and is replaced.
            Assert.Equal("Cell", root.GetAttribute("Project"));
            Assert.Equal(Environment.UserName, root.GetAttribute("LastEditedUser"));
            XmlElement closed = (XmlElement)root.SelectSingleNode("ReferenceContent/Types/Type[@Name='Gripper']/SubType[@Name='Closed']");
            // Where both sides set a value the project wins, so DINT becomes BOOL; Unit and Vendor
            // exist only in the old file and stay.
            Assert.Equal("BOOL", closed.GetAttribute("Type"));
            Assert.Equal("none", closed.GetAttribute("Unit"));
            Assert.Equal("Acme", ((XmlElement)closed.ParentNode).GetAttribute("Vendor"));
            // The search covers the whole document, so the stale type must be gone everywhere.
            Assert.Null(root.SelectSingleNode("//Type[@Name='Old']"));
        }

        #endregion

        #region Published by

        [Fact]
        public void TellsWhoWhichCompanyAndWhenAFileWasPublished()
        {
            string fileName = File();
            // The readers must return exactly what Publish wrote, and the date is compared as
            // text.
            string published = Publish(Project(), fileName).DocumentElement.GetAttribute("LastEdited");

            Assert.Equal(Environment.UserName, Converter.GetPublishedByUser(fileName));
            Assert.Equal("Fenlevio", Converter.GetPublishedByCompany(fileName));
            Assert.Equal(published, Converter.GetPublishedDate(fileName));

            // A file that is not XML gives "Unknown" from each reader instead of an exception.
            string unreadable = File("not XML");
            Assert.Equal("Unknown", Converter.GetPublishedByUser(unreadable));
            Assert.Equal("Unknown", Converter.GetPublishedByCompany(unreadable));
            Assert.Equal("Unknown", Converter.GetPublishedDate(unreadable));
        }

        #endregion

        #region Publish validation

        [Fact]
        public void FlagsAliasesArraysTagsNotBackedByAnAoiEncryptedAoisAndUndefinedTypes()
        {
            Project project = Project();
            DataType gripper = project.DataTypes["Gripper"];
            // An alias has a Target set; an array has a non-zero first dimension, here 3.
            Tag aliasMember = new Tag("Link") { DataType = NativeTypes.BOOL, Target = "Robot1.Start" };
            Tag arrayMember = new Tag("Fingers") { DataType = NativeTypes.REAL, Dimensions = new[] { 3, 0, 0 } };
            gripper.Members.Add(aliasMember);
            gripper.Members.Add(arrayMember);
            AddOnInstruction locked = new AddOnInstruction("Locked") { Encrypted = true };
            project.AddOnInstructions.Add(locked);
            // The same two cases at tag level, where the messages leave out the tag name that
            // member-level messages include.
            Tag aliasTag = new Tag("Robot2") { DataType = project.AddOnInstructions["Robot"], Target = "Robot1" };
            Tag arrayTag = new Tag("Robots") { DataType = project.AddOnInstructions["Robot"], Dimensions = new[] { 2, 0, 0 } };
            project.Tags.Add(aliasTag);
            project.Tags.Add(arrayTag);
            // No type named Motor exists in the project, so the undefined-type error is raised
            // against the project itself.
            project.Tags.Add(Tag("Conveyor", new DataType("Motor")));

            ValidationExceptionList exceptions = Converter.GetPublishExceptions(project, project);

            Assert.Equal(new[] { "Warning: 'Link' is an Alias tag, but Alias tags or members are not supported by SELVETO Automation" }, Messages(exceptions, aliasMember));
            Assert.Equal(new[] { "Warning: 'Fingers' is an Array tag, but Array tags or members are not supported by SELVETO Automation" }, Messages(exceptions, arrayMember));
            Assert.Equal(new[] { "Warning: Alias tags or members are not supported by SELVETO Automation" }, Messages(exceptions, aliasTag));
            Assert.Equal(new[] { "Warning: Array tags or members are not supported by SELVETO Automation" }, Messages(exceptions, arrayTag));
            Assert.Equal(new[] { "Warning: The tag 'Count' has a data type of 'DINT', but only Add-On Instruction-backed tags are supported by SELVETO Automation." },
                Messages(exceptions, project.Tags["Count"]));
            // Only the encrypted AOI and the undefined type are Errors; every other problem here
            // is a Warning.
            Assert.Equal(new[] { "Error: Locked is source protected and cannot be published." }, Messages(exceptions, locked));
            Assert.Equal(new[] { "Error: Undefined data type: 'Motor'" }, Messages(exceptions, project));
            // Robot1 is a scalar tag backed by an AOI, so it draws no message.
            Assert.Empty(Messages(exceptions, project.Tags["Robot1"]));
        }

        #endregion

        #region Publish rows

        [Fact]
        public void HidesTagsNotBackedByAnAoiLocksEncryptedAoisAndUnchecksSystemParameters()
        {
            Project project = Project();
            AddOnInstruction robot = project.AddOnInstructions["Robot"];

            // Count is not backed by an AOI, so both the quick check and the full row display hide
            // it.
            Assert.False(Converter.IsPublishVisible(project.Tags["Count"]));
            Assert.False(Converter.GetPublishDisplay(project.Tags["Count"], project, project, new RowDisplayInfo()).IsVisible);
            Assert.True(Converter.GetPublishDisplay(project.Tags["Robot1"], project, project, new RowDisplayInfo()).IsVisible);

            // Parameter rows are given both the owning AOI and the project; an ordinary parameter
            // stays checked and enabled.
            RowDisplayInfo start = Converter.GetPublishDisplay(robot.Parameters["Start"], robot, project, project, new RowDisplayInfo());
            Assert.True(start.CheckState && start.IsEnabled);
            // EnableIn is system-defined, so its row is unchecked, disabled and explained by a
            // tooltip.
            RowDisplayInfo enableIn = Converter.GetPublishDisplay(robot.Parameters["EnableIn"], robot, project, project, new RowDisplayInfo());
            Assert.False(enableIn.CheckState || enableIn.IsEnabled);
            Assert.Equal("System-Defined parameters will not be published.", enableIn.ToolTipText);

            // Encrypting the AOI after the fixture is built changes its row: it is unchecked,
            // disabled, shows an image and gives a tooltip.
            robot.Encrypted = true;
            RowDisplayInfo locked = Converter.GetPublishDisplay(robot, project, project, new RowDisplayInfo());
            Assert.False(locked.CheckState || locked.IsEnabled);
            Assert.NotNull(locked.NameColumn.Image);
            Assert.Equal("Cannot publish encrypted Add-On Instructions", locked.ToolTipText);
        }

        #endregion
    }
}
