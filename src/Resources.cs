/*
 * Builds the shared images once, when the class is first used. Two come from system icons, and
 * three are read from images embedded in this assembly.
 */
using System.IO;
using System.Drawing;
using System.Reflection;

namespace LordaRex
{
  class Resources
  {
    public static readonly Image WarningImage = SystemIcons.Warning.ToBitmap();
    public static readonly Image ErrorImage = SystemIcons.Error.ToBitmap();
    public static readonly Image CommentImage = LoadImage("Comment.png");
    public static readonly Image NewItemImage = LoadImage("New.png");
    public static readonly Image EncryptedImage = LoadImage("SecurityLock.png");

    public static Image LoadImage(string imageName)
    {
      Assembly thisAssembly = Assembly.GetExecutingAssembly();
      // The resource name is the fixed prefix plus the file name, so "New.png" is looked up as
      // LordaRex.Resources.New.png.
      Stream stream = thisAssembly.GetManifestResourceStream(string.Format("LordaRex.Resources.{0}", imageName));
      return Image.FromStream(stream);
    }
  }
}
