/*
 * Turns a project id into a group caption. The caption is the attached project's name when the
 * document service finds that project and IsLoodsmanProject accepts it; otherwise it is a shared
 * "without project" caption. The service is resolved once, when the singleton Instanse is built,
 * from the navigation manager's services or else from the configurator's.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Converters
{
    /// <summary>
    /// Конвертер для определения группы по Id проекта для задания
    /// </summary>
    public class TaskProjectGrouppingConverter : IValueConverter
    {
        private static readonly TaskProjectGrouppingConverter _instanse = new TaskProjectGrouppingConverter();

        private readonly IAttachDocumentService _attachDocumentService;
        /// <summary>
        /// This field is static but is set in the constructor, which in this code runs only for the
        /// singleton.
        /// </summary>
        private static string _withoutProjectDescription;

        private TaskProjectGrouppingConverter()
        {
            _attachDocumentService = Navigation.NavigationManager.Instance?.Services?.GetService<IAttachDocumentService>() ?? Navigation.NavigationManager.ConfiguratorInstance?.Services?.GetService<IAttachDocumentService>();
            // The caption comes from ProjectToProjectStructureConverter, applied to the
            // WithoutProject resource with WithoutProjectStructure as its parameter.
            _withoutProjectDescription = (string)new ProjectToProjectStructureConverter().Convert(Ru.SYRELIN.Localization.Properties.Resources.WithoutProject, typeof(string), Ru.SYRELIN.Localization.Properties.Resources.WithoutProjectStructure, null);
        }

        public static TaskProjectGrouppingConverter Instanse
        {
            get { return _instanse; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return _withoutProjectDescription;
            }

            // Any non-null value must be an Id; a value of another type makes this cast throw.
            var id = (Id?)value;

            var project = _attachDocumentService.GetAttachedDocumentById(id.Value);
            if (project == null || project.Name == null)
            {
                return _withoutProjectDescription;
            }

            // Projects rejected by IsLoodsmanProject, or with an empty name, go into the shared
            // "without project" group.
            if (!_attachDocumentService.IsLoodsmanProject(project)
                || string.IsNullOrEmpty(project.Name))
            {
                return _withoutProjectDescription;
            }

            return project.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
