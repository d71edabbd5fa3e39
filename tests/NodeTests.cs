using System.Collections.Generic;
using System.Drawing;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Example;
using Xunit;

namespace torneTec.SystemDesk.Tests
{
    /// <summary>
    /// Job 1: an entity shown as a node.
    /// </summary>
    public class NodeTests : HostTest
    {
        [Fact]
        public void Node_ShowsNameAndIcon_AndFollowsNameAndImageChanges()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Wheel);
            int icon = EntityTreeNodeBase.TreeNodeIcons.Images.IndexOfKey("Element");
            Assert.Equal("Wheel", node.Text);
            Assert.True(icon >= 0);
            Assert.Equal(icon, node.ImageIndex);
            Assert.Equal(icon, node.SelectImageIndex);

            this.Wheel.Name = "Tyre";
            this.Wheel.ActualImageInformation = new KeyValuePair<string, Image>("Tyre", new Bitmap(16, 16));

            Assert.Equal("Tyre", node.Text);
            Assert.Equal(EntityTreeNodeBase.TreeNodeIcons.Images.IndexOfKey("Tyre"), node.ImageIndex);
            Assert.Equal("Tyre", this.ReferenceNode(this.Wheel).Text);
        }
    }
}
