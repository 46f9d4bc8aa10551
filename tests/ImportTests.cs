/*
 * Drives the converter through the Plant helpers the way the host would. Some tests build
 * intermediate XML text, load it through LoadFromIntermediate and check the types, Add-On
 * Instructions and tags that result. Others build projects in code and check the validation
 * messages and row display states the converter returns for them. Each test makes its own
 * projects, so the only object the tests share is the one Converter held by Plant. Messages from
 * Plant keeps only the exceptions raised on that exact object, which is why the tests hold
 * references to the items they check.
 */
using System.Linq;
using Convert5000;
using RSLogix5000Interface.DataTypes;
using Xunit;
using static LordaRex.Tests.Plant;

namespace LordaRex.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Wraps the three fragments in the layout the loader reads: types under
        /// ReferenceContent/Types, ports inside one Device named Robot with a fixed comment, and
        /// instances under InstanceContent/Instances, with company in the LastEditedCompany
        /// attribute. The fragments are pasted in as raw text, so each must be well-formed XML with
        /// single-quoted attributes.
        /// </summary>
        static string File(string company, string types, string ports, string instances)
        {
            return "<IntermediateContent LastEditedCompany='" + company + "'><ReferenceContent><Types>" + types +
                "</Types><Devices><Device Name='Robot'><Comment><![CDATA[Six-axis robot]]></Comment>" + ports +
                "</Device></Devices></ReferenceContent><InstanceContent><Instances>" + instances +
                "</Instances></InstanceContent></IntermediateContent>";
        }

        /// <summary>
        /// Start is declared In and Busy Out on the device, and the tests check how these two
        /// values map to parameter directions.
        /// </summary>
        const string Ports = "<Port Name='Start' Type='BOOL' Direction='In'/><Port Name='Busy' Type='BOOL' Direction='Out'/>";

        /// <summary>
        /// Lists the Robot AOI's parameters in list order as "Name:Direction", for example
        /// "Start:Input".
        /// </summary>
        static string[] Directions(Project project)
        {
            return project.AddOnInstructions["Robot"].Parameters.Select(p => p.Name + ":" + p.Direction).ToArray();
        }

        #region Import

        [Fact]
        public void LoadsTypesAoisAndTagsWithTheirComments()
        {
            // The Grip port names the Gripper type by its name alone. The test checks that loading
            // ties Grip's data type to that very Gripper object, using Assert.Same, rather than to
            // a same-named copy.
            Project project = Load(File("Fenlevio",
                "<Type Name='Gripper'><Comment><![CDATA[Gripper state]]></Comment>" +
                "<SubType Name='Closed' Type='BOOL'/><SubType Name='Force' Type='REAL'><Comment><![CDATA[Newton]]></Comment></SubType></Type>",
                Ports + "<Port Name='Grip' Type='Gripper' Direction='In'/>",
                "<Instance Name='Robot1' Type='Robot'><Comment><![CDATA[Cell 1]]></Comment></Instance>"));

            DataType gripper = project.DataTypes.Single();
            Assert.Equal("Gripper state", gripper.Description);
            // A member with no comment reads back with an empty description, hence the trailing
            // colon in "Closed:BOOL:".
            Assert.Equal(new[] { "Closed:BOOL:", "Force:REAL:Newton" },
                gripper.Members.Select(m => m.Name + ":" + m.DataType.Name + ":" + m.Description).ToArray());

            AddOnInstruction robot = project.AddOnInstructions.Single();
            Assert.Equal("Six-axis robot", robot.Description);
            // Start and Grip are both declared In, yet Grip, whose type is the Gripper UDT, comes
            // back InOut while the BOOL port stays Input. So the direction depends on the port's
            // type as well as on its attribute.
            Assert.Equal(new[] { "Start:Input", "Busy:Output", "Grip:InOut" }, Directions(project));
            Assert.Same(gripper, robot.Parameters["Grip"].DataType);

            Tag robot1 = project.Tags.Single();
            Assert.Equal("Cell 1", robot1.Description);
            // The instance's Type='Robot' must resolve to the loaded AOI object itself, so each
            // instance becomes a tag typed by the device's AOI.
            Assert.Same(robot, robot1.DataType);
        }

        [Fact]
        public void ReadsPortDirectionsFromTheSelvetoSideWhenSelvetoEditedTheFile()
        {
            // With the company value used here, In and Out are expected to swap, so Start becomes
            // Output. Removing the attribute altogether restores the plain mapping, the same one
            // the first test gets with another company named.
            Assert.Equal(new[] { "Start:Output", "Busy:Input" }, Directions(Load(File("Selveto", "", Ports, ""))));
            Assert.Equal(new[] { "Start:Input", "Busy:Output" },
                Directions(Load(File("Selveto", "", Ports, "").Replace(" LastEditedCompany='Selveto'", ""))));
        }

        [Fact]
        public void MakesTypeNamesThatAreNotIdentifiersSo()
        {
            // The name holds '.' and ' ', neither of which is a letter, digit or underscore, so
            // each becomes '_': "Cell.Gripper 2" turns into "Cell_Gripper_2". The instance still
            // names the raw type, yet it must point at the renamed type object.
            Project project = Load(File("Selveto", "<Type Name='Cell.Gripper 2'/>", "", "<Instance Name='G' Type='Cell.Gripper 2'/>"));

            Assert.Equal("Cell_Gripper_2", project.DataTypes.Single().Name);
            Assert.Same(project.DataTypes.Single(), project.Tags["G"].DataType);
        }

        #endregion

        #region Import validation

        [Fact]
        public void FlagsReservedAndNativeNamesDuplicatesUndefinedTypesAndLocalAliasesOrArrays()
        {
            // The local project holds an alias tag, one with Target set, and an array tag whose
            // first dimension is 10. These are the two local states for which importing a
            // same-named tag is expected to give a warning rather than an error.
            Project local = new Project();
            local.Tags.Add(new Tag("Linked") { DataType = NativeTypes.DINT, Target = "Count" });
            local.Tags.Add(new Tag("Batch") { DataType = NativeTypes.DINT, Dimensions = new[] { 10, 0, 0 } });
            Project import = new Project();
            // A user data type named like a native type, added to import.DataTypes, is expected to
            // raise its error on this DataType object.
            DataType native = new DataType("SINT");
            import.DataTypes.Add(native);
            // The mixed-case "If" is expected to count as reserved, so the reserved-word check
            // must not depend on case.
            Tag reserved = Tag("If", NativeTypes.DINT);
            Tag first = Tag("Dup", NativeTypes.DINT);
            Tag second = Tag("Dup", NativeTypes.DINT);
            // Motor is a fresh DataType that is in neither project nor among the native types, so
            // this tag's type should count as undefined.
            Tag conveyor = Tag("Conveyor", new DataType("Motor"));
            Tag linked = Tag("Linked", NativeTypes.DINT);
            Tag batch = Tag("Batch", NativeTypes.DINT);
            foreach (Tag tag in new[] { reserved, first, second, conveyor, linked, batch })
                import.Tags.Add(tag);

            // The import project is passed both as the imported project and as the selected one.
            ValidationExceptionList exceptions = Converter.GetImportExceptions(import, local, import);

            Assert.Equal(new[] { "Error: 'If' is a reserved word in RSLogix 5000.  Therefore this tag cannot be imported." }, Messages(exceptions, reserved));
            Assert.Equal(new[] { "Error: 'SINT' is a native type in RSLogix 5000 and cannot be imported." }, Messages(exceptions, native));
            // Only the second "Dup" is flagged, while the first of the repeated name stays clean.
            // Assert.Contains leaves room for other messages on the second tag besides the
            // duplicate one.
            Assert.Empty(Messages(exceptions, first));
            Assert.Contains("Error: Duplicate Tag: A tag with the name 'Dup' already exists.", Messages(exceptions, second));
            Assert.Equal(new[] { "Error: The data type 'Motor' for tag 'Conveyor' is not defined." }, Messages(exceptions, conveyor));
            // Severity is part of each string, so these checks also prove that alias and array
            // matches are warnings and not errors.
            Assert.Equal(new[] { "Warning: 'Linked' already exists and is an alias tag.  Cannot update alias tags." }, Messages(exceptions, linked));
            Assert.Equal(new[] { "Warning: 'Batch' already exists and is an array tag.  Cannot update array tags." }, Messages(exceptions, batch));
        }

        #endregion

        #region Import rows

        [Fact]
        public void MarksNewUnchangedAndChangedTagsAndAnAoiWithNoImportableParameter()
        {
            // Same matches its local copy in type and description, Changed differs only in
            // description, and New has no local counterpart. The imported Robot's only parameter
            // has the undefined type Motor.
            Project local = new Project();
            local.Tags.Add(Tag("Same", NativeTypes.DINT, "kept"));
            local.Tags.Add(Tag("Changed", NativeTypes.DINT, "old"));
            AddOnInstruction localRobot = new AddOnInstruction("Robot");
            localRobot.Parameters.Add(Param("Start", NativeTypes.BOOL, ParamDirection.Input));
            local.AddOnInstructions.Add(localRobot);
            Project import = new Project();
            foreach (Tag tag in new[] { Tag("New", NativeTypes.DINT), Tag("Same", NativeTypes.DINT, "kept"), Tag("Changed", NativeTypes.DINT, "new") })
                import.Tags.Add(tag);
            AddOnInstruction robot = new AddOnInstruction("Robot");
            robot.Parameters.Add(Param("Start", new DataType("Motor"), ParamDirection.Input));
            import.AddOnInstructions.Add(robot);

            RowDisplayInfo created = Converter.GetImportDisplay(import.Tags["New"], import, local, import, new RowDisplayInfo());
            // IsCollision is set for a tag that has no local counterpart as well as for a changed
            // one, and the unchanged tag below clears it.
            Assert.True(created.IsCollision && created.CheckState && created.IsEnabled);
            Assert.NotNull(created.NameColumn.Image);
            Assert.Equal("This tag does not exist and will be created.", created.ToolTipText);

            RowDisplayInfo same = Converter.GetImportDisplay(import.Tags["Same"], import, local, import, new RowDisplayInfo());
            // All three flags are expected to be false, so the converter must clear the CheckState
            // and IsEnabled values that the RowDisplayInfo constructor sets to true.
            Assert.False(same.IsCollision || same.CheckState || same.IsEnabled);
            Assert.Equal("There are no updates available for this tag.", same.ToolTipText);

            RowDisplayInfo changed = Converter.GetImportDisplay(import.Tags["Changed"], import, local, import, new RowDisplayInfo());
            Assert.True(changed.IsCollision && changed.CheckState && changed.IsEnabled);
            Assert.NotNull(changed.DescriptionColumn.Image);
            // The expected tooltip uses bare \n line breaks rather than Environment.NewLine, and
            // it quotes both the old and the new description.
            Assert.Equal("Current Description:\n\"old\"\nNew Description:\n\"new\"", changed.DescriptionColumn.ToolTipText);

            // Every parameter of the imported Robot has an undefined type. So the AOI row is
            // expected to be an error, unchecked and disabled, with a tooltip about its
            // parameters.
            RowDisplayInfo error = Converter.GetImportDisplay(robot, import, local, import, new RowDisplayInfo());
            Assert.True(error.IsError);
            Assert.False(error.CheckState || error.IsEnabled);
            Assert.Equal("None of the parameters for this AOI can be imported.", error.ToolTipText);
        }

        [Fact]
        public void BlocksMemberAndParameterRowsWhileTheirTypeOrAoiHasErrors()
        {
            // "Case" and "Not" are structured-text keywords, so the type and the AOI themselves
            // carry errors, while their BOOL member and BOOL parameter are valid on their own.
            Project import = new Project();
            DataType type = new DataType("Case");
            type.Members.Add(Tag("Open", NativeTypes.BOOL));
            import.DataTypes.Add(type);
            AddOnInstruction aoi = new AddOnInstruction("Not");
            aoi.Parameters.Add(Param("Start", NativeTypes.BOOL, ParamDirection.Input));
            import.AddOnInstructions.Add(aoi);

            // An empty new Project serves as the local project, so nothing collides. The member
            // row is blocked only through the errors on its parent type.
            RowDisplayInfo member = Converter.GetImportDisplay(type.Members["Open"], type, import, new Project(), import, new RowDisplayInfo());
            Assert.False(member.CheckState || member.IsEnabled);
            Assert.Equal("This Member cannot be imported until the errors with the Data Type are corrected.", member.ToolTipText);

            RowDisplayInfo param = Converter.GetImportDisplay(aoi.Parameters["Start"], aoi, import, new Project(), import, new RowDisplayInfo());
            Assert.False(param.CheckState || param.IsEnabled);
            Assert.Equal("This parameter cannot be imported until the errors with the Add-On Instruction are corrected.", param.ToolTipText);
        }

        #endregion
    }
}
