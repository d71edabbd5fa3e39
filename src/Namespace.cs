using System.Linq;
using System.Text;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// A named entity that holds named elements.
    /// </summary>
    public class Namespace : NamedEntity, IChildSortableEntity
    {
        private readonly EntityList<INamedEntity> elements = new EntityList<INamedEntity>();

        public Namespace(string name)
            : base(name)
        {
        }

        public IEntityList<INamedEntity> Elements
        {
            get { return this.elements; }
        }

        /// <summary>
        /// Gives a name for a copy of <paramref name="name"/> that no element of the owner has,
        /// e.g. "Port_Copy", then "Port_Copy2".
        /// </summary>
        public static string CreateNewDefaultNameCopy(Namespace owner, string name)
        {
            return CreateUnusedName(owner, name + "_Copy");
        }

        /// <summary>
        /// As CreateNewDefaultNameCopy, as a valid C identifier: characters other than letters,
        /// digits and '_' become '_', and a name that would start with a digit starts with '_'.
        /// </summary>
        public static string CreateNewDefaultNameCopyCIdentifier(Namespace owner, string name)
        {
            StringBuilder identifier = new StringBuilder();
            foreach (char character in name ?? string.Empty)
            {
                identifier.Append((character < 128 && char.IsLetterOrDigit(character)) ? character : '_');
            }
            if (identifier.Length == 0 || char.IsDigit(identifier[0]))
            {
                identifier.Insert(0, '_');
            }
            return CreateUnusedName(owner, identifier + "_Copy");
        }

        /// <summary>
        /// Sorts the elements by name.
        /// </summary>
        public void SortChilds()
        {
            this.elements.Sort((left, right) => string.CompareOrdinal(left.Name, right.Name));
        }

        private static string CreateUnusedName(Namespace owner, string baseName)
        {
            string name = baseName;
            for (int number = 2; owner != null && owner.elements.Any(element => element.Name == name); number++)
            {
                name = baseName + number;
            }
            return name;
        }
    }
}
