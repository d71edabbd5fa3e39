// Stand-in for the host application's GUI commands and bar keeper (torneTec.SystemDesk.Components):
// one command per name, created once and got again after that.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.SystemDesk.Components
{
    public static class StandardCommandID
    {
        public const int Paste = 3;
    }

    public interface IGuiCommand
    {
        string Text { get; }

        string ToolTip { get; }

        Image Image { get; }

        Keys Keys { get; }

        bool Enabled { get; set; }

        object Tag { get; set; }

        event EventHandler PrimaryEventHandler;

        event EventHandler EnabledChanged;

        /// <summary>
        /// Runs the command's handlers with the command as sender.
        /// </summary>
        void CallPrimaryEventHandler(EventArgs e);
    }

    public class GuiCommand : IGuiCommand
    {
        private bool enabled = true;

        public GuiCommand(string text, string toolTip, Image image, Keys keys)
        {
            this.Text = text;
            this.ToolTip = toolTip;
            this.Image = image;
            this.Keys = keys;
        }

        public event EventHandler PrimaryEventHandler;

        public event EventHandler EnabledChanged;

        public string Text { get; private set; }

        public string ToolTip { get; private set; }

        public Image Image { get; private set; }

        public Keys Keys { get; private set; }

        public object Tag { get; set; }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (this.enabled != value)
                {
                    this.enabled = value;
                    EventHandler handler = this.EnabledChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        public void CallPrimaryEventHandler(EventArgs e)
        {
            EventHandler handler = this.PrimaryEventHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public class GuiCommands
    {
        private readonly Dictionary<string, IGuiCommand> commands = new Dictionary<string, IGuiCommand>();

        /// <summary>
        /// Gives the command of that name, created with the given properties on the first call.
        /// </summary>
        public IGuiCommand CreateOrGetContextCommand(string name, string text, string toolTip, string description, int id, Image image, Keys keys)
        {
            IGuiCommand command;
            if (!this.commands.TryGetValue(name, out command))
            {
                command = new GuiCommand(text, toolTip, image, keys);
                this.commands.Add(name, command);
            }
            return command;
        }
    }

    public interface IBarKeeper
    {
        GuiCommands GuiCommands { get; }

        ContextMenuHelper ContextMenuHelper { get; }
    }

    public class BarKeeper : IBarKeeper
    {
        public BarKeeper()
        {
            this.GuiCommands = new GuiCommands();
            this.ContextMenuHelper = new ContextMenuHelper();
        }

        public GuiCommands GuiCommands { get; private set; }

        public ContextMenuHelper ContextMenuHelper { get; private set; }
    }
}
