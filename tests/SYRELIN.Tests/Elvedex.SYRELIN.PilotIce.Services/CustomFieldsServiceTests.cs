/*
 * Saves and reads custom field descriptions with their per-plan values, and the work dictionary,
 * through the services built by PilotServices. Each test starts from a fresh in-memory client, so
 * the stores begin empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class CustomFieldsServiceTests
    {
        [Fact]
        public async Task CustomFieldsAndTheirPlanValuesAreSavedAndRead()
        {
            var services = await PilotServices.CreateAsync();
            var customFields = services.Get<ICustomFieldsService>();
            var cost = new PlanCustomField { GuidId = Guid.NewGuid(), Type = CustomFieldType.Double, Name = "Cost" };
            // Values are kept under a plan id string; no plan object with this id is created
            // first.
            var planId = Guid.NewGuid().ToString();

            await customFields.SaveCustomFieldDescriptions(new[] { cost });
            // The value refers to its description only through the shared GuidId.
            await customFields.SaveCustomFieldValue(planId, new DoubleCustomField(1250.5) { GuidId = cost.GuidId });

            Assert.Equal("Cost", (await customFields.GetCustomFieldDescriptions()).Single().Name);
            // The stored double comes back as a DoubleCustomField, and Single shows that exactly
            // one value was kept for the plan.
            var value = Assert.IsType<DoubleCustomField>((await customFields.GetCustomFieldsForPlan(planId)).Single());
            Assert.Equal(1250.5, value.DoubleValue);

            // A field left out of the saved list goes, with its values.
            await customFields.SaveCustomFieldDescriptions(new PlanCustomField[0]);
            Assert.Empty(await customFields.GetCustomFieldDescriptions());
            Assert.Empty(await customFields.GetCustomFieldsForPlan(planId));
        }

        /// <summary>
        /// A field is matched by its Guid, so a field saved without its object id renames the stored one.
        /// </summary>
        [Fact]
        public async Task CustomFieldSavedWithoutItsIdIsRenamed()
        {
            var services = await PilotServices.CreateAsync();
            var customFields = services.Get<ICustomFieldsService>();
            var guidId = Guid.NewGuid();
            await customFields.SaveCustomFieldDescriptions(new[] { new PlanCustomField { GuidId = guidId, Type = CustomFieldType.Double, Name = "Cost" } });

            // Same GuidId with a new name: the save updates the stored description instead of
            // adding a second one, as Assert.Single checks.
            await customFields.SaveCustomFieldDescriptions(new[] { new PlanCustomField { GuidId = guidId, Type = CustomFieldType.Double, Name = "Price" } });

            Assert.Equal("Price", Assert.Single(await customFields.GetCustomFieldDescriptions()).Name);
        }

        [Fact]
        public async Task WorkDictionaryIsSavedAndRead()
        {
            var services = await PilotServices.CreateAsync();
            var workDictionary = services.Get<IWorkDictionaryService>();
            // A new database holds no dictionary records, so the read gives an empty collection
            // rather than null.
            Assert.Empty(await workDictionary.GetWorkDictionaryAsync());

            // WorkDictionary is a collection, filled here by a collection initializer with one
            // record.
            await workDictionary.SaveWorkDictionaryAsync(new WorkDictionary { new WorkDictionaryRecord { Name = "Drawing check", Effort = 4 } });

            var record = Assert.Single(await workDictionary.GetWorkDictionaryAsync());
            Assert.Equal("Drawing check", record.Name);
            Assert.Equal(4, record.Effort);
        }
    }
}
