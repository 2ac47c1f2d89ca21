// Stand-in for the Revit host: RevitHost plays Revit's part for the suite's add-ins, in a console.
// It reads the .addin manifests it is given, loads each assembly and looks up the class each entry
// names (a missing assembly or class is reported as not built yet), calls OnStartup of each
// IExternalApplication with the stand-in UIControlledApplication and reports the Result, prints the
// ribbon that was built (tabs, panels, buttons and the class each names), the panes and the updaters registered, opens a model from a plain
// XML file through the stand-in's own creation calls (Level.Create, ViewPlan.Create, Wall.Create,
// Document.Create.NewFamilyInstance, ...), prints it, runs a named command's Execute with that model
// and a selection (also queued as the user's picks), and prints the result and what changed in the model, and the dialogs the command opened, each
// answered with its default button (run it under xvfb-run for those). Lengths are in feet.
//
//   mono RevitHost.exe [--model Model.xml] [--command ClassName] [--select id,id,...] Manifest.addin ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Main parses the options and then works in a fixed order. First it loads the manifests and
    /// starts the applications, then it prints what they registered, and last it builds or creates
    /// the document and, if asked, runs one command against it. The ribbon, the panes and the
    /// updaters that startup registers live in static registries that the printing steps read back,
    /// so startup has to come first.
    /// </summary>
    internal static class Program
    {
        private class AddIn { public string Type, FullClassName, AssemblyPath, AddInId; public Type Class; }

        private static int Main(string[] args)
        {
            // Revit is a WPF program, which knows the pack: URIs of the add-ins' resources.
            if (!UriParser.IsKnownScheme("pack")) UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            string model = null, command = null;
            var selection = new List<ElementId>();
            var manifests = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--model" && i + 1 < args.Length) model = args[++i];
                else if (args[i] == "--command" && i + 1 < args.Length) command = args[++i];
                else if (args[i] == "--select" && i + 1 < args.Length) selection.AddRange(args[++i].Split(',').Select(s => new ElementId(int.Parse(s))));
                else manifests.Add(args[i]);
            }
            if (manifests.Count == 0 && model == null)
            {
                Console.WriteLine("usage: RevitHost.exe [--model Model.xml] [--command ClassName] [--select id,id,...] Manifest.addin ...");
                return 2;
            }

            List<AddIn> addIns = manifests.SelectMany(ReadManifest).ToList();
            var application = new UIControlledApplication();
            // Revit calls OnShutdown on each application when it closes, but this host never does.
            foreach (AddIn addIn in addIns.Where(a => a.Type == "Application" && a.Class != null))
            {
                application.ActiveAddInId = new AddInId(Guid.TryParse(addIn.AddInId, out Guid id) ? id : Guid.Empty);
                Console.WriteLine("OnStartup " + addIn.FullClassName + ": " + Call(() => ((IExternalApplication)Activator.CreateInstance(addIn.Class, true)).OnStartup(application)));
            }
            PrintRibbon(application);
            PrintDockablePanes();
            Console.WriteLine("Updaters:");
            foreach (UpdaterInfo updater in UpdaterRegistry.GetRegisteredUpdaterInfos())
                Console.WriteLine("  \"" + updater.UpdaterName + "\": " + updater.AdditionalInformation);
            if (UpdaterRegistry.GetRegisteredUpdaterInfos().Count == 0) Console.WriteLine("  none");

            Document document = model != null ? OpenModel(model) : new Document();
            Console.WriteLine("Model \"" + document.Title + "\":");
            foreach (Element element in document.Elements)
                Console.WriteLine("  " + Describe(element));
            return command == null ? 0 : RunCommand(addIns, command, document, selection);
        }

        /// <summary>
        /// Revit finds manifests itself in its add-in folders; here only the paths given on the
        /// command line are read, and each Assembly path is combined with the manifest's folder.
        /// </summary>
        private static IEnumerable<AddIn> ReadManifest(string path)
        {
            Console.WriteLine("Manifest " + path + ":" + (File.Exists(path) ? "" : " not found (its part is not built yet)"));
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            var result = new List<AddIn>();
            if (!File.Exists(path)) return result;
            foreach (XElement entry in XDocument.Load(path).Root.Elements("AddIn"))
            {
                var addIn = new AddIn { Type = (string)entry.Attribute("Type"), FullClassName = (string)entry.Element("FullClassName"), AddInId = (string)entry.Element("AddInId"), AssemblyPath = Path.Combine(folder, (string)entry.Element("Assembly")) };
                string state;
                if (!File.Exists(addIn.AssemblyPath))
                    state = "not built yet (no " + Path.GetFileName(addIn.AssemblyPath) + " beside the manifest)";
                else
                {
                    try
                    {
                        addIn.Class = Assembly.LoadFrom(addIn.AssemblyPath).GetType(addIn.FullClassName);
                        Type expected = addIn.Type == "Application" ? typeof(IExternalApplication) : typeof(IExternalCommand);
                        state = addIn.Class == null ? "not built yet (not in " + Path.GetFileName(addIn.AssemblyPath) + ")"
                            : expected.IsAssignableFrom(addIn.Class) ? "loaded" : "is no " + expected.Name;
                        if (state != "loaded") addIn.Class = null;
                    }
                    catch (Exception e) { state = "cannot be loaded: " + Reason(e); }
                }
                Console.WriteLine("  " + addIn.Type + " " + addIn.FullClassName + ": " + state);
                result.Add(addIn);
            }
            return result;
        }

        private static void PrintRibbon(UIControlledApplication application)
        {
            Console.WriteLine("Ribbon:");
            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
            {
                Console.WriteLine("  Tab \"" + tab.Title + "\"");
                foreach (RibbonPanel panel in application.GetRibbonPanels(tab.Id))
                {
                    Console.WriteLine("    Panel \"" + panel.Name + "\"");
                    foreach (RibbonItem item in panel.GetItems())
                    {
                        Console.WriteLine("      " + Button(item));
                        if (item is PulldownButton pulldown)
                            foreach (PushButton button in pulldown.GetItems())
                                Console.WriteLine("        " + Button(button));
                    }
                }
            }
        }

        /// <summary>Each registered dockable pane, and what its provider puts in it when Revit builds its window.</summary>
        private static void PrintDockablePanes()
        {
            Console.WriteLine("Dockable panes:");
            foreach (DockablePane pane in DockablePane.Registered)
            {
                string setup;
                try { setup = SetUp(pane); }
                catch (Exception e) { setup = "content cannot be made here (a WPF view does not run under Mono): " + Reason(e); }
                Console.WriteLine("  " + pane.Id.Guid.ToString().ToUpperInvariant() + " \"" + pane.GetTitle() + "\" (" + pane.Provider.GetType().FullName + "): " + setup);
            }
        }

        private static string SetUp(DockablePane pane)
        {
            var data = new DockablePaneProviderData();
            pane.Provider.SetupDockablePane(data);
            return data.InitialState.DockPosition + ", content " + data.FrameworkElement?.GetType().FullName;
        }

        private static string Button(RibbonItem item) =>
            item.GetType().Name + " \"" + item.ItemText + "\"" + (item is PushButton push ? " -> " + push.ClassName + " (" + Path.GetFileName(push.AssemblyName) + ")" : "");

        private static string Call(Func<Result> call)
        {
            try { return call().ToString(); }
            catch (Exception e) { return "Failed, " + Reason(e); }
        }

        /// <summary>The chain of an exception, outermost first, through reflection and type initializer wrappers.</summary>
        private static string Reason(Exception e)
        {
            var parts = new List<string>();
            for (; e != null; e = e.InnerException)
                if (!(e is TargetInvocationException))
                    parts.Add(e.GetType().Name + ": " + e.Message);
            return string.Join(" <- ", parts);
        }

        private static Document OpenModel(string path)
        {
            XElement root = XDocument.Load(path).Root;
            var document = new Document((string)root.Attribute("Title") ?? Path.GetFileNameWithoutExtension(path)) { PathName = Path.GetFullPath(path) };
            var byName = new Dictionary<string, Element>();
            var marked = new Dictionary<string, Element>();
            using (var transaction = new Transaction(document, "Open model"))
            {
                transaction.Start();
                foreach (XElement x in root.Elements())
                {
                    string name = (string)x.Attribute("Name");
                    Element element = Create(document, x, byName, marked);
                    if (name != null) element.Name = name;
                    if (x.Name == "FamilyType") byName["FamilyType:" + ((FamilySymbol)element).FamilyName + ":" + name] = element;
                    else if (name != null) byName[x.Name + ":" + name] = element;
                    string mark = (string)x.Attribute("Mark");
                    if (mark != null)
                    {
                        element.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, mark));
                        marked[mark] = element;
                    }
                    foreach (XElement p in x.Elements("Parameter"))
                    {
                        var type = (StorageType)Enum.Parse(typeof(StorageType), (string)p.Attribute("Type") ?? "String");
                        string value = (string)p.Attribute("Value");
                        string builtIn = (string)p.Attribute("BuiltIn");
                        element.AddParameter(builtIn != null ? new Parameter((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), builtIn), (string)p.Attribute("Name"), type, type == StorageType.Integer ? int.Parse(value) : (object)value)
                            : new Parameter((string)p.Attribute("Name"), type,
                            type == StorageType.Double ? double.Parse(value, CultureInfo.InvariantCulture) : type == StorageType.Integer ? int.Parse(value) : type == StorageType.ElementId ? new ElementId(int.Parse(value)) : (object)value));
                    }
                }
                transaction.Commit();
            }
            return document;
        }

        private static Element Create(Document document, XElement x, Dictionary<string, Element> byName, Dictionary<string, Element> marked)
        {
            Func<string, XYZ> point = a => { double[] v = ((string)x.Attribute(a)).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray(); return new XYZ(v[0], v[1], v[2]); };
            Func<string, double> number = a => double.Parse((string)x.Attribute(a) ?? "0", CultureInfo.InvariantCulture);
            Func<string, string, Element> find = (kind, a) => byName.TryGetValue(kind + ":" + (string)x.Attribute(a), out Element e) ? e
                : throw new InvalidDataException(x.Name + ": no " + kind + " \"" + (string)x.Attribute(a) + "\"");
            switch (x.Name.LocalName)
            {
                case "Level":
                    return Level.Create(document, number("Elevation"));
                case "ViewPlan":
                    return ViewPlan.Create(document, ViewType(document, ViewFamily.FloorPlan).Id, find("Level", "Level").Id);
                case "View3D":
                    return View3D.CreateIsometric(document, ViewType(document, ViewFamily.ThreeDimensional).Id);
                case "DimensionType":
                    return new DimensionType(document);
                case "WallType":
                    return new WallType(document) { Width = number("Width") };
                case "Wall":
                    return Wall.Create(document, Line.CreateBound(point("Start"), point("End")), find("WallType", "Type").Id, find("Level", "Level").Id,
                        number("Height"), number("Offset"), false, (string)x.Attribute("Structural") == "true");
                case "FamilyType":
                    var category = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), "OST_" + (string)x.Attribute("Category"));
                    string familyName = (string)x.Attribute("Family");
                    var family = document.Elements.OfType<Family>().FirstOrDefault(f => f.Name == familyName) ?? new Family(document, familyName, category);
                    return new FamilySymbol(family, (string)x.Attribute("Name"));
                case "FamilyInstance":
                    var symbol = (FamilySymbol)find("FamilyType", "Type");
                    symbol.Activate();
                    var level = (Level)find("Level", "Level");
                    var structuralType = (StructuralType)Enum.Parse(typeof(StructuralType), (string)x.Attribute("Structural") ?? "NonStructural");
                    if (x.Attribute("Start") != null)
                        return document.Create.NewFamilyInstance(Line.CreateBound(point("Start"), point("End")), symbol, level, structuralType);
                    string host = (string)x.Attribute("Host");
                    return host == null ? document.Create.NewFamilyInstance(point("Point"), symbol, level, structuralType)
                        : document.Create.NewFamilyInstance(point("Point"), symbol, marked[host], level, structuralType);
                default:
                    throw new InvalidDataException("Unknown model element <" + x.Name + ">");
            }
        }

        /// <summary>The view type of the family, made the first time (a new project has one of each).</summary>
        private static ViewFamilyType ViewType(Document document, ViewFamily family) =>
            document.Elements.OfType<ViewFamilyType>().FirstOrDefault(t => t.ViewFamily == family) ?? new ViewFamilyType(document, family) { Name = family.ToString() };

        private static string Describe(Element e)
        {
            Document document = e.Document;
            var text = new StringBuilder(e.Id + " " + e.GetType().Name + " \"" + e.Name + "\"");
            if (e.Category != null) text.Append(" [" + e.Category.Name + "]");
            if (e is Level level) text.Append(" elevation " + Format(level.Elevation));
            if (e is View view) text.Append(" " + view.ViewType);
            if (e is FamilySymbol symbol) text.Append(" family \"" + symbol.FamilyName + "\"");
            if (e.GetTypeId() != ElementId.InvalidElementId) text.Append(" type \"" + document.GetElement(e.GetTypeId())?.Name + "\"");
            if (e.LevelId != ElementId.InvalidElementId) text.Append(" level \"" + document.GetElement(e.LevelId)?.Name + "\"");
            if (e.Location is LocationPoint at) text.Append(" at " + Format(at.Point));
            if (e.Location is LocationCurve along) text.Append(" from " + Format(along.Curve.GetEndPoint(0)) + " to " + Format(along.Curve.GetEndPoint(1)));
            if (e is FamilyInstance instance && instance.Host != null) text.Append(" in " + instance.Host.Id);
            foreach (Parameter p in e.Parameters)
                text.Append(" " + p.Definition.Name + "=" + (p.StorageType == StorageType.Double ? Format(p.AsDouble()) : p.AsValueString()));
            return text.ToString();
        }

        /// <summary>Plays the user at a dialog the command opens (needs a display, e.g. xvfb-run): prints its caption and
        /// text (a message box's text is read from Mono's form) and presses its default button.</summary>
        private static void AnswerDialog(object sender, EventArgs e)
        {
            foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Visible).ToList())
            {
                string text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string
                    ?? string.Join(" ", form.Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Text).Where(t => t.Length > 0));
                Console.WriteLine("  Dialog \"" + form.Text + "\": " + text);
                if (form.AcceptButton != null) form.AcceptButton.PerformClick();
                else form.Close();
            }
        }

        private static string Format(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
        private static string Format(XYZ p) => "(" + Format(p.X) + ", " + Format(p.Y) + ", " + Format(p.Z) + ")";

        private static int RunCommand(List<AddIn> addIns, string command, Document document, List<ElementId> selection)
        {
            // Revit runs a command from its exact manifest entry; here a bare class name also
            // matches, and the first Command entry whose full name ends with it wins.
            AddIn addIn = addIns.FirstOrDefault(a => a.Type == "Command" && (a.FullClassName == command || a.FullClassName.EndsWith("." + command)));
            if (addIn?.Class == null)
            {
                Console.WriteLine("Command " + command + ": " + (addIn == null ? "no manifest names it" : "not built yet"));
                return 1;
            }
            // In Revit the active view is the one the user has open; here it is the first View in
            // the model, or null when the model has none.
            var uiDocument = new UIDocument(document) { ActiveView = document.Elements.OfType<View>().FirstOrDefault() };
            uiDocument.Selection.SetElementIds(selection);
            // The selected elements are also what the user picks when the command asks for a pick.
            foreach (ElementId id in selection.Where(i => document.GetElement(i) != null)) uiDocument.Selection.Picks.Enqueue(new Reference(document.GetElement(id)));
            var data = new ExternalCommandData(new UIApplication { ActiveUIDocument = uiDocument });
            Dictionary<ElementId, string> before = document.Elements.ToDictionary(e => e.Id, Describe);
            string message = string.Empty;
            var elements = new ElementSet();
            Console.WriteLine("Execute " + addIn.FullClassName + " with selection [" + string.Join(", ", selection) + "]:");
            bool dialogs = Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.GetEnvironmentVariable("DISPLAY") != null;
            if (dialogs) System.Windows.Forms.Application.Idle += AnswerDialog;
            // The command class's Transaction attribute is never read, so a command without one
            // still runs here, although Revit requires that attribute.
            string result = Call(() => ((IExternalCommand)Activator.CreateInstance(addIn.Class, true)).Execute(data, ref message, elements));
            if (dialogs) System.Windows.Forms.Application.Idle -= AnswerDialog;
            Console.WriteLine("  Result: " + result + (!string.IsNullOrEmpty(message) ? ", message: " + message : ""));
            foreach (Element e in elements)
                Console.WriteLine("  Named element: " + e.Id);
            Dictionary<ElementId, string> after = document.Elements.ToDictionary(e => e.Id, Describe);
            Console.WriteLine("Changes in the model:");
            foreach (var e in after.Where(e => !before.ContainsKey(e.Key))) Console.WriteLine("  added   " + e.Value);
            foreach (var e in before.Where(e => !after.ContainsKey(e.Key))) Console.WriteLine("  deleted " + e.Value);
            foreach (var e in after.Where(e => before.TryGetValue(e.Key, out string old) && old != e.Value)) Console.WriteLine("  changed " + before[e.Key] + Environment.NewLine + "       to " + e.Value);
            if (after.Count == before.Count && after.All(e => before.TryGetValue(e.Key, out string old) && old == e.Value)) Console.WriteLine("  none");
            return result == "Succeeded" ? 0 : 1;
        }
    }
}
