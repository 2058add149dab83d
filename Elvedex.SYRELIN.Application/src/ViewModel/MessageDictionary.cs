using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LocalizedResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Works that could not be handled, grouped by the reason. ShowMessage shows every reason once
    /// with the names of its works.
    /// </summary>
    public class MessageDictionary : Dictionary<string, List<WorkViewModel>>
    {
        public static string YouAreNotAuthor => LocalizedResources.YouAreNotAuthor;

        public static string WrongIniciator => LocalizedResources.WrongIniciator;

        public static string MissResource => LocalizedResources.MissResource;

        public static string WrongResourceCompany => LocalizedResources.WrongResourceCompany;

        public static string WrongResourcePost => LocalizedResources.WrongResourcePost;

        public static string MissDepartmentEmployee => LocalizedResources.MissDepartmentEmployee;

        public static string MissLeader => LocalizedResources.MissLeader;

        /// <summary>
        /// Adds the work under the reason; a work is listed once per reason.
        /// </summary>
        public void AddWork(string message, WorkViewModel work)
        {
            if (!TryGetValue(message, out List<WorkViewModel> works))
            {
                works = new List<WorkViewModel>();
                Add(message, works);
            }

            if (!works.Contains(work))
            {
                works.Add(work);
            }
        }

        public void ShowMessage()
        {
            string text = string.Join(Environment.NewLine + Environment.NewLine,
                this.Select(pair => pair.Key + Environment.NewLine + string.Join(Environment.NewLine, pair.Value.Select(work => work.TaskName))));
            MessageBox.Show(text, LocalizedResources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
