/*
 * Holds the plug-in settings and stores them as XML in the plug-in directory. On first use, the
 * static constructor loads Current from the file. If the file is missing, it writes the defaults.
 * save() always writes Current, so any changes must be made to that instance before saving.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using pelrora.Common;

namespace pelrora
{
  [Serializable]
  [XmlRoot("Settings")]
  public sealed class PersistentSettings
  {
    /// <summary>
    /// XmlIgnore keeps the path properties out of the saved file.
    /// </summary>
    [XmlIgnore]
    string SettingsDir { get; } = string.Empty;

    [XmlIgnore]
    private string SettingsFile { get; } = string.Empty;

    static PersistentSettings()
    {
      // Default settings!
      Current = new PersistentSettings();

      // Load plugin settings.
      string settingsFileName = getXmlFilename();
      // An unreadable file surfaces from XmlSerializer as InvalidOperationException, and in that
      // case the default instance stays in place.
      if (File.Exists(settingsFileName))
      {
        try
        {
          Current = deserialize<PersistentSettings>(new XmlSerializer(typeof(PersistentSettings)), settingsFileName);
        }
        catch (InvalidOperationException)
        {
          // An empty or corrupted file: keep the defaults.
        }
      }
      else
      {
        Current = new PersistentSettings();
        // Current is already set here, so save() writes these defaults and later sessions find the
        // file.
        save();
      }
    }

    public PersistentSettings()
    {
      // Setup directories.
      SettingsFile = getXmlFilename();
      SettingsDir = Path.GetDirectoryName(SettingsFile);
    }

    public static void save()
    {
      serialize<PersistentSettings>(getXmlFilename());
    }

    private static string getXmlFilename()
    {
      string fileName = typeof(PersistentSettings).Assembly.GetName().Name + ".Settings.xml";
      // An assembly named X gives the file name "X.Settings.xml" in the plug-in directory.
      return Path.Combine(Helpers.tryGetPluginDirectory(), fileName);
    }

    public static PersistentSettings Current { get; }

    /// <summary>
    /// A new settings object has this set to false, so the menu starts with its hide-preview option
    /// checked.
    /// </summary>
    public bool DynamicFleshing { get; set; }

    static T deserialize<T>(string settingsFile)
    {
      return deserialize<T>(new XmlSerializer(typeof(T)), settingsFile);
    }

    static T deserialize<T>(XmlSerializer serializer, string settingsFile)
    {
      if (serializer == null)
      {
        throw new ArgumentNullException(nameof(serializer));
      }

      // FileMode.Open throws if the file has disappeared after the existence check.
      using (FileStream stream = new FileStream(settingsFile, FileMode.Open))
      {
        using (XmlReader reader = XmlReader.Create(stream))
        {
          return (T)serializer.Deserialize(reader);
        }
      }
    }

    static void serialize<T>(string settingsFile)
    {
      serialize<T>(new XmlSerializer(typeof(T)), settingsFile);
    }

    static void serialize<T>(XmlSerializer serializer, string settingsFile)
    {
      if (serializer == null)
      {
        throw new ArgumentNullException(nameof(serializer));
      }
      // FileMode.Create replaces any existing file completely.
      using (FileStream stream = new FileStream(settingsFile, FileMode.Create))
      {
        using (XmlWriter writer = XmlWriter.Create(stream))
        {
          // Current is always the value written. T only chooses the serializer's type.
          serializer.Serialize(writer, Current);
        }
      }
    }
  }
}
