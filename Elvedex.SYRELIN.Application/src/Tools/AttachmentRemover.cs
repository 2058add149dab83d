/*
 * Removes any attached document whose Id equals the plan's ProjectId from every work in the plan
 * and, recursively, from their child works.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Tools
{
    public static class AttachmentRemover
    {
        /// <summary>
        /// Временный метод для удаления проекта из вложений для всех вложенных
        /// работ плана.
        /// </summary>
        /// <param name="plan">План, чтобы избавиться вложений</param>
        public static void Temp_RemoveParentProjectIdsFromChildWorks(Plan plan)
        {
            var projectId = plan.ProjectId;
            // A plan with no ProjectId or no TaskItems is left unchanged.
            if (projectId == null || plan.TaskItems == null)
            {
                return;
            }

            foreach (var work in plan.TaskItems)
            {
                Temp_RemoveAttachmentsFromWork(work, projectId.Value);
            }
        }

        private static void Temp_RemoveAttachmentsFromWork(Work work, Id attachmentId)
        {
            if (work == null)
            {
                return;
            }

            if (work.AttachedDocuments != null)
            {
                // ToList takes a snapshot of the matches so that Remove does not change the
                // collection being enumerated; every duplicate of the id is removed.
                foreach (var attachedDocument in work.AttachedDocuments
                    .Where(doc => doc.Id == attachmentId).ToList())
                {
                    work.AttachedDocuments.Remove(attachedDocument);
                }

                // An emptied list is replaced with null, so each visited work ends with either
                // null or a non-empty list.
                if (work.AttachedDocuments.Count == 0)
                {
                    work.AttachedDocuments = null;
                }
            }

            if (work.ChildTasks == null)
            {
                return;
            }

            foreach (var child in work.ChildTasks)
            {
                // Recursion goes as deep as the ChildTasks tree, and null children return at the
                // check at the top.
                Temp_RemoveAttachmentsFromWork(child, attachmentId);
            }
        }
    }
}
