using System.IO;
using System.Linq;
using System.Xml;
using Convert5000;
using RSLogix5000Interface.DataTypes;

namespace LordaRex.Tests
{
    /// <summary>
    /// Projects built in code and intermediate files in a temporary folder, handed to the plug-in as the host does.
    /// </summary>
    static class Plant
    {
        /// <summary>
        /// One converter instance serves every test in both classes.
        /// </summary>
        public static readonly SelvetoConvert Converter = new SelvetoConvert();

        /// <summary>
        /// The description defaults to empty, the same as an item's own default. A tag built
        /// without one therefore matches one whose description was never set.
        /// </summary>
        public static Tag Tag(string name, DataType type, string description = "")
        {
            return new Tag(name) { DataType = type, Description = description };
        }

        public static Parameter Param(string name, DataType type, ParamDirection direction)
        {
            return new Parameter(name) { DataType = type, Direction = direction };
        }

        /// <summary>
        /// A UDT Gripper with a hidden member, an AOI Robot with a system-defined parameter, an AOI-backed tag and
        /// a DINT tag; the native DINT stands among the data types, as RSLogix 5000 lists it.
        /// </summary>
        public static Project Project()
        {
            Project project = new Project();
            DataType gripper = new DataType("Gripper") { Description = "Gripper state" };
            gripper.Members.Add(Tag("Closed", NativeTypes.BOOL));
            gripper.Members.Add(Tag("Force", NativeTypes.REAL, "Newton"));
            // The hidden member is expected to be left out of the published file.
            gripper.Members.Add(new Tag("Secret") { DataType = NativeTypes.DINT, Hidden = true });
            project.DataTypes.Add(gripper);
            // This is the shared NativeTypes.DINT object. Publishing is expected to skip it as a
            // Type.
            project.DataTypes.Add(NativeTypes.DINT);

            AddOnInstruction robot = new AddOnInstruction("Robot") { Description = "Six-axis robot" };
            // EnableIn is a reserved parameter name. It is expected neither among the ports nor
            // checked in the publish rows.
            robot.Parameters.Add(Param("EnableIn", NativeTypes.BOOL, ParamDirection.Input));
            robot.Parameters.Add(Param("Start", NativeTypes.BOOL, ParamDirection.Input));
            robot.Parameters.Add(Param("Busy", NativeTypes.BOOL, ParamDirection.Output));
            robot.Parameters.Add(Param("Grip", gripper, ParamDirection.InOut));
            project.AddOnInstructions.Add(robot);

            project.Tags.Add(Tag("Robot1", robot, "Cell 1"));
            // A DINT tag is not backed by an AOI. Publish validation warns about it and hides its
            // row.
            project.Tags.Add(Tag("Count", NativeTypes.DINT));
            return project;
        }

        /// <summary>
        /// Each call makes a new temporary file holding the text. With no argument the file is
        /// empty.
        /// </summary>
        public static string File(string text = "")
        {
            string fileName = Path.GetTempFileName();
            System.IO.File.WriteAllText(fileName, text);
            return fileName;
        }

        public static XmlDocument Publish(Project project, string fileName)
        {
            // OpenOrCreate keeps the earlier bytes and length, and ReadWrite lets the converter
            // read them. The merge test expects the earlier file's content to survive into the
            // output.
            using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                Converter.SaveToIntermediate(project, stream);
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            return document;
        }

        public static Project Load(string xml)
        {
            using (FileStream stream = System.IO.File.OpenRead(File(xml)))
                return Converter.LoadFromIntermediate(stream);
        }

        /// <summary>
        /// "Name:attribute" of each child node of that name.
        /// </summary>
        public static string[] Children(XmlNode node, string name, string attribute)
        {
            // GetAttribute gives an empty string for a missing attribute, so an element without it
            // reads "Name:".
            return node.SelectNodes(name).Cast<XmlElement>()
                .Select(e => e.GetAttribute("Name") + ":" + e.GetAttribute(attribute)).ToArray();
        }

        public static string[] Messages(ValidationExceptionList exceptions, object item)
        {
            // Gives "Severity: Message" for each exception raised against that item, to be
            // compared as exact text.
            return exceptions.Filter(item).Select(e => e.Severity + ": " + e.Message).ToArray();
        }
    }
}
