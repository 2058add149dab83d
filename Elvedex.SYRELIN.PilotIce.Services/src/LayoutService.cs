/*
 * Stores shared layouts as SYRELIN_Layout objects under a single layout container and exposes them
 * through the LayoutServiceBase overrides. LayoutService forwards each call to a private
 * InnerLayoutService, which derives from StoreBase to reach the Ascon API. Listing reads only the
 * metadata attributes; LoadGlobalLayoutInfoAsync fills in the Xml body separately. Create, update
 * and delete each subscribe an object first, then change it through the API and apply.
 */
using Ascon.Pilot.SDK;

using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices.Services;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Layouts;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class LayoutService : LayoutServiceBase
    {
        private readonly InnerLayoutService _innerLayoutService;

        public LayoutService(IAsconApiFacade asconApi, GlobalObjectsProc globalObjectsProc)
				{
					// The container id is read once here, so the inner service always works under
					// the same container.
					_innerLayoutService = new InnerLayoutService(asconApi, globalObjectsProc.LayoutContainerId);
				}

        protected override Task<List<Layout>> GetGlobalLayoutsAsync(LayoutType layoutType)
        {
            return _innerLayoutService.GetGlobalLayoutsAsync(layoutType);
        }

        protected override Task LoadGlobalLayoutInfoAsync(Layout layout)
        {
            return _innerLayoutService.LoadGlobalLayoutInfoAsync(layout);
        }

        protected override Task<Layout> CreateGlobalLayoutAsync(LayoutType layoutType, string name)
        {
            return _innerLayoutService.CreateGlobalLayoutAsync(layoutType, name);
        }

        protected override Task UpdateGlobalLayoutAsync(Layout layout)
        {
            return _innerLayoutService.UpdateGlobalLayoutAsync(layout);
        }

        protected override Task DeleteGlobalLayoutAsync(Layout layout)
        {
            return _innerLayoutService.DeleteGlobalLayoutAsync(layout);
        }

        private class InnerLayoutService : StoreBase
        {
					private readonly Guid _layoutContainerId;

					public InnerLayoutService(IAsconApiFacade asconApi, Guid layoutContainerId)
						: base(asconApi)
					{
						_layoutContainerId = layoutContainerId;
					}

            public async Task<List<Layout>> GetGlobalLayoutsAsync(LayoutType layoutType)
            {
                IDataObject layoutContainer = await AsconApi.SubscribeObjectAsync(_layoutContainerId);
                // Every child of the container is subscribed and mapped, then filtered by type in
                // memory, so all layouts are loaded to return those of one type. Layout.Data is
                // not read here.
                return (await AsconApi.SubscribeObjectsAsync(layoutContainer.Children, true)).Select(GetLayout)
                    .Where(layout => layout.LayoutType == layoutType).ToList();
            }

            public async Task LoadGlobalLayoutInfoAsync(Layout layout)
            {
                IDataObject layoutObject = await AsconApi.SubscribeObjectAsync(layout.Id.Value);
                // Fills the caller's Layout in place with the stored Xml text.
                layout.Data = layoutObject.GetAttribute<string>("Xml");
            }


            public async Task<Layout> CreateGlobalLayoutAsync(LayoutType layoutType, string name)
            {
                IDataObject layoutContainer = await AsconApi.SubscribeObjectAsync(_layoutContainerId);
                var layoutBuilder = AsconApi.CreateObject(layoutContainer, AsconApi.GetType("SYRELIN_Layout"));

                DateTime now = DateTime.Now;

                // The id comes from the builder's new object before it is applied, so the returned
                // Layout already has the id it is stored under. Creation and modification times
                // start out equal.
                var layout = new Layout(new Id(layoutBuilder.DataObject.Id), layoutType, name, now, now);

                SaveLayout(layoutBuilder, layout);

                return layout;
            }

            public async Task UpdateGlobalLayoutAsync(Layout layout)
            {
                IDataObject layoutDataObject = await AsconApi.SubscribeObjectAsync(layout.Id.Value);

                IObjectBuilder layoutBuilder = AsconApi.EditObject(layoutDataObject);

                // The caller's layout gets the new modification time before saving, so it matches
                // the stored value.
                layout.ModificationTime = DateTime.Now;
                SaveLayout(layoutBuilder, layout);
            }

            public async Task DeleteGlobalLayoutAsync(Layout layout)
            {
                IDataObject layoutObject = await AsconApi.SubscribeObjectAsync(layout.Id.Value);

                // Deletion is queued on the API and takes effect only with the Apply call that
                // follows.
                AsconApi.DeleteObject(layoutObject);
                AsconApi.Apply();
            }

            private static Layout GetLayout(IDataObject layoutObject)
            {
                var guid = layoutObject.Id;
                var attributes = layoutObject.Attributes;
                // Type is written as int but read back as long, then cast to LayoutType.
                var type = (LayoutType)attributes.GetAttribute<long>("Type");
                var name = attributes.GetAttribute<string>("Name");
                var creationTime = attributes.GetAttribute<DateTime>("CreationTime");
                var modificationTime = attributes.GetAttribute<DateTime>("ModificationTime");
                return new Layout(new Id(guid), type, name, creationTime, modificationTime);
            }


            /// <summary>
            /// Every field, including CreationTime and Xml, is written on both create and edit, so
            /// an update replaces all stored values with those in the Layout.
            /// </summary>
            private void SaveLayout(IObjectBuilder layoutBuilder, Layout layout)
            {
                layoutBuilder.SetAttribute("Type", (int)layout.LayoutType);
                layoutBuilder.SetAttribute("Name", layout.Name);
                layoutBuilder.SetAttribute("CreationTime", layout.CreationTime);
                layoutBuilder.SetAttribute("ModificationTime", layout.ModificationTime);
                layoutBuilder.SetAttribute("Xml", layout.Data);
                AsconApi.Apply(layoutBuilder);
            }
        }
    }
}
