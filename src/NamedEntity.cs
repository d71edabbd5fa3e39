namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    public class NamedEntity : BaseElement, INamedEntity
    {
        private string name;

        public NamedEntity(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// A change is told as "Name".
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public ElementCheckResult CheckGetName()
        {
            return this.CheckNotDeleted();
        }

        /// <summary>
        /// Refuses an empty or blank name. The current name is always allowed, since renaming is
        /// probed with it.
        /// </summary>
        public virtual ElementCheckResult CheckSetName(string name)
        {
            if (name != this.name && string.IsNullOrWhiteSpace(name))
            {
                return ElementCheckResult.Refuse("The name must not be empty.");
            }
            return ElementCheckResult.Allowed;
        }

        public ElementCheckResult TrySetName(string name)
        {
            ElementCheckResult result = this.CheckSetName(name);
            if (result)
            {
                this.Name = name;
            }
            return result;
        }
    }
}
