using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The catalogue of standard works as its dialog edits it and hands chosen works to a
    /// plan.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class WorkDictionaryViewModelTests
    {
        private static WorkDictionaryViewModel Dialog(WorkDictionary dictionary, bool isEditMode, ReadWritePermissionValue right)
        {
            return new WorkDictionaryViewModel(dictionary, Enumerable.Empty<Resource>(), isEditMode, new WorkDictionaryPermission(right));
        }

        /// <summary>
        /// A work added in the dialog and the removal of the ticked ones reach the
        /// dictionary, which the service saves in Pilot and reads back.
        /// </summary>
        [Fact]
        public async Task AddedAndDeletedWorksAreSavedInTheDictionary()
        {
            var services = await PilotServices.CreateAsync();
            var service = services.Get<IWorkDictionaryService>();
            var dictionary = new WorkDictionary { new WorkDictionaryRecord { Name = "Survey", Effort = 8 } };
            await service.SaveWorkDictionaryAsync(dictionary);

            WorkDictionary loaded = await service.GetWorkDictionaryAsync();
            WorkDictionaryViewModel dialog = Dialog(loaded, true, ReadWritePermissionValue.ReadWrite);
            dialog.AddWork.Execute(null);
            dialog.Works.Last().Name = "Design";
            dialog.Works.Last().Effort = TimeSpan.FromHours(16);
            dialog.Works.First().IsSelectedWork = true;
            Assert.True(dialog.DeleteWork.CanExecute(null));
            dialog.DeleteWork.Execute(null);
            await service.SaveWorkDictionaryAsync(loaded);

            WorkDictionary saved = await service.GetWorkDictionaryAsync();
            WorkDictionaryRecord design = Assert.Single(saved);
            Assert.Equal("Design", design.Name);
            Assert.Equal(16, design.Effort);
        }

        /// <summary>
        /// The catalogue is edited only in edit mode by a user with the write right; removal needs a
        /// ticked work. Chosen for a plan are exactly the ticked works.
        /// </summary>
        [Theory]
        [InlineData(true, ReadWritePermissionValue.ReadWrite, true)]
        [InlineData(true, ReadWritePermissionValue.Read, false)]
        [InlineData(false, ReadWritePermissionValue.ReadWrite, false)]
        public void EditRightsAndTickedWorksDecideWhatTheDialogDoes(bool isEditMode, ReadWritePermissionValue right, bool editable)
        {
            var dictionary = new WorkDictionary
            {
                new WorkDictionaryRecord { Name = "Survey" },
                new WorkDictionaryRecord { Name = "Design" },
                new WorkDictionaryRecord { Name = "Build" }
            };
            WorkDictionaryViewModel dialog = Dialog(dictionary, isEditMode, right);

            Assert.Equal(editable, dialog.AddWork.CanExecute(null));
            Assert.False(dialog.DeleteWork.CanExecute(null));
            dialog.Works[0].IsSelectedWork = true;
            dialog.Works[2].IsSelectedWork = true;
            Assert.Equal(editable, dialog.DeleteWork.CanExecute(null));
            Assert.Equal(new[] { "Survey", "Build" }, dialog.GetWorkToAddToPlan().Select(record => record.Name));
        }
    }
}
