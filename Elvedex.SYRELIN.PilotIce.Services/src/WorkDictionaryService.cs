/*
 * Loads and saves the work dictionary, kept as the "XmlFile" file of the object at
 * GlobalObjectsProc.WorkDictId, using the SingleStoreBase helpers. On load, ReadPreProcess fills
 * in each work's missing Author and Executor from the resource cache using their stored ids. It
 * also passes each work's user rights to the cache. Saving serializes the dictionary and writes it
 * back through an edit builder and Apply. The synchronous members throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public sealed class WorkDictionaryService : SingleStoreBase<WorkDictionary>, IWorkDictionaryService
    {
        private readonly IResourceCacheProvider _resourceCacheProvider;

        public WorkDictionaryService(IAsconApiFacade asconApi, GlobalObjectsProc globalObjectsProc,
            IResourceCacheProvider resourceCacheProvider) : base(asconApi, globalObjectsProc.WorkDictId)
        {
            _resourceCacheProvider = resourceCacheProvider;
        }

        /// <summary>
        /// A null input gives a new empty dictionary. An Author or Executor is looked up only when
        /// it is null and its id has a value, so references that are already set are kept.
        /// </summary>
        private WorkDictionary ReadPreProcess(WorkDictionary worksDictionary)
        {
            if (worksDictionary == null) return new WorkDictionary();
            foreach (var work in worksDictionary)
            {
                if (work.Author == null)
                {
                    if (work.AuthorId.HasValue)
                    {
                        work.Author = _resourceCacheProvider.GetResourceById(work.AuthorId);
                    }
                }
                if (work.Executor == null)
                {
                    if (work.ExecutorId.HasValue)
                    {
                        work.Executor = _resourceCacheProvider.GetResourceById(work.ExecutorId);
                    }
                }
            }

            // User rights are pushed to the cache in a second pass, after every work's author and
            // executor links have been resolved.
            foreach (var work in worksDictionary)
            {
                _resourceCacheProvider.UpdateUserRights(work.UserRights);
            }

            return worksDictionary;
        }

        public WorkDictionary GetWorkDictionary()
        {
            throw new NotSupportedException();
        }

        public void SaveWorkDictionary(WorkDictionary dictionary)
        {
            throw new NotSupportedException();
        }

        public async Task<WorkDictionary> GetWorkDictionaryAsync()
        {
            // One id is subscribed, and the single object is taken from index 0.
            var dataObject = (await AsconApi.SubscribeObjectsAsync(new[] {Id}, true))[0];
            var xmlStreaam = dataObject.GetFile(AsconApi, "XmlFile", false);
            var workDictionary = ReadPreProcess(Deserialize(xmlStreaam));
            return workDictionary;
        }

        public async Task SaveWorkDictionaryAsync(WorkDictionary dictionary)
        {
            // Unlike the read path, this subscribe call passes no second argument.
            var objs = await AsconApi.SubscribeObjectsAsync(new[] {Id});
            var obj = objs[0];
            var currentXmlStream = obj.GetFile(AsconApi, "XmlFile", false);
            var newXmlStream = Serialize(dictionary);
            // The edit is built and applied only inside this branch. Nothing else in the save
            // touches the object.
            if (currentXmlStream != newXmlStream)
            {
                var builder = AsconApi.EditObject(obj);
                builder.UpdateFile("XmlFile", newXmlStream);
                AsconApi.Apply(builder);
            }
        }
    }
}
