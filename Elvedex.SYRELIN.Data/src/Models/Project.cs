/*
 * Models a project as a tree item with an optional identifier, name, code, note and user rights.
 * It also offers update and delete events that fire only when a caller invokes the matching Raise
 * method.
 */
using System;
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Data.Models
{
    public class Project : ITreeItem
    {

        /// <summary>
        /// The shorter constructors chain to the four-argument one, passing null for a missing id
        /// and empty strings for a missing code or note.
        /// </summary>
        public Project(string name) : this(null, name, string.Empty) { }
        public Project(Id? id, string name) : this(id, name, string.Empty) { }
        public Project(Id? id, string name, string code) : this(id, name, code, string.Empty) { }
        public Project(Id? id, string name, string code, string note)
        {
            Id = id;
            Name = name;
            Code = code;
            Note = note;
        }


        /// <summary>
        /// Wraps the raw Guid in a new Id, so a project built this way always has a non-null Id.
        /// </summary>
        public Project(Guid id, string name, string code, string note)
        {
            Id = new Id(id);
            Name = name;
            Code = code;
            Note = note;
        }

        public Id? Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Note { get; set; }
        public List<UserRight> UserRights { get; set; }

        public event EventHandler ProjectUpdated;

        public void RaiseProjectUpdated()
        {
            // The null check skips raising when nobody has subscribed, because invoking a null
            // delegate would throw.
            if (ProjectUpdated != null)
                ProjectUpdated(this, EventArgs.Empty);
        }

        public event EventHandler ProjectDeleted;

        public void RaiseProjectDeleted()
        {
            if (ProjectDeleted != null)
                ProjectDeleted(this, EventArgs.Empty);
        }


        public void ClearEvents()
        {
            if (ProjectUpdated != null)
            {
                // GetInvocationList returns a separate array, so handlers can be removed while
                // looping over it; once all are removed the event is null again.
                foreach (var d in ProjectUpdated.GetInvocationList())
                    ProjectUpdated -= (EventHandler)d;
            }

            if (ProjectDeleted != null)
            {
                foreach (var d in ProjectDeleted.GetInvocationList())
                    ProjectDeleted -= (EventHandler)d;
            }
        }

        /// <summary>
        /// A single shared EmptyProject instance; being static and readonly, every caller gets the
        /// same object.
        /// </summary>
        public static readonly Project Empty = new EmptyProject();
    }
}
