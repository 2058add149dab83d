/*
 * Locates the schedule, work dictionary and global settings objects by type name as objects pass
 * through Process. PostProcess then creates the schedule and the work dictionary under the root if
 * they are absent and applies them, throwing for a non-admin. The global settings object is only
 * recorded, never created, so GlobalSettings stays null when none was processed.
 */
using System;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class GlobalObjectsProc : GopBase
    {
        #region Fields

        /// <summary>
        /// Same pattern as the folder ids: reading Value throws until an id is set.
        /// </summary>
        private Guid? _schedulesId;
        private Guid? _workDictId;
        private IDataObject _globalSettingsObject;

        #endregion

        #region Properties

        public Guid SchedulesId
        {
            get { return _schedulesId.Value; }
        }

        public Guid WorkDictId
        {
            get { return _workDictId.Value; }
        }

        public IDataObject GlobalSettings
        {
            get { return _globalSettingsObject; }
        }

        #endregion

        #region Constructors

        public GlobalObjectsProc(IAsconApiFacade asconApi)
            : base(asconApi)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The three checks are independent; a later object of the same type replaces the earlier
        /// one.
        /// </summary>
        public override void Process(IDataObject data)
        {
            if (data.Type.Name == "syrelin_schedule")
                _schedulesId = data.Id;

            if (data.Type.Name == "syrelin_work_dictionary")
                _workDictId = data.Id;

            if (data.Type.Name == "syrelin_global_settings")
                _globalSettingsObject = data;
        }

        /// <summary>
        /// Created objects get no attributes here. As with the folders, they are staged and their
        /// ids kept even when the current person is not an admin and the exception follows.
        /// </summary>
        public override void PostProcess(IDataObject root)
        {
            var anyNull = false;
            if (!_schedulesId.HasValue)
            {
                var schedulesType = AsconApi.GetType("syrelin_schedule");
                if (schedulesType.Name != "syrelin_schedule")
                    throw new Exception("Не импортирована актуальная конфигурация БД.",
                                        new Exception("Не найден тип объектов syrelin_schedule"));
                var schedulesBuilder = AsconApi.CreateObject(root, schedulesType);
                _schedulesId = schedulesBuilder.DataObject.Id;

                anyNull = true;
            }

            if (!_workDictId.HasValue)
            {
                var workDictType = AsconApi.GetType("syrelin_work_dictionary");
                if (workDictType.Name != "syrelin_work_dictionary")
                    throw new Exception("Не импортирована актуальная конфигурация БД.",
                                        new Exception("Не найден тип объектов syrelin_work_dictionary"));
                var workDictBuilder = AsconApi.CreateObject(root, workDictType);
                _workDictId = workDictBuilder.DataObject.Id;
                anyNull = true;
            }

            if (!anyNull) return;
            if (AsconApi.GetCurrentPerson().IsAdmin)
                AsconApi.Apply();
            else
                throw new Exception("Глобальные объекты не инициализированы. Обратитесь к администратору.");
        }

        #endregion
    }
}
