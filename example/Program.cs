/*
 * Runs a console walk-through of the entity tree nodes. It builds a namespace with three elements,
 * where 'Engine' refers to 'Wheel' and 'Brake', and hands the model and 'Engine' to ExampleHost.
 * It then drives the host's tree as a user would: expanding, adding, renaming, moving, copying,
 * deleting, opening menus and double clicking. All steps share one host and one model, so each
 * step sees what the earlier ones left behind, and the tree is printed after most of them.
 */
using System;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Logging;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Example
{
    /// <summary>
    /// Shows the tree nodes at work: a model's tree is built, then changed step by step, and the
    /// tree is printed after each step.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Delivered messages and log lines go to the console, so whatever the steps below
            // report shows up between the printed trees.
            MessageForwarder.Delivered += (message, display) => Console.WriteLine("message:\n" + message);
            LoggingMonitor.Logged += line => Console.WriteLine("log: " + line);

            Namespace model = new Namespace("Model");
            Element engine = new Element("Engine", model);
            Element wheel = new Element("Wheel", model);
            Element brake = new Element("Brake", model);
            model.Elements.Add(engine);
            model.Elements.Add(wheel);
            model.Elements.Add(brake);
            engine.References.Add(new ObjectReference(wheel));
            engine.References.Add(new ObjectReference(brake));

            ExampleHost host = new ExampleHost(model, engine);
            Print(host, "built");

            host.Root.Expand();
            host.ElementsNode.Expand();
            host.ReferencesNode.Expand();
            Print(host, "expanded");

            // This lookup comes after the expansion above because the element collection is set to
            // LazyLoading; NodeOf gives null for an entity that has no node under the parent.
            EntityTreeNodeBase wheelNode = ExampleHost.NodeOf(host.ElementsNode, wheel);
            Console.WriteLine("path of 'Wheel': " + wheelNode.Path + ", bounds: " + wheelNode.Bounds);

            host.Elements.AddEventHandler(host, EventArgs.Empty);
            Print(host, "added an element, its editor is open: " + host.TreeList.EditingNode.GetDisplayText(0));
            Console.WriteLine("adding another 'NewElement':");
            // CreateEntity names every new element 'NewElement', so this second one has a name the
            // list already holds, and EntityList.CheckAdd refuses such a name.
            host.Elements.AddEventHandler(host, EventArgs.Empty);

            host.RunMenuItem(wheelNode, "RenameMenuItem");
            // NamedEntity.CheckSetName refuses the empty string because it differs from the
            // current name 'Wheel' and is blank; EditLabel's answer is printed.
            Console.WriteLine("rename 'Wheel' to '': " + host.EditLabel(wheelNode, string.Empty));
            Console.WriteLine("rename 'Wheel' to 'Tyre': " + host.EditLabel(wheelNode, "Tyre"));
            Print(host, "renamed");

            wheelNode.MoveUp();
            Print(host, "moved 'Tyre' up");

            host.RunMenuItem(wheelNode, "CopyMenuItem");
            Console.WriteLine("in the clipboard: " + EntityTreeNodeBase.GetDataFromClipboard<INamedEntity>().Name);

            host.RunMenuItem(ExampleHost.NodeOf(host.ElementsNode, brake), "DeleteMenuItem");
            Print(host, "deleted 'Brake' from the model");

            // This node sits under ReferencesNode, whose source collection is Engine's reference
            // list, not the model's elements.
            host.RunMenuItem(ExampleHost.NodeOf(host.ReferencesNode, wheel), "DeleteMenuItem");
            Print(host, "removed the reference to 'Tyre'");

            EntityTreeNodeBase engineNode = ExampleHost.NodeOf(host.ElementsNode, engine);
            ContextMenuItems items = host.OpenContextMenu(engineNode);
            Console.WriteLine("context menu of 'Engine':");
            foreach (ToolStripItem item in items.Menu.Items)
            {
                Console.WriteLine("  " + item.Text + (item.Enabled ? string.Empty : " (disabled)"));
            }
            host.CloseContextMenu(engineNode, items);

            host.RunMenuItem(engineNode, "LocateInPackageManagerMenuItem");
            // The cast holds because every Element here was given the model, a Namespace, as its
            // package group.
            Console.WriteLine("package view selected: " + ((Namespace)host.ProjectManager.Projects.SelectedPackageGroup).Name);
            host.RunMenuItem(ExampleHost.NodeOf(host.ReferencesNode, brake), "LocateDefinitionContextMenuItem");
            Console.WriteLine("project explorer selected: " + ((Element)host.ProjectManager.Projects.SelectedInProjectExplorer).Name);
            host.RunMenuItem(engineNode, "HelpMenuItem");
            Console.WriteLine("help page shown: " + HelpManager.ShownPage);

            host.DoubleClick(engineNode);
            Console.WriteLine("double click on 'Engine' opened the editor on: " + host.TreeList.EditingNode.GetDisplayText(0));
        }

        /// <summary>
        /// Writes a header naming the step, then the host's tree in the format of
        /// ExampleHost.Print.
        /// </summary>
        private static void Print(ExampleHost host, string step)
        {
            Console.WriteLine("== " + step);
            Console.Write(host.Print());
        }
    }
}
