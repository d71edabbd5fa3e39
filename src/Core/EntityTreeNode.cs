using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Properties;
using torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages;
using DevExpress.XtraTreeList.Nodes;
using System;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    /// <summary>
    /// Represents a tree node that is bound to a <see cref="BaseElement"/> based entity.
    /// </summary>
    /// <typeparam name="EntityType">The type of the entity. It must not be <code>null</code> and it must be a subtype of IBaseElement.</typeparam>
    [Serializable]
    public partial class EntityTreeNode<EntityType> : EntityTreeNodeBase, IEntityTreeNode where EntityType : class, IBaseElement
    {
        /// <summary>
        /// Gui command 'Delete'.
        /// </summary>
        private IGuiCommand deleteGuiCommand;

        /// <summary>
        /// Gui command 'Cut'.
        /// </summary>
        private IGuiCommand cutGuiCommand;

        /// <summary>
        /// Gui command 'Copy'.
        /// </summary>
        private IGuiCommand copyGuiCommand;

        /// <summary>
        /// Gui command 'Rename'.
        /// </summary>
        private IGuiCommand renameGuiCommand;

        /// <summary>
        /// Gui command 'Help'.
        /// </summary>
        private IGuiCommand helpGuiCommand;

        /// <summary>
        /// Stamped by each synchronize pass of the node's collection; a node that doesn't carry the
        /// pass's value afterwards is no longer in the list and is removed.
        /// </summary>
        internal Guid updateGuid = Guid.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityTreeNode&lt;EntityType&gt;"/> class.
        /// </summary>
        /// <param name="id">The identifier of the node.</param>
        /// <param name="owner">The owner of the node.</param>
        public EntityTreeNode(int id, TreeListNodes owner)
            : base(id, owner)
        {
            // The handlers are created once per node, so the same delegate instance can be removed
            // again from a gui command in DisconnectGuiCommands. Removal with a new delegate would
            // leave the handler attached.
            renameEventHandler = new EventHandler(RenameEntityEventHandler);
            cutEventHandler = new EventHandler(CutEntityEventHandler);
            copyEventHandler = new EventHandler(CopyEntityEventHandler);
            showHelpEventHandler = new EventHandler(ShowEntityHelpEventHandler);
        }

        /// <summary>
        /// Primarily intended for inherited node with a tight tree bound control interaction.
        /// For deriving classes! Returns 'true' by default.
        /// </summary>
        protected virtual bool ShowCopyContextMenuItem
        {
            get { return true; }
        }

        /// <summary>
        /// Primarily intended for inherited node with a tight tree bound control interaction.
        /// For deriving classes! Returns 'true' by default.
        /// </summary>
        protected virtual bool ShowCutContextMenuItem
        {
            get { return true; }
        }

        /// <summary>
        /// Primarily intended for inherited node with a tight tree bound control interaction.
        /// For deriving classes! Returns 'true' by default.
        /// </summary>
        protected virtual bool ShowRenameContextMenuItem
        {
            get { return true; }
        }

        /// <summary>
        /// Primarily intended for inherited node with a tight tree bound control interaction.
        /// For deriving classes! Returns 'true' by default.
        /// </summary>
        protected virtual bool ShowDeleteContextMenuItem
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether help menu item will be displayed.
        /// </summary>
        /// <value><c>true</c> by default, the derived class may return <c>false</c> if
        /// help menu item should not be displayed.
        /// </value>
        protected virtual bool ShowHelpContextMenuItem
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the element defined in Entity can be copied or not.
        /// </summary>
        protected override bool CanCopyInternal
        {
            get
            {
                return Entity != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the element defined in Entity can be cut or not.
        /// </summary>
        protected override bool CanCutInternal
        {
            get { return (this.Entity != null); }
        }

        /// <summary>
        /// Checks whether the element defined in Entity can be renamed or not.
        /// </summary>
        /// <returns>True if renaming is allowed</returns>
        protected override bool CanRenameInternal
        {
            get
            {
                return (Entity != null);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity can be deleted.
        /// </summary>
        /// <value><see langword="true"/> if entity is not <see langword="null"/> and can be deleted.</value>
        protected override bool CanDeleteInternal
        {
            get
            {
                if (this.Entity != null) return this.Entity.CheckDelete();
                return false;
            }
        }


        /// <summary>
        /// Gets or sets the bound entity of the tree node
        /// </summary>
        public virtual EntityType Entity
        {
            get
            {
                // The entity is stored in Tag, so reading Entity gives null whenever Tag holds
                // something that is not an EntityType.
                return Tag as EntityType;
            }

            set
            {
                // First unhook the old entity ...
                if (this.Entity != null)
                {
                    // Unhooking before Tag is replaced matters: once Tag changes, this.Entity
                    // returns the new value and the old entity would keep this node alive and keep
                    // sending it events.
                    this.Entity.PropertyChanged -= PropertyChangedEventHandler;
                    // Hook up System events ...
                    this.Entity.NotifyDeleted -= EntityNotifyDeleted;
                }

                // Set the new entity ...
                Tag = value;

                // Assigning null only detaches. The icon is left as it was and no handlers are
                // attached.
                if (value != null)
                {
                    // Adjust the image of the tree element (must be done AFTER adjusting the types)
                    this.SetTreeNodeIcon(value as BaseElement);

                    // Hook necessary event handler ...
                    value.PropertyChanged += PropertyChangedEventHandler;
                    // Hook up System events ...
                    value.NotifyDeleted += EntityNotifyDeleted;

                }
            }
        }

        /// <summary>
        /// Fires when the bound entity reports its deletion. The node then removes itself from its
        /// collection, and nothing happens if it is no longer in one.
        /// </summary>
        void EntityNotifyDeleted(object sender, EventArgs e)
        {
            if (TreeNodeCollection != null)
            {
                var treeList = this.TreeList;
                // BeginUpdate and EndUpdate wrap the removal so the tree redraws once. The finally
                // block makes sure EndUpdate still runs if RemoveTreeNode throws, otherwise the
                // tree stays locked.
                if (treeList != null) treeList.BeginUpdate();
                try
                {
                    TreeNodeCollection.RemoveTreeNode(this);
                }
                finally
                {
                    if (treeList != null) treeList.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Handles changes of properties of entity element that is displayed by this node.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.PropertyChanged(sender, args);

            // This throws if PropertyName is null. Only the "ActualImage" change refreshes the
            // icon, and other names are left to the base class.
            if (args.PropertyName.Equals("ActualImage"))
            {
                UpdateActualImage();
            }
        }


        /// <summary>
        /// This event handler processes the context menu command 'ShowHelp'. It assumes
        /// that the bound entity support the HelpManager DHM interface
        /// </summary>
        /// <param name="sender">The sender of the object</param>
        /// <param name="e">Event arguments</param>
        protected virtual void ShowEntityHelpEventHandler(object sender, EventArgs e)
        {
            // With no entity bound the general help index opens. With an entity bound, nothing is
            // shown when it has no help context.
            if (this.Entity == null)
            {
                HelpManager.ShowIndexPage();
            }
            else
            {
                var helpContext = BaseElement.GetHelpContext(this.Entity as BaseElement);
                if (helpContext != null)
                {
                    helpContext.Show();
                }
            }
        }

        /// <summary>
        /// This event handler processes the delete command. <para>
        /// Since the context menu command is generated in the base class, the attached
        /// delete command of the derived class must be assigned here ...</para>
        /// </summary>
        /// <param name="deleteHandler"> </param>
        public void AttachToDeleteEventHandler(EventHandler deleteHandler)
        {
            // Replaces the handler only when a different one is given. Passing null throws because
            // Equals is called on the argument.
            if (!deleteHandler.Equals(deleteEventHandler)) deleteEventHandler = deleteHandler;
        }

        /// <summary>
        /// Detach from delete event handler.
        /// </summary>
        /// <param name="deleteHandler"></param>
        public void DetachFromDeleteEventHandler(EventHandler deleteHandler)
        {
            // Clears only when the same handler is given, so a handler that was attached later is
            // not removed by mistake.
            if (deleteHandler.Equals(deleteEventHandler)) deleteEventHandler = null;
        }

        /// <summary>
        /// This event handler processes the context menu command 'Rename'.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        protected virtual void RenameEntityEventHandler(object sender, EventArgs e)
        {
            if (this.TreeList != null)
            {
                // The tree is made editable first, because ShowEditor only opens an editor when
                // editing is allowed.
                this.TreeList.OptionsBehavior.Editable = true;
                this.TreeList.ShowEditor();
            }
        }


        /// <summary>
        /// Method that must be overriden by wrapper classes to display a message
        /// that asks the use if he wants to remove the XY Entity from the package.
        /// If the method returns 'true', the entity is deleted, otherwise the
        /// event is ignored.
        /// </summary>
        /// <returns>True of the proposed action should be carried out</returns>
        protected virtual bool BeforeDeleteMessage()
        {
            return true;
        }

        /// <summary>
        /// This event handler processes the context menu command 'Delete'. <para>
        /// Since the context menu command is generated in the base class, the attached
        /// delete command of the derived class must be assigned here ...</para>
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments of the event</param>
        protected virtual void InternalDeleteEntityEventHandler(object sender, EventArgs e)
        {
            // Without an attached delete handler the command does nothing, and the confirmation is
            // not shown either.
            if (deleteEventHandler != null)
            {
                if (this.BeforeDeleteMessage())
                {
                    deleteEventHandler(sender, e);
                }
            }
        }

        /// <summary>
        /// Creates and id for an entity
        /// </summary>
        /// <returns>Identifier for entity</returns>
        public string CreateClipboardIdentifier()
        {
            if (this.Entity != null) return EntityTreeNodeBase.CreateClipboardId<EntityType>();
            else return String.Empty;
        }


        /// <summary>
        /// See <see cref="EntityTreeNodeBase.ContextMenuClosing"/> for detailed
        /// description.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ContextMenuClosing(Object sender, System.Windows.Forms.ToolStripDropDownClosingEventArgs e)
        {
            base.ContextMenuClosing(sender, e);
        }

        /// <summary>
        /// See <see cref="EntityTreeNodeBase.OnModifyContextMenu"/> for detailed
        /// description. It generates context menu items 'Rename',
        /// 'Cut', 'Copy', 'Delete' and 'Help' with help id from chapter "ContextMenu".
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="contextMenuItems">class that associates the menu items with an actual user interface</param>
        /// <param name="contextObject">the object for which the context menu will be shown</param>
        public override void OnModifyContextMenu(object sender, IContextMenuItems contextMenuItems, object contextObject)
        {
            base.OnModifyContextMenu(sender, contextMenuItems, contextObject);

            // The base call runs even when contextMenuItems is null. Only adding the items is
            // skipped.
            if (contextMenuItems != null)
            {
                // preconnect menu gui commands.
                this.ConnectGuiCommands(contextObject);

                // add rename menu item.
                if (this.ShowRenameContextMenuItem)
                {
                    contextMenuItems.CreateOrGetStandardMenuItem
                        ("RenameMenuItem", StandardGuiCommands.Rename, renameGuiCommand);
                    // The enabled state is refreshed every time the menu opens, because CanRename
                    // can change between openings.
                    renameGuiCommand.Enabled = this.CanRename;
                }

                // add delete menu item.
                if (this.ShowDeleteContextMenuItem)
                {
                    contextMenuItems.CreateOrGetStandardMenuItem
                        ("DeleteMenuItem", StandardGuiCommands.Delete, deleteGuiCommand);
                    deleteGuiCommand.Enabled = this.CanDelete;
                }

                // add cut menu item.
                if (this.ShowCutContextMenuItem)
                {
                    contextMenuItems.CreateOrGetStandardMenuItem
                        ("CutMenuItem", StandardGuiCommands.Cut, cutGuiCommand);
                    cutGuiCommand.Enabled = this.CanCut;
                }

                // add copy menu item.
                if (this.ShowCopyContextMenuItem)
                {
                    contextMenuItems.CreateOrGetStandardMenuItem
                        ("CopyMenuItem", StandardGuiCommands.Copy, copyGuiCommand);
                    copyGuiCommand.Enabled = this.CanCopy;
                }

                // add help menu item.
                if (this.ShowHelpContextMenuItem)
                {
                    // The help command is always enabled, so its enabled state is not refreshed
                    // here.
                    contextMenuItems.CreateOrGetStandardMenuItem
                        ("HelpMenuItem", StandardGuiCommands.Help, helpGuiCommand);
                }
            }
        }

        /// <summary>
        /// See <see cref="EntityTreeNodeBase.OnGetDefaultGuiCommand"/> for detailled
        /// description. Does nothing for an EntityTreeNode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="defaultGuiCommands"></param>
        /// <param name="contextObject"></param>
        public override void OnGetDefaultGuiCommand(object sender, IDefaultGuiCommands defaultGuiCommands, object contextObject)
        {
            base.OnGetDefaultGuiCommand(sender, defaultGuiCommands, contextObject);
        }

        /// <summary>
        /// See <see cref="EntityTreeNodeBase.ConnectGuiCommands"/> for detailled
        /// description. Creates gui commands 'Rename', 'Delete',
        /// 'Cut' and 'Copy', sets their properties (icon, key shortcut, ...)
        /// and attaches them to context menu.
        /// </summary>
        /// <param name="contextObject"></param>
        public override void ConnectGuiCommands(object contextObject)
        {
            // Each command is created only once per node and reused afterwards. Its enabled state
            // is refreshed on every call, except for rename and help, which are set only when they
            // are created.
            base.ConnectGuiCommands(contextObject);

            // preconnect toolbar gui commands.
            if (this.ShowRenameContextMenuItem)
            {
                // if the rename gui command does not exist ...
                if (this.renameGuiCommand == null)
                {
                    // create rename gui command.
                    this.renameGuiCommand =
                        BarKeeper.GuiCommands.CreateOrGetContextCommand
                            ("RenameGuiCommand_" + TreeList.Name,
                            Resources.RenameString,
                            Resources.RenameToolTip,
                            Resources.RenameDescription,
                            23, null, System.Windows.Forms.Keys.F2);

                    // set the enabled state.
                    renameGuiCommand.Enabled = this.CanRename;

                    // add event handlers ...
                    if (this.renameEventHandler != null)
                        renameGuiCommand.PrimaryEventHandler += this.renameEventHandler;
                }
            }

            // preconnect toolbar gui commands.
            if (this.ShowDeleteContextMenuItem)
            {
                // if the delete gui command does not exist ...
                if (this.deleteGuiCommand == null)
                {
                    // create delete gui command ...
                    if (this is IObjectReferenceTreeNode)
                    {
                        this.deleteGuiCommand = BarKeeper.GuiCommands.CreateOrGetContextCommand
                            ("RemoveGuiCommand_" + TreeView.Name, Resources.Remove, Resources.RemoveToolTip,
                            Resources.RemoveDescription, 23, Resources._032803_16_I0, System.Windows.Forms.Keys.Delete);
                    }
                    else
                    {
                        this.deleteGuiCommand = BarKeeper.GuiCommands.CreateOrGetContextCommand
                            ("EditDeleteGuiCommand", Resources.Delete, Resources.DeleteToolTip,
                            Resources.DeleteDescription, 23, Resources._032803_16_I0,
                            System.Windows.Forms.Keys.Delete | System.Windows.Forms.Keys.Shift);
                    }

                    // add event handlers ...
                    if (this.deleteEventHandler != null)
                        deleteGuiCommand.PrimaryEventHandler += this.InternalDeleteEntityEventHandler;
                }
                // set the enabled state.
                deleteGuiCommand.Enabled = this.CanDelete;

                // assign a guiCommand tag ...
                // InOrder to ensure that this node get deleted when this object fired the delete command.
                deleteGuiCommand.Tag = this;

            }

            // preconnect toolbar gui commands.
            if (this.ShowCutContextMenuItem)
            {
                // if the cut gui command does not exist ...
                if (cutGuiCommand == null)
                {
                    // create cut gui command ...
                    cutGuiCommand = BarKeeper.GuiCommands.CreateOrGetContextCommand
                        ("EditCutGuiCommand", Resources.CutString, Resources.CutToolTip,
                        Resources.CutDescription, 23, Resources._030000_16_I1,
                        System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control);

                    // add event handlers ...
                    if (this.cutEventHandler != null)
                        cutGuiCommand.PrimaryEventHandler += this.cutEventHandler;
                }
                // set the enabled state.
                cutGuiCommand.Enabled = this.CanCut;

            }

            // preconnect toolbar gui commands.
            if (this.ShowCopyContextMenuItem)
            {
                // if the copy gui command does not exist ...
                if (copyGuiCommand == null)
                {
                    // create copy gui command ...
                    copyGuiCommand = BarKeeper.GuiCommands.CreateOrGetContextCommand
                        ("EditCopyGuiCommand", Resources.CopyString, Resources.CopyToolTip,
                        Resources.CopyDescription, 23, Resources._030001_16_I2,
                        System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control);

                    // add event handlers ...
                    if (this.copyEventHandler != null)
                        copyGuiCommand.PrimaryEventHandler += this.copyEventHandler;
                }
                // set the enabled state.
                copyGuiCommand.Enabled = this.CanCopy;
            }

            // preconnect toolbar gui commands.
            if (this.ShowHelpContextMenuItem)
            {
                // if the help gui command does not exist ...
                if (this.helpGuiCommand == null)
                {
                    // create help gui command.
                    this.helpGuiCommand =
                        BarKeeper.GuiCommands.CreateOrGetContextCommand
                            ("HelpGuiCommand" + TreeView.Name,
                            Resources.HelpString,
                            Resources.HelpToolTip,
                            Resources.HelpDescription,
                            23, Resources._030601_16_I1, System.Windows.Forms.Keys.None);

                    // set the enabled state.
                    helpGuiCommand.Enabled = true;

                    // add event handlers ...
                    if (this.showHelpEventHandler != null)
                        helpGuiCommand.PrimaryEventHandler += this.showHelpEventHandler;
                }
            }
        }

        /// <summary>
        /// See <see cref="EntityTreeNodeBase.DisconnectGuiCommands"/> for detailled
        /// description. Reomoves command 'Delete' and detaches the Delete Delegate
        /// and the tag that is associated to it ...
        /// </summary>
        /// <param name="contextObject"></param>
        public override void DisconnectGuiCommands(object contextObject)
        {
            // Only the delete command gets its Tag cleared. The other commands just drop their
            // handlers and their reference here.
            base.DisconnectGuiCommands(contextObject);

            // remove delete command if it exists
            if (deleteGuiCommand != null)
            {
                // The handler is removed whether or not a delete handler was attached. Removing a
                // delegate that was never added has no effect.
                deleteGuiCommand.PrimaryEventHandler -= this.InternalDeleteEntityEventHandler;
                deleteGuiCommand.Tag = null;
                deleteGuiCommand = null;
            }

            // remove rename command if it exists
            if (renameGuiCommand != null)
            {
                // remove event handlers ...
                if (this.renameEventHandler != null)
                    renameGuiCommand.PrimaryEventHandler -= this.renameEventHandler;

                renameGuiCommand = null;
            }

            // remove cut command if it exists
            if (cutGuiCommand != null)
            {
                // remove event handlers ...
                if (this.cutEventHandler != null)
                    cutGuiCommand.PrimaryEventHandler -= this.cutEventHandler;

                cutGuiCommand = null;
            }

            // remove copy command if it exists
            if (copyGuiCommand != null)
            {
                // remove event handlers ...
                if (this.copyEventHandler != null)
                    copyGuiCommand.PrimaryEventHandler -= this.copyEventHandler;

                copyGuiCommand = null;
            }

            // remove help command if it exists
            if (helpGuiCommand != null)
            {
                // remove event handlers ...
                if (this.showHelpEventHandler != null)
                    helpGuiCommand.PrimaryEventHandler -= this.showHelpEventHandler;

                helpGuiCommand = null;
            }

        }

        /// <summary>
        /// Gets the data object.
        /// </summary>
        /// <returns></returns>
        public override System.Windows.Forms.DataObject GetDataObject()
        {
            var result = base.GetDataObject();
            // Entity is not checked for null here, so a node without an entity throws. The format
            // name is "CF_" followed by the full type name, for example "CF_" + "Ns.Port" gives
            // "CF_Ns.Port".
            result.SetData("CF_" + this.Entity.GetType().ToString(), this.Entity);
            return result;

        }

        /// <summary>
        /// See <see cref="EntityTreeNodeBase.BeforeLabelEdit"/> for detailled
        /// description. Aborts editing if renaming is not allowed or the
        /// context menu command 'Rename' is not shown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public override void BeforeLabelEdit(object sender, EntityTreeNodeLabelEditEventArgs args)
        {
            base.BeforeLabelEdit(sender, args);
            // Editing is also cancelled when the rename menu item is hidden, even if the entity
            // allows renaming.
            if (!this.CanRename || !ShowRenameContextMenuItem) args.CancelEdit = true;
        }

        /// <summary>
        /// This method SELECTS the node and then tries to edit it.
        /// </summary>
        public void SelectAndEdit()
        {
            if (TreeList != null)
            {
                // In multi-select mode the selection is reset to this single node before it gets
                // focus.
                if (TreeList.OptionsSelection.MultiSelect)
                {
                    TreeList.Selection.Set(this);
                }
                TreeList.SetFocusedNode(this);

                if (this.CanRename)
                {
                    // allow editing ...
                    TreeList.OptionsBehavior.Editable = true;
                    // execute editing ...
                    TreeList.ShowEditor();
                }
            }
        }

        internal override void CleanupForRemove()
        {
            // Setting Entity to null runs the setter, which unhooks the entity events before the
            // base cleanup runs.
            if (Entity != null) Entity = null;
            base.CleanupForRemove();
        }
    }






    /// <summary>
    /// Represents a tree node that is bound to a <see cref="BaseElement"/> based entity.
    /// </summary>
    /// <typeparam name="NamedEntityType">The type of the entity. It must not be null.</typeparam>
    public class NamedEntityTreeNode<NamedEntityType> : EntityTreeNode<NamedEntityType> where NamedEntityType : class, IBaseElement, INamedEntity
    {
        /// <summary>
        /// Gui command 'Locate Package Group'.
        /// </summary>
        private IGuiCommand locateInPackageManagerGuiCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedEntityTreeNode&lt;NamedEntityType&gt;"/> class.
        /// </summary>
        /// <param name="id">The identifier of the node.</param>
        /// <param name="owner">The owner of the node.</param>
        public NamedEntityTreeNode(int id, TreeListNodes owner)
            : base(id, owner)
        {
        }

        /// <summary>
        /// Gets or sets the bound entity of the tree node
        /// </summary>
        public override NamedEntityType Entity
        {
            get
            {
                // call base class method
                return base.Entity;
            }

            set
            {
                // The value is compared by reference, so assigning the same entity again does not
                // re-hook its events or reset the text.
                if (Entity != value)
                {
                    // set
                    base.Entity = value;

                    // sync with entity
                    if (value != null) this.SetTreeNodeText(); // set text of tree node
                }
            }
        }


        /// <summary>
        /// Gets the data object and adds the text of the tree node to it.
        /// </summary>
        public override System.Windows.Forms.DataObject GetDataObject()
        {
            var result = base.GetDataObject();
            // Adds plain text alongside the typed format, so targets that only accept text get the
            // node's label.
            result.SetText(this.Text);
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the locate package group context menu command is active.
        /// </summary>
        private bool CanLocateInPackageManager
        {
            get
            {
                // Stays false when the menu item is hidden, when the entity is not a package
                // element, or when it has no package group.
                return (ShowLocateInPackageManagerContextMenuItem) && (Entity is IPackageElement) &&
                      (((IPackageElement)Entity).PackageGroup != null);
            }

        }

        /// <summary>
        /// Handles changes of properties of entity element that is displayed by this node.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.PropertyChanged(sender, args);

            // Only a "Name" change updates the label. A null PropertyName throws here, because the
            // base class already does the same check.
            if (args.PropertyName.Equals("Name"))
            {
                this.SetTreeNodeText();
            }
        }

        /// <summary>
        /// For detailled description: see base class <see cref="T:torneTec.SystemDesk.Core.EntityFoundation.TreeView.EntityTreeNodeBase"/>.
        /// </summary>
        /// <param name="sender">Object that provides infos.</param>
        /// <param name="args">Label edit event</param>
        public override void AfterLabelEdit(object sender, EntityTreeNodeLabelEditEventArgs args)
        {
            // change name of entity ...
            if ((Entity != null) && !args.CancelEdit && args.NewEntityName != null)
            {
                // The name is applied before the base call, so the base class sees the entity
                // already renamed.
                Entity.Name = args.NewEntityName;
            }
            base.AfterLabelEdit(sender, args);
        }

        /// <summary>
        /// Checks whether the new name is valid or not.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event arguments</param>
        public override void ValidateEditedLabel(object sender, EntityTreeNodeLabelEditEventArgs args)
        {
            if (Entity != null)
            {
                // check if set of name is legal ...
                ElementCheckResult result = Entity.CheckSetName(args.NewEntityName);
                // The result converts to a bool, where true means the name is allowed. A rejected
                // name cancels the edit and shows its reason wrapped in a
                // CheckSetNameErrorMessage.
                args.CancelEdit = !result;
                if (args.CancelEdit)
                {
                    CheckSetNameErrorMessage msg = new CheckSetNameErrorMessage();
                    msg.AddChild(result.Message);
                    MessageForwarder.SubmitDisplay(msg);
                }
            }
            base.ValidateEditedLabel(sender, args);
        }

        /// <summary>
        /// Sets the new name of the tree node.
        /// </summary>
        protected virtual void SetTreeNodeText()
        {
            // try to get the name ...
            ElementCheckResult result = Entity.CheckGetName();

            // When the name cannot be read, the problem is reported and a placeholder text is
            // shown instead of throwing.
            if (result)
            {
                // get name ...
                this.Text = Entity.Name;
            }
            else
            {
                // display message ...
                MessageForwarder.Submit(result.Message);

                // set message ...
                this.Text = torneTec.SystemDesk.Entities.EntityFoundation.Properties.Resources.UnknownNameString;
            }
        }



        /// <summary>
        /// Querry whether the context menu command 'Locate Package Group' is selected and
        /// the bound entity is defined.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Eventargs.</param>
        private void OnLocateInPackageManager(object sender, System.EventArgs e)
        {
            var command = sender as IGuiCommand;
            var packageElement = Entity as IPackageElement;
            // The handler is only attached to gui commands, so a sender of any other type is
            // ignored.
            if ((command != null) && (packageElement != null))
            {
                // check the validity of the entity ...
                if (!Entity.IsDeleted)
                {
                    if (ProjectManager != null && packageElement.PackageGroup != null)
                    {
                        ProjectManager.Projects.SelectPackageGroupReferenceInPackageView(packageElement.PackageGroup);
                    }
                }
                // detach handler ...
                else command.PrimaryEventHandler -= OnLocateInPackageManager;
            }
        }

        /// <summary>
        /// For detailled description: see base class method <see cref="EntityTreeNodeBase.OnModifyContextMenu"/>.
        /// </summary>
        /// <param name="sender">Caller of this method.</param>
        /// <param name="contextMenuItems">Object that creates the context menu items.</param>
        /// <param name="contextObject">Context object assigned by the plugin framework.</param>
        public override void OnModifyContextMenu(object sender, IContextMenuItems contextMenuItems, object contextObject)
        {
            // must be called for base class functionality ...
            base.OnModifyContextMenu(sender, contextMenuItems, contextObject);

            // add context menu command. 'Locate Element' is optional, depending on the derived node.
            if (this.locateInPackageManagerGuiCommand != null)
            {
                contextMenuItems.CreateOrGetStandardMenuItem
                    ("LocateInPackageManagerMenuItem", StandardGuiCommands.LocateInPackageManager,
                    this.locateInPackageManagerGuiCommand);
                locateInPackageManagerGuiCommand.Enabled = this.CanLocateInPackageManager;
            }
        }

        /// <summary>
        /// For detailled description: see base class method <see cref="EntityTreeNodeBase.ConnectGuiCommands" />.
        /// Creates the plugin interface to SystemDesk's Gui objects (commands, actions and their infrastructure).
        /// This method is called whenever an tree node is activated the first time or re-activated. In these cases the  necessary context objects (like the actual tree
        /// node) becomes available through the context parameter. Provides the features
        /// <seealso cref="PluginFramework.PluginComponent.ConnectGuiCommands"/> for detailed description.
        /// </summary>
        /// <param name="contextObject"></param>
        public override void ConnectGuiCommands(object contextObject)
        {
            base.ConnectGuiCommands(contextObject);

            // add 'Locate Element' command.
            if (ShowLocateInPackageManagerContextMenuItem)
            {
                this.ConnectLocateElementCommands();
            }
        }

        /// <summary>
        /// Connect Locate Element Commands
        /// </summary>
        private void ConnectLocateElementCommands()
        {
            // if the command does not exist ...
            if (this.locateInPackageManagerGuiCommand == null)
            {
                // create it ...
                this.locateInPackageManagerGuiCommand =
                    BarKeeper.GuiCommands.CreateOrGetContextCommand
                        ("LocateInPackageManagerGuiCommand_" + TreeView.Name,
                        Resources.LocatePackageMenuItem,
                        Resources.LocatePackageMenuToolTip,
                        Resources.LocatePackageMenuDescription,
                        23, null, System.Windows.Forms.Keys.None);

                // and attach event handler ...
                locateInPackageManagerGuiCommand.PrimaryEventHandler += this.OnLocateInPackageManager;
            }
        }

        /// <summary>
        /// See method <see cref="EntityTreeNodeBase.DisconnectGuiCommands"/>
        /// </summary>
        /// <param name="contextObject"></param>
        public override void DisconnectGuiCommands(object contextObject)
        {
            base.DisconnectGuiCommands(contextObject);


            // remove locate package manager command if it exists
            if (this.locateInPackageManagerGuiCommand != null)
            {
                // The reference is dropped after removal, so the next ConnectGuiCommands creates
                // or gets the command again.
                locateInPackageManagerGuiCommand.PrimaryEventHandler -= this.OnLocateInPackageManager;
                locateInPackageManagerGuiCommand = null;
            }
        }

        /// <summary>
        /// Primarily intended for inherited node with a tight tree bound control interaction.
        /// For deriving classes! Returns 'false' by default.
        /// </summary>
        protected virtual bool ShowLocateInPackageManagerContextMenuItem
        {
            get { return false; }
        }

    }



    /// <summary>
    /// Represents a node for an object reference entity
    /// </summary>
    /// <typeparam name="EntityType">The bound entity type</typeparam>
    public class ObjectReferenceTreeNode<EntityType> : NamedEntityTreeNode<EntityType>, IObjectReferenceTreeNode
        where EntityType : BaseElement, IBaseElement, INamedEntity
    {
        private IGuiCommand definitionLocateGuiCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectReferenceTreeNode&lt;EntityType&gt;"/> class.
        /// </summary>
        /// <param name="id">The identifier of the node.</param>
        /// <param name="owner">The owner of the node.</param>
        public ObjectReferenceTreeNode(int id, TreeListNodes owner)
            : base(id, owner)
        {
        }

        /// <summary>
        /// Object References can be deleted as long as they exist
        /// </summary>
        protected override bool CanDeleteInternal
        {
            get
            {
                // Deleting a reference only removes the reference, so the element's CheckDelete is
                // not consulted.
                return true;
            }
        }

        /// <summary>
        /// Querry whether an object is bound.
        /// </summary>
        protected bool CanLocateElement
        {
            get
            {
                return (Entity != null);
            }
        }

        /// <summary>
        /// Uses the method assigned to a reference image overlay method.
        /// Updates the tree nodes icon
        /// </summary>
        /// <param name="value">Bound entity of the tree node ...</param>
        protected override void SetTreeNodeIcon(BaseElement value)
        {
            if (value != null)
            {
                //Get new overlay image and key from reference image overlay method
                var image = value.ReferenceImageOverlayMethod(value.ActualImageInformation);
                //Set image, selection image and overlay image
                SetImageKey(image);
                // The same image is used for the normal and the selected state, so the icon does
                // not change when the node is selected.
                SetSelectedImageKey(image);
            }
        }

        /// <summary>
        /// Handles locate element.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Eventargs.</param>
        private void OnLocateElement(object sender, System.EventArgs e)
        {
            // The node must still belong to a tree view, otherwise locating does nothing.
            if ((TreeView != null) && (ProjectManager != null))
            {
                ProjectManager.Projects.SelectInProjectExplorer(Entity);
            }
        }

        /// <summary>
        /// For detailled description: see base class method
        /// <see cref="EntityTreeNodeBase.OnModifyContextMenu" />.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="contextMenuItems">Context menu items.</param>
        /// <param name="contextObject">Context object.</param>
        public override void OnModifyContextMenu(object sender, IContextMenuItems contextMenuItems, object contextObject)
        {
            // must be called for base class functionality ...
            base.OnModifyContextMenu(sender, contextMenuItems, contextObject);

            // add context menu command. 'Locate Element' is optional, depending on the derived node.
            if (this.definitionLocateGuiCommand != null)
            {
                contextMenuItems.CreateOrGetStandardMenuItem
                    ("LocateDefinitionContextMenuItem", StandardGuiCommands.LocateDefinition,
                    this.definitionLocateGuiCommand);
            }
        }

        /// <summary>
        /// For detailled description: see base class method <see cref="EntityTreeNodeBase.ConnectGuiCommands" />.
        /// Creates the plugin interface to SystemDesk's Gui objects (commands, actions and their infrastructure).
        /// This method is called whenever an tree node is activated the first time or re-activated. In these cases the  necessary context objects (like the actual tree
        /// node) becomes available through the context parameter. Provides the features
        /// <seealso cref="PluginFramework.PluginComponent.ConnectGuiCommands"/> for detailed description.
        /// </summary>
        /// <param name="contextObject"></param>
        public override void ConnectGuiCommands(object contextObject)
        {
            base.ConnectGuiCommands(contextObject);

            // Unlike the base class, this locate command does not depend on a Show flag and is
            // always connected.
            ConnectLocateElementCommands();
        }

        /// <summary>
        /// Connect Locate Element Commandss.
        /// </summary>
        private void ConnectLocateElementCommands()
        {
            // if the command does not exist ...
            if (this.definitionLocateGuiCommand == null)
            {
                // create it ...
                this.definitionLocateGuiCommand =
                    BarKeeper.GuiCommands.CreateOrGetContextCommand
                        ("DefinitionLocateGuiCommand",
                        Resources.LocateDefinitionMenuItem,
                        Resources.LocateDefinitionMenuToolTip,
                        Resources.LocateDefinitionMenuDescription,
                        23, null, System.Windows.Forms.Keys.None);

                // disable if no element can be located
                this.definitionLocateGuiCommand.Enabled = this.CanLocateElement;

                // and attach event handler ...
                definitionLocateGuiCommand.PrimaryEventHandler += this.OnLocateElement;
            }
        }

        /// <summary>
        /// For detailled description: see base class method <see cref="EntityTreeNodeBase.DisconnectGuiCommands"/>.
        /// </summary>
        /// <param name="contextObject">Context object.</param>
        public override void DisconnectGuiCommands(object contextObject)
        {
            base.DisconnectGuiCommands(contextObject);

            // remove definition 'Locate Element' command if it exists
            if (this.definitionLocateGuiCommand != null)
            {
                // remove event handlers ...
                definitionLocateGuiCommand.PrimaryEventHandler -= this.OnLocateElement;

                definitionLocateGuiCommand = null;
            }
        }

        /// <summary>
        /// '<c>False</c>' for <see cref="ObjectReferenceTreeNode{EntityType}"/>
        /// </summary>
        protected override bool ShowCopyContextMenuItem
        {
            get { return false; }
        }

        /// <summary>
        /// '<c>False</c>' for <see cref="ObjectReferenceTreeNode{EntityType}"/>
        /// </summary>
        protected override bool ShowCutContextMenuItem
        {
            get { return false; }
        }

        /// <summary>
        /// '<c>False</c>' for <see cref="ObjectReferenceTreeNode{EntityType}"/>
        /// </summary>
        protected override bool ShowPasteContextMenuItem
        {
            get { return false; }
        }

        /// <summary>
        /// '<c>False</c>' for <see cref="ObjectReferenceTreeNode{EntityType}"/>
        /// </summary>
        protected override bool ShowHelpContextMenuItem
        {
            get { return false; }
        }

        /// <summary>
        /// For detailled description: see base class method <see cref="EntityTreeNodeBase.AreChildTreeNodesSortable" />.
        /// Since childs are not visible, manual sorting is disabled.
        /// </summary>
        /// <param name="childEntityType">Child entity type.</param>
        /// <returns>True is sortable ...</returns>
        public override bool AreChildTreeNodesSortable(System.Type childEntityType)
        {
            // Always false, so child nodes of a reference can never be sorted manually.
            return false;
        }

        /// <summary>
        /// For detailled description: see base class method <see cref="EntityTreeNodeBase.SetChildTreeNodesSorted" />.
        /// Since childs are not visible, manual sorting is disabled.
        /// </summary>
        /// <param name="childEntityType">Child entity type.</param>
        /// <param name="value">Sortable ...</param>
        /// <returns>Always returns false</returns>
        public override bool SetChildTreeNodesSorted(Type childEntityType, bool value)
        {
            return false;
        }
    }

}
