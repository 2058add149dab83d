/*
 * Checks the text forms of ids: ResourceId as "role#number", numeric network ids that
 * Id.Deserialize maps to new Ids through the static IdMapper tables, SerializablePlan.NewId stored
 * by SaveId, and resource assignment strings with optional percentages. IdMapper's tables are
 * static and outlive a test, and each test uses its own numbers, so entries left by one test do
 * not meet another.
 */
using System;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.Data
{
    public class ResourceIdTests
    {
        [Fact]
        public void ResourceIdKeepsRoleAndNumberThroughItsText()
        {
            var position = new ResourceId(12, ResourceRole.Position);

            // The Position role is written as code 4, giving "4#12".
            Assert.Equal("4#12", position.Serialize());
            Assert.Equal(position, ResourceId.Deserialize("4#12"));
            // Text without "#", or with the unknown role code 9, gives Empty instead of an
            // exception.
            Assert.Equal(ResourceId.Empty, ResourceId.Deserialize("12"));
            Assert.Equal(ResourceId.Empty, ResourceId.Deserialize("9#12"));
            // DeserializeOpt returns null both for empty text and for "0#0".
            Assert.Null(ResourceIdEx.DeserializeOpt(""));
            Assert.Null(ResourceIdEx.DeserializeOpt("0#0"));
        }

        [Fact]
        public void NetworkIdsMapToOneNewIdEach()
        {
            // A numeric text becomes a new non-empty Id; the same number gives the same Id again,
            // and the pair is kept in NetworkToPilotIds under that number.
            var first = Id.Deserialize("904711");

            Assert.NotEqual(Id.Empty, first);
            Assert.Equal(first, Id.Deserialize("904711"));
            Assert.NotEqual(first, Id.Deserialize("904712"));
            Assert.Equal(first.Value, IdMapper.NetworkToPilotIds[904711]);
            // Text that is not a number gives Id.Empty.
            Assert.Equal(Id.Empty, Id.Deserialize("не id"));
        }

        [Fact]
        public void ImportedPlanFindsItsNewIdBySavedId()
        {
            var newId = new Id(Guid.NewGuid());
            var imported = new SerializablePlan { Plan = new Plan { SaveId = "904713" } };

            // Setting NewId stores it in IdMapper.ObjectIds under the plan's SaveId, so any other
            // SerializablePlan with that SaveId reads the same Id, and an unknown SaveId reads
            // Empty.
            imported.NewId = newId;

            Assert.Equal(newId, IdMapper.ObjectIds["904713"]);
            Assert.Equal(newId, new SerializablePlan { Plan = new Plan { SaveId = "904713" } }.NewId);
            Assert.Equal(Id.Empty, new SerializablePlan { Plan = new Plan { SaveId = "904714" } }.NewId);
        }

        [Fact]
        public void AssignmentStringsReadBackAsTheImporterRewritesThem()
        {
            // An entry without brackets counts as 100 percent and "[50%]" as 50; writing each pair
            // back gives the original text, and empty text gives an empty list.
            var usage = "1#5, 1#7[50%]".ResourcesUsageList();

            Assert.Equal(new[] { new ResourceId(5, ResourceRole.Resource), new ResourceId(7, ResourceRole.Resource) }, usage.Keys);
            Assert.Equal(new[] { 100m, 50m }, usage.Values);
            Assert.Equal("1#5, 1#7[50%]", string.Join(", ", usage.Select(x => x.Key.GetAssigmentsString(x.Value))));
            Assert.Empty("".ResourcesUsageList());
        }
    }
}
