/*
 * Tests the entity model's checks through the shared host fixture: copy names, error messages sent
 * to the forwarder, list add and remove checks, name checks, deletion and how check results
 * combine. Each test builds elements in the fixture's Model. It then asserts on ElementCheckResult
 * values, which act as booleans and carry a Message, or on the messages the fixture collects in
 * Displayed.
 */
using System.Linq;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Example;
using Xunit;

namespace torneTec.SystemDesk.Tests
{
    /// <summary>
    /// Copy names and error reports, and the checks of the entity model that the commands rest on.
    /// </summary>
    public class ModelTests : HostTest
    {
        [Fact]
        public void CopyName_IsNotUsedInTheOwnerYet_AndTheCIdentifierVariantIsAValidIdentifier()
        {
            // Neither copy is in the model yet; only the fixture's 'Wheel' is, so the first copy
            // name is free.
            Element copy = new Element("Wheel", this.Model);
            Element second = new Element("Wheel", this.Model);
            Element odd = new Element("2 Wheel-drive", this.Model);

            Assert.True(EntityTreeNodeBase.CheckAndSetCopyName(this.Model, copy));
            // Adding the first copy before naming the second makes 'Wheel_Copy' taken, so the
            // second gets the numbered name 'Wheel_Copy2'.
            this.Model.Elements.Add(copy);
            Assert.True(EntityTreeNodeBase.CheckAndSetCopyName(this.Model, second));
            // The C identifier variant turns '2 Wheel-drive' into '_2_Wheel_drive_Copy': the
            // leading digit gets an underscore in front, and the space and the hyphen become
            // underscores.
            Assert.True(EntityTreeNodeBase.CheckAndSetCIdentifierCopyName(this.Model, odd));

            Assert.Equal("Wheel_Copy", copy.Name);
            Assert.Equal("Wheel_Copy2", second.Name);
            Assert.Equal("_2_Wheel_drive_Copy", odd.Name);
        }

        [Fact]
        public void CopyName_OfADeletedEntity_ReturnsTheRefusalToReadItsName()
        {
            Element deleted = new Element("Gone", this.Model);
            deleted.Delete();

            // The refusal comes from reading the deleted element's name, and its message carries
            // that reason.
            ElementCheckResult result = EntityTreeNodeBase.CheckAndSetCopyName(this.Model, deleted);

            Assert.False(result);
            Assert.Contains("deleted", result.Message.Text);
        }

        [Fact]
        public void ErrorReports_ReachTheForwarder_WithTheirCause_OrAsInternalError()
        {
            RawMessage cause = ElementCheckResult.Refuse("The element is busy.").Message;

            EntityTreeNodeBase.SubmitDisplayAddErrorMessage(cause);
            EntityTreeNodeBase.SubmitDisplayAddErrorMessage(null);
            EntityTreeNodeBase.SubmitDisplayDeleteErrorMessage(cause);
            EntityTreeNodeBase.SubmitDisplayDeleteErrorMessage(null);

            // Messages arrive in call order. With a cause, add gives 1002 and delete gives 1003;
            // with null, they give 1004 and 1005.
            Assert.Equal(new[] { 1002, 1004, 1003, 1005 }, this.Displayed.Select(message => message.MessageCode));
            AssertMessage(this.Displayed[0], 1002, "busy");
            AssertMessage(this.Displayed[2], 1003, "busy");
            // The null-cause messages have no child, while the messages with a cause hold it as
            // their one child.
            Assert.Empty(this.Displayed[1].Children);
            Assert.Empty(this.Displayed[3].Children);
        }

        [Fact]
        public void CheckAdd_RefusesNullDeletedContainedAndDuplicateNames_AndCheckRemoveRefusesStrangers()
        {
            IEntityList<INamedEntity> list = this.Model.Elements;
            Element deleted = new Element("Gone", this.Model);
            deleted.Delete();

            // Each refusal is tested on its own: null, a deleted entity, an entity already in the
            // list, and a new entity whose name 'Wheel' is taken.
            Assert.Contains("no entity", list.CheckAdd(null).Message.Text);
            Assert.Contains("deleted", list.CheckAdd(deleted).Message.Text);
            Assert.Contains("already in the list", list.CheckAdd(this.Wheel).Message.Text);
            Assert.Contains("'Wheel' is already used", list.CheckAdd(new Element("Wheel", this.Model)).Message.Text);
            // An allowed result has a null Message.
            Assert.Null(list.CheckAdd(new Element("Seat", this.Model)).Message);
            Assert.True(list.CheckRemove(this.Wheel));
            // The deleted element was never added, so removing it is refused as not in the list.
            Assert.Contains("not in the list", list.CheckRemove(deleted).Message.Text);
        }

        [Fact]
        public void CheckSetName_RefusesEmptyAndBlankNames_ButAlwaysAllowsTheCurrentName()
        {
            Assert.False(this.Wheel.CheckSetName(string.Empty));
            Assert.False(this.Wheel.CheckSetName(" "));
            Assert.False(this.Wheel.CheckSetName(null));
            Assert.True(this.Wheel.CheckSetName("Wheel"));
            // A null current name is accepted, because the current name is always allowed, even
            // when it would fail the blank check.
            Assert.True(new NamedEntity(null).CheckSetName(null));

            // TrySetName leaves the old name in place when the check refuses.
            Assert.False(this.Wheel.TrySetName(" "));
            Assert.Equal("Wheel", this.Wheel.Name);
            Assert.True(this.Wheel.TrySetName("Tyre"));
            Assert.Equal("Tyre", this.Wheel.Name);
        }

        [Fact]
        public void DeletedElement_IsDeletedOnce_AndRefusesItsNameDeleteAndWrites()
        {
            int notified = 0;
            this.Wheel.NotifyDeleted += (sender, e) => notified++;

            this.Wheel.Delete();
            // The second Delete must not raise NotifyDeleted again, so the count stays at 1.
            this.Wheel.Delete();

            Assert.Equal(1, notified);
            Assert.False(this.Wheel.CheckGetName());
            Assert.False(this.Wheel.CheckDelete());
            Assert.False(this.Wheel.CheckIsSynchronizedPropertyWritable());
            Assert.True(this.Brake.CheckDelete());
        }

        [Fact]
        public void CheckResults_Combine_ToTheFirstRefusal()
        {
            ElementCheckResult first = ElementCheckResult.Refuse("first");
            ElementCheckResult second = ElementCheckResult.Refuse("second");

            // & returns the first refusing operand, so first & second gives first. Two Allowed
            // operands give back the same Allowed instance.
            Assert.Same(first, ElementCheckResult.Allowed & first);
            Assert.Same(first, first & second);
            Assert.Same(ElementCheckResult.Allowed, ElementCheckResult.Allowed & ElementCheckResult.Allowed);
        }
    }
}
