// Stand-in for the host application's project manager and dialog manager
// (torneTec.SystemDesk.Components). The explorer views are not rebuilt: the project manager
// records what it was asked to select.
namespace torneTec.SystemDesk.Components
{
    public interface IProjectManager
    {
        ProjectList Projects { get; }
    }

    public class ProjectManager : IProjectManager
    {
        public ProjectManager()
        {
            this.Projects = new ProjectList();
        }

        public ProjectList Projects { get; private set; }
    }

    public class ProjectList
    {
        /// <summary>
        /// The element selected last in the project explorer.
        /// </summary>
        public object SelectedInProjectExplorer { get; private set; }

        /// <summary>
        /// The package group selected last in the package view.
        /// </summary>
        public object SelectedPackageGroup { get; private set; }

        public void SelectInProjectExplorer(object element)
        {
            this.SelectedInProjectExplorer = element;
        }

        public void SelectPackageGroupReferenceInPackageView(object packageGroup)
        {
            this.SelectedPackageGroup = packageGroup;
        }
    }

    /// <summary>
    /// The library asks for the dialog manager but calls none of its members.
    /// </summary>
    public interface IDialogManager
    {
    }

    public class DialogManager : IDialogManager
    {
    }
}
