/*
 * Finds or creates the plan folders named actual, archived, deleted, finished and templates.
 * Process takes objects one at a time and records the id of each SYRELIN_Plan_Folder object under
 * its Name. PostProcess then creates under the root each folder still missing and applies the
 * changes, or throws if the current person is not an admin. The id properties are usable only
 * after PostProcess has completed without throwing.
 */
using System;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class FolderObjectsProc : GopBase
    {
        #region Fields

        /// <summary>
        /// Each id stays null until a matching folder is seen or created; the properties read
        /// .Value, which throws InvalidOperationException while it is null.
        /// </summary>
        private Guid? _actualId;
        private Guid? _archivedId;
        private Guid? _deletedId;
        private Guid? _finishedId;
        private Guid? _templatesId;

        #endregion

        #region Properties

        public Guid ActualId
        {
            get { return _actualId.Value; }
        }

        public Guid ArchivedId
        {
            get { return _archivedId.Value; }
        }

        public Guid DeletedId
        {
            get { return _deletedId.Value; }
        }

        public Guid FinishedId
        {
            get { return _finishedId.Value; }
        }

        public Guid TemplatesId
        {
            get { return _templatesId.Value; }
        }

        #endregion

        #region Constructors

        public FolderObjectsProc(IAsconApiFacade asconApi)
            : base(asconApi)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Objects of other types and folders with any other Name are ignored; if two folders share
        /// a name, the one processed last wins.
        /// </summary>
        public override void Process(IDataObject data)
        {
            if (data.Type.Name == "SYRELIN_Plan_Folder")
            {
                switch (data.GetAttribute<string>("Name"))
                {
                    case "actual":
                        _actualId = data.Id;
                        break;
                    case "archived":
                        _archivedId = data.Id;
                        break;
                    case "deleted":
                        _deletedId = data.Id;
                        break;
                    case "finished":
                        _finishedId = data.Id;
                        break;
                    case "templates":
                        _templatesId = data.Id;
                        break;
                }
            }
        }

        /// <summary>
        /// Throws only when something had to be created. For a non-admin, the missing folders are
        /// still staged on the modifier and their ids stored before the exception is thrown.
        /// </summary>
        public override void PostProcess(IDataObject root)
        {
            var anyNull = false;
            if (!_actualId.HasValue)
            {
                _actualId = CreateFolder(root, "actual");
                anyNull = true;
            }
            if (!_archivedId.HasValue)
            {
                _archivedId = CreateFolder(root, "archived");
                anyNull = true;
            }
            if (!_deletedId.HasValue)
            {
                _deletedId = CreateFolder(root, "deleted");
                anyNull = true;
            }
            if (!_finishedId.HasValue)
            {
                _finishedId = CreateFolder(root, "finished");
                anyNull = true;
            }
            if (!_templatesId.HasValue)
            {
                _templatesId = CreateFolder(root, "templates");
                anyNull = true;
            }

            if (!anyNull) return;
            if (AsconApi.GetCurrentPerson().IsAdmin)
                AsconApi.Apply();
            else
                throw new Exception("Глобальные объекты не инициализированы. Обратитесь к администратору.");
        }

        /// <summary>
        /// The returned type's name is compared with the requested one, and a mismatch is reported
        /// as a database configuration that has not been imported. The id is read from the builder,
        /// so it is known before Apply writes the object.
        /// </summary>
        private Guid CreateFolder(IDataObject root, string name)
        {
            var type = AsconApi.GetType("SYRELIN_Plan_Folder");
            if (type.Name != "SYRELIN_Plan_Folder")
                throw new Exception("Не импортирована актуальная конфигурация БД.",
                                    new Exception("Не найден тип объектов SYRELIN_Plan_Folder"));
            var builder = AsconApi.CreateObject(root, type);
            var id = builder.DataObject.Id;
            builder.SetAttribute("Name", name);
            return id;
        }

        #endregion
    }
}
