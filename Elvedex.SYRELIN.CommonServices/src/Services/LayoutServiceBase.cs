/*
 * Manages named view layouts for two layout types, drawing on three sources. The sources are a
 * built-in default, global layouts stored by subclasses, and local layouts kept as files in an
 * application-data subfolder. The public methods route each layout by its IsDefault and IsLocal
 * flags. The default can be applied but never updated or deleted, local layouts go to the file
 * helpers here, and global ones go to the abstract methods. Creating a layout first makes an empty
 * record and then saves it straight away through UpdateLayoutAsync. All local file work runs on
 * the thread pool via Task.Run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models.Layouts;

namespace Elvedex.SYRELIN.CommonServices.Services
{
    public abstract class LayoutServiceBase : ILayoutService
    {
        private const string LayoutsFolderName = "Layouts";

        public async Task<List<Layout>> GetLayoutsAsync(LayoutType layoutType)
        {
            // The default layout always comes first, followed by global and then local layouts.
            // The two sources are awaited one after the other, not in parallel.
            List<Layout> layouts = new List<Layout> { Layout.GetDefaultLayout(layoutType) };
            layouts.AddRange(await GetGlobalLayoutsAsync(layoutType));
            layouts.AddRange(await GetLocalLayoutsAsync(layoutType));
            return layouts;
        }

        public async Task<Layout> CreateLayoutAsync(LayoutType layoutType, string name, bool isLocal)
        {
            // The name is checked before anything is created, so an over-long name leaves no empty
            // file or global record behind.
            if (name.Length > Layout.MaxNameLength)
                throw new ArgumentOutOfRangeException("name");
            Layout newLayout = isLocal
                ? await CreateLocalLayoutAsync(layoutType, name)
                : await CreateGlobalLayoutAsync(layoutType, name);
            // The new layout is saved immediately. For a local layout this rewrites the empty file
            // just created, but only when the layout reports IsLoaded; otherwise the file stays
            // empty.
            await UpdateLayoutAsync(newLayout);
            return newLayout;
        }

        public async Task UpdateLayoutAsync(Layout layout)
        {
            // Updating the default is refused before UpdateCurrent is ever called on it.
            if (layout.IsDefault)
                throw new InvalidOperationException("Невозможно обновить макет по умолчанию");
            // UpdateCurrent runs before the write, so whatever it sets on the layout is what the
            // local file or the subclass receives.
            layout.UpdateCurrent();
            if (layout.IsLocal)
                await UpdateLocalLayoutAsync(layout);
            else
                await UpdateGlobalLayoutAsync(layout);
        }

        public async Task ApplyLayoutAsync(Layout layout)
        {
            if (layout.IsDefault)
                layout.ApplyDefault();
            else
            {
                if (layout.IsLocal)
                {
                    // Local data is read from disk only when the layout is not yet loaded. Global
                    // layout info is fetched from the subclass on every apply.
                    if (!layout.IsLoaded)
                        await LoadLocalLayoutInfoAsync(layout);
                }
                else
                    await LoadGlobalLayoutInfoAsync(layout);
                // If a local file was missing, Data keeps whatever it held before ApplyCurrent
                // runs.
                layout.ApplyCurrent();
            }
        }

        public async Task DeleteLayoutAsync(Layout layout)
        {
            if (layout.IsDefault)
                throw new InvalidOperationException("Невозможно удалить макет по умолчанию");
            if (layout.IsLocal)
                await DeleteLocalLayoutAsync(layout);
            else
                await DeleteGlobalLayoutAsync(layout);
        }

        protected Task<List<Layout>> GetLocalLayoutsAsync(LayoutType layoutType)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                // Matches "*" plus this type's extension in the layouts folder, creating the
                // folder if it is absent. Each Layout is built from the file name and file times
                // only; no content is read here.
                string[] layoutFiles = Directory.GetFiles(
                    AppDataHelper.GetAppDataSubFolder(LayoutsFolderName, true),
                    GetLayoutFileName(layoutType, "*"));
                var layouts = new List<Layout>();
                foreach (var layoutFile in layoutFiles)
                {
                    string layoutName = Path.GetFileNameWithoutExtension(layoutFile);
                    // A file named only by its extension, such as ".rpmlayout", yields an empty
                    // name and is skipped.
                    if (string.IsNullOrEmpty(layoutName))
                        continue;
                    var creationTime = File.GetCreationTime(layoutFile);
                    var modificationTime = File.GetLastWriteTime(layoutFile);
                    layouts.Add(new Layout(layoutType, layoutName, creationTime, modificationTime));
                }
                return layouts;
            });
        }

        protected Task LoadLocalLayoutInfoAsync(Layout layout)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                string layoutFullName = Path.Combine(
                    AppDataHelper.GetAppDataSubFolder(LayoutsFolderName, true),
                    GetLayoutFileName(layout.LayoutType, layout.Name));
                // A missing file is not an error: the task finishes with Data untouched.
                if (File.Exists(layoutFullName))
                {
                    using (var sr = new StreamReader(layoutFullName, Encoding.UTF8))
                        layout.Data = sr.ReadToEnd();
                }
            });
        }

        protected Task<Layout> CreateLocalLayoutAsync(LayoutType layoutType, string name)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                string layoutFullName = Path.Combine(
                    AppDataHelper.GetAppDataSubFolder(LayoutsFolderName, true),
                    GetLayoutFileName(layoutType, name));
                // File.Create makes the file, or truncates an existing one of the same name, and
                // Close releases the handle at once. The time reads and the later write in
                // UpdateLocalLayoutAsync can then open it.
                File.Create(layoutFullName).Close();
                var creationTime = File.GetCreationTime(layoutFullName);
                var modificationTime = File.GetLastWriteTime(layoutFullName);
                return new Layout(layoutType, name, creationTime, modificationTime);
            });
        }

        protected Task UpdateLocalLayoutAsync(Layout layout)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                // Nothing is written for a layout that is not loaded, and its ModificationTime
                // then stays as it was.
                if (layout.IsLoaded)
                {
                    string layoutFullName = Path.Combine(
                        AppDataHelper.GetAppDataSubFolder(LayoutsFolderName, true),
                        GetLayoutFileName(layout.LayoutType, layout.Name));
                    // StreamWriter given only a path overwrites the file and writes UTF-8 without
                    // a byte-order mark. LoadLocalLayoutInfoAsync reads it back as UTF-8.
                    using (var sw = new StreamWriter(layoutFullName))
                        sw.Write(layout.Data);
                    layout.ModificationTime = File.GetLastWriteTime(layoutFullName);
                }
            });
        }

        protected Task DeleteLocalLayoutAsync(Layout layout)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                string layoutFullName = Path.Combine(
                    AppDataHelper.GetAppDataSubFolder(LayoutsFolderName, true),
                    GetLayoutFileName(layout.LayoutType, layout.Name));
                // File.Delete does not throw when the file is already gone, so deleting the same
                // local layout twice succeeds.
                File.Delete(layoutFullName);
            });
        }

        /// <summary>
        /// The extension keeps each layout type in its own file set inside the shared folder. For
        /// example, "Main" becomes "Main.rpmlayout" for the plan and "Main.rpmlayout1" for the
        /// plan list. Any other type throws.
        /// </summary>
        private static string GetLayoutFileName(LayoutType layoutType, string name)
        {
            switch (layoutType)
            {
                case LayoutType.Plan:
                    return name + ".rpmlayout";
                case LayoutType.PlanList:
                    return name + ".rpmlayout1";
                default:
                    throw new InvalidEnumArgumentException("layoutType", (int)layoutType, typeof(LayoutType));
            }
        }

        /// <summary>
        /// These abstract methods are the only path to global storage. The public methods call them
        /// after checking IsDefault and IsLocal, and GetGlobalLayoutsAsync runs on every listing.
        /// </summary>
        protected abstract Task<List<Layout>> GetGlobalLayoutsAsync(LayoutType layoutType);

        protected abstract Task LoadGlobalLayoutInfoAsync(Layout layout);

        protected abstract Task<Layout> CreateGlobalLayoutAsync(LayoutType layoutType, string name);

        protected abstract Task UpdateGlobalLayoutAsync(Layout layout);

        protected abstract Task DeleteGlobalLayoutAsync(Layout layout);
    }
}
