// Plays the Convert5000 host, which is not rebuilt: the local project, which the host would read from RSLogix 5000,
// is read from a file in the intermediate format with the plug-in's own LoadFromIntermediate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Convert5000;
using LordaRex;
using RSLogix5000Interface;
using RSLogix5000Interface.DataTypes;

/// <summary>
/// Drives a SelvetoConvert instance from the command line in one of two modes. Import reads an
/// intermediate file and a local project, then prints the import exceptions and one display row for
/// each data type, add-on instruction and tag, along with their members and parameters. For each
/// kind of item it takes the imported items first, then the local items whose names the import
/// lacks. Publish prints the exceptions and display rows for the local project's add-on
/// instructions and tags, then writes that project to an intermediate file. Both kinds of input
/// file are read through the same Load helper.
/// </summary>
static class Program
{
    /// <summary>
    /// A single shared instance, used by Main, Load, Import and Publish alike.
    /// </summary>
    static readonly SelvetoConvert converter = new SelvetoConvert();

    static int Main(string[] args)
    {
        // Exactly three arguments are required, and the first must be the mode. The file order
        // differs by mode: import takes the intermediate file first, while publish takes the local
        // file first.
        if (args.Length != 3 || (args[0] != "import" && args[0] != "publish"))
        {
            Console.Error.WriteLine("usage: SelvetoExample import <intermediate file> <local project file> | publish <local project file> <intermediate file>");
            return 2;
        }
        Console.WriteLine("Vendor: {0}; logo {1}; files {2}", converter.VendorName, converter.VendorLogo.Size, converter.ProjectFilesFilter);
        if (args[0] == "import")
            Import(args[1], Load(args[2]));
        else
            Publish(Load(args[1]), args[2]);
        return 0;
    }

    static Project Load(string fileName)
    {
        // The using block closes the file even if LoadFromIntermediate throws.
        using (FileStream stream = File.OpenRead(fileName))
            return converter.LoadFromIntermediate(stream);
    }

    static void Import(string fileName, Project local)
    {
        Project imported = Load(fileName);
        Console.WriteLine("Published by {0} of {1} on {2}", converter.GetPublishedByUser(fileName),
            converter.GetPublishedByCompany(fileName), converter.GetPublishedDate(fileName));
        Print(converter.GetImportExceptions(imported, local, imported));
        foreach (DataType type in Either(imported.DataTypes, local.DataTypes))
        {
            // Each call gets a new RowDisplayInfo, and Print reads it right after, so no row state
            // carries over from one item to the next.
            Print(type, converter.GetImportDisplay(type, imported, local, imported, new RowDisplayInfo()));
            foreach (Tag member in type.Members)
                Print(member, converter.GetImportDisplay(member, type, imported, local, imported, new RowDisplayInfo()));
        }
        foreach (AddOnInstruction aoi in Either(imported.AddOnInstructions, local.AddOnInstructions))
        {
            Print(aoi, converter.GetImportDisplay(aoi, imported, local, imported, new RowDisplayInfo()));
            foreach (Parameter param in aoi.Parameters)
                Print(param, converter.GetImportDisplay(param, aoi, imported, local, imported, new RowDisplayInfo()));
        }
        foreach (Tag tag in Either(imported.Tags, local.Tags))
            Print(tag, converter.GetImportDisplay(tag, imported, local, imported, new RowDisplayInfo()));
    }

    static void Publish(Project local, string fileName)
    {
        Print(converter.GetPublishExceptions(local, local));
        foreach (AddOnInstruction aoi in local.AddOnInstructions)
        {
            Print(aoi, converter.GetPublishDisplay(aoi, local, local, new RowDisplayInfo()));
            foreach (Parameter param in aoi.Parameters)
                Print(param, converter.GetPublishDisplay(param, aoi, local, local, new RowDisplayInfo()));
        }
        foreach (Tag tag in local.Tags)
            Print(tag, converter.GetPublishDisplay(tag, local, local, new RowDisplayInfo()));
        using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            converter.SaveToIntermediate(local, stream);
        // GetFullPath resolves a relative name against the current directory.
        Console.WriteLine("Wrote {0}", Path.GetFullPath(fileName));
    }

    // The imported items, then the local items of names that the import lacks.
    static IEnumerable<T> Either<T>(NameIndexedList<T> imported, NameIndexedList<T> local) where T : Logix5000Item
    {
        // For example, imported {A, B} and local {B, C} yield A and B from the import, then C from
        // local. The match is by Name only.
        return imported.Concat(local.Where(item => !imported.Contains(item.Name)));
    }

    static void Print(ValidationExceptionList exceptions)
    {
        // Exceptions print in list order, each as its severity followed by its message.
        foreach (ValidationException exception in exceptions)
            Console.WriteLine("{0}: {1}", exception.Severity, exception.Message);
    }

    static void Print(Logix5000Item item, RowDisplayInfo row)
    {
        // The image field shows only whether the name column has an image, not which one.
        Console.WriteLine("{0}: visible={1} enabled={2} checked={3} collision={4} error={5} warning={6} image={7} tip=\"{8}\" description tip=\"{9}\"",
            item.Name, row.IsVisible, row.IsEnabled, row.CheckState, row.IsCollision, row.IsError, row.IsWarning,
            row.NameColumn.Image != null, row.ToolTipText, row.DescriptionColumn.ToolTipText);
    }
}
