/*
 * Keeps custom field descriptions and per-plan custom field values as Pilot data objects under two
 * container objects whose ids come from GlobalObjectsProc. Descriptions are read as the children
 * of their container. Values carry FieldId and PlanId attributes and are found through the search
 * service. Saving descriptions reconciles the given list with the server list by GuidId: it
 * creates missing ones, updates matching ones (retyping their stored values if the type changed),
 * and deletes server-only ones together with their values. Every write fills an object builder and
 * is committed with Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Common.Async;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    /// <summary>
    /// The facade passed to the base constructor is reached through AsconApi for all reads and
    /// writes.
    /// </summary>
    public class CustomFieldsService : StoreBase, ICustomFieldsService
    {
        private readonly Guid _customFieldDescriptionsContainerId;
        private readonly Guid _customFieldsContainerId;
        /// <summary>
        /// Passed as MaxResults to every search here, so results are capped only at int.MaxValue.
        /// </summary>
        private int _objectQueryMaxCount = int.MaxValue;

        public CustomFieldsService(IAsconApiFacade asconApi, GlobalObjectsProc globalObjectsProc) : base(asconApi)
        {
            _customFieldDescriptionsContainerId = globalObjectsProc.CustomFieldDescriptionContainerId;
            _customFieldsContainerId = globalObjectsProc.CustomFieldContainerId;
        }

        #region Public methods

        /// <summary>
        /// Takes two round trips: one for the container to learn its Children ids, then one for all
        /// children together. Each child is mapped by GetCustomFieldDescription, so a malformed
        /// GuidId attribute makes the whole call throw.
        /// </summary>
        public async Task<List<PlanCustomField>> GetCustomFieldDescriptions()
        {
            var container = await AsconApi.SubscribeObjectAsync(_customFieldDescriptionsContainerId);
            var descriptions = await AsconApi.SubscribeObjectsAsync(container.Children);
            return descriptions.Select(GetCustomFieldDescription).ToList();
        }

        public async Task<List<BaseCustomField>> GetCustomFieldsForPlan(string planId)
        {
            // A null or empty plan id gives an empty list without a query, so
            // DeleteCustomFieldsValues does nothing for such ids.
            if (string.IsNullOrEmpty(planId))
                return new List<BaseCustomField>();
            return await GetCustomFieldsAsync(_customFieldsContainerId, planId);
        }

        public async Task SaveCustomFieldDescriptions(IEnumerable<PlanCustomField> customFieldDescriptions)
        {
            // The server list is read once, before any change, so both loops below compare against
            // the state as it was before this save.
            var serverDescriptions = await GetCustomFieldDescriptions();
            var descriptions = customFieldDescriptions.ToList();

            foreach (var customFieldDescription in descriptions)
            {
                // Matching is by GuidId, not by Id. If the server holds two descriptions with one
                // GuidId, only the first is updated and neither is deleted by the second loop.
                var foundDescription = serverDescriptions.FirstOrDefault(x => x.GuidId == customFieldDescription.GuidId);
                if (foundDescription == null)
                {
                    // Creation writes the new object's id back into the caller's description.
                    await CreateCustomFieldDescriptionAsync(customFieldDescription);
                }
                else
                {
                    // The caller's object is changed here, because
                    // UpdateCustomFieldDescriptionAsync finds the stored object through Id.Value.
                    customFieldDescription.Id = foundDescription.Id;
                    await UpdateCustomFieldDescriptionAsync(customFieldDescription);
                    // The type is compared with the server value read before the update. When it
                    // changes, every stored value with this FieldId gets its Type attribute
                    // rewritten.
                    if (foundDescription.Type != customFieldDescription.Type)
                    {
                        await UpdateTypeCustomFields(customFieldDescription);
                    }
                }
            }

            // Server descriptions whose GuidId is absent from the given list are removed, and
            // their values are deleted first.
            foreach (var serverDescription in serverDescriptions)
            {
                var foundDescription = descriptions.FirstOrDefault(x => x.GuidId == serverDescription.GuidId);
                if (foundDescription == null)
                {
                    await DeleteCustomFieldDescriptionAsync(serverDescription);
                }
            }
        }

        /// <summary>
        /// Fields are saved one after another, each awaited. With an empty plan id every field is
        /// skipped by SaveCustomFieldValue.
        /// </summary>
        public async Task SaveCustomFieldsForPlan(string planId, IEnumerable<BaseCustomField> customFields)
        {
            foreach (var customField in customFields)
            {
                await SaveCustomFieldValue(planId, customField);
            }
        }


        public async Task SaveCustomFieldValue(string planId, BaseCustomField customField)
        {
            if (string.IsNullOrEmpty(planId))
                return;
            // Id.Empty marks a field that is not stored yet. Creation assigns the new object's id
            // back to customField.Id, so saving the same object a second time takes the update
            // branch.
            if (customField.Id == Id.Empty)
            {
                await CreateCustomFieldAsync(customField, planId);
            }
            else
            {
                await UpdateCustomFieldAsync(customField);
            }
        }

        public async Task DeleteCustomFieldsValues(string planId)
        {
            // Values are found through the plan query and deleted one object at a time, each with
            // its own Apply.
            var fields = await GetCustomFieldsForPlan(planId);
            foreach (var field in fields)
            {
                await DeleteCustomFieldAsync(field.Id.Value);
            }
        }
        #endregion

        #region Private Methods API
        /// <summary>
        /// Runs the synchronous deserialization on a thread-pool task.
        /// </summary>
        private async Task<BaseCustomField> GetCustomFieldAsync(IDataObject obj)
        {
            return await Task.Run(() => GetCustomField(obj));
        }

        /// <summary>
        /// Десериализация кастомного обьекта из базы
        /// </summary>
        private static BaseCustomField GetCustomField(IDataObject customFieldObject)
        {
            BaseCustomField customField;
            var attributes = customFieldObject.Attributes;

            // Type is written as an int but read as a long and cast to the enum. Only String and
            // Double map to a class; any other value throws below.
            var type = (CustomFieldType) attributes.GetAttribute<long>("Type");
            switch (type)
            {
                case CustomFieldType.String:
                    customField = new StringCustomField();
                    break;
                case CustomFieldType.Double:
                    customField = new DoubleCustomField();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            customField.Id = new Id(customFieldObject.Id);
            // FieldId holds the owning description's GuidId as a string. A missing or malformed
            // value throws in the Guid constructor.
            customField.GuidId = new Guid(attributes.GetAttribute<string>("FieldId"));
            // The raw stored string is kept; turning it into a typed value is left to the field
            // class.
            customField.SerializedValue = attributes.GetAttribute<string>("Value");
            return customField;
        }

        /// <summary>
        /// Unlike field values, descriptions keep their Guid in an attribute named GuidId.
        /// </summary>
        private static PlanCustomField GetCustomFieldDescription(IDataObject descriptionObject)
        {
            var description = new PlanCustomField();
            var attributes = descriptionObject.Attributes;
            description.Id = new Id(descriptionObject.Id);
            description.GuidId = new Guid(attributes.GetAttribute<string>("GuidId"));
            description.Type = (CustomFieldType) attributes.GetAttribute<long>("Type");
            description.Name = attributes.GetAttribute<string>("Name");
            return description;
        }

        private async Task<List<BaseCustomField>> GetCustomFieldsAsync(Guid containerObjectId, string planId)
        {
            var searchService = AsconApi.GetSearchService();
            // Limits the query to SYRELIN_Custom_Field objects directly under the given container
            // whose PlanId attribute equals the plan id.
            var builder = searchService.GetQueryBuilder(AsconApi, "SYRELIN_Custom_Field");
            builder
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(containerObjectId))
                .Must(AttributeFields.String("PlanId").Be(planId));
            var result = await AsconApi.SubscribeSearchResultAsync(searchService.Search(builder));
            // An empty result returns early, before any subscription.
            if (result.Total == 0)
                return new List<BaseCustomField>();

            // Конвертирование обьектов каждой пачки в отдельных тасках
            var chunkList = result.Result.ChunkBy(50);
            var list = new List<BaseCustomField>();
            foreach (var chunk in chunkList)
            {
                var objects = await AsconApi.SubscribeObjectsAsync(chunk);
                list.AddRange(await AsyncHelper.WhenAll(objects.Select(o => Task.Run(() => GetCustomField(o))), 10));
            }
            return list;
        }

        /// <summary>
        /// With no old description all three attributes are written. Otherwise only those that
        /// differ are written. Apply then commits the builder.
        /// </summary>
        private void SaveCustomFieldDescription(IObjectBuilder descriptionBuilder, PlanCustomField description, PlanCustomField oldDescription = null)
        {
            if (oldDescription == null)
            {
                descriptionBuilder.SetAttribute("GuidId", description.GuidId.ToString());
                descriptionBuilder.SetAttribute("Type", (int) description.Type);
                descriptionBuilder.SetAttribute("Name", description.Name);
            }
            else
            {
                if (description.GuidId != oldDescription.GuidId)
                    descriptionBuilder.SetAttribute("GuidId", description.GuidId.ToString());
                if (description.Type != oldDescription.Type)
                    descriptionBuilder.SetAttribute("Type", (int) description.Type);
                if (description.Name != oldDescription.Name)
                    descriptionBuilder.SetAttribute("Name", description.Name);
            }
            AsconApi.Apply(descriptionBuilder);
        }

        /// <summary>
        /// This overload is for new fields and writes every attribute. PlanId is written only when
        /// non-empty, and CreateCustomFieldAsync is reached only with a non-empty plan id.
        /// </summary>
        private void SaveCustomField(IObjectBuilder customFieldBuilder, BaseCustomField customField, string planId = null)
        {
            customFieldBuilder.SetAttribute("Type", (int) customField.FieldType);
            customFieldBuilder.SetAttribute("FieldId", customField.GuidId.ToString());
            customFieldBuilder.SetAttribute("Value", customField.SerializedValue);

            if (!string.IsNullOrEmpty(planId))
                customFieldBuilder.SetAttribute("PlanId", planId);
            AsconApi.Apply(customFieldBuilder);
        }

        /// <summary>
        /// This overload is for stored fields and writes only attributes that differ. PlanId is
        /// never touched, so a value stays bound to the plan it was created for.
        /// </summary>
        private void SaveCustomField(IObjectBuilder customFieldBuilder, BaseCustomField customField, BaseCustomField oldCustomField)
        {
            if (customField.FieldType != oldCustomField.FieldType)
                customFieldBuilder.SetAttribute("Type", (int) customField.FieldType);
            if (customField.GuidId != oldCustomField.GuidId)
                customFieldBuilder.SetAttribute("FieldId", customField.GuidId.ToString());
            if (customField.SerializedValue != oldCustomField.SerializedValue)
                customFieldBuilder.SetAttribute("Value", customField.SerializedValue);

            AsconApi.Apply(customFieldBuilder);
        }

        /// <summary>
        /// The values are deleted before the description object, each with its own Apply, and then
        /// the description is deleted.
        /// </summary>
        private async Task DeleteCustomFieldDescriptionAsync(PlanCustomField description)
        {
            await DeleteCustomFieldsAsync(description);
            var dataObject = await AsconApi.SubscribeObjectAsync(description.Id.Value);
            AsconApi.DeleteObject(dataObject);
            AsconApi.Apply(null);
        }

        /// <summary>
        /// The object is subscribed by id first, because DeleteObject takes the data object rather
        /// than the id.
        /// </summary>
        private async Task DeleteCustomFieldAsync(Guid customFieldId)
        {
            var customField = await AsconApi.SubscribeObjectAsync(customFieldId);
            AsconApi.DeleteObject(customField);
            AsconApi.Apply(null);
        }

        /// <summary>
        /// The new child of the descriptions container gets its id from the builder before any
        /// attribute is set, so the caller sees the id even when it is new.
        /// </summary>
        private async Task CreateCustomFieldDescriptionAsync(PlanCustomField description)
        {
            var dataObject = await AsconApi.SubscribeObjectAsync(_customFieldDescriptionsContainerId);
            var builder = AsconApi.CreateObject(dataObject, AsconApi.GetType("SYRELIN_Custom_Field_Description"));
            description.Id = new Id(builder.DataObject.Id);
            SaveCustomFieldDescription(builder, description);
        }

        /// <summary>
        /// Same pattern as description creation, but under the values container and with the plan
        /// id written.
        /// </summary>
        private async Task CreateCustomFieldAsync(BaseCustomField customField, string planId)
        {
            var dataObject = await AsconApi.SubscribeObjectAsync(_customFieldsContainerId);
            var builder = AsconApi.CreateObject(dataObject, AsconApi.GetType("SYRELIN_Custom_Field"));
            customField.Id = new Id(builder.DataObject.Id);
            SaveCustomField(builder, customField, planId);
        }

        /// <summary>
        /// The current stored state is read from the server to diff against, so only changed
        /// attributes are written.
        /// </summary>
        private async Task UpdateCustomFieldDescriptionAsync(PlanCustomField description)
        {
            var dataObject = await AsconApi.SubscribeObjectAsync(description.Id.Value);
            var oldDescription = GetCustomFieldDescription(dataObject);
            var builder = AsconApi.EditObject(dataObject);
            SaveCustomFieldDescription(builder, description, oldDescription);
        }

        private async Task UpdateCustomFieldAsync(BaseCustomField customField)
        {
            var dataObject = await AsconApi.SubscribeObjectAsync(customField.Id.Value);
            // GetCustomField throws for stored types other than String and Double, so such a field
            // cannot be updated through here.
            var oldCustomField = GetCustomField(dataObject);
            var builder = AsconApi.EditObject(dataObject);
            SaveCustomField(builder, customField, oldCustomField);
        }

        /// <summary>
        /// Finds every value with this FieldId under the values container, across all plans, and
        /// rewrites only its Type.
        /// </summary>
        private async Task UpdateTypeCustomFields(PlanCustomField description)
        {
            var searchService = AsconApi.GetSearchService();
            var builder = searchService.GetQueryBuilder(AsconApi, "SYRELIN_Custom_Field");
            builder
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_customFieldsContainerId))
                .Must(AttributeFields.String("FieldId").Be(description.GuidId.ToString()));
            var result = await AsconApi.SubscribeSearchResultAsync(searchService.Search(builder));
            if (result.Total == 0)
                return;
            var fields = await AsconApi.SubscribeObjectsAsync(result.Result.ToList());
            var customFields = fields.Select(GetCustomField).ToList();
            foreach (var customField in customFields)
            {
                // Example: a stored String value retyped to Double is still held as a
                // StringCustomField with only FieldType changed. Against the freshly read object,
                // only Type differs, so Value and FieldId stay as stored.
                customField.FieldType = description.Type;
                await UpdateCustomFieldAsync(customField);
            }

        }

        /// <summary>
        /// Uses the same query as UpdateTypeCustomFields, then deletes each found value one at a
        /// time.
        /// </summary>
        private async Task DeleteCustomFieldsAsync(PlanCustomField description)
        {
            var searchService = AsconApi.GetSearchService();
            var builder = searchService.GetQueryBuilder(AsconApi, "SYRELIN_Custom_Field");
            builder
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_customFieldsContainerId))
                .Must(AttributeFields.String("FieldId").Be(description.GuidId.ToString()));
            var result = await AsconApi.SubscribeSearchResultAsync(searchService.Search(builder));
            if (result.Total == 0)
                return;
            foreach (var customFieldId in result.Result.ToList())
            {
                await DeleteCustomFieldAsync(customFieldId);
            }
        }
        #endregion
    }
}
