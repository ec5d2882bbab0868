/*
 * Supplies the plug-in's identity to Grasshopper: its name, resource icon, description, fixed
 * Guid, author details and version.
 */
using System;
using System.Drawing;
using System.Reflection;
using Grasshopper.Kernel;
using pelrora.Properties;

namespace pelrora
{
  public class pelroraInfo : GH_AssemblyInfo
  {
    public override string Name => "LORVILOR_Grasshopper";

    public override Bitmap Icon => Resources.linktolusas;

    public override string Description => "Create structural models for LORVILOR with dedicated Grasshopper components " +
                                          "that allow the definition of attributes such as material, section, loads, " +
                                          "supports among others. Preview the model within Rhino in real time and link " +
                                          "it to LORVILOR with the press of a button.";

    /// <summary>
    /// A fixed Guid means the plug-in is identified the same way in every session. Changing it
    /// would make it a different assembly to Grasshopper.
    /// </summary>
    public override Guid Id => new Guid("bddcd7ab-f203-455d-9a7f-7ca8a9ab649a");

    public override string AuthorName => "Contoso Structures";

    public override string AuthorContact => "support@contoso-structures.example";

    /// <summary>
    /// The version is read from the running assembly's metadata each time it is asked for, so it
    /// always matches the build.
    /// </summary>
    public override string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
  }
}
