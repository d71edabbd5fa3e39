// Stand-in for the host application's help system (torneTec.SystemDesk.Core): it records the page
// it was asked to show instead of opening a help viewer.
namespace torneTec.SystemDesk.Core
{
    public static class HelpManager
    {
        public const string IndexPage = "index";

        /// <summary>
        /// The page shown last, or null.
        /// </summary>
        public static string ShownPage { get; private set; }

        public static void ShowIndexPage()
        {
            ShowPage(IndexPage);
        }

        internal static void ShowPage(string page)
        {
            ShownPage = page;
        }
    }

    /// <summary>
    /// The help page of one topic.
    /// </summary>
    public class HelpContext
    {
        public HelpContext(string page)
        {
            this.Page = page;
        }

        public string Page { get; private set; }

        public void Show()
        {
            HelpManager.ShowPage(this.Page);
        }
    }
}
