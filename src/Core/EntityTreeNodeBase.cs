using System;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Logging;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.Projects.Clipboard;
using torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;


namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
  /// <summary>
  /// Supports entity specific behaviour in the standard command callbacks and
  /// supports the generic entity tree node requiements, e.g. for drag and drop callbacks
  /// </summary>
  [Serializable]
  public class EntityTreeNodeBase : TreeListNode, IEntityTreeNode, IDragableTreeNode, ISortableTreeNode
  {
    #region static members

    private static ImageList treeNodeIcons = null;

    #endregion

    #region data members

    private PropertyChangedEventHandler propertyChangedEventHandler = null;
    private IGuiCommand pasteGuiCommand = null;

    private IProjectManager projectManager = null;
    private IDialogManager dialogManager = null;
    private IBarKeeper barKeeper = null;

    // reference to the TreeNodeCollection that does contain this treeNode!
    // set from within the TreeNodeCollection, reference is needed for handling all actions
    // that originate within this treeNode and have not to be handled in the TreeNodeCollection that
    // was the creator of this treeNode then
    ITreeNodeCollection treeNodeCollection = null;

    /// <summary>
    /// Indicates that any one of all child nodes was changed. Use it to check up to date information
    /// for TreeNodeCollections by its IsDirty method.
    /// </summary>
    private bool childWasChanged = false;

    protected System.EventHandler pasteEventHandler = null;
    protected System.EventHandler deleteEventHandler = null;
    protected System.EventHandler renameEventHandler = null;
    protected System.EventHandler cutEventHandler = null;
    protected System.EventHandler copyEventHandler = null;
    protected System.EventHandler showHelpEventHandler = null;

    #endregion

    #region construction

    /// <summary>
    /// Defines the standard constructor for an entity tree node that has to be filled
    /// with data on demand
    /// </summary>
    /// <param name="id">The unique id of the tree node generated and maintained by the DevExpress.XtraTreeList</param>
    /// <param name="owner">The owner of the tree node (The TreeNodes base collection)</param>
    public EntityTreeNodeBase(int id, TreeListNodes owner) : base(id, owner)
    {
      Initialize();
    }

    private void Initialize()
    {
      this.propertyChangedEventHandler = new PropertyChangedEventHandler(this.PropertyChanged);
    }

    #endregion


    #region basic attributes

    /// <summary>
    /// Gets/Sets the display text for the tree node
    /// </summary>
    public string Text
    {
      get
      {
        return this.GetDisplayText(0);
      }
      set
      {
        if ( TreeList != null )
        {
          // synchronize the tree node text with the underlying entity
          this.SetValue(0, value);
          // We need a redraw at this point
          // Note : This is not exactly what the user expects, but it's the compromise, that's why we let explictly the parent column resize its width
          if ( this.TreeList.Columns.Count > 0 )
          {
            // BestFit is skipped for nodes under a collapsed parent, since their text is not
            // visible.
            if ( this.ParentNode == null || this.ParentNode.Expanded )
            {
              TreeList.Columns[0].BestFit();
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the parent entity tree node or null
    /// </summary>
    public EntityTreeNodeBase Parent
    {
      get
      {
        return this.ParentNode as EntityTreeNodeBase;
      }
    }

    /// <summary>
    /// Gets the parent tree view of the tree node.
    /// </summary>
    public TreeList TreeView
    {
      get { return this.TreeList; }
    }

    /// <summary>
    /// Gets a value indicating, whether the tree node is expanding/expanded or not.
    /// </summary>
    public bool IsExpanded
    {
      get
      {
        return this.Expanded;
      }
      set
      {
        this.Expanded = value;
      }
    }

    /// <summary>
    /// Returns a string representing the path to the tree node. Every tree node is seperated using the '\' character.
    /// </summary>
    public string Path
    {
      get
      {
        var sb = new StringBuilder(this.GetDisplayText(0));
        // Builds the path root first, e.g. "Project\Folder\Node" for a node two levels deep.
        for (TreeListNode node = this.ParentNode; node != null; node = node.ParentNode)
        {
          sb.Insert(0, '\\').Insert(0, node.GetDisplayText(0));
        }
        return sb.ToString();
      }
    }

    public Rectangle Bounds
    {
      get
      {
        // RowsInfo has an entry only for rows that are currently laid out; others give empty
        // bounds.
        if ( this.TreeList.ViewInfo.RowsInfo[this] != null )
        {
          Rectangle nodeBounds = this.TreeList.ViewInfo.RowsInfo[this].Bounds;
          Size textSize = TextRenderer.MeasureText(this.Text, this.TreeList.ViewInfo.RowsInfo[this].Appearance.Font);
          // Width runs from the row's left edge to the end of the text, so it includes indent and
          // icon, e.g. data left 40 plus text width 60 gives 100.
          int width = this.TreeList.ViewInfo.RowsInfo[this].DataBounds.Left + textSize.Width;
          Rectangle nodeTextBounds = new Rectangle(nodeBounds.Left, nodeBounds.Top, width, nodeBounds.Height);

          return nodeTextBounds;
        }
        else
        {
          return Rectangle.Empty;
        }
      }
    }

    public Point Location
    {
      get
      {
        if ( this.TreeList.ViewInfo.RowsInfo[this] != null )
        {
          int x = this.TreeList.ViewInfo.RowsInfo[this].DataBounds.Left;
          Rectangle nodeBounds = this.TreeList.ViewInfo.RowsInfo[this].Bounds;
          return new Point(x, nodeBounds.Y);
        }
        else
        {
          return Point.Empty;
        }
      }
    }

    public void Collapse()
    {
      this.Expanded = false;
    }

    public void Expand()
    {
      this.Expanded = true;
    }

    public bool Contains(EntityTreeNodeBase node)
    {
      // True when the given node lies under this node; a null node gives false.
      return node != null && node.HasAsParent(this);
    }

    internal bool AllParentEntityTreeNodesAreExpanded
    {
      get
      {
        bool allExpanded = this.Expanded;
        // A collapsed node ends the check at once; otherwise each parent node must be expanded, up
        // to the root.
        if ( allExpanded && this.ParentNode != null )
        {
          EntityTreeNodeBase parentEntityTreeNode = this.ParentNode as EntityTreeNodeBase;
          if ( parentEntityTreeNode != null )
          {
            allExpanded = parentEntityTreeNode.AllParentEntityTreeNodesAreExpanded;
          }
          else
          {
            // This can't be, but if it is, finish here
            return true;
          }
        }
        return allExpanded;
      }
    }

#endregion

    #region static members

    public static string DraggedEntityCF
    {
      get
      {
        return Properties.Resources.DraggedEntityCF;
      }
    }

    #endregion

    #region access component services from the host to avoid a memory leak

    protected virtual bool ShowPasteContextMenuItem
    {
      get
      {
        return true;
      }
    }
    /// <summary>
    /// Gets the project manager instance.
    /// </summary>
    protected IProjectManager ProjectManager
    {
      get
      {
        if ( this.projectManager == null )
        {
          // Fetched lazily and cached for the life of the node; a null result is fetched again on
          // the next access.
          this.projectManager = this.GetComponentService(typeof(IProjectManager)) as IProjectManager;
        }
        return this.projectManager;
      }
    }
    /// <summary>
    /// Gets the registered dialog manager instance.
    /// </summary>
    protected IDialogManager DialogManager
    {
      get
      {
        if ( this.dialogManager == null )
        {
          this.dialogManager = this.GetComponentService(typeof(IDialogManager)) as IDialogManager;
        }
        return this.dialogManager;
      }
    }
    /// <summary>
    /// Gets the registered/shared bar keeper instance.
    /// </summary>
    protected IBarKeeper BarKeeper
    {
      get
      {
        if ( this.barKeeper == null )
        {
          this.barKeeper = this.GetComponentService(typeof(IBarKeeper)) as IBarKeeper;
        }
        return this.barKeeper;
      }
    }

    #endregion

    #region event mechanism
    /// <summary>
    /// Gets the <see cref="SystemDesk.Entities.EntityFoundation.Core.EntityTreeNode.PropertyChangedEventHandler">event handler.</see> for PropertyChanged events bubbling up the tree.
    /// </summary>
    protected PropertyChangedEventHandler PropertyChangedEventHandler { get { return this.propertyChangedEventHandler; } }

    // not a real event handler because of the double signature in some classes, it's so a 'link'
    public void AttachToPasteEventHandler(System.EventHandler pasteHandler)
    {
      // Holds at most one paste handler; attaching a different one replaces the previous one. The
      // caller must pass a non-null handler.
      if (! pasteHandler.Equals(this.pasteEventHandler)) this.pasteEventHandler = pasteHandler;
    }

    // not a real event handler because of the double signature in some classes, it's so a 'link'
    public void DetachFromPasteEventHandler(System.EventHandler pasteHandler)
    {
      if (pasteHandler.Equals(this.pasteEventHandler)) this.pasteEventHandler = null;
    }

    #endregion

    #region virtuals

    /// <summary>
    /// Refresh of the context menu items is up to the tree nodes while opening the menu
    /// </summary>
    protected virtual void ContextMenuOpening(Object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    /// <summary>
    /// Notification that the context menu is closed
    /// </summary>
    protected virtual void ContextMenuClosing(Object sender, System.Windows.Forms.ToolStripDropDownClosingEventArgs e)
    {
    }

    /// <summary>
    /// Raised when a property on the underlying entity has changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void PropertyChanged(object sender, PropertyChangedEventArgs args)
    {
    }

    #endregion

    /// <summary>
    /// Synchronizes the treeview control with a certain service type of the controller that
    /// was used e.g. while creating a new tree node and adding it to the treeview control.
    /// </summary>
    /// <param name="serviceType">The requested type of service object.</param>
    /// <returns>An interface reference to a desired service object.</returns>
    protected object GetComponentService(Type serviceType)
    {
      // The TreeList Tag must hold an IServiceProvider; services are fetched from the host through
      // it and not held statically.
      return (this.TreeView.Tag as IServiceProvider).GetService(serviceType);
    }

    // default command processing for the tree node is available here using a method, which fits to the DevExpress coding style
    protected virtual void TreeNodeDoubleClick(object sender, EventArgs args)
    {
      IGuiCommand guiCommand = null;
      TreeNodeMouseClickEventArgs nodeMouseClickEventArgs = args as TreeNodeMouseClickEventArgs;
      if ( nodeMouseClickEventArgs != null )
      {
        // Without mouse arguments the default command is looked up at the origin point.
        guiCommand = this.BarKeeper.ContextMenuHelper.GetDefaultGuiCommand(this.TreeView, nodeMouseClickEventArgs.Location, this.ContextObject);
      }
      else
      {
        guiCommand = this.BarKeeper.ContextMenuHelper.GetDefaultGuiCommand(this.TreeView, new Point(0, 0), this.ContextObject);
      }

      if ( guiCommand != null )
      {
        guiCommand.CallPrimaryEventHandler(EventArgs.Empty);
      }
    }

    #region ISynchronizableTreeNode Members

    public bool ChildWasChanged
    {
      get
      {
        return this.childWasChanged;
      }
      set
      {
        // A change is only passed on when the value actually changes, which stops repeated
        // notifications up the tree.
        if ( value != this.childWasChanged )
        {
          this.childWasChanged = value;

          // A node owned by a collection reports to that collection only and does not bubble
          // further up.
          if ( this.TreeNodeCollection != null )
          {
            this.TreeNodeCollection.ChildListWasChanged = value;
            return;
          }

          EntityTreeNodeBase parentTreeNode = this.ParentNode as EntityTreeNodeBase;
          // Bubbling to a parent node stops at a collapsed parent.
          if ( parentTreeNode != null && parentTreeNode.Expanded )
          {
            parentTreeNode.ChildWasChanged = value;
          }
        }
      }
    }

    internal virtual void UpdateAllChildNodes()
    {
      SynchronizeChildren(false);
    }

    protected virtual void SynchronizeChildren(bool expanding)
    {
    }

    public virtual int FirstPositionOfTreeNodeType(Type treeNodeType)
    {
      return 0;
    }

    public virtual bool BlockEditing 
    {
      get 
      {
        return false;
      }
    }

    #endregion

    #region IEntityTreeNode Members
    public void DoubleClick(object sender, EventArgs args)
    {
      this.TreeNodeDoubleClick(sender, args);
    }

    public void ToggleClick(object sender, EventArgs args)
    {
      // Only an expand loads children; a collapse does nothing. Deleted elements are not expanded.
      if ( this.IsExpanded == false )
      {
        IBaseElement element = this.Tag as IBaseElement;
        if( element != null && element.IsDeleted )
        {
          return;
        }

        string entityIdentification = "(no entity)";
        if (element is NamedEntity)
        {
          entityIdentification = "(" + element.GetType() + ", " + element.Id + ", " + ((NamedEntity)element).Name + ")";
        }
        else if( element != null)
        {
          entityIdentification = "(" + element.GetType() + ", " + element.Id + ", " + this.Text + ")";
        }
        else if( this.Tag != null)
        {
          entityIdentification = "(" + this.Tag.GetType().Name + ", " + Guid.Empty + ", " + this.Text + ")";
        }

        // The expansion time is logged under a text that identifies the entity; the text must not
        // be empty, even without an element.
        using ( ILoggingMonitor monitor = LoggingMonitor.GetInstance<PerformanceLoggingMonitor>("TreeNode aufklappen " + entityIdentification) )
        {
          Cursor.Current = Cursors.WaitCursor;
          Cursor.Show();

          TreeList parent = this.TreeView;
          try
          {
            // BeginUpdate and EndUpdate must stay paired, so EndUpdate and the cursor reset sit in
            // finally and also run when synchronizing throws.
            if ( parent != null )
            {
              parent.BeginUpdate();
            }

            this.SynchronizeChildren(true);
          }
          finally
          {
            if ( parent != null )
            {
              parent.EndUpdate();
            }
            Cursor.Current = Cursors.Default;
          }
        }
      }
    }

    public virtual void BeforeLabelEdit(object sender, EntityTreeNodeLabelEditEventArgs args)
    {
    }
    public virtual void AfterLabelEdit(object sender, EntityTreeNodeLabelEditEventArgs args)
    {
    }
    public virtual void ValidateEditedLabel(object sender, EntityTreeNodeLabelEditEventArgs args)
    {
    }

    public void ContextMenuStripClosing(object sender, System.Windows.Forms.ToolStripDropDownClosingEventArgs e)
    {
      this.ContextMenuClosing(sender, e);
    }
    public void ContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      this.ContextMenuOpening(sender, e);
    }

    public virtual object ContextObject 
    {
      get 
      {
        return this.Tag;
      }
    }

    public virtual void OnModifyContextMenu(object sender, IContextMenuItems contextMenuItems, object contextObject)
    {	  
			if (contextMenuItems != null)
			{
        ConnectGuiCommands(contextObject);
        if (this.ShowPasteContextMenuItem)
        {
          contextMenuItems.CreateOrGetStandardMenuItem("PasteMenuItem", StandardMenuID.Paste, this.pasteGuiCommand);
          // ConnectGuiCommands has just created the command when ShowPasteContextMenuItem is true,
          // so it is not null here.
          this.pasteGuiCommand.Enabled = CanPaste;
        }
			}
    }

    public virtual void OnGetDefaultGuiCommand(object sender, IDefaultGuiCommands defaultGuiCommands, object contextObject)
    {
    }

    public virtual void ConnectGuiCommands(object contextObject)
    {
      if (this.ShowPasteContextMenuItem)
      {
        if( this.pasteGuiCommand == null)
        {
          this.pasteGuiCommand = this.BarKeeper.GuiCommands.CreateOrGetContextCommand
                                 (
                                     "EditPasteGuiCommand", 
                                     Properties.Resources.PasteString, 
                                     Properties.Resources.PasteToolTip, 
                                     Properties.Resources.PasteDescription, 
                                     StandardCommandID.Paste, 
                                     Properties.Resources._030002_16_I2, 
                                     Keys.Control | Keys.V
                                 );
          // The handler is wired only when the command is first created; a handler attached later
          // is not added until DisconnectGuiCommands clears the command and it is created again.
          if (this.pasteEventHandler != null)
          {
            this.pasteGuiCommand.PrimaryEventHandler += this.pasteEventHandler;
          }
        }
        this.pasteGuiCommand.Enabled = this.CanPaste;
      }
    }

    public virtual void DisconnectGuiCommands(object contextObject)
    {
      if( this.pasteGuiCommand != null)
      {
        if (this.pasteEventHandler != null)
        {
          // Unhook the handler before dropping the command, so the shared command from the bar
          // keeper no longer calls into this node.
          this.pasteGuiCommand.PrimaryEventHandler -= this.pasteEventHandler;
        }
        this.pasteGuiCommand = null;
      }
    }

    public void MoveUp()
    {
      // call the parent tree node to change the indices
      EntityTreeNodeBase parentTreeNode = this.Parent;
      if (parentTreeNode != null)
      {
        parentTreeNode.MoveUp(this);
      }
    }

    public void MoveDown()
    {
      // call the parent tree node to change the indices
      EntityTreeNodeBase parentTreeNode = this.Parent;
      if (parentTreeNode != null)
      {
        parentTreeNode.MoveDown(this);
      }
    }

    public virtual void MoveUp(EntityTreeNodeBase treeNodeToMove)
    { 
    }

    public virtual void MoveDown(EntityTreeNodeBase treeNodeToMove)
    {
    }

    public virtual bool AreChildTreeNodesSortable(Type childEntityType)
    {
      return true;
    }

    public virtual bool AreChildTreeNodesSorted(Type childEntityType)
    {
      return false;
    }

    public virtual bool SetChildTreeNodesSorted(Type childEntityType, bool value)
    {
      if (value)
      {
        // Sorting can only be turned on, and only for entities that sort their own children;
        // turning it off always returns false.
        IChildSortableEntity sortable = this.Tag as IChildSortableEntity;
        if(sortable != null)
        {
          sortable.SortChilds();
          return true;
        }
      }
      return false;
    }

    public virtual DataObject GetDataObject()
    {
      DataObject dataObject = new DataObject();
      // Only a BaseElement Tag is put into the drag data; for any other Tag an empty DataObject is
      // returned.
      if (this.Tag is BaseElement)
      {
        dataObject.SetData(DraggedEntityCF, this.Tag);
      }
      return dataObject;
    }

    /// <summary>
    /// Returns the parent tree node with tag data of a given type or null
    /// </summary>
    public EntityTreeNodeBase GetParentTreeNode(Type entityType)
    {
      EntityTreeNodeBase parentTreeNode = this.Parent;
      if (parentTreeNode != null)
      {
        if (parentTreeNode.Tag != null)
        {
          // Tag is matched with IsInstanceOfType, so derived types also match. Ancestors are
          // searched upwards and the nearest match wins.
          if (entityType.IsInstanceOfType(parentTreeNode.Tag))
          {
            return parentTreeNode;
          }

          // continue to the tree root
          return parentTreeNode.GetParentTreeNode(entityType);
        }

        // continue to the tree root
        return parentTreeNode.GetParentTreeNode(entityType);
      }
      return null;
    }

    public virtual DragDropEffects GetDragAction() 
    {
      // Link and Scroll are always offered; Copy and Move are added only when copy or cut is
      // allowed.
      DragDropEffects dragAction = DragDropEffects.Link | DragDropEffects.Scroll;

      if (CanCopy)
      {
          dragAction |= DragDropEffects.Copy;
      }
      if (CanCut)
      {
          dragAction |= DragDropEffects.Move;
      }

      return dragAction;
    }

    public virtual void DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // The base node refuses every drop; derived nodes override these methods to accept one.
      e.Effect = DragDropEffects.None;
    }

    public virtual void DragLeave(object sender, System.EventArgs e)
    {
    }

    public virtual void DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      e.Effect = DragDropEffects.None;
    }

    public virtual void DragOver(object sender, System.Windows.Forms.DragEventArgs e) 
    {
      e.Effect = DragDropEffects.None;
    }

    #endregion

    #region static member functions needed by derived tree node classes

    public static ImageList TreeNodeIcons
    {
      get
      {
        if (treeNodeIcons == null)
        {
          // A single image list is shared by all tree nodes and created on first use with 32-bit
          // colour.
          treeNodeIcons = new ImageList();
          treeNodeIcons.ColorDepth = ColorDepth.Depth32Bit;
        }
        return treeNodeIcons;
      }
    }


    /// <summary>
    /// Helper to add an image to the general image list of tree nodes
    /// Returns -1 if not
    /// </summary>
    public static int AddToImageList(string iconKey, System.Drawing.Image icon)
    {
      if( (string.IsNullOrEmpty(iconKey)==false) && (icon != null) )
      {
        // Each key is added only once, so the first image given for a key stays in place, even if
        // a later call passes a different image.
        if( TreeNodeIcons.Images.ContainsKey(iconKey) == false)
        {
          TreeNodeIcons.Images.Add(iconKey, icon);
        }
        return TreeNodeIcons.Images.IndexOfKey(iconKey);
      }
      // -1 for a missing key or image; callers then clear the node icon.
      return -1;
    }

    public static void SubmitDisplayAddErrorMessage(RawMessage message)
    {
      RawMessage rootMessage = null;
      // With a message, the message is shown as the cause; without one, the internal-error variant
      // is used.
      if( message != null )
      {
        rootMessage = new AddErrorMessage();
      }
      else
      {
        rootMessage = new AddErrorWithInternalErrorMessage();
      }
      rootMessage.AddChild(message);
      MessageForwarder.SubmitDisplay(rootMessage);
    }

    public static void SubmitDisplayDeleteErrorMessage(RawMessage message)
    {
      RawMessage rootMessage = null;
      if (message != null)
      {
        rootMessage = new DeleteErrorMessage();
      }
      else
      {
        rootMessage = new DeleteErrorWithInternalErrorMessage();
      }
      rootMessage.AddChild(message);
      MessageForwarder.SubmitDisplay(rootMessage);
    }

    public static ElementCheckResult CheckAndSetCopyName(Namespace owner, INamedEntity entity)
    {
      ElementCheckResult result = entity.CheckGetName();
      // A new copy name is created for the owner namespace and then set; the check results of
      // reading and setting the name are combined.
      string currentName = Namespace.CreateNewDefaultNameCopy(owner, entity.Name);
      result &= entity.TrySetName(currentName);
      return result;
    }
    public static ElementCheckResult CheckAndSetCIdentifierCopyName(Namespace owner, INamedEntity entity)
    {
      ElementCheckResult result = entity.CheckGetName();
      string currentName = Namespace.CreateNewDefaultNameCopyCIdentifier(owner, entity.Name);
      result &= entity.TrySetName(currentName);
      return result;
    }

    #endregion

    #region IEntityTreeNode_Select_Cut_Copy_Rename_Move_Delete Members

    public ITreeNodeCollection TreeNodeCollection
    {
      get
      {
        return this.treeNodeCollection;
      }
      set
      {
        if (this.treeNodeCollection != value)
        {
          this.treeNodeCollection = value;
        }
      }
    }

    /// <summary>
    /// Returns a value indicating whether the tree node, related to this respectively the child nodes, can be sorted via MoveUp and MoveDown methods
    /// </summary>
    public bool AreChildsSortable 
    {
      get
      {
        return this.AreChildTreeNodesSortable(null);
      }
    }

    /// <summary>
    /// Returns a value that indicates whether the child nodes are sorted via AreChildTreeNodesSortable and SetChildTreeNodesSorted method
    /// </summary>
    public bool AreChildsSorted 
    {
      get
      {
        return this.AreChildTreeNodesSorted(null);
      }
    }

    /// <summary>
    /// Sorts the child nodes via a generic SortChilds interface if the child entities implements that part, otherwise returns false
    /// </summary>
    /// <param name="value">Indicates whether to switch tree node sortings on (If true) or off (If false)</param>
    /// <returns>Returns true if the related child entities implements the IChildSortableEntity interface. Otherwise returns false.</returns>
    public bool SetChildsSorted(bool value)
    {
      return this.SetChildTreeNodesSorted(null, value);
    }

    /// <summary>
    /// Gets a value indicating whether the tree node may have a copy method
    /// </summary>
    public bool CanCopy
    {
      get
      {
        // All Can* checks require three things: the derived node opts in through the Internal
        // property, a handler is attached, and a Tag exists. The base class opts out of
        // everything.
        bool canCopy = this.CanCopyInternal && this.copyEventHandler != null && this.Tag != null;
        return canCopy;
      }
    }
    protected virtual bool CanCopyInternal
    {
      get
      {
        // to keep the implementation very base, the oeverride is left to the tree node
        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the tree node may have a cut method
    /// </summary>
    public bool CanCut
    {
      get
      {
        bool canCut = this.CanCutInternal && this.cutEventHandler != null && this.Tag != null;
        if (canCut)
        {
          BaseElement baseElement = Tag as BaseElement;
          if (baseElement != null)
          {
            // Cut removes the element from its place, so it uses the same delete check plus the
            // lock check as CanDelete.
            canCut = !baseElement.IsLocked && baseElement.CheckDelete();
          }
        }
        return canCut;
      }
    }
    protected virtual bool CanCutInternal
    {
      get
      {
        // to keep the implementation very base, the oeverride is left to the tree node
        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the tree node, its scalar or collection children may have a paste method
    /// </summary>
    public bool CanPaste
    {
      get
      {
        bool canPaste = this.CanPasteInternal && this.pasteEventHandler != null && this.Tag != null;
        if (canPaste)
        {
          BaseElement baseElement = Tag as BaseElement;
          if (baseElement != null)
          {
            // Paste writes into the target element, so it must be unlocked and its synchronized
            // properties writable.
            canPaste = !baseElement.IsLocked && baseElement.CheckIsSynchronizedPropertyWritable();
          }
        }
        return canPaste;
      }
    }
    protected virtual bool CanPasteInternal
    {
      get
      {
        // to keep the implementation very base, the oeverride is left to the tree node
        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the tree node may have a rename method
    /// </summary>
    public bool CanRename
    {
      get
      {
        bool canRename = this.CanRenameInternal && this.renameEventHandler != null && this.Tag != null;
        if (canRename)
        {
          NamedEntity namedEntity = Tag as NamedEntity;
          if (namedEntity != null)
          {
            // Renaming is probed by checking whether the current name could be set again.
            canRename = !namedEntity.IsLocked && namedEntity.CheckSetName(namedEntity.Name);
          }
        }
        return canRename;
      }
    }
    protected virtual bool CanRenameInternal
    {
      get
      {
        // to keep the implementation very base, the oeverride is left to the tree node
        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the tree node may have a delete method
    /// </summary>
    public bool CanDelete
    {
      get
      {
        bool canDelete = (this.CanDeleteInternal && this.deleteEventHandler != null && this.Tag != null);
        if (canDelete)
        {
          BaseElement baseElement = Tag as BaseElement;
          if (baseElement != null)
          {
            canDelete = !baseElement.IsLocked && baseElement.CheckDelete();
          }
        }
        return canDelete;
      }
    }
    protected virtual bool CanDeleteInternal
    {
      get
      {
        // to keep the implementation very base, the oeverride is left to the tree node
        return false;
      }
    }

    // inside the command
    public void InvokeDeleteEventHandler(object sender, System.EventArgs e)
    {
      if (this.deleteEventHandler != null)
      {
        this.deleteEventHandler(sender, e);
      }
    }

    /// <summary>
    /// Synchronizes the tree node and its child tree nodes as required.
    /// 
    /// Currently assuming, that only actual shown entities are represented by
    /// their images.
    /// </summary>
    public void UpdateActualImage()
    {
      // Sets the icon of this node, then of all its child nodes that are entity tree nodes, depth
      // first.
      this.SetTreeNodeIcon(this.Tag as BaseElement);
      foreach(TreeListNode child in this.Nodes)
      {
        EntityTreeNodeBase entityTreeNode = child as EntityTreeNodeBase;
        if( entityTreeNode != null)
        {
          entityTreeNode.UpdateActualImage();
        }
      }
    }

    /// <summary>
    /// Refreshes the tree node icon for the underlying Tag entity.
    /// </summary>
    /// <param name="value">The value to use as Tag for the current tree node.</param>
    protected virtual void SetTreeNodeIcon(BaseElement value)
    {
      if (value != null)
      {
        KeyValuePair<string, System.Drawing.Image> imageInfo = value.ActualImageInformation;

        this.SetImageKey(imageInfo);
        this.SetSelectedImageKey(imageInfo);
      }
    }

    protected void SetSelectedImageKey(KeyValuePair<string, Image> imageInfo)
    {
      // Now use as encoded icon which get added to the Node
      int imageIndex = EntityTreeNodeBase.AddToImageList(imageInfo.Key, imageInfo.Value);
      if( imageIndex > -1 )
      {
        this.SelectImageIndex = imageIndex;
      }
      else
      {
        this.SelectImageIndex = -1;
      }
    }

    protected void SetImageKey(KeyValuePair<string, Image> imageInfo)
    {
      // Now use as encoded icon which get added to the Node
      int imageIndex = EntityTreeNodeBase.AddToImageList(imageInfo.Key, imageInfo.Value);
      if (imageIndex > -1)
      {
        this.ImageIndex = imageIndex;
      }
      else
      {
        this.ImageIndex = -1;
      }
    }

    // generic clean-up depth-first
    internal virtual void CleanupForRemove()
    {
      // clean-up all child nodes
      foreach(TreeListNode child in this.Nodes)
      {
        ((EntityTreeNodeBase)child).CleanupForRemove();
      }
    }

    public void RemoveScalarEntityTreeNode()
    {
      // A node without a collection removes itself: commands are disconnected first, then the node
      // leaves the tree, then children are cleaned up. Otherwise the owning collection does the
      // removal.
      if (this.treeNodeCollection == null)
      {
        this.DisconnectGuiCommands(this.Tag);
        if( this.TreeList != null )
          this.TreeList.DeleteNode(this);
        this.CleanupForRemove();
      }
      else
      {
        this.treeNodeCollection.RemoveTreeNode(this);
      }
    }

    public static string CreateClipboardId<ElementType>()
    {
      // Format name per element type, e.g. "CF_" + full type name + "_Guid"; copy and paste must
      // build it the same way to find each other's data.
      return "CF_" + typeof(ElementType).ToString() + "_Guid";
    }

    public static bool IsTypeInClipboard<ElementType>()
    {
      return Clipboard.ContainsData(CreateClipboardId<ElementType>());
    }

    /// <summary>
    /// Gets appropriate data from the clipboard depending on the requested <typeparamref name="ElementType"/>.
    /// It means, that first searches for an element according to the element type in parameter identifiedBy and then tries to
    /// find the associated data from the project clipboard.
    /// </summary>
    /// <typeparam name="ElementType">The type of data you want to get from the clipboard.</typeparam>
    /// <returns></returns>
    public static ElementType GetDataFromClipboard<ElementType>() where ElementType : class, IBaseElement
    {
      // The Windows clipboard only holds a Guid under the per-type format name; the element itself
      // is looked up in the project clipboard by that Guid.
      return GetDataFromClipboard(CreateClipboardId<ElementType>()) as ElementType;
    }

    /// <summary>
    /// Gets appropriate data from the clipboard depending on the requested <paramref name="clipboardIdentifier"/>.
    /// </summary>
    /// <returns></returns>
    public static object GetDataFromClipboard(string clipboardIdentifier)
    {
      if (Clipboard.ContainsData(clipboardIdentifier))
      {
        object identifiedBy = Clipboard.GetData(clipboardIdentifier);
        // Anything other than a Guid under this format is ignored and yields null.
        if (identifiedBy is Guid)
        {
          Guid data = (Guid)identifiedBy;
          // The lookup is against ClipboardData, but the value is read from
          // GetClipboardDataForPaste(); both are expected to hold the same keys.
          if (ProjectClipboard.ClipboardData.ContainsKey(data))
          {
            return ProjectClipboard.GetClipboardDataForPaste()[data];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Gets a <see cref="List{T}">list</see> of <see cref="Type">types</see> of entities that are currently contained by the clipboard.
    /// </summary>
    /// <returns>A <see cref="List{T}">list</see> of <see cref="Type">types</see> of entities that are currently contained by the clipboard or null.</returns>
    public static List<Type> GetEntityTypeListFromClipboard()
    {
      if (!Clipboard.ContainsData("CF_EntityTypeList"))
      {
        return null;
      }
      return Clipboard.GetData("CF_EntityTypeList") as List<Type>;
    }

    /// <summary>
    /// Gets a <see cref="List{T}">list</see> of <see cref="Guid">ids</see> of entities that are currently contained by the clipboard.
    /// </summary>
    /// <returns>A <see cref="List{T}">list</see> of <see cref="Guid">ids</see> of entities that are currently contained by the clipboard or null.</returns>
    public static List<Guid> GetEntityIdListFromClipboard()
    {
      if (!Clipboard.ContainsData("CF_EntityIdList"))
      {
        return null;
      }
      return Clipboard.GetData("CF_EntityIdList") as List<Guid>;
    }

    /// <summary>
    /// Determines if the clipboard contains a multi-selection of one or more elements
    /// of a specified <see cref="Type"/>.
    /// </summary>
    /// <param name="entityType">The specialized type of the entity to check if it is contained
    /// within multi-selection that is currently stored in the clipboard.</param>
    /// <returns><c>True</c> if the clipboard contains a multi-selection with one or more elements
    /// of the specified type; <c>false</c> otherwise.</returns>
    public static bool ClipboardContainsMultiSelectionOf(Type entityType)
    {
      // Preconditions
      if (entityType == null)
      {
        throw new ArgumentNullException("entityType");
      }

      // Determine its meta-type
      if (!Clipboard.ContainsData("CF_EntityIdList")
          || !Clipboard.ContainsData("CF_EntityTypeList"))
      {
        return false;
      }

      List<Type> entityTypes = Clipboard.GetData("CF_EntityTypeList") as List<Type>;
      return (entityTypes != null) && entityTypes.Contains(entityType);
    }

    /// <summary>
    /// Determines if the clipboard contains a multi-selection of one or more elements
    /// of a specified <see cref="Type"/>.
    /// </summary>
    /// <param name="entityTypes">An array of entity types to check if at least one of it is contained.</param>
    /// <returns><c>True</c> if the clipboard contains a multi-selection with one or more elements
    /// of the specified type; <c>false</c> otherwise.</returns>
    public static bool ClipboardContainsMultiSelectionOf(Type[] entityTypes)
    {
      // Preconditions
      if (entityTypes == null || entityTypes.Length < 1)
      {
        throw new ArgumentNullException("entityTypes");
      }

      // Determine its meta-type
      if (!Clipboard.ContainsData("CF_EntityIdList")
          || !Clipboard.ContainsData("CF_EntityTypeList"))
      {
        return false;
      }

      List<Type> clipboardEntities = Clipboard.GetData("CF_EntityTypeList") as List<Type>;
      if (clipboardEntities != null)
      {
        // True if any type stored in the clipboard equals one of the requested types; matching is
        // exact, so derived types do not match their base type.
        return clipboardEntities.Any(type => entityTypes.Contains(type));
      }

      return false;
    }

    /// <summary>
    /// Paste all elements that are in the clipboard.
    /// </summary>
    /// <param name="pasteElement">A delegate which paste <see cref="BaseElement"/>s from the clipboard.
    /// By returning true the paste succeed else something went wrong and paste process has to break. Please
    /// note that the paste process uses the project clipboard and not the Windows clipboard and thus
    /// avoid conflicts with other Windows applications.</param>
    /// <returns><c>True</c> if the clipboard contains data; otherwise <c>false</c>.</returns>
    public static bool PasteMultiSelection(Func<BaseElement, bool> pasteElement)
    {
      if (pasteElement == null)
      {
        throw new ArgumentNullException("pasteElement");
      }

      // Multi-selection paste needs both the id list from the Windows clipboard and the element
      // data from the project clipboard; either one missing or empty means nothing to paste.
      List<Guid> idList = GetEntityIdListFromClipboard();
      if (idList == null || idList.Count < 1)
      {
        return false;
      }

      IDictionary<Guid, IBaseElement> data = ProjectClipboard.GetClipboardDataForPaste();
      if (data == null || data.Count < 1)
      {
        return false;
      }

      BaseElement element;
      // Elements are pasted in the order of the id list; ids without project-clipboard data or
      // whose data is not a BaseElement are skipped silently.
      foreach (Guid id in idList)
      {
        if (data.ContainsKey(id))
        {
          element = data[id] as BaseElement;
          if (element != null)
          {
            if (!pasteElement(element))
            {
              // A false result from the delegate stops the remaining pastes, but elements already
              // pasted stay pasted.
              break;
            }
          }
        }
      }

      // True only means the clipboard held data, not that every element was pasted.
      return true;
    }

    #endregion

    #region DragAndDrop related

    /// <summary>
    /// Workout the DragDropEffect for DragAndDrop operations using the Application protocol
    /// </summary>
    public static DragDropEffects DetermineDragDropEffect(DragEventArgs e, bool isMoveValid)
    {
      // KeyState bit 8 is the Ctrl key; holding Ctrl forces a copy whenever the source allows it,
      // even if a move would be valid.
      if ((e.KeyState & 8) == 8 && ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy))
      {
        return DragDropEffects.Copy;
      }

      // Without Ctrl, a source that allows Move gets Move only when the caller says the move is
      // valid; otherwise the drop falls back to Copy. Note that Copy is returned here even if the
      // source did not allow Copy.
      if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
      {
        if (isMoveValid)
        {
          return DragDropEffects.Move;
        }
        else
        {
          return DragDropEffects.Copy;
        }
      }

      // Neither Ctrl-copy nor Move was allowed by the source, so the drop is refused.
      return DragDropEffects.None;
    }

    #endregion

  }
}
