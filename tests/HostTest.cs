using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraTreeList.Nodes;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Logging;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Example;
using Xunit;

// The tests share the clipboard and the host's static message, log and help state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.SystemDesk.Tests
{
    /// <summary>
    /// A model of three elements, 'Engine' referring to 'Wheel' and 'Brake', shown by the
    /// example's host, with the messages and log lines that reach the host.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly Namespace Model = new Namespace("Model");
        protected readonly Element Engine;
        protected readonly Element Wheel;
        protected readonly Element Brake;
        protected readonly ExampleHost Host;
        protected readonly List<RawMessage> Displayed = new List<RawMessage>();
        protected readonly List<RawMessage> Submitted = new List<RawMessage>();
        protected readonly List<string> LogLines = new List<string>();

        protected HostTest()
        {
            MessageForwarder.Delivered += this.Deliver;
            LoggingMonitor.Logged += this.LogLines.Add;
            this.Engine = this.AddElement("Engine");
            this.Wheel = this.AddElement("Wheel");
            this.Brake = this.AddElement("Brake");
            this.Engine.References.Add(new ObjectReference(this.Wheel));
            this.Engine.References.Add(new ObjectReference(this.Brake));
            this.Host = new ExampleHost(this.Model, this.Engine);
        }

        public void Dispose()
        {
            MessageForwarder.Delivered -= this.Deliver;
            LoggingMonitor.Logged -= this.LogLines.Add;
        }

        protected Element AddElement(string name)
        {
            Element element = new Element(name, this.Model);
            this.Model.Elements.Add(element);
            return element;
        }

        protected void ExpandAll()
        {
            this.Host.Root.Expand();
            this.Host.ElementsNode.Expand();
            this.Host.ReferencesNode.Expand();
        }

        protected EntityTreeNodeBase ElementNode(object entity)
        {
            return ExampleHost.NodeOf(this.Host.ElementsNode, entity);
        }

        protected EntityTreeNodeBase ReferenceNode(object entity)
        {
            return ExampleHost.NodeOf(this.Host.ReferencesNode, entity);
        }

        /// <summary>
        /// The texts of the child nodes, in order.
        /// </summary>
        protected static string[] Texts(TreeListNode parent)
        {
            return parent.Nodes.Select(node => node.GetDisplayText(0)).ToArray();
        }

        /// <summary>
        /// Checks a message's code and that its one child gives the expected reason.
        /// </summary>
        protected static void AssertMessage(RawMessage message, int code, string reason)
        {
            Assert.Equal(101, message.MainModuleNumber);
            Assert.Equal(100, message.SubModuleNumber);
            Assert.Equal(code, message.MessageCode);
            Assert.Contains(reason, Assert.Single(message.Children).Text);
        }

        private void Deliver(RawMessage message, bool display)
        {
            (display ? this.Displayed : this.Submitted).Add(message);
        }
    }
}
