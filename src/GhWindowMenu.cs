/*
 * Adds the plug-in's own menu to the Grasshopper editor's menu bar once the editor exists. At
 * load, a one-second timer polls until the document editor has a window handle. The work then
 * moves to the editor's UI thread, where any earlier copy of the menu (found by its Guid tag) is
 * removed and a new one is built. The menu holds a preview toggle that writes the persistent
 * settings, a logging toggle that starts or stops the logger, and an item that opens the manual
 * through the shell. The items are kept in static fields so their click handlers can read and flip
 * the check state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Plugin;
using pelrora.Logging;
using Rhino;
using Rhino.DocObjects;
using Timer = System.Timers.Timer;

namespace pelrora
{
  /// <summary>
  /// This class is used to integrate a dedicated LORVILOR menu into the Grasshopper main menu bar.
  /// </summary>
  public class GhWindowMenu : GH_AssemblyPriority
  {
    public const string MANUAL_URL = "https://docs.contoso-structures.example/grasshopper/plugin_manual.pdf";

    /// <summary>
    /// Marks the inserted top-level menu through its Tag, so a later run of the tick handler can
    /// find and replace it rather than add a second menu.
    /// </summary>
    readonly Guid LORVILOR_MENU_GUID = new Guid("5d8e63c3-df51-4194-8b09-026e602ebc14");
    Timer m_timer;

    static System.Windows.Forms.ToolStripMenuItem m_sectionRenderMenu;

    static System.Windows.Forms.ToolStripMenuItem m_loggingMenu;

    static System.Windows.Forms.ToolStripMenuItem m_manualMenu;

    public override GH_LoadingInstruction PriorityLoad()
    {
      // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
      // checks InvokeRequired before touching any control. The timer keeps firing every second
      // until the editor is ready.
      m_timer = new Timer(1000.0);
      m_timer.Elapsed += onTimerTick;
      m_timer.Start();

      return GH_LoadingInstruction.Proceed;
    }

    /// <summary>
    /// Event handler for the the tick event on the timer used to insert the LORVILOR menu.
    /// </summary>
    /// <param name="sender"> </param>
    /// <param name="e"> </param>
    void onTimerTick(Object sender, System.Timers.ElapsedEventArgs e)
    {
      // BeginInvoke needs a created window handle, so both checks must pass before anything else
      // happens. Until they do, each tick returns at once and polling goes on.
      if (Instances.DocumentEditor != null && Instances.DocumentEditor.IsHandleCreated)
      {
        // Stopping before marshalling ends the polling. When the re-entered call arrives through
        // BeginInvoke, it runs Stop again, which does no harm.
        m_timer.Stop();
        if (Instances.DocumentEditor.InvokeRequired)
        {
          // Windows Forms controls belong to the editor's UI thread: build the menu there.
          Instances.DocumentEditor.BeginInvoke(new System.Timers.ElapsedEventHandler(onTimerTick), sender, e);
          return;
        }

        foreach (Object ob in Instances.DocumentEditor.Controls)
        {
          if (ob is GH_MenuStrip)
          {
            GH_MenuStrip strip = ob as GH_MenuStrip;

            // Remove any previously inserted menu
            System.Windows.Forms.ToolStripMenuItem old = null;
            foreach (System.Windows.Forms.ToolStripMenuItem item1 in strip.Items)
            {
              if (item1.Tag != null && item1.Tag.Equals(LORVILOR_MENU_GUID))
              {
                old = item1;
                break;
              }
            }
            if (old != null)
            {
              strip.Items.Remove(old);
            }

            // The new menu is added to the strip first and filled afterwards. Items added to its
            // dropdown later still appear.
            System.Windows.Forms.ToolStripMenuItem lorvilorMenu = new System.Windows.Forms.ToolStripMenuItem("LORVILOR");
            strip.Items.Add(lorvilorMenu);

            // Settings 
            System.Windows.Forms.ToolStripMenuItem settingsMenu = new System.Windows.Forms.ToolStripMenuItem("Settings");
            
            m_sectionRenderMenu = new System.Windows.Forms.ToolStripMenuItem("Hide model preview during fast redraws");
            m_sectionRenderMenu.ToolTipText = "Hides the section fleshing while the viewport is panning/rotating to save computational cost.";
            // The check mark means the opposite of DynamicFleshing. Checked means the preview is
            // hidden, so it shows DynamicFleshing as false.
            m_sectionRenderMenu.Checked = !PersistentSettings.Current.DynamicFleshing;
            m_sectionRenderMenu.Click += sectionRenderMenuItemClicked;
            settingsMenu.DropDownItems.Add(m_sectionRenderMenu);

            // Separator
            settingsMenu.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());

            // Logging
            m_loggingMenu = new System.Windows.Forms.ToolStripMenuItem("Enable diagnostic logs");
            m_loggingMenu.ToolTipText = "Enables diagnostic logs for this session.";
            // Logging is not persisted, so it starts off in every session, whatever was chosen
            // before.
            m_loggingMenu.Checked = false; // default to false
            // Click only flips Checked. That raises CheckStateChanged, and loggingMenuChanged does
            // the actual start or stop.
            m_loggingMenu.CheckStateChanged += loggingMenuChanged;
            m_loggingMenu.Click += loggingMenuClicked;
            settingsMenu.DropDownItems.Add(m_loggingMenu);

            lorvilorMenu.DropDownItems.Add(settingsMenu);

            // Separator
            lorvilorMenu.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());

            // Manual
            m_manualMenu = new System.Windows.Forms.ToolStripMenuItem("Manual");
            m_manualMenu.Click += manualClicked;
            lorvilorMenu.DropDownItems.Add(m_manualMenu);

            // Setting the Tag last means only a fully assembled menu is ever matched and removed
            // on a later run.
            lorvilorMenu.Tag = LORVILOR_MENU_GUID;
            // Only the first GH_MenuStrip among the editor's controls gets the menu.
            break;
          }
        }
      }
    }
    void loggingMenuClicked(object sender, EventArgs e)
    {
      // Changing Checked here raises CheckStateChanged, which calls loggingMenuChanged.
      m_loggingMenu.Checked = !m_loggingMenu.Checked;
    }

    void loggingMenuChanged(object sender, EventArgs e)
    {
      if (m_loggingMenu.Checked)
      {
        Logging.GhLogger.startLogging();
        // This ensures logging is stopped when Rhino shuts down while it is still on.
        Rhino.RhinoApp.Closing += closeLogs;
      }
      else
      {
        Logging.GhLogger.stopLogging();
      }
    }

    void closeLogs(object sender, EventArgs e)
    {
      Logging.GhLogger.stopLogging();
    }

    /// <summary>
    /// Event handler for the click event on the manual menu item.
    /// </summary>
    /// <param name="sender"> </param>
    /// <param name="e"> </param>
    void manualClicked(Object sender, EventArgs e)
    {
      // With UseShellExecute set to true, the operating system opens the address with its default
      // handler. FileName is a document address, not an executable.
      ProcessStartInfo procInfo = new ProcessStartInfo
      {
        FileName = MANUAL_URL,
        UseShellExecute = true
      };
      // Any failure to launch, of whatever exception type, ends in a warning box owned by the
      // editor window.
      try
      {
        Process.Start(procInfo);
      }
      catch
      {
        System.Windows.Forms.MessageBox.Show(Instances.DocumentEditor, "Failed to open online manual. Please ensure there is access to the internet.", "LORVILOR Grasshopper manual", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
      }
    }

    /// <summary>
    /// Event handler for the click event on the section render menu item.
    /// </summary>
    /// <param name="sender"> </param>
    /// <param name="e"> </param>
    void sectionRenderMenuItemClicked(Object sender, EventArgs e)
    {
      // The check flips first. The setting then stores its inverse and is written to disk at once,
      // so the choice survives restarts.
      m_sectionRenderMenu.Checked = !m_sectionRenderMenu.Checked;
      PersistentSettings.Current.DynamicFleshing = !m_sectionRenderMenu.Checked;
      PersistentSettings.save();
    }
  }
}
