/*
 * Connects the application's attached-document interface to the Pilot object store through the
 * facade. The dialogs let the user pick Pilot objects or storage files, and each picked object
 * becomes an AttachedDocument through Create. Attaching and detaching both edit a task object's
 * attachment list: they load the task, copy its current attachment ids into a new list, change
 * that list, then write it back through an edit builder and Apply. Detaching first checks the
 * current user's rights on the document, using the user id held by the resource cache provider.
 * Several synchronous members throw NotSupportedException, and the async ones do the work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using System.Collections;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using AccessLevel = Elvedex.SYRELIN.Data.Models.AccessLevel;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class AttachDocumentService:IAttachDocumentService
    {
        private readonly IAsconApiFacade _asconApi;
        private readonly IResourceCacheProvider _resourceCacheProvider;

        public AttachDocumentService(IAsconApiFacade asconApi, IResourceCacheProvider resourceCacheProvider)
        {
            _asconApi = asconApi;
            _resourceCacheProvider = resourceCacheProvider;
        }

        public IList<AttachedDocument> GetDocumentsDialog()
        {
            // ToList materializes the mapping, so Create runs exactly once per object returned by
            // the selection dialog.
            return _asconApi.SelectObjectDialog().Select(x => Create(x)).ToList();
        }

        public IList<AttachedDocument> GetFilesDialog(Guid projectGuid = default(Guid))
        {
            // DereferenceLinks set to false makes the dialog return a chosen shortcut's own path
            // rather than its target. The default Guid is passed to GetStoragePath unchanged.
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                InitialDirectory = _asconApi.GetStoragePath(projectGuid),
                Multiselect = true,
                DereferenceLinks = false
            };

            // If the dialog is cancelled, this list stays empty and is returned as is.
            IList<AttachedDocument> result = new List<AttachedDocument>();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var objects = _asconApi.GetStorageItems(dialog.FileNames);
                    // This list starts with every chosen path, and each path that resolves to a
                    // typed object is removed from it. Whatever remains is the set of failures.
                    // For example, if a.txt and b.txt are picked and only a.txt resolves, the list
                    // ends up holding b.txt alone.
                    var notAttachedDocs = dialog.FileNames.ToList();
                    foreach (var item in objects)
                    {
                        // Items with no data object or no type are left out, because Create reads
                        // obj.Type.Title.
                        if(item?.DataObject?.Type != null)
                        {
                            result.Add(Create(item.DataObject));
                            // List.Remove matches the exact path string and removes only its first
                            // occurrence.
                            notAttachedDocs.Remove(item.Path);
                        }
                    }

                    // A single failure shows the file's name, while several failures get one
                    // message with no names. The files that did resolve are returned in both
                    // cases.
                    if (notAttachedDocs.Count == 1)
                    {
                        System.Windows.Forms.MessageBox.Show(
                            string.Format(Resources.CannotAttachFile,
                                $"\"{System.IO.Path.GetFileName(notAttachedDocs.FirstOrDefault())}\"\r\n" +
                                $"{Resources.AttachmentErrorInfo}"),
                            Resources.AttachmentError);
                    }
                    else if (notAttachedDocs.Count > 1)
                    {
                        System.Windows.Forms.MessageBox.Show(
                            string.Format(Resources.CannotAttachFiles +
                            "\r\n" +
                            Resources.AttachmentsErrorInfo),
                            Resources.AttachmentError);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return result;
        }

        public IEnumerable<AttachedDocument> SelectDocumentsDialog()
        {
            throw new NotSupportedException();
        }

        public IEnumerable<AttachedDocument> GetAttachedDocumentInfo(Id taskId)
        {
            return new List<AttachedDocument>();
        }

        public AttachedDocument GetAttachedDocumentById(Id idAttachement)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// The document is subscribed by its Guid value and mapped through Create, so the object
        /// must have a type.
        /// </summary>
        public async Task<AttachedDocument> GetAttachedDocumentByIdAsync(Id attachementId)
        {
            var id = attachementId.Value;
            var documentObject = await _asconApi.SubscribeObjectAsync(id);
            return Create(documentObject);
        }

        public bool IsLoodsmanProject(AttachedDocument attachedDocument)
        {
            // This is a case-sensitive substring test on the display name. "MyProject" gives true
            // and "project plan" gives false.
            return attachedDocument.Name.Contains("Project");
        }

        public bool AddAttachedDocument(Id idTask, Id idDocument)
        {
            throw new NotSupportedException();
        }

        public bool DeleteAttachedDocument(Id idTask, Id idDocument)
        {
            throw new NotSupportedException();
        }
        
        public async Task<bool> AddAttachedDocumentAsync(Id idTask, Id idDocument)
        {
            // A null result means no task object exists for the id, and nothing is edited.
            var obj = await _asconApi.CheckTaskObject(idTask.Value);

            if (obj == null)
                return false;

            var builder = _asconApi.EditObject(obj);

            // The full attachment list is rebuilt from the task's existing ids and handed to
            // SetAttachments. A null attachment collection is treated as empty.
            var attachmentIds = new List<Guid>();
            var attachments = obj.GetAllAttachments();
            if (attachments != null)
            {
                attachmentIds.AddRange(attachments);
            }

            // Attaching a document that is already attached returns false without editing the
            // task.
            if (attachmentIds.Contains(idDocument.Value))
                return false;

            attachmentIds.Add(idDocument.Value);
            builder.SetAttachments(attachmentIds, _asconApi.GetModifier());

            // The builder's changes take effect only when it is passed to Apply.
            _asconApi.Apply(builder);

            return true;
        }

        /// <summary>
        /// Returns false when the current user's resolved access to the document is Deny.
        /// Returns false as well when no rights entry exists for that user.
        /// </summary>
        public async Task<bool> DeleteAttachedDocumentAsync(Id idTask, Id idDocument)
        {
            // The rights check comes before the task is loaded, so a user without access never
            // gets an edit builder.
            var userRights = await _asconApi.GetUserRightsForObjectAsync(idDocument);
            var resourceRights = userRights.GetUserRightForResource(_resourceCacheProvider.CurrentUserId);
            if (resourceRights == null || resourceRights.GetRealAccess() == AccessLevel.Deny)
                return false;

            var obj = await _asconApi.CheckTaskObject(idTask.Value);

            if (obj == null)
                return false;

            var builder = _asconApi.EditObject(obj);

            var attachmentIds = new List<Guid>();
            var attachments = obj.GetAllAttachments();
            if (attachments != null)
            {
                attachmentIds.AddRange(attachments);
            }

            // If the document is not attached to the task, the method returns false and writes
            // nothing.
            if (!attachmentIds.Contains(idDocument.Value))
                return false;

            // Only the first occurrence of the id is removed.
            attachmentIds.Remove(idDocument.Value);
            builder.SetAttachments(attachmentIds, _asconApi.GetModifier());

            _asconApi.Apply(builder);
            return true;
        }

        public bool UpdateMainAttachedDocument(Id idTask, Id idDocument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method wraps obj.Id in an Id and uses the object type's title as the type, so
        /// obj.Type must not be null.
        /// </summary>
        public static AttachedDocument Create(IDataObject obj)
        {
            return new AttachedDocument
            {
                Id = new Id(obj.Id),
                Name = obj.DisplayName,
                Type = obj.Type.Title
            };
        }
    }
}
