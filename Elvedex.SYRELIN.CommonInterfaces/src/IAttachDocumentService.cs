/*
 * Contract for linking documents to tasks by Id. It can read attachment info, add and delete
 * links, mark the main attachment, and open dialogs where the user picks documents or files. Three
 * synchronous members are obsolete. Their Async replacements at the end return the same bool or
 * document wrapped in a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IAttachDocumentService
    {
        IEnumerable<AttachedDocument> GetAttachedDocumentInfo(Id taskId);

        [Obsolete("Нужно использовать асинхронную версию")]
        AttachedDocument GetAttachedDocumentById(Id idAttachement);

        bool IsLoodsmanProject(AttachedDocument attachedDocument);

        [Obsolete("Нужно использовать асинхронную версию")]
        bool AddAttachedDocument(Id idTask, Id idDocument);

        [Obsolete("Нужно использовать асинхронную версию")]
        bool DeleteAttachedDocument(Id idTask, Id idDocument);

        bool UpdateMainAttachedDocument(Id idTask, Id idDocument);

        IList<AttachedDocument> GetDocumentsDialog();

        /// <summary>
        /// When no project is passed, the default(Guid) value, Guid.Empty, is used.
        /// </summary>
        IList<AttachedDocument> GetFilesDialog(Guid projectGuid = default(Guid));

        IEnumerable<AttachedDocument> SelectDocumentsDialog();

        Task<AttachedDocument> GetAttachedDocumentByIdAsync(Id attachementId);

        Task<bool> AddAttachedDocumentAsync(Id idTask, Id idDocument);

        Task<bool> DeleteAttachedDocumentAsync(Id idTask, Id idDocument);
    }
}
