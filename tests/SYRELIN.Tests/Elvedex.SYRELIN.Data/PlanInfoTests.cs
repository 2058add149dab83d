/*
 * Checks that PlanInfo.GetSettingsAttributeForSave returns nothing for values set when the object
 * is made, and after an edit returns only the changed PlannedCost attribute.
 */
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;
using Xunit;

namespace SYRELIN.Tests.Data
{
    public class PlanInfoTests
    {
        [Fact]
        public void OnlyTheChangedSettingsAreSaved()
        {
            var plan = new Plan { PlanInfo = new PlanInfo { Name = "План", PlannedCost = 100 } };

            Assert.Empty(plan.PlanInfo.GetSettingsAttributeForSave());

            plan.PlanInfo.PlannedCost = 150;
            var changed = plan.PlanInfo.GetSettingsAttributeForSave();

            Assert.Equal(PlanAttributeType.PlannedCost, Assert.Single(changed).Type);
        }
    }
}
