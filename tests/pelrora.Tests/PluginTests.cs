/*
 * Drives the plug-in's Grasshopper components, canvas controls and editor menu end to end through
 * the Host helper. Each test either loads the plug-in or builds a new document and places a
 * component, then sets inputs or simulates canvas clicks before reading outputs and messages. Menu
 * tests share the lorvilorMenu helper, which waits for the editor menu to be built. The settings
 * tests change the shared settings file on disk and set it back before they finish.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.CustomControls;
using pelrora.DataModels;
using pelrora.Goos;
using Xunit;

namespace pelrora.Tests
{
    public class PluginTests
    {
        [Fact]
        public void loadingRegistersEveryComponentOfThePlugin()
        {
            Host.load();
            var info = Instances.ComponentServer.Libraries.OfType<pelroraInfo>().Single();
            Assert.Equal("LORVILOR_Grasshopper", info.Name);
            Assert.StartsWith("Create structural models", info.Description);
            // Only concrete document objects with a parameterless constructor are checked, because
            // EmitObject can only create those; Single fails when a type has no proxy or more than
            // one.
            var types = typeof(pelroraInfo).Assembly.GetTypes().Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in types)
            {
                var proxy = Instances.ComponentServer.ObjectProxies.Single(p => p.Type == type);
                Assert.Same(type, Instances.ComponentServer.EmitObject(proxy.Guid).GetType());
            }
            var material = Instances.ComponentServer.EmitObjectProxy(new Guid("473e3c9d-c5b9-43d8-b4fa-a7637dc1f2da"));
            // Comparing one tuple checks all five proxy properties in a single assertion and shows
            // every mismatch together.
            Assert.Equal(("Isotropic material", "IsoMat", "LORVILOR", "2.Attributes", GH_Exposure.tertiary), (material.Name, material.NickName, material.Category, material.SubCategory, material.Exposure));
            Assert.Equal(new Size(24, 24), material.Icon.Size);
            Assert.Empty(Instances.ComponentServer.LoadingErrors);
        }

        [Fact]
        public void isotropicMaterialGivesItsMaterialOrItsOwnMessage()
        {
            var doc = Host.newDocument();
            var component = Host.place<IsotropicMaterialComponent>(doc);
            Host.input<Param_String>(doc, component, 0, "S355");
            Host.input<Param_Number>(doc, component, 1, 210e9);
            Host.input<Param_Number>(doc, component, 2, 0.3);
            var density = Host.input<Param_Number>(doc, component, 3, 7850.0);
            doc.NewSolution(false);
            var material = (LPIIsotropicMaterial)Host.values<LPIMaterial>(component, 0).Single();
            Assert.Equal(("S355", 210e9, 0.3, 7850.0), (material.name, material.youngsModulus, material.poissonsRatio, material.density));

            ((Param_Number)density).SetPersistentData(-1.0);
            // ExpireSolution(true) re-solves the document, so the messages and output read next
            // come from the new value.
            density.ExpireSolution(true);
            Assert.Equal(new[] { "Density must be a positive number." }, Host.messages(component));
            Assert.Empty(Host.output(component, 0));
        }
    
        [Fact]
        public void loadcaseGivesItsLoadcaseOfTheChosenControlType()
        {
            var doc = Host.newDocument();
            var component = Host.place<LoadcaseComponent>(doc);
            var name = Host.input<Param_String>(doc, component, 0, "Wind");
            Host.input<Param_Number>(doc, component, 1, 1.35);
            doc.NewSolution(false);
            var loadcase = (LoadcaseGoo)Host.output(component, 0).Single();
            Assert.Equal(("Wind", LoadcaseType.Linear, 1.35), (loadcase.Value.name, loadcase.loadcaseType, loadcase.gravityFactor));

            // No solution is started after this, so the assertion depends on the selectedIndex
            // setter itself re-solving the component.
            dropdown(component).selectedIndex = 2;
            loadcase = (LoadcaseGoo)Host.output(component, 0).Single();
            Assert.Equal(LoadcaseType.EigenvalueFrequency, loadcase.loadcaseType);

            ((Param_String)name).SetPersistentData("");
            name.ExpireSolution(true);
            Assert.Equal(new[] { "Loadcase name cannot be null or empty." }, Host.messages(component));
        }

        [Fact]
        public void dropdownClickedOnTheCanvasChangesTheSelectionAndSurvivesWriteReadAndUndo()
        {
            var doc = Host.newDocument();
            var component = Host.place<LoadcaseComponent>(doc);
            Host.input<Param_String>(doc, component, 0, "Live");
            doc.NewSolution(false);
            var canvas = Host.editor.Canvas;
            // Refreshing lays out the canvas, which sets the control bounds that the clicks below
            // aim at.
            canvas.Refresh();
            var list = dropdown(component);
            canvas.SimulateClick(centre(list.actualBounds));
            // The second refresh measures the opened list, so extendedBounds now includes the item
            // rows.
            canvas.Refresh();
            var items = list.extendedBounds;
            Assert.True(items.Height > list.actualBounds.Height);
            // The rows are taken to split the area below the header evenly. With top 100, bottom
            // 160 and three items, step is 20 and the click lands at 130, the middle of row 1.
            float top = list.actualBounds.Bottom, step = (items.Bottom - top) / list.items.Count;
            canvas.SimulateClick(new PointF(items.X + items.Width / 2, top + step * 1.5f));
            Assert.Equal(1, list.selectedIndex);
            Assert.Equal(LoadcaseType.Nonlinear, ((LoadcaseGoo)Host.output(component, 0).Single()).loadcaseType);

            // Writing to a chunk and reading it into a new instance checks that the selection is
            // stored, not only held in memory.
            var chunk = new GH_IO.Serialization.GH_Chunk("Loadcase");
            component.Write(chunk);
            var copy = (LoadcaseComponent)Instances.ComponentServer.EmitObject(component.ComponentGuid);
            // The attributes are created before Read because dropdown() reaches the control
            // through the attributes.
            copy.CreateAttributes();
            copy.Read(chunk);
            Assert.Equal(1, dropdown(copy).selectedIndex);

            // Undo returning the index to 0 shows that the canvas click recorded an undo step.
            doc.UndoServer.Undo();
            Assert.Equal(0, list.selectedIndex);
            doc.UndoServer.Redo();
            Assert.Equal(1, list.selectedIndex);
        }

        [Fact]
        public void blankRowOfAnEmptiedDropdownSelectsNothing()
        {
            var doc = Host.newDocument();
            var component = Host.place<LoadcaseComponent>(doc);
            var canvas = Host.editor.Canvas;
            canvas.Refresh();
            var list = dropdown(component);
            // With no items, the opened list is left with just the blank row between the header
            // and extendedBounds.Bottom.
            list.clearItems();
            canvas.SimulateClick(centre(list.actualBounds));
            canvas.Refresh();
            // This point is halfway between the header's bottom and the open list's bottom, inside
            // the blank row.
            var blank = new PointF(list.actualBounds.X + list.actualBounds.Width / 2, (list.actualBounds.Bottom + list.extendedBounds.Bottom) / 2);
            canvas.SimulateMouseMove(blank);
            canvas.SimulateClick(blank);
            Assert.Equal(-1, list.selectedIndex);
            // This click has no assertion, so it only checks that clicking the header of an
            // emptied list does not throw.
            canvas.SimulateClick(centre(list.actualBounds));
        }

        [Fact]
        public void checkboxClickedOnTheCanvasToggles()
        {
            var doc = Host.newDocument();
            var component = Host.place<AnalysisComponent>(doc);
            Host.input<Param_String>(doc, component, 0, "Static");
            Host.input<Param_String>(doc, component, 1, "Dead");
            doc.NewSolution(false);
            Host.editor.Canvas.Refresh();
            // The test treats the first checkbox in the layout as the base-analysis control.
            var baseAnalysis = component.attributes.layoutControl.allControls().OfType<CustomCheckboxControl>().First();
            Host.editor.Canvas.SimulateClick(centre(baseAnalysis.actualBounds));
            Assert.True(baseAnalysis.value);
            Assert.True(Host.values<GHAnalysis>(component, 0).Single().isBase);
            // The second click must turn the flag off again, so the control toggles instead of
            // only setting the flag.
            Host.editor.Canvas.SimulateClick(centre(baseAnalysis.actualBounds));
            Assert.False(Host.values<GHAnalysis>(component, 0).Single().isBase);
        }

        [Fact]
        public void lorvilorMenuTogglesThePreviewSettingAndTheLogs()
        {
            var menu = lorvilorMenu();
            var settings = (ToolStripMenuItem)menu.DropDownItems[0];
            var fleshing = (ToolStripMenuItem)settings.DropDownItems[0];
            var logs = (ToolStripMenuItem)settings.DropDownItems[2];
            Assert.Equal(("Hide model preview during fast redraws", "Enable diagnostic logs", "Manual"), (fleshing.Text, logs.Text, menu.DropDownItems[2].Text));

            bool before = PersistentSettings.Current.DynamicFleshing;
            fleshing.PerformClick();
            Assert.Equal(!before, PersistentSettings.Current.DynamicFleshing);
            string file = Path.Combine(Path.GetDirectoryName(typeof(pelroraInfo).Assembly.Location), "pelrora.Settings.xml");
            // The serialized value is lower case, so the expected text lowercases bool.ToString(),
            // which gives "True" or "False".
            Assert.Contains("<DynamicFleshing>" + (!before).ToString().ToLower() + "</DynamicFleshing>", File.ReadAllText(file));
            fleshing.PerformClick();
            Assert.Equal(before, PersistentSettings.Current.DynamicFleshing);

            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LORVILOR", "GrasshopperPlugin", "logs");
            // The log files already there are recorded first, so Except(old).Single() finds
            // exactly the one file this test creates.
            var old = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            logs.PerformClick();
            Assert.True(logs.Checked);
            // The second click turns logging off before the new file is read and deleted.
            logs.PerformClick();
            var written = Directory.GetFiles(folder).Except(old).Single();
            Assert.Contains("Created log file at", File.ReadAllText(written));
            File.Delete(written);
        }

        [Fact]
        public void lorvilorMenuIsBuiltOnTheEditorsThread()
        {
            var old = lorvilorMenu();
            // This starts as true, so the test also fails if the handler never runs.
            bool offThread = true;
            ToolStripItemEventHandler added = (s, e) => offThread = Host.editor.InvokeRequired;
            Host.editor.MainMenu.ItemAdded += added;
            // A second menu build starts here; lorvilorMenu(old) waits for a tagged menu that is
            // not the one found earlier.
            new GhWindowMenu().PriorityLoad();
            Assert.NotNull(lorvilorMenu(old));
            Host.editor.MainMenu.ItemAdded -= added;
            Assert.False(offThread);
        }

        [Fact]
        public void settingsFallBackToDefaultsWhenTheirFileIsEmpty()
        {
            Host.load();
            string file = Path.Combine(Path.GetDirectoryName(typeof(pelroraInfo).Assembly.Location), "pelrora.Settings.xml");
            bool kept = PersistentSettings.Current.DynamicFleshing;
            try
            {
                // Setting true first means that a false read afterwards can only come from the
                // defaults, not from the earlier value.
                PersistentSettings.Current.DynamicFleshing = true;
                File.WriteAllText(file, "");
                // the plug-in's next start reads the settings file anew
                typeof(PersistentSettings).TypeInitializer.Invoke(null, null);
                Assert.False(PersistentSettings.Current.DynamicFleshing);
            }
            finally
            {
                // The finally block puts back the value and saves it, which rewrites the file that
                // was emptied above.
                PersistentSettings.Current.DynamicFleshing = kept;
                PersistentSettings.save();
            }
        }

        [Fact]
        public void manualWarnsWhenItCannotBeOpened()
        {
            var menu = lorvilorMenu();
            string warning = null;
            // PerformClick blocks while the warning dialog is open. This WinForms timer ticks in
            // the dialog's message loop, records the title of any form other than the editor and
            // closes it, so the click returns.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != Host.editor).ToList())
                {
                    warning = form.Text;
                    form.Close();
                }
            };
            timer.Start();
            menu.DropDownItems[2].PerformClick();
            timer.Stop();
            Assert.Equal("LORVILOR Grasshopper manual", warning);
        }

        // GhWindowMenu builds its menu on the editor's thread once its timer sees the editor, and tags it last.
        static ToolStripMenuItem lorvilorMenu(ToolStripMenuItem old = null)
        {
            var start = DateTime.Now;
            ToolStripMenuItem menu;
            // Polls for up to ten seconds. DoEvents pumps messages so the work on the editor's
            // thread can run, and Sleep keeps the loop from spinning.
            while (((menu = Host.editor.MainMenu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == "LORVILOR" && i.Tag != null)) == null || menu == old) && DateTime.Now - start < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            // Returns null when the wait ends with no new tagged menu, including when old was null
            // and none appeared.
            return menu == old ? null : menu;
        }

        /// <summary>
        /// Returns the first dropdown in the layout, which for LoadcaseComponent is the one the
        /// tests treat as the loadcase type.
        /// </summary>
        static CustomDropdownListControl dropdown(LorvilorComponent component)
        {
            return component.attributes.layoutControl.allControls().OfType<CustomDropdownListControl>().First();
        }

        /// <summary>
        /// Returns the rectangle's midpoint; for example X 10, Y 20, width 40 and height 30 give
        /// (30, 35).
        /// </summary>
        static PointF centre(RectangleF bounds)
        {
            return new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        }
    }
}
