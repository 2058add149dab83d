// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;
using System.Collections.Generic;
using System.IO;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Reads the bodies of objects' files.
    /// </summary>
    public interface IFileProvider
    {
        Stream OpenRead(IFile file);
    }

    /// <summary>
    /// The client's own dialogs.
    /// </summary>
    public interface IPilotDialogService
    {
        IEnumerable<IDataObject> ShowDocumentsSelectorDialog();

        IEnumerable<ITaskObject> ShowTasksSelectorDialog();

        void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds);
    }

    /// <summary>
    /// The client's licences, held on the licence server.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// Takes a licence of the product. The observable signals when the licence is taken, or fails with the reason.
        /// </summary>
        IObservable<bool> Consume(int productId);

        void Release(int productId);

        IObservable<ILicenseInfo> LoadLicenseInfo(int productId);
    }

    public interface ILicenseInfo
    {
        bool IsCheated { get; }

        bool IsExpired { get; }

        int MaxLicensesCount { get; }
    }

    /// <summary>
    /// Ids of objects that every database has.
    /// </summary>
    public static class SystemObjectIds
    {
        /// <summary>
        /// The root object, parent of the global objects.
        /// </summary>
        public static readonly Guid RootObjectId = new Guid("2EA0EA87-69CB-400C-8909-59F1322814DA");
    }

    /// <summary>
    /// Ids of the user states that every database has.
    /// </summary>
    public static class SystemStates
    {
        /// <summary>
        /// The state of a task that has not been assigned yet.
        /// </summary>
        public static readonly Guid TASK_NONE_STATE_ID = new Guid("6F1D6A43-3B5C-4F2E-9A0D-8C7B2E41D5A9");
    }

    /// <summary>
    /// An attribute value of one of the kinds a database attribute holds; only one kind is set.
    /// </summary>
    public class DValue
    {
        public string StrValue { get; set; }

        public int? IntValue { get; set; }

        public double? DoubleValue { get; set; }

        public DateTime? DateValue { get; set; }

        public decimal? DecimalValue { get; set; }

        public Guid? GuidValue { get; set; }

        public int[] ArrayIntValue { get; set; }
    }
}
