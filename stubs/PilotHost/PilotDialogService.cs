// Stand-in for the Pilot-ICE client (a host program): its dialogs, answered with the choices the user has made.
using System;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// The client's dialogs without a screen: what the user picks is set beforehand
    /// (<see cref="DocumentsToSelect"/>, <see cref="TasksToSelect"/>); nothing set means the dialog was cancelled.
    /// </summary>
    public class PilotDialogService : IPilotDialogService
    {
        private readonly PilotClient _client;

        public PilotDialogService(PilotClient client)
        {
            _client = client;
            DocumentsToSelect = new List<Guid>();
            TasksToSelect = new List<Guid>();
        }

        /// <summary>
        /// The objects the user picks in the next document selector.
        /// </summary>
        public List<Guid> DocumentsToSelect { get; }

        /// <summary>
        /// The tasks the user picks in the next task selector.
        /// </summary>
        public List<Guid> TasksToSelect { get; }

        /// <summary>
        /// The objects of the last sharing-settings dialog.
        /// </summary>
        public IReadOnlyList<Guid> SharingSettingsShownFor { get; private set; }

        public IEnumerable<IDataObject> ShowDocumentsSelectorDialog()
        {
            return Pick(DocumentsToSelect).ToList();
        }

        public IEnumerable<ITaskObject> ShowTasksSelectorDialog()
        {
            return Pick(TasksToSelect).Select(o => o.ToTaskObject()).ToList();
        }

        public void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds)
        {
            SharingSettingsShownFor = objectIds.ToList();
        }

        /// <summary>
        /// The picked objects that exist; the choice is used once.
        /// </summary>
        private IEnumerable<DataObject> Pick(List<Guid> ids)
        {
            var picked = ids.Select(_client.GetSnapshot).Where(o => o.State == DataState.Alive).ToList();
            ids.Clear();
            return picked;
        }
    }
}
