/*
 * Answers every document-attachment request with a fixed value and touches no store. The list
 * lookups and the dialog methods return new empty lists. The lookup by id returns a freshly
 * constructed AttachedDocument rather than null. Adding, deleting, updating the main document and
 * the project check all report false. The async versions wrap the same values in completed tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyAttachDocumentService : IAttachDocumentService
    {
        public IEnumerable<AttachedDocument> GetAttachedDocumentInfo(Id taskId)
        {
            return new List<AttachedDocument>();
        }

        public AttachedDocument GetAttachedDocumentById(Id idAttachement)
        {
            // A new default object comes back instead of null, so callers that read its members do
            // not fail. Its fields hold only what the constructor sets.
            return new AttachedDocument();
        }

        public bool IsLoodsmanProject(AttachedDocument attachedDocument)
        {
            return false;
        }

        public bool AddAttachedDocument(Id idTask, Id idDocument)
        {
            // false means the attachment was not made, so any caller that checks the flag treats
            // each change as refused.
            return false;
        }

        public bool DeleteAttachedDocument(Id idTask, Id idDocument)
        {
            return false;
        }

        public bool UpdateMainAttachedDocument(Id idTask, Id idDocument)
        {
            return false;
        }

        public IList<AttachedDocument> GetDocumentsDialog()
        {
            return new List<AttachedDocument>();
        }

        public IList<AttachedDocument> GetFilesDialog(System.Guid projectGuid)
        {
            return new List<AttachedDocument>();
        }

        public IEnumerable<AttachedDocument> SelectDocumentsDialog()
        {
            return new List<AttachedDocument>();
        }

        public Task<AttachedDocument> GetAttachedDocumentByIdAsync(Id attachementId)
        {
            return Task.FromResult(new AttachedDocument());
        }

        public Task<bool> AddAttachedDocumentAsync(Id idTask, Id idDocument)
        {
            return Task.FromResult(false);
        }

        public Task<bool> DeleteAttachedDocumentAsync(Id idTask, Id idDocument)
        {
            return Task.FromResult(false);
        }
    }
}
