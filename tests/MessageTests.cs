/*
 * Builds BWMessage objects straight from server text. A callUpdate document gives its type, user
 * id and call fields. A registerResponse carrying a failure gives its cause. Text that is not XML
 * gives Unrecognized and is kept in RawData.
 */
using PRIRORIO.DS.NetworkSolutions.CTI.BWHosted;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRORIO.DS.NetworkSolutions.CTI.Tests
{
    public class MessageTests
    {
        [Fact]
        public void CallUpdateGivesItsTypeAndFields()
        {
            BWMessage m = new BWMessage("<?xml version='1.0'?><BroadsoftDocument><command commandType='callUpdate'><commandData>"
                + "<user userUid='u9'><id>bob@example.test</id><call callId='c1'><remoteName>Ann</remoteName></call></user>"
                + "</commandData></command></BroadsoftDocument>");
            Assert.Equal(MessageTypeEnum.callUpdate, m.MessageType);
            Assert.Equal("bob@example.test", m.UserId);
            Assert.Equal("Ann", m.RemoteName);
            // The call id comes from the callId attribute, while the user id comes from the id
            // element.
            Assert.Equal("c1", m.CallID);
        }

        [Fact]
        public void AFailureDocumentGivesItsCauseAndATextThatIsNotXmlIsUnrecognized()
        {
            BWMessage failure = new BWMessage("<?xml version='1.0'?><BroadsoftDocument><command commandType='registerResponse'><commandData>"
                + "<user><failure failureCause='bad password'/></user></commandData></command></BroadsoftDocument>");
            Assert.Equal(MessageTypeEnum.registerResponse, failure.MessageType);
            Assert.Equal("bad password", failure.Failure);

            BWMessage junk = new BWMessage("not xml");
            Assert.Equal(MessageTypeEnum.Unrecognized, junk.MessageType);
            Assert.Equal("not xml", junk.RawData);
        }
    }
}
