using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// Base of the entity model: identity, the deleted and locked states, the image shown for the
    /// element and the checks that guard changes of it.
    /// </summary>
    public class BaseElement : IBaseElement
    {
        private readonly Guid id = Guid.NewGuid();
        private bool isDeleted;
        private KeyValuePair<string, Image> actualImageInformation;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler NotifyDeleted;

        public Guid Id
        {
            get { return this.id; }
        }

        public bool IsDeleted
        {
            get { return this.isDeleted; }
        }

        public bool IsLocked { get; set; }

        /// <summary>
        /// The key and image that show the element; a change is told as "ActualImage".
        /// </summary>
        public KeyValuePair<string, Image> ActualImageInformation
        {
            get { return this.actualImageInformation; }
            set
            {
                this.actualImageInformation = value;
                this.OnPropertyChanged("ActualImage");
            }
        }

        /// <summary>
        /// Gives the help context of the element's type, or null without an element.
        /// </summary>
        public static HelpContext GetHelpContext(BaseElement element)
        {
            return element == null ? null : new HelpContext(element.GetType().FullName);
        }

        public virtual ElementCheckResult CheckDelete()
        {
            return this.CheckNotDeleted();
        }

        public virtual ElementCheckResult CheckIsSynchronizedPropertyWritable()
        {
            return this.CheckNotDeleted();
        }

        /// <summary>
        /// Gives the image that shows a reference to the element: its own key, and the image with
        /// a reference arrow drawn over its lower left corner.
        /// </summary>
        public KeyValuePair<string, Image> ReferenceImageOverlayMethod(KeyValuePair<string, Image> imageInformation)
        {
            if (string.IsNullOrEmpty(imageInformation.Key) || imageInformation.Value == null)
            {
                return imageInformation;
            }
            Bitmap image = new Bitmap(imageInformation.Value);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                int bottom = image.Height - 1;
                graphics.FillRectangle(Brushes.White, 0, bottom - 6, 7, 7);
                graphics.DrawLine(Pens.Black, 1, bottom - 1, 5, bottom - 5);
                graphics.DrawLine(Pens.Black, 2, bottom - 5, 5, bottom - 5);
                graphics.DrawLine(Pens.Black, 5, bottom - 5, 5, bottom - 2);
            }
            return new KeyValuePair<string, Image>(imageInformation.Key + "_Reference", image);
        }

        /// <summary>
        /// Deletes the element: it is marked deleted and NotifyDeleted is raised, once.
        /// </summary>
        public void Delete()
        {
            if (!this.isDeleted)
            {
                this.isDeleted = true;
                EventHandler handler = this.NotifyDeleted;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        protected ElementCheckResult CheckNotDeleted()
        {
            return this.isDeleted ? ElementCheckResult.Refuse("The element has been deleted.") : ElementCheckResult.Allowed;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
