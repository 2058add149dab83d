using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvedex.Common.ReportServices;
using Elvedex.Specificator.PluginBase;
using Elvedex.Common.WpfTools.ReportServices;

namespace Elvedex.Specificator.Manager
{
    /// <summary>
    /// Рабочий класс, который вызывается в обоих случаях работы программы
    /// (из кнопки или из команды в штамповщике)
    /// </summary>
    public class Worker
    {
        /// <summary>
        /// Config stays null here, so only DoWork can be used, not DoWork2.
        /// </summary>
        public Worker()
        {
            
        }

        public Worker(ReportConfiguration config)
        {
            Config = config;
        }
        
        public ReportConfiguration Config { get; set; }

        /// <summary>
        /// Функция запускает заданный плагин и передаёт имя выходного файла в resultFileName.
        /// Возвращает false в случае отказа пользователя
        /// </summary>
        public bool DoWork(bool silentMode, PluginArgument argument, out string resultFileName)
        {
            // The out parameter must be assigned before the early returns; on refusal or cancel it
            // stays empty.
            resultFileName = string.Empty;
            //если режим работы программы - не из Астры, то инициируем окно выбора вариантов
            if (!silentMode)
            {
                var win = new ConfigureWindow() { DataContext = argument };
                // ShowDialog returns bool?, so both false and null count as refusal. The dialog is
                // bound to the argument, so its choices land there.
                if (win.ShowDialog() != true)
                    return false;
            }
                //в случае работы из Астры берём активный плагин по умолчанию
            else
            {
                // A new document takes the first enabled plugin. Otherwise the first plugin is
                // taken whether enabled or not.
                var plugin = argument.NewDocument
                                 ? argument.Plugins.FirstOrDefault(p => p.IsEnabled)
                                 : argument.Plugins.FirstOrDefault();
                if (plugin == null)
                    throw new Exception("Не найдены доступные шаблоны для формирования выходной документации.");
                argument.PluginType = plugin;
            }

            //если не выбран плагин - возвращаем ошибку
            if (argument.PluginType == null)
                throw new Exception("Не указан плагин формирования выходной документации.");

            //список исключений, случившихся при выполнении плагина
            var er = new List<Exception>();
            //если плагин асинхронный - запускаем через ProgressReporter
            if(argument.PluginType.Async==true)
            {
                // An existing reporter is reused; otherwise a new one is stored back into the
                // argument, so later calls share it.
                var reporter = (argument.ProgressReporter ?? (argument.ProgressReporter = new ProgressReporter()));
                // The file name comes back through reporter.Result, not a return value, and is
                // read after Start.
                reporter.Start((p, info) => reporter.Result = DoWork(argument, info));
                //если отмена - возвращаем false
                if (reporter.IsCancel)
                    return false;
                //если ошибка - присоединяем её к нашему списку исключений
                if (reporter.HasErrors)
                    er.AddRange(reporter.Errors);
                //если всё в порядке - запоминаем имя выходного файла
                if (reporter.Result!=null)
                    resultFileName = (string) reporter.Result;
            }
                //либо исполняем без ProgressReporter'а
            else
                try
                {
                    resultFileName =DoWork(argument, null);
                }
                catch(Exception e)
                {//если ошибка - присоединяем её к нашему списку исключений
                    // Errors are collected rather than rethrown so both paths end in one combined
                    // exception. For example, errors "A" and "B" give the message "A" and "B" on
                    // two lines, with the first as inner exception.
                    er.Add(e);
                }

            //если в списке исключений есть хоть одно - генерируем исключение со всеми сообщениями и первым исключением в качестве внутреннего
            if (er.Any())
                throw new Exception(string.Join(Environment.NewLine, er.Select(exception=>exception.Message).ToArray()), er.First());
            //выброс ошибки в случае, если надо создать новый документ, а он не создался
            if (argument.NewDocument && resultFileName!=null && !File.Exists(Path.Combine(argument.TargetPath, resultFileName)))
                throw new ApplicationException("Выходной файл не был создан");

            return true;
        }
        private string DoWork(PluginArgument argument, IReportInfo info)
        {
            // Each run creates a fresh plugin instance. The type must derive from PluginBase and
            // have a public parameterless constructor, or this line throws.
            var plugin = (Elvedex.Specificator.PluginBase.PluginBase)Activator.CreateInstance(argument.PluginType.Type);

            plugin.NewDocument = argument.NewDocument;
            plugin.TargetPath = argument.TargetPath;
            plugin.TargetFileName = argument.TargetFileTitle;
            plugin.ShowWhenDone = argument.ShowWhenDone;
            plugin.ShowWhileProgress = argument.ShowWhileProgress;
            plugin.SetTableEvents(argument.TableEvents);
            plugin.IsNeedParse = argument.IsNeedParse;
            plugin.IsNeedMerging = argument.IsNeedMerging;
            // All settings above must be assigned before this call, since the plugin builds the
            // document from them here.
            plugin.CreateDocumentation(argument.TemplateFilePath, argument.OutputDictionary, info);

            // The name is relative to TargetPath. The caller combines the two to check that the
            // file exists.
            return plugin.ResultFileName;
        }

        /// <summary>
        /// Plugin, NewDocument, display and parsing options come from Config; only paths, the
        /// dictionary and the reporter come from the argument. Config must be set, normally through
        /// the constructor.
        /// </summary>
        public string DoWork2(PluginArgument argument)
        {
            var result = string.Empty;

            if (Config.Plugin == null)
            {
                throw new Exception("Не указан плагин формирования выходной документации.");
            }
            //список исключений, случившихся при выполнении плагина
            var er = new List<Exception>();

            if (Config.Plugin.Async)
            {
                //если плагин асинхронный - запускаем через ProgressReporter
                var reporter = argument.ProgressReporter;
                // Unlike DoWork, no reporter is created here, so an async plugin needs
                // argument.ProgressReporter set beforehand.
                reporter.Start((p, info) => reporter.Result = DoWork2(argument, info));
                //если отмена - возвращаем null
                
                if (reporter.IsCancel)
                {
                    // Cancellation is signalled by null here, where DoWork returns false.
                    return null;
                }
                //если ошибка - присоединяем её к нашему списку исключений
                if (reporter.HasErrors)
                {
                    er.AddRange(reporter.Errors);
                }
                //если всё в порядке - запоминаем имя выходного файла
                if (reporter.Result != null)
                {
                    result = (string)reporter.Result;
                }
            }
            else //либо исполняем без ProgressReporter'а
            {
                try
                {
                    result = DoWork2(argument, null);
                }
                catch (Exception e)
                {//если ошибка - присоединяем её к нашему списку исключений
                    er.Add(e);
                }
            }

            //если в списке исключений есть хоть одно - генерируем исключение со всеми сообщениями и первым исключением в качестве внутреннего
            if (er.Any())
                throw new Exception(string.Join(Environment.NewLine, er.Select(exception=>exception.Message).ToArray()), er.First());
            //выброс ошибки в случае, если надо создать новый документ, а он не создался
            if (Config.NewDocument && result!=null && !File.Exists(Path.Combine(argument.TargetPath, result)))
                throw new ApplicationException("Выходной файл не был создан");

            return result;
        }

        private string DoWork2(PluginArgument argument, IReportInfo info)
        {
            var plugin = (Elvedex.Specificator.PluginBase.PluginBase)Activator.CreateInstance(Config.Plugin.Type);

            plugin.NewDocument = Config.NewDocument;
            plugin.TargetPath = argument.TargetPath;
            plugin.TargetFileName = argument.TargetFileTitle;
            plugin.ShowWhenDone = Config.ShowWhenDone;
            plugin.ShowWhileProgress = Config.ShowWhileProgress;
            plugin.SetTableEvents(Config.TableEvents);
            plugin.IsNeedParse = Config.IsNeedParse;
            plugin.IsNeedMerging = Config.IsNeedMerging;
            plugin.CreateDocumentation(
                argument.TemplateFilePath,
                argument.OutputDictionary,
                info
            );

            return plugin.ResultFileName;
        }
    }
}
